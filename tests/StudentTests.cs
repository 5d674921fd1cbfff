/*
 * GUI tests drive the student dialog end to end: they seed classes, subjects and students, open
 * the dialog from a class dialog, fill widgets by name, and check the rows written to the
 * database. A dialog's handler is registered with Answer before the call that shows that dialog,
 * so the handler runs while the dialog is up. Each handler ends with OK, which saves, or Cancel.
 * Most checks then count matching rows, so each test builds on the empty data it creates for
 * itself.
 */
using System;
using System.Linq;
using Gtk;
using Xunit;
using esofokles.Engine;
using esofokles.GUI;
using esofokles.Widgets;
using Settings = esofokles.Engine.Settings;

namespace esofokles.Tests
{
  public class StudentTests : GuiTest
  {
    /// <summary>
    /// School year that every class in these tests is created in.
    /// </summary>
    readonly int year = Tools.CurrentSchoolYear();

    /// <summary>
    /// Returns whether the single MessageBox on the personal-data page whose labels include the
    /// message is visible; Single throws if no box or more than one box matches.
    /// </summary>
    static bool Shown(Dialog d, string message)
    {
      return Find<VBox>(d, "PersonalDataPage").Children.OfType<MessageBox>().Single(m => AllLabels(m).Contains(message)).Visible;
    }

    [Fact]
    public void AddStudentChecksTheRequiredFieldsAndPeselAndSavesOnLeavingTheTab()
    {
      // The second class is in the same year, so the student placed in it makes the PESEL
      // 90011501236 a duplicate for the new student even though the classes differ.
      int id = Class(year, 1, "a"), parallel = Class(year, 1, "b");
      Student(parallel, "Jan", "Kos", "90011501236");
      ClassDialog cd = new ClassDialog(null, id);
      string refused = null;
      Answer<Dialog>("StudentDialog", d =>
      {
        Button ok = Action(d, "OK");
        // A new student opens on page 1, personal data, with OK disabled until the bold required
        // fields are filled.
        Assert.Equal(1, Find<Notebook>(d, "MainNotebook").Page);
        Assert.False(ok.Sensitive);
        Assert.True(Shown(d, "Bold fields"));
        Find<Entry>(d, "Name").Text = "Ola";
        Find<Entry>(d, "Surname").Text = "Nowak";
        // The check digit here is wrong, yet OK becomes enabled: OK follows the required fields
        // only, while the PESEL warning is shown separately.
        Find<Entry>(d, "Pesel").Text = "02270803625";
        Assert.True(ok.Sensitive);
        Assert.False(Shown(d, "Bold fields"));
        Assert.True(Shown(d, "Invalid PESEL number"));

        Find<Entry>(d, "Pesel").Text = "90011501236";
        Assert.False(Shown(d, "Invalid PESEL number"));
        // Leaving the tab tries to save; the duplicate PESEL is refused with a message, read here
        // through the returned function, and the notebook stays on page 1.
        Func<string> error = AnswerMessage(ResponseType.Close);
        Find<Notebook>(d, "MainNotebook").Page = 2;
        refused = error();
        Assert.Equal(1, Find<Notebook>(d, "MainNotebook").Page);

        Find<Entry>(d, "Pesel").Text = "02270803624";
        // Leaving the PESEL entry fills BirthDate from it, and focusing the empty ParentsAddress
        // copies Address into it, as the two asserts below expect.
        Focus(Find<Entry>(d, "Pesel"));
        Find<Entry>(d, "BirthPlace").Text = "Kraków";
        Find<Entry>(d, "Address").Text = "Długa 1";
        Focus(Find<Entry>(d, "ParentsAddress"));
        Assert.Equal("8-7-2002", Find<Entry>(d, "BirthDate").Text);
        Assert.Equal("Długa 1", Find<Entry>(d, "ParentsAddress").Text);

        // Switching tabs with valid data saves the row at once, before OK is clicked.
        Find<Notebook>(d, "MainNotebook").Page = 2;
        Assert.Equal(1, Count("students", "class = @0 AND pesel = @1", id, "02270803624"));
        Find<Entry>(d, "Telephone").Text = "123";
        // OK writes the telephone entered after the tab switch into the same row, so the count
        // below still finds exactly one student.
        ok.Click();
      });
      Call(cd, "on_AddStudentBtn_clicked");

      Assert.Contains("Student with the same PESEL number already exists", refused);
      Assert.Equal(1, Count("students", "class = @0 AND name = @1 AND surname = @2 AND birthdate = @3 " +
                            "AND birthplace = @4 AND parentsaddress = @5 AND telephone = @6", id, "Ola", "Nowak", "8-7-2002", "Kraków", "Długa 1", "123"));
      Assert.Equal(1, Rows(Get<TreeView>(cd, "StudentsList")));
      // Saving also records the entered name and birthplace as autocompletion entries, keyed by
      // their Field value.
      Assert.Equal(1, Count("autocompletion", "type = @0 AND text = @1", (int)Field.StudentsName, "Ola"));
      Assert.Equal(1, Count("autocompletion", "type = @0 AND text = @1", (int)Field.StudenstBirthplace, "Kraków"));
    }

