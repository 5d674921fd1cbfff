/*
 * Tests the marks and reports dialogs opened from a class: marks queued per student and saved,
 * when Add and Save are enabled, classes without students, and HTML report cards written to a
 * chosen folder and opened in the browser. The report tests point Browser at a recording script
 * and answer the folder chooser with Choose.
 */
using System;
using System.IO;
using Gtk;
using Xunit;
using esofokles.Engine;
using esofokles.GUI;
using Settings = esofokles.Engine.Settings;

namespace esofokles.Tests
{
  public class MarksAndReportsTests : GuiTest
  {
    readonly int year = Tools.CurrentSchoolYear();

    [Fact]
    public void AddMarksGivesOneMarkToEachListedStudent()
    {
      int id = Class(year, 1, "a");
      Subject(id, "Art");
      int physics = Subject(id, "Physics");
      int ola = Student(id, "Ola", "Adamska"), jan = Student(id, "Jan", "Kos"), ewa = Student(id, "Ewa", "Lis");
      ClassDialog cd = new ClassDialog(null, id);
      Answer<Dialog>("AddingMarksDialog", d =>
      {
        ComboBox students = Find<ComboBox>(d, "Students");
        TreeView marks = Find<TreeView>(d, "Marks");
        Entry mark = Find<Entry>(d, "Mark");
        // Index 1 is Physics, the second subject added, as the stored subject id checked below
        // shows.
        Find<ComboBox>(d, "Subjects").Active = 1;
        Find<RadioButton>(d, "SecondSemester").Active = true;
        Find<Entry>(d, "Comment").Text = "test";
        // After each add the combo moves to the next student and drops the one given a mark, so
        // two adds leave one.
        Assert.Equal("Ola Adamska", students.ActiveText);
        mark.Text = "5";
        Find<Button>(d, "AddBtn").Click();
        Assert.Equal("Jan Kos", students.ActiveText);
        mark.Text = "4";
        Find<Button>(d, "AddBtn").Click();
        Assert.Equal(2, Rows(marks));
        Assert.Equal(1, students.Model.IterNChildren());
        // Column 1 of the marks list holds the student's name; removing that mark puts the student
        // back in the combo, though not first.
        Select(marks, 1, "Jan Kos");
        Find<Button>(d, "RemoveBtn").Click();
        Assert.Equal(2, students.Model.IterNChildren());
        students.Active = 0;
        Assert.Equal("Ewa Lis", students.ActiveText);
        mark.Text = "3";
        Find<Button>(d, "AddBtn").Click();

        // Saving moves to page 2; Add new marks returns to page 0 with an empty list and all three
        // students offered again.
        Action(d, "Save marks").Click();
        Assert.Equal(2, Find<Notebook>(d, "Tabs").Page);
        Assert.True(Find<Button>(d, "CloseBtn").Visible);
        Action(d, "Add new marks").Click();
        Assert.Equal(0, Find<Notebook>(d, "Tabs").Page);
        Assert.Equal(0, Rows(marks));
        Assert.Equal(3, students.Model.IterNChildren());
        Find<Button>(d, "CloseBtn").Click();
      });
      Call(cd, "on_AddMarksBtn_clicked");

      // SecondSemester is stored as semester 1, the comment as description, and the date as today
      // in dd-MM-yyyy.
      string where = "student = @0 AND mark = @1 AND semester = 1 AND subject = @2 AND description = @3 AND date = @4";
      Assert.Equal(1, Count("marks", where, ola, "5", physics, "test", DateTime.Today.ToString("dd-MM-yyyy")));
      Assert.Equal(1, Count("marks", where, ewa, "3", physics, "test", DateTime.Today.ToString("dd-MM-yyyy")));
      Assert.Equal(0, Count("marks", "student = @0", jan));
      // The comment is kept for autocompletion under MarksComment.
      Assert.Equal(1, Count("autocompletion", "type = @0 AND text = @1", (int)Field.MarksComment, "test"));
    }

    [Fact]
    public void AddStaysOffAfterEachAddUntilAMarkIsTyped()
    {
      int id = Class(year, 1, "a");
      Subject(id, "Art");
      Student(id, "Ola", "Adamska");
      Student(id, "Jan", "Kos");
      ClassDialog cd = new ClassDialog(null, id);
      Answer<Dialog>("AddingMarksDialog", d =>
      {
        Entry mark = Find<Entry>(d, "Mark");
        mark.Text = "5";
        Find<Button>(d, "AddBtn").Click();
        // After an add, AddBtn is insensitive and activating the mark entry adds nothing; typing a
        // mark enables it again.
        Assert.False(Find<Button>(d, "AddBtn").Sensitive);
        mark.Activate();
        Assert.Equal(1, Rows(Find<TreeView>(d, "Marks")));
        mark.Text = "4";
        Assert.True(Find<Button>(d, "AddBtn").Sensitive);
        Find<Button>(d, "CancelBtn").Click();
      });
      Call(cd, "on_AddMarksBtn_clicked");
    }

