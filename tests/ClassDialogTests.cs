/*
 * Drives ClassDialog's handlers against the test database: the subjects list, removing a student,
 * and moving students to a parallel class, to another class number, or with no target. Each test
 * seeds rows through the base class's SQL helpers and queues answers for the nested dialogs before
 * calling a handler, since the handler runs each dialog modally and only the queued timeouts end
 * it. Results are checked as row counts per table.
 */
using System;
using Gtk;
using Xunit;
using esofokles.Engine;
using esofokles.GUI;

namespace esofokles.Tests
{
  /// <summary>The jobs that start in an open class: subjects list, removing and moving students.</summary>
  public class ClassDialogTests : GuiTest
  {
    /// <summary>
    /// Classes are made at this year or at offsets from it, so the tests hold on any date.
    /// </summary>
    readonly int year = Tools.CurrentSchoolYear();

    /// <summary>
    /// Gives the student one row in each of marks, semestermarks, remarks and attendance, so a
    /// later count of 0 or 1 per table shows whether those rows were dropped, kept or moved.
    /// </summary>
    void Marks(int student, int subject)
    {
      Exec("INSERT INTO marks (student, semester, subject, mark, date, description) VALUES (@0, 0, @1, @2, '', '');" +
           "INSERT INTO semestermarks (semester, student, subject, mark, description) VALUES (0, @0, @1, 4, '');" +
           "INSERT INTO remarks (student, positive, text) VALUES (@0, 0, @3);" +
           "INSERT INTO attendance (student, month, absence, lateness, loabsence) VALUES (@0, 10, 3, 1, 0);", student, subject, "4", "late");
    }

    static void Subject(Dialog d, string name, string teacher, bool average)
    {
      Find<Entry>(d, "Subject").Text = name;
      Find<Entry>(d, "Teacher").Text = teacher;
      Find<CheckButton>(d, "Average").Active = average;
    }

    [Fact]
    public void SubjectsListAddsModifiesAndRemovesSubjects()
    {
      int id = Class(year, 1, "a");
      int student = Student(id, "Ola", "Nowak");
      ClassDialog cd = new ClassDialog(null, id);
      string duplicate = null;
      // Queued before the Call at the end: this callback runs inside the modal subjects list, does
      // the whole session and ends it with Ok; nested answers are likewise queued before the click
      // that opens their dialog.
      Answer<Dialog>("SubjectsListDialog", d =>
      {
        TreeView list = Find<TreeView>(d, "SubjectsList");
        Answer<Dialog>("ModifyingSubjectDialog", m =>
        {
          Assert.Equal("Adding a new subject", m.Title);
          Subject(m, "Physics", "Jan Lis", false);
          Action(m, "OK").Click();
        });
        Find<Button>(d, "AddBtn").Click();
        Assert.Equal(1, Rows(list));

        Answer<Dialog>("ModifyingSubjectDialog", m =>
        {
          Subject(m, "Physics", "", true);
          // The refused add raises a message box; its answer is queued first and its text is read
          // once the click returns.
          Func<string> error = AnswerMessage(ResponseType.Ok);
          Action(m, "OK").Click();
          duplicate = error();
          m.Respond(ResponseType.Cancel);
        });
        Find<Button>(d, "AddBtn").Click();

        Select(list, 0, "Physics");
        Answer<Dialog>("ModifyingSubjectDialog", m =>
        {
          // The dialog shows the values saved by the first add, not those typed in the refused
          // one.
          Assert.Equal("Jan Lis", Find<Entry>(m, "Teacher").Text);
          Assert.False(Find<CheckButton>(m, "Average").Active);
          Subject(m, "Chemistry", "Anna Lis", true);
          Action(m, "OK").Click();
        });
        Find<Button>(d, "ModifyBtn").Click();
        int subject = Convert.ToInt32(Scalar("SELECT id FROM subjects WHERE class = @0;", id));
        Assert.Equal(1, Count("subjects", "id = @0 AND subject = @1 AND teacher = @2 AND average = 1", subject, "Chemistry", "Anna Lis"));

        Marks(student, subject);
        Select(list, 0, "Chemistry");
        AnswerMessage(ResponseType.Yes);
        Find<Button>(d, "RemoveBtn").Click();
        Assert.Equal(0, Rows(list));
        Assert.Equal(0, Count("marks", "subject = @0", subject));
        Assert.Equal(0, Count("semestermarks", "subject = @0", subject));
        d.Respond(ResponseType.Ok);
      });
      Call(cd, "on_SubjectsListBtn_clicked");

      Assert.Contains("The same subject already exists", duplicate);
      Assert.Equal(0, Count("subjects", "1"));
      // The teacher typed when modifying is kept for autocompletion under SubjectsTeacher.
      Assert.Equal(1, Count("autocompletion", "type = @0 AND text = @1", (int)Field.SubjectsTeacher, "Anna Lis"));
    }

    [Fact]
    public void RemoveStudentRemovesEveryRowKeyedToTheStudent()
    {
      int id = Class(year, 1, "a");
      int gone = Student(id, "Ola", "Nowak"), kept = Student(id, "Piotr", "Lis");
      Marks(gone, 0);
      Marks(kept, 0);
      ClassDialog cd = new ClassDialog(null, id);
      // Column 2 holds the student id; Select compares with Equals, so the boxed int must match
      // the column's type.
      Select(Get<TreeView>(cd, "StudentsList"), 2, gone);
      Func<string> question = AnswerMessage(ResponseType.Yes);
      // The confirmation is answered Yes, and its text must name the student.
      Call(cd, "on_RemoveStudentBtn_clicked");

      Assert.Contains("Ola Nowak", question());
      Assert.Equal(1, Rows(Get<TreeView>(cd, "StudentsList")));
      // Marks gave each student one row per table, so 0 and 1 show that the other student's rows
      // are untouched.
      foreach (string table in new[] { "attendance", "marks", "remarks", "semestermarks" })
      {
        Assert.Equal(0, Count(table, "student = @0", gone));
        Assert.Equal(1, Count(table, "student = @0", kept));
      }
      Assert.Equal(0, Count("students", "id = @0", gone));
    }