    [Fact]
    public void ANewStudentFollowsTheSavedLatenessSetting()
    {
      int id = Class(year, 1, "a");
      // The saved setting decides the initial state of the checkbox in the dialog of a new
      // student.
      Settings.SetBool("LatenessIsLOA", true);
      ClassDialog cd = new ClassDialog(null, id);
      Answer<Dialog>("StudentDialog", d =>
      {
        Find<Entry>(d, "Name").Text = "Ola";
        Find<Entry>(d, "Surname").Text = "Nowak";
        Find<Entry>(d, "Pesel").Text = "02270803624";
        Find<Notebook>(d, "MainNotebook").Page = 3;
        Assert.True(Find<CheckButton>(d, "LatenessIsLOA").Active);
        // Combo index 1 is stored as month 9.
        Find<ComboBox>(d, "AttendanceMonth").Active = 1;
        Find<SpinButton>(d, "AttendanceAbsence").Value = 2;
        Find<SpinButton>(d, "Lateness").Value = 3;
        Find<SpinButton>(d, "LeaveOfAbsence").Value = 4;
        // With lateness counted, the unexcused count is absence plus lateness minus excused: 2 + 3
        // - 4 = 1.
        Assert.Equal("1", Find<Label>(d, "NotLeaveOfAbsence").Text);
        Action(d, "OK").Click();
      });
      Call(cd, "on_AddStudentBtn_clicked");
      Assert.Equal(1, Count("attendance", "month = 9 AND absence = 2 AND lateness = 3 AND loabsence = 4"));
    }

    /// <summary>Opens the student from the class dialog, as the Open button does, and answers it.</summary>
    static void Open(int classId, int student, Action<Dialog> answer)
    {
      ClassDialog cd = new ClassDialog(null, classId);
      // The student is picked in the list by column 2 and the student's id before the Open handler
      // runs.
      Select(Get<TreeView>(cd, "StudentsList"), 2, student);
      Answer("StudentDialog", answer);
      Call(cd, "on_OpenStudentBtn_clicked");
    }

    [Fact]
    public void OpenStudentSavesThePersonalData()
    {
      int id = Class(year, 1, "a");
      int st = Student(id, "Ola", "Nowak", "02270803624");
      Open(id, st, d =>
      {
        Assert.Equal("Ola", Find<Entry>(d, "Name").Text);
        Find<Entry>(d, "Surname").Text = "Nowak-Lis";
        Find<Entry>(d, "Mother").Text = "Anna";
        Find<TextView>(d, "Info").Buffer.Text = "glasses";
        Action(d, "OK").Click();
      });
      Assert.Equal(1, Count("students", "id = @0 AND surname = @1 AND mother = @2 AND info = @3", st, "Nowak-Lis", "Anna", "glasses"));
    }