    [Fact]
    public void SaveNeedsASubjectAndStudentsWithTheSameNameGetAMarkEach()
    {
      int id = Class(year, 1, "a");
      int first = Student(id, "Jan", "Kos"), second = Student(id, "Jan", "Kos");
      ClassDialog cd = new ClassDialog(null, id);
      // Gives a mark to each student in turn, since each add moves the combo on.
      Action<Dialog> both = d =>
      {
        Find<Entry>(d, "Mark").Text = "5";
        Find<Button>(d, "AddBtn").Click();
        Find<Entry>(d, "Mark").Text = "3";
        Find<Button>(d, "AddBtn").Click();
      };
      Answer<Dialog>("AddingMarksDialog", d =>
      {
        both(d);
        // With no subject in the class, Save stays insensitive, even after a row is removed;
        // column 2 holds the mark.
        Assert.False(Action(d, "Save marks").Sensitive);
        Select(Find<TreeView>(d, "Marks"), 2, "3");
        Find<Button>(d, "RemoveBtn").Click();
        Assert.False(Action(d, "Save marks").Sensitive);
        Find<Button>(d, "CancelBtn").Click();
      });
      Call(cd, "on_AddMarksBtn_clicked");

      // A subject is added between the two runs, and the reopened dialog can then save.
      Subject(id, "Art");
      Answer<Dialog>("AddingMarksDialog", d =>
      {
        both(d);
        Action(d, "Save marks").Click();
        Find<Button>(d, "CloseBtn").Click();
      });
      Call(cd, "on_AddMarksBtn_clicked");
      // Students with the same name are not merged: each gets one mark.
      Assert.Equal(1, Count("marks", "student = @0", first));
      Assert.Equal(1, Count("marks", "student = @0", second));
    }

    [Fact]
    public void AClassWithNoStudentsSaysSoInMarksAndReports()
    {
      ClassDialog cd = new ClassDialog(null, Class(year, 1, "a"));
      Answer<Dialog>("AddingMarksDialog", d =>
      {
        // With no students, both dialogs open on page 1 with their main actions hidden.
        Assert.Equal(1, Find<Notebook>(d, "Tabs").Page);
        Assert.False(Find<Button>(d, "CancelBtn").Visible);
        Assert.False(Action(d, "Save marks").Visible);
        Find<Button>(d, "CloseBtn").Click();
      });
      Call(cd, "on_AddMarksBtn_clicked");
      Answer<Dialog>("ReportsDialog", d =>
      {
        Assert.Equal(1, Find<Notebook>(d, "Pages").Page);
        Assert.False(Action(d, "Make report").Visible);
        Find<Button>(d, "CloseBtn").Click();
      });
      Call(cd, "on_ReportsBtn_clicked");
    }

    /// <summary>
    /// Answers the file chooser in the folder, once it has gone there; a folder chooser is shown
    /// the parent and the folder is selected in it, as a user does before pressing Open.
    /// </summary>
    static void Choose(string dir)
    {
      Answer<FileChooserDialog>(null, fc =>
      {
        bool folder = fc.Action == FileChooserAction.SelectFolder;
        string shown = folder ? Path.GetDirectoryName(dir) : dir;
        fc.SetCurrentFolder(shown);
        // Waits up to 500 × 10 ms, flushing events, until the chooser reports the folder as set,
        // before selecting or accepting.
        for (int i = 0; i < 500 && fc.CurrentFolder != shown; i++)
        {
          Flush();
          System.Threading.Thread.Sleep(10);
        }
        if (folder)
          fc.SelectFilename(dir);
        fc.Respond(ResponseType.Accept);
      });
    }

    int ReportClass()
    {
      // Gives the first student marks in both semesters for Physics, Art and subject 0, semester
      // grades with descriptions, three attendance months and a remark of each kind; the second
      // student has none.
      int id = Class(year, 2, "b", "Jan Lis");
      int physics = Subject(id, "Physics"), art = Subject(id, "Art");
      int ola = Student(id, "Ola", "Nowak");
      Student(id, "Ewa", "Adamska");
      Exec("INSERT INTO marks (student, semester, subject, mark, date, description) VALUES (@0, 0, @1, @2, '', ''), " +
           "(@0, 0, @1, @3, '', ''), (@0, 1, @1, @4, '', ''), (@0, 0, 0, @5, '', ''), (@0, 0, @6, @10, '', '');" +
           "INSERT INTO semestermarks (semester, student, subject, mark, description) VALUES (0, @0, @1, 4, ''), " +
           "(0, @0, @6, -4, @7), (0, @0, 0, 6, ''), (1, @0, @6, -4, @11);" +
           "INSERT INTO attendance (student, month, absence, lateness, loabsence) VALUES (@0, 9, 6, 2, 5), (@0, 1, 1, 0, 0), (@0, 3, 9, 9, 9);" +
           "INSERT INTO remarks (student, positive, text) VALUES (@0, 1, @8), (@0, 0, @9);", ola, physics, "5", "4", "1", "+", art, "Draws <well>", "Helps", "Late", "3", "Paints");
      return id;
    }

