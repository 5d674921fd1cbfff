using Gtk;

namespace esofokles.Engine
{
    public struct Option
    {
	    public string key;
	    public string val;	    	    
    }

    /// <summary>
    /// Each value names a column whose typed entries are kept for autocompletion.
    /// </summary>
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

}