    [Fact]
    public void MarksTabKeepsMarksTermGradesAndTheBehaviourGrade()
    {
      int id = Class(year, 1, "a");
      int art = Subject(id, "Art"), physics = Subject(id, "Physics");
      int st = Student(id, "Ola", "Nowak", "02270803624");
      Open(id, st, d =>
      {
        Find<Notebook>(d, "MainNotebook").Page = 2;
        ComboBox subjects = Find<ComboBox>(d, "Subjects"), grade = Find<ComboBox>(d, "SemesterMark");
        Entry mark = Find<Entry>(d, "Mark");
        TreeView marks = Find<TreeView>(d, "MarksList");
        // Setting the second term and then the first puts the dialog on the first term, stored as
        // semester 0.
        Find<RadioButton>(d, "Semester2").Active = true;
        Find<RadioButton>(d, "Semester").Active = true;
        // Index 0 is the behaviour entry, which shows the behaviour combo instead of the
        // term-grade combo.
        Assert.Equal("Behaviour", subjects.ActiveText);
        Assert.True(Find<ComboBox>(d, "BehaviourMark").Visible);
        Assert.False(grade.Visible);
        subjects.Active = 2;
        Assert.Equal("Physics", subjects.ActiveText);

        mark.Text = "5";
        Find<Entry>(d, "Description").Text = "test";
        // Adding stores the mark with today's date in dd-MM-yyyy form.
        Find<Button>(d, "AddMarkBtn").Click();
        Assert.Equal(1, Count("marks", "student = @0 AND semester = 0 AND subject = @1 AND mark = @2 AND description = @3 AND date = @4", st, physics, "5", "test", DateTime.Today.ToString("dd-MM-yyyy")));
        // Selecting a mark turns the button into Save, so the next click updates that row instead
        // of adding one, after which the label returns to Add mark.
        Select(marks, 1, "5");
        Assert.Equal("Save", Find<Label>(d, "AddMarkBtnLbl").Text);
        mark.Text = "4+";
        Find<Button>(d, "AddMarkBtn").Click();
        Assert.Equal(1, Count("marks", "student = @0 AND mark = @1", st, "4+"));
        Assert.Equal("Add mark", Find<Label>(d, "AddMarkBtnLbl").Text);
        Select(marks, 1, "4+");
        Find<Button>(d, "RemoveMarkBtn").Click();
        Assert.Equal(0, Count("marks", "1"));
        mark.Text = "3";
        Find<Button>(d, "NewMarkBtn").Click();
        Assert.Equal("", mark.Text);

        grade.Active = 1;
        // Grade index 1 is the descriptive grade and switches the marks notebook to its text page.
        Assert.Equal(1, Find<Notebook>(d, "MarksNotebook").Page);
        // Index 2 cannot stay chosen: moving to it from 1 lands on 3, and moving to it from 3
        // lands on 1.
        grade.Active = 2;
        Assert.Equal(3, grade.Active);
        grade.Active = 2;
        Assert.Equal(1, grade.Active);
        // Index 6 is stored as code 4, and the grade is saved when the subject changes.
        grade.Active = 6;
        subjects.Active = 1;
        Assert.Equal(1, Count("semestermarks", "student = @0 AND semester = 0 AND subject = @1 AND mark = 4", st, physics));
        // The descriptive text for Art is saved, with code -4, when the selection moves on to
        // behaviour.
        grade.Active = 1;
        Find<TextView>(d, "DescriptiveMarkText").Buffer.Text = "draws well";
        subjects.Active = 0;
        Find<ComboBox>(d, "BehaviourMark").Active = 6;

        // The second term has no behaviour grade, so the combo shows index 0; going back to the
        // first term reloads 6, and Physics reloads index 6.
        Find<RadioButton>(d, "Semester2").Active = true;
        Assert.Equal(0, Find<ComboBox>(d, "BehaviourMark").Active);
        Find<RadioButton>(d, "Semester").Active = true;
        Assert.Equal(6, Find<ComboBox>(d, "BehaviourMark").Active);
        subjects.Active = 2;
        Assert.Equal(6, grade.Active);
        Action(d, "OK").Click();
      });
      Assert.Equal(1, Count("semestermarks", "student = @0 AND semester = 0 AND subject = @1 AND mark = -4 AND description = @2", st, art, "draws well"));
      // The behaviour grade is stored under subject 0.
      Assert.Equal(1, Count("semestermarks", "student = @0 AND semester = 0 AND subject = 0 AND mark = 6", st));
      Assert.Equal(1, Count("semestermarks", "student = @0 AND semester = 0 AND subject = @1 AND mark = 4", st, physics));
    }