    void Move(ClassDialog cd, int student, Action<Dialog> answer)
    {
      Select(Get<TreeView>(cd, "StudentsList"), 2, student);
      Answer("MoveStudentDialog", answer);
      Call(cd, "on_MoveStudentBtn_clicked");
    }

    [Fact]
    public void MoveToAParallelClassTakesMarksToTheSameNamedSubjectsOrDropsThem()
    {
      // a and b share year and number, so b is the parallel class the combo starts on; c has
      // number 1 in the previous year.
      int a = Class(year, 1, "a"), b = Class(year, 1, "b");
      Class(year - 1, 1, "c");
      // b's subject differs only in letter case, and Art has no counterpart in b.
      int physicsA = Subject(a, "Physics"), physicsB = Subject(b, "PHYSICS"), art = Subject(a, "Art");
      int withMarks = Student(a, "Ola", "Nowak"), without = Student(a, "Piotr", "Lis");
      Marks(withMarks, physicsA);
      Marks(withMarks, art);
      Marks(without, physicsA);
      ClassDialog cd = new ClassDialog(null, a);

      Move(cd, withMarks, d =>
      {
        Assert.Equal(0, Find<Notebook>(d, "Pages").Page);
        Assert.Equal("1 b", Find<ComboBox>(d, "ClassesList").ActiveText);
        Find<CheckButton>(d, "ImportMarks").Active = true;
        Find<CheckButton>(d, "ImportRemarks").Active = true;
        Find<Button>(d, "MoveBtn").Click();
      });
      Assert.Equal(1, Count("students", "id = @0 AND class = @1", withMarks, b));
      // Physics marks go to b's same-named subject despite the case, while Art marks are dropped.
      Assert.Equal(1, Count("marks", "student = @0 AND subject = @1", withMarks, physicsB));
      Assert.Equal(1, Count("semestermarks", "student = @0 AND subject = @1", withMarks, physicsB));
      Assert.Equal(0, Count("marks", "student = @0 AND subject = @1", withMarks, art));
      // Marks ran twice for this student, so both remarks survive with ImportRemarks on;
      // attendance is not taken along.
      Assert.Equal(2, Count("remarks", "student = @0", withMarks));
      Assert.Equal(0, Count("attendance", "student = @0", withMarks));

      // With both imports off, every row keyed to the student is dropped while the student row
      // moves.
      Move(cd, without, d =>
      {
        Find<CheckButton>(d, "ImportMarks").Active = false;
        Find<CheckButton>(d, "ImportRemarks").Active = false;
        Find<Button>(d, "MoveBtn").Click();
      });
      Assert.Equal(1, Count("students", "id = @0 AND class = @1", without, b));
      foreach (string table in new[] { "marks", "semestermarks", "remarks", "attendance" })
        Assert.Equal(0, Count(table, "student = @0", without));
      Assert.Equal(0, Rows(Get<TreeView>(cd, "StudentsList")));
    }

    [Fact]
    public void MoveToAClassWithAnotherNumberOrNowhere()
    {
      int a = Class(year, 1, "a", "Jan Lis"), second = Class(year, 2, "a");
      int student = Student(a, "Ola", "Nowak", "02270803628");
      Marks(student, Subject(a, "Physics"));
      ClassDialog cd = new ClassDialog(null, a);
      Move(cd, student, d =>
      {
        // With no parallel class the parallel frame is disabled and moving to another class is
        // preselected.
        Assert.False(Find<Frame>(d, "MoveClassFrame").Sensitive);
        Assert.True(Find<RadioButton>(d, "MoveOtherClass").Active);
        Assert.Equal("2 a", Find<ComboBox>(d, "OtherClassesList").ActiveText);
        Find<Button>(d, "MoveBtn").Click();
      });
      // This move replaces the student row with a new one in 2 a that keeps name, surname and
      // pesel, so the id changes and the four tables follow the new id.
      Assert.Equal(0, Count("students", "id = @0", student));
      Assert.Equal(1, Count("students", "class = @0 AND name = @1 AND surname = @2 AND pesel = @3", second, "Ola", "Nowak", "02270803628"));
      int moved = Convert.ToInt32(Scalar("SELECT id FROM students WHERE class = @0;", second));
      foreach (string table in new[] { "marks", "semestermarks", "remarks", "attendance" })
        Assert.Equal(1, Count(table, "student = @0", moved));

      // Nothing else exists in this year: the dialog opens on page 1 with MoveBtn hidden, and
      // Cancel leaves the student in place.
      int alone = Class(year - 3, 1, "a");
      int other = Student(alone, "Piotr", "Lis");
      ClassDialog lonely = new ClassDialog(null, alone);
      Move(lonely, other, d =>
      {
        Assert.Equal(1, Find<Notebook>(d, "Pages").Page);
        Assert.False(Find<Button>(d, "MoveBtn").Visible);
        d.Respond(ResponseType.Cancel);
      });
      Assert.Equal(1, Count("students", "id = @0 AND class = @1", other, alone));
    }
  }
}
