/*
 * Shared engine types: a key/value option pair, the text fields that keep autocompletion lists,
 * the supported database kinds, and term grade codes where 1 to 6 are grades and negative values
 * mark special states.
 */
using Gtk;

namespace esofokles.Engine
{
    public struct Option
    {
	    public string key;
	    public string val;	    	    
    }

    public enum Field
    {
        ClassesDescription,
        StudentsName,
        StudenstBirthplace,
        SubjectsName,
        SubjectsTeacher,
        MarksComment,
    }

    public enum DBType
    {
        MySQL,
    }

    /// <summary>
    /// Term grade codes as stored in semestermarks.mark.
    /// </summary>
    public enum Mark
    {
        LevelOne = 1,
        LevelTwo = 2,
        LevelThree = 3,
        LevelFour = 4,
        LevelFive = 5,
        LevelSix = 6,
        Missing = -1,
        Discharged = -2,
        NoGrades = -3,
        NotClassified = -4,
    }

}