    [Fact]
    public void ASubjectWithoutATermGradeGetsNoDescriptiveTextFromAnother()
    {
      int id = Class(year, 1, "a");
      int art = Subject(id, "Art"), physics = Subject(id, "Physics");
      int st = Student(id, "Ola", "Nowak", "02270803624");
      // The stored semester is one less than Tools.GetCurrentSemester(), the term the dialog opens
      // on, so the row is shown without changing the term.
      Exec("INSERT INTO semestermarks (semester, student, subject, mark, description) VALUES (@0, @1, @2, -4, @3);",
           Tools.GetCurrentSemester() - 1, st, art, "draws well");
      Open(id, st, d =>
      {
        Find<Notebook>(d, "MainNotebook").Page = 2;
        ComboBox subjects = Find<ComboBox>(d, "Subjects");
        TextView text = Find<TextView>(d, "DescriptiveMarkText");
        subjects.Active = 1;
        Assert.Equal("draws well", text.Buffer.Text);
        // The descriptive text must be cleared when moving to a subject that has none, otherwise
        // it would be saved under Physics.
        subjects.Active = 2;
        Assert.Equal("", text.Buffer.Text);
        Action(d, "OK").Click();
      });
      // Code -1 belongs to index 0, the empty choice.
      Assert.Equal(1, Count("semestermarks", "student = @0 AND subject = @1 AND mark = -1 AND description = ''", st, physics));
    }

    [Fact]
    public void AfterTheSubjectsListTheTermGradeStaysWithItsSubject()
    {
      int id = Class(year, 1, "a");
      int physics = Subject(id, "Physics"), polish = Subject(id, "Polish");
      int st = Student(id, "Ola", "Nowak", "02270803624");
      Open(id, st, d =>
      {
        Find<Notebook>(d, "MainNotebook").Page = 2;
        Find<ComboBox>(d, "Subjects").Active = 2;
        Find<ComboBox>(d, "SemesterMark").Active = 6;
        // Adding a subject while the dialog is open can change which subject sits at each combo
        // index.
        Subject(id, "Art");
        Answer<Dialog>("SubjectsListDialog", l => l.Respond(ResponseType.Ok));
        // After the subjects list is confirmed, the combo returns to behaviour; the grade picked
        // before must still be saved for Polish, and nothing for Physics.
        Find<Button>(d, "SubjectsListBtn").Click();
        Assert.Equal("Behaviour", Find<ComboBox>(d, "Subjects").ActiveText);
        Action(d, "OK").Click();
      });
      Assert.Equal(1, Count("semestermarks", "student = @0 AND subject = @1 AND mark = 4", st, polish));
      Assert.Equal(0, Count("semestermarks", "student = @0 AND subject = @1", st, physics));
    }