    [Fact]
    public void ReportForOneStudentListsMarksGradesAttendanceAndRemarks()
    {
      Func<int, string[]> opened = Browser();
      string dir = Path.Combine(Home, "my cards");
      Directory.CreateDirectory(dir);
      ClassDialog cd = new ClassDialog(null, ReportClass());
      Answer<Dialog>("ReportsDialog", d =>
      {
        Find<ComboBox>(d, "Report").Active = 0;
        Find<RadioButton>(d, "ReportOneStudent").Active = true;
        // Report 0 gives the first-semester card; student index 1 is the one with marks, as the
        // file name below shows.
        Find<ComboBox>(d, "ReportStudent").Active = 1;
        Find<CheckButton>(d, "PrintAttend").Active = true;
        Find<CheckButton>(d, "PrintRemarks").Active = true;
        // The chooser answer is queued before Make report opens it.
        Choose(dir);
        Action(d, "Make report").Click();
        Assert.Equal(3, Find<Notebook>(d, "Pages").Page);
        Action(d, "Show report").Click();
        Find<Button>(d, "CloseBtn").Click();
      });
      Call(cd, "on_ReportsBtn_clicked");

      string file = Path.Combine(dir, "Ola_Nowak.html");
      Assert.Equal(new[] { file }, opened(1));
      string html = File.ReadAllText(file);
      Assert.Contains("<h1>Ola Nowak</h1>", html);
      Assert.Contains("Jan Lis", html);
      // Semester grade 4 shows as Good, and Art's description comes out HTML-escaped.
      Assert.Contains("<tr><td><b>Physics</b></td><td>5, 4</td><td>Good</td><td></td></tr>", html);
      Assert.Contains("<tr><td><b>Art</b></td><td>3</td><td></td><td>Draws &lt;well&gt;</td></tr>", html);
      // Subject 0 is reported as the Behaviour row.
      Assert.Contains("<tr><td><b>Behaviour</b></td><td>+</td><td>Wzorowe</td><td></td></tr>", html);
      // Months 9 and 1 are counted and month 3 is not: absences 6 + 1 = 7, latenesses 2 + 0 = 2,
      // leave 5 + 0 = 5, and unjustified 7 − 5 = 2.
      Assert.Contains("Absences: 7</li><li>Latenesses: 2</li><li>Leave of absences: 5</li><li>Unjustified hours: 2</li>", html);
      Assert.Contains("<li>Helps</li>", html);
      Assert.Contains("<h2>Negative remarks</h2><ul>\n<li>Late</li>", html);
      // The chosen folder, whose name has a space, is remembered for the next report.
      Assert.Equal(dir, Settings.Get("ReportsFileDirectory"));
    }

    [Fact]
    public void ReportForTheClassWritesACardPerStudentAndAnIndex()
    {
      Func<int, string[]> opened = Browser();
      string dir = Path.Combine(Home, "cards");
      Directory.CreateDirectory(dir);
      ClassDialog cd = new ClassDialog(null, ReportClass());
      Answer<Dialog>("ReportsDialog", d =>
      {
        // Report 1 gives the second semester: Physics shows the mark 1 and Art the grade
        // description Paints.
        Find<ComboBox>(d, "Report").Active = 1;
        Find<RadioButton>(d, "ReportWholeClass").Active = true;
        // Choosing the whole class disables the student choice.
        Assert.False(Find<ComboBox>(d, "ReportStudent").Sensitive);
        Find<CheckButton>(d, "PrintAttend").Active = false;
        Find<CheckButton>(d, "PrintRemarks").Active = false;
        Choose(dir);
        Action(d, "Make report").Click();
        Action(d, "Show report").Click();
        Action(d, "New report").Click();
        Assert.Equal(0, Find<Notebook>(d, "Pages").Page);
        Find<Button>(d, "CloseBtn").Click();
      });
      Call(cd, "on_ReportsBtn_clicked");

      string index = Path.Combine(dir, "index.html");
      Assert.Equal(new[] { index }, opened(1));
      // The browser opens the index, which links one numbered card per student in listed order.
      Assert.Contains("<a href=\"Ewa_Adamska.1.html\">Ewa Adamska</a><br/>\n<a href=\"Ola_Nowak.2.html\">Ola Nowak</a>", File.ReadAllText(index));
      string html = File.ReadAllText(Path.Combine(dir, "Ola_Nowak.2.html"));
      Assert.Contains("<tr><td><b>Physics</b></td><td>1</td><td></td></tr><tr><td><b>Art</b></td><td></td><td>Paints</td></tr>", html);
      // With attendance and remarks off, neither section is written.
      Assert.DoesNotContain("Absences", html);
      Assert.DoesNotContain("Helps", html);
      Assert.True(File.Exists(Path.Combine(dir, "Ewa_Adamska.1.html")));
    }
  }
}