    [Fact]
    public void TermGradeComboIndexesAndStoredCodesMapBothWays()
    {
      int id = Class(year, 1, "a");
      int physics = Subject(id, "Physics");
      Subject(id, "Art");
      int st = Student(id, "Ola", "Nowak", "02270803624");
      // Pairs of combo index and stored code; indexes 2 and 9 are left out. For example, index 6
      // is stored as 4 and index 10 as -2.
      int[,] codes = { { 0, -1 }, { 1, -4 }, { 3, 1 }, { 4, 2 }, { 5, 3 }, { 6, 4 }, { 7, 5 }, { 8, 6 }, { 10, -2 }, { 11, -3 } };
      Open(id, st, d =>
      {
        Find<Notebook>(d, "MainNotebook").Page = 2;
        ComboBox subjects = Find<ComboBox>(d, "Subjects"), grade = Find<ComboBox>(d, "SemesterMark");
        for (int i = 0; i < codes.GetLength(0); i++)
        {
          // Leaving the subject saves the chosen grade, and coming back reloads it, which checks
          // the mapping both ways.
          subjects.Active = 2;
          grade.Active = codes[i, 0];
          subjects.Active = 1;
          Assert.Equal(codes[i, 1], Convert.ToInt32(Scalar("SELECT mark FROM semestermarks WHERE student = @0 AND subject = @1;", st, physics)));
          subjects.Active = 2;
          Assert.Equal(codes[i, 0], grade.Active);
        }
        // Cancel closes the dialog without the final OK save.
        d.Respond(ResponseType.Cancel);
      });
    }

    [Fact]
    public void AttendanceIsKeptPerMonthAndTheUnexcusedCountFollowsTheSetting()
    {
      int id = Class(year, 1, "a");
      int st = Student(id, "Ola", "Nowak", "02270803624");
      Open(id, st, d =>
      {
        Find<Notebook>(d, "MainNotebook").Page = 3;
        ComboBox month = Find<ComboBox>(d, "AttendanceMonth");
        SpinButton absence = Find<SpinButton>(d, "AttendanceAbsence"), lateness = Find<SpinButton>(d, "Lateness"), excused = Find<SpinButton>(d, "LeaveOfAbsence");
        CheckButton latenessCounts = Find<CheckButton>(d, "LatenessIsLOA");
        // Index 0 means no month, so the counts cannot be edited.
        month.Active = 0;
        Assert.False(absence.Sensitive);
        month.Active = 1;
        Assert.True(latenessCounts.Active);
        absence.Value = 6;
        lateness.Value = 2;
        excused.Value = 5;
        // 6 + 2 - 5 = 3 while lateness counts; after unchecking, 6 - 5 = 1.
        Assert.Equal("3", Find<Label>(d, "NotLeaveOfAbsence").Text);
        latenessCounts.Active = false;
        Assert.Equal("1", Find<Label>(d, "NotLeaveOfAbsence").Text);
        // Each month keeps its own values: index 5 starts at zero, and index 1 shows its 6 again.
        month.Active = 5;
        Assert.Equal(0, absence.Value);
        absence.Value = 4;
        month.Active = 1;
        Assert.Equal(6, absence.Value);
        month.Active = 7;
        absence.Value = 2;
        Action(d, "OK").Click();
      });
      // Indexes 1, 5 and 7 are stored as months 9, 1 and 3.
      Assert.Equal(1, Count("attendance", "student = @0 AND month = 9 AND absence = 6 AND lateness = 2 AND loabsence = 5", st));
      Assert.Equal(1, Count("attendance", "student = @0 AND month = 1 AND absence = 4", st));
      Assert.Equal(1, Count("attendance", "student = @0 AND month = 3 AND absence = 2", st));
      // Unchecking the box in the dialog is saved to the setting as well.
      Assert.False(Settings.GetBool("LatenessIsLOA"));
    }

    [Fact]
    public void RemarksAreAddedModifiedAndRemoved()
    {
      int id = Class(year, 1, "a");
      int st = Student(id, "Ola", "Nowak", "02270803624");
      Open(id, st, d =>
      {
        Find<Notebook>(d, "MainNotebook").Page = 4;
        TreeView remarks = Find<TreeView>(d, "RemarksList");
        Answer<Dialog>("RemarkDialog", r =>
        {
          Find<TextView>(r, "Remark").Buffer.Text = "Helps others";
          Find<RadioButton>(r, "RemarkGood").Active = true;
          Find<Button>(r, "OkBtn").Click();
        });
        Find<Button>(d, "RemarksAddBtn").Click();
        Assert.Equal(1, Count("remarks", "student = @0 AND positive = 1 AND text = @1", st, "Helps others"));

        // Activating the selected row opens the remark dialog filled with that remark, and its
        // changes are saved to the same row.
        Select(remarks, 1, "Helps others");
        Answer<Dialog>("RemarkDialog", r =>
        {
          Assert.Equal("Helps others", Find<TextView>(r, "Remark").Buffer.Text);
          Assert.True(Find<RadioButton>(r, "RemarkGood").Active);
          Find<TextView>(r, "Remark").Buffer.Text = "Late";
          Find<RadioButton>(r, "RemarkBad").Active = true;
          Find<Button>(r, "OkBtn").Click();
        });
        TreeIter iter;
        remarks.Selection.GetSelected(out iter);
        remarks.ActivateRow(remarks.Model.GetPath(iter), remarks.Columns[0]);
        Assert.Equal(1, Count("remarks", "student = @0 AND positive = 0 AND text = @1", st, "Late"));

        Select(remarks, 1, "Late");
        // Removal asks for confirmation, which is answered Yes.
        AnswerMessage(ResponseType.Yes);
        Find<Button>(d, "RemarksRemoveBtn").Click();
        Assert.Equal(0, Rows(remarks));
        Action(d, "OK").Click();
      });
      Assert.Equal(0, Count("remarks", "1"));
    }

    [Fact]
    public void TheSummaryCountsFollowARemovalAndStartAtZeroForANewStudent()
    {
      int id = Class(year, 1, "a");
      int st = Student(id, "Ola", "Nowak", "02270803624");
      Exec("INSERT INTO remarks (student, positive, text) VALUES (@0, 1, @1), (@0, 1, @2), (@0, 0, @3), (@0, 0, @4);", st, "a", "b", "c", "d");
      Open(id, st, d =>
      {
        Find<Notebook>(d, "MainNotebook").Page = 4;
        Select(Find<TreeView>(d, "RemarksList"), 1, "a");
        AnswerMessage(ResponseType.Yes);
        Find<Button>(d, "RemarksRemoveBtn").Click();
        // The summary page shows the counts after the removal: 1 positive and 2 negative of the
        // original 2 and 2.
        Find<Notebook>(d, "MainNotebook").Page = 0;
        Assert.Equal("1", Find<Label>(d, "PositiveRemarksCount").Text);
        Assert.Equal("2", Find<Label>(d, "NegativeRemarksCount").Text);
        d.Respond(ResponseType.Cancel);
      });
      ClassDialog cd = new ClassDialog(null, id);
      Answer<Dialog>("StudentDialog", d =>
      {
        Find<Entry>(d, "Name").Text = "Ewa";
        Find<Entry>(d, "Surname").Text = "Lis";
        Find<Entry>(d, "Pesel").Text = "90010112349";
        // A new student starts at 0 and 0, not with the counts of the student opened before.
        Find<Notebook>(d, "MainNotebook").Page = 0;
        Assert.Equal("0", Find<Label>(d, "PositiveRemarksCount").Text);
        Assert.Equal("0", Find<Label>(d, "NegativeRemarksCount").Text);
        Action(d, "OK").Click();
      });
      Call(cd, "on_AddStudentBtn_clicked");
    }

    [Fact]
    public void SummaryShowsAttendanceRemarksAndAveragesOfCountedSubjects()
    {
      int id = Class(year, 1, "a");
      // Art is created with an extra 0, and its grade of 6 is left out of the average below.
      int physics = Subject(id, "Physics"), chemistry = Subject(id, "Chemistry"), art = Subject(id, "Art", 0);
      int st = Student(id, "Ola", "Nowak", "02270803624");
      Exec("INSERT INTO semestermarks (semester, student, subject, mark, description) VALUES (0, @0, @1, 4, ''), " +
           "(0, @0, @2, 5, ''), (0, @0, @3, 6, ''), (1, @0, @1, 1, ''), (0, @0, 0, 6, '');" +
           "INSERT INTO attendance (student, month, absence, lateness, loabsence) VALUES (@0, 9, 6, 2, 5), (@0, 1, 1, 0, 0), (@0, 2, 3, 1, 0);" +
           "INSERT INTO remarks (student, positive, text) VALUES (@0, 1, @4), (@0, 1, @5), (@0, 0, @6);", st, physics, chemistry, art, "a", "b", "c");
      Open(id, st, d =>
      {
        Assert.Equal(0, Find<Notebook>(d, "MainNotebook").Page);
        Func<string, string> text = name => Find<Label>(d, name).Text;
        // January counts in the first term along with September: absence 6 + 1 = 7, lateness 2,
        // excused 5, unexcused 7 + 2 - 5 = 4.
        Assert.Equal(new[] { "7", "2", "5", "4" }, new[] { text("YearAbsence1"), text("YearLateness1"), text("YearLOA1"), text("YearNLOA1") });
        // February falls in the second term: 3 + 1 - 0 = 4 unexcused.
        Assert.Equal(new[] { "3", "1", "0", "4" }, new[] { text("YearAbsence2"), text("YearLateness2"), text("YearLOA2"), text("YearNLOA2") });
        // First-term average is (4 + 5) / 2 = 4.5 from Physics and Chemistry; Art and behaviour
        // are left out. It is parsed with the current culture because the label is formatted that
        // way.
        Assert.Equal(4.5m, decimal.Parse(text("AverageS1"), System.Globalization.CultureInfo.CurrentCulture));
        Assert.Equal("None", text("AverageS2"));
        Assert.Equal("2", text("PositiveRemarksCount"));
        Assert.Equal("1", text("NegativeRemarksCount"));
        // Each More button jumps to the notebook page holding the full data.
        Find<Button>(d, "MoreAttendance").Click();
        Assert.Equal(3, Find<Notebook>(d, "MainNotebook").Page);
        Find<Button>(d, "MoreAverage").Click();
        Assert.Equal(2, Find<Notebook>(d, "MainNotebook").Page);
        Find<Button>(d, "MoreRemarks").Click();
        Assert.Equal(4, Find<Notebook>(d, "MainNotebook").Page);
        d.Respond(ResponseType.Cancel);
      });
    }

    [Fact]
    public void PeselCheckDigitAndBirthDateAcrossTheCenturyCodes()
    {
      Assert.True(Tools.CheckPesel("02270803624"));
      Assert.False(Tools.CheckPesel("02270803625"));
      // Ten digits and a letter are both rejected.
      Assert.False(Tools.CheckPesel("0227080362"));
      Assert.False(Tools.CheckPesel("0227080362a"));
      // The month field carries the century, as in the PESEL standard: 01 gives the 1900s, 21 to
      // 32 the 2000s, 81 to 92 the 1800s, 41 to 52 the 2100s, 61 to 72 the 2200s. For example, 27
      // gives July 2002, and the date is written day-month-year with no leading zeros.
      Assert.Equal("15-1-1990", Tools.GetDateFromPesel("90011501236"));
      Assert.Equal("8-7-2002", Tools.GetDateFromPesel("02270803624"));
      Assert.Equal("23-1-1885", Tools.GetDateFromPesel("85812312341"));
      Assert.Equal("2-1-2105", Tools.GetDateFromPesel("05410209872"));
      Assert.Equal("31-12-2210", Tools.GetDateFromPesel("10723104567"));
      // Input that cannot be read as a PESEL gives an empty string.
      Assert.Equal("", Tools.GetDateFromPesel("9x"));
    }
  }
}
