/*
 * Tests adding, opening, removing and importing classes through the main window's handlers after a
 * real login, plus the autocompletion store. Each test queues the answer for the dialog that a
 * handler will run modally, calls the handler by reflection, then reads the resulting rows.
 */
using System;
using Gtk;
using Xunit;
using esofokles.Engine;
using esofokles.GUI;

namespace esofokles.Tests
{
  public class ClassTests : GuiTest
  {
    readonly int year = Tools.CurrentSchoolYear();

    [Fact]
    public void AddClassKeepsTheYearsOneApartAndOkNeedsAToken()
    {
      MainWindow mw = LoggedIn();
      Answer<Dialog>("ClassDialog", d =>
      {
        Button ok = Action(d, "OK");
        // OK stays insensitive until a token is typed.
        Assert.False(ok.Sensitive);
        Assert.Equal(year, Find<SpinButton>(d, "SchoolYear").Value);
        Find<SpinButton>(d, "ClassNumber").Value = 3;
        Find<Entry>(d, "Token").Text = "c";
        Assert.True(ok.Sensitive);
        // The two year spins are kept one apart: setting the second to year + 5 moves the first to
        // year + 4, which is the year stored.
        Find<SpinButton>(d, "SchoolYear2").Value = year + 5;
        Assert.Equal(year + 4, Find<SpinButton>(d, "SchoolYear").Value);
        Find<Entry>(d, "Description").Text = "Maria Wrona";
        ok.Click();
      });
      Call(mw, "on_AddClass_clicked");

      Assert.Equal(1, Count("classes", "year = @0 AND number = 3 AND token = @1 AND description = @2", year + 4, "c", "Maria Wrona"));
      // The description is also kept for autocompletion under ClassesDescription.
      Assert.Equal(1, Count("autocompletion", "type = @0 AND text = @1", (int)Field.ClassesDescription, "Maria Wrona"));
    }

    [Fact]
    public void AddingAStudentToANewClassSavesTheClassFirstAndOkThenUpdatesIt()
    {
      MainWindow mw = LoggedIn();
      Answer<Dialog>("ClassDialog", d =>
      {
        Find<Entry>(d, "Token").Text = "d";
        Answer<Dialog>("StudentDialog", s =>
        {
          Find<Entry>(s, "Name").Text = "Ola";
          Find<Entry>(s, "Surname").Text = "Nowak";
          Find<Entry>(s, "Pesel").Text = "02270803624";
          Action(s, "OK").Click();
        });
        // Adding a student to an unsaved class saves the class first, and Cancel is hidden once
        // that row exists.
        Find<Button>(d, "AddStudentBtn").Click();
        Assert.False(Find<Button>(d, "CancelBtn").Visible);
        Assert.Equal(1, Rows(Find<TreeView>(d, "StudentsList")));
        Find<Entry>(d, "Description").Text = "Ewa Lis";
        // OK then updates the saved row rather than inserting a second, so one class holds both
        // the description and the student.
        Action(d, "OK").Click();
      });
      Call(mw, "on_AddClass_clicked");

      Assert.Equal(1, Count("classes", "1"));
      int id = Convert.ToInt32(Scalar("SELECT id FROM classes WHERE token = @0 AND description = @1;", "d", "Ewa Lis"));
      Assert.Equal(1, Count("students", "class = @0 AND pesel = @1", id, "02270803624"));
    }

    [Fact]
    public void AutocompletionKeepsEachTextOnce()
    {
      Entry entry = new Entry();
      Autocompletion.Assign(entry, Field.ClassesDescription);
      entry.Text = "Maria Wrona";
      // Adding the same text twice leaves one row and one completion entry.
      Autocompletion.AddText(entry, Field.ClassesDescription);
      Autocompletion.AddText(entry, Field.ClassesDescription);
      Assert.Equal(1, Count("autocompletion", "type = @0 AND text = @1", (int)Field.ClassesDescription, "Maria Wrona"));
      Assert.Equal(1, entry.Completion.Model.IterNChildren());

      // Init reloads the store, and a newly assigned entry gets the saved text.
      Autocompletion.Init();
      Entry next = new Entry();
      Autocompletion.Assign(next, Field.ClassesDescription);
      Assert.Equal(1, next.Completion.Model.IterNChildren());
    }

    [Fact]
    public void AClassWithTheSameNumberTokenAndYearIsRefused()
    {
      Class(year, 3, "c");
      MainWindow mw = LoggedIn();
      string message = null;
      Answer<Dialog>("ClassDialog", d =>
      {
        Find<SpinButton>(d, "ClassNumber").Value = 3;
        Find<Entry>(d, "Token").Text = "c";
        // The refusal is a message box answered with Close; the class dialog stays visible, and
        // Cancel then ends it without inserting.
        Func<string> error = AnswerMessage(ResponseType.Close);
        Action(d, "OK").Click();
        message = error();
        Assert.True(d.Visible);
        d.Respond(ResponseType.Cancel);
      });
      Call(mw, "on_AddClass_clicked");

      Assert.Contains("Class with the same name already exists", message);
      Assert.Equal(1, Count("classes", "1"));
    }

    [Fact]
    public void OpenClassListsItsStudentsAndSavesTheChanges()
    {
      int id = Class(year, 1, "a", "Jan Kowalski");
      Student(id, "Ola", "Nowak");
      MainWindow mw = LoggedIn();
      // Column 4 of ClassesList holds the class id, matched by Equals as a boxed int.
      Select(Get<TreeView>(mw, "ClassesList"), 4, id);
      Answer<Dialog>("ClassDialog", d =>
      {
        TreeView students = Find<TreeView>(d, "StudentsList");
        Assert.Equal(1, Rows(students));
        // Column 1 of the students list holds the surname.
        Select(students, 1, "Nowak");
        Assert.Equal("Jan Kowalski", Find<Entry>(d, "Description").Text);
        Find<Entry>(d, "Description").Text = "Ewa Lis";
        Find<Entry>(d, "Token").Text = "b";
        Action(d, "OK").Click();
      });
      Call(mw, "on_OpenClass_clicked");

      // Token and description change while number and year stay as they were.
      Assert.Equal(1, Count("classes", "id = @0 AND token = @1 AND description = @2 AND number = 1 AND year = @3", id, "b", "Ewa Lis", year));
    }

    [Fact]
    public void RemoveClassRemovesItsStudentsAndEverythingKeyedToThem()
    {
      int id = Class(year, 1, "a", "Jan Kowalski");
      int other = Class(year, 1, "b");
      int[] students = { Student(id, "Ola", "Nowak"), Student(other, "Piotr", "Lis") };
      // Both students get one row in each keyed table; subject 0 is used since no subject rows are
      // needed.
      foreach (int s in students)
        Exec("INSERT INTO attendance (student, month, absence, lateness, loabsence) VALUES (@0, 9, 2, 0, 1);" +
             "INSERT INTO marks (student, semester, subject, mark, date, description) VALUES (@0, 0, 0, @1, '', '');" +
             "INSERT INTO remarks (student, positive, text) VALUES (@0, 1, @2);" +
             "INSERT INTO semestermarks (semester, student, subject, mark, description) VALUES (0, @0, 0, 5, '');", s, "5", "ok");
      MainWindow mw = LoggedIn();
      Select(Get<TreeView>(mw, "ClassesList"), 4, id);
      Func<string> question = AnswerMessage(ResponseType.Yes);
      Call(mw, "on_RemoveClass_clicked");

      // The confirmation names the class by its description.
      Assert.Contains("Jan Kowalski", question());
      Assert.Equal(0, Count("classes", "id = @0", id));
      foreach (string table in new[] { "attendance", "marks", "remarks", "semestermarks" })
      {
        Assert.Equal(0, Count(table, "student = @0", students[0]));
        Assert.Equal(1, Count(table, "student = @0", students[1]));
      }
      Assert.Equal(0, Count("students", "id = @0", students[0]));
      // Only the untouched class remains listed.
      Assert.Equal(1, Rows(Get<TreeView>(mw, "ClassesList")));
    }

    [Fact]
    public void ImportCopiesChosenClassesIntoTheCurrentYearOnce()
    {
      int first = Class(year - 1, 1, "a", "Jan Kowalski");
      Subject(first, "Biology", 0);
      Student(first, "Ola", "Nowak", "02270803628");
      Class(year - 1, 2, "b");
      Class(year, 3, "b");
      MainWindow mw = LoggedIn();
      Answer<Dialog>("ImportClassesDialog", d =>
      {
        TreeView previous = Find<TreeView>(d, "PreviousSchoolYear");
        // Two classes exist in the previous year, but only one is offered.
        Assert.Equal(1, Rows(previous));
        Select(previous, 0, "1 a");
        Find<Button>(d, "RightBtn").Click();
        // RightBtn moves the selected class into the current-year list.
        Assert.Equal(1, Rows(Find<TreeView>(d, "CurrentSchoolYear")));
        Action(d, "Import classes").Click();
        Assert.Equal(2, Find<Notebook>(d, "Tabs").Page);
        Action(d, "Finish").Click();
      });
      Call(mw, "on_ImportClassesBtn_clicked");

      // The copy goes one number up, to 2, in the current year and keeps token and description;
      // subjects with their average flag and students are copied, and the original keeps its
      // student.
      int copy = Convert.ToInt32(Scalar("SELECT id FROM classes WHERE year = @0 AND number = 2 AND token = @1 AND description = @2;", year, "a", "Jan Kowalski"));
      Assert.Equal(1, Count("subjects", "class = @0 AND subject = @1 AND average = 0", copy, "Biology"));
      Assert.Equal(1, Count("students", "class = @0 AND surname = @1 AND pesel = @2", copy, "Nowak", "02270803628"));
      Assert.Equal(1, Count("students", "class = @0", first));

      Answer<Dialog>("ImportClassesDialog", d =>
      {
        // A second run opens on page 3 and is cancelled; four classes means the three seeded plus
        // the one copy.
        Assert.Equal(3, Find<Notebook>(d, "Tabs").Page);
        d.Respond(ResponseType.Cancel);
      });
      Call(mw, "on_ImportClassesBtn_clicked");
      Assert.Equal(4, Count("classes", "1"));
    }
  }
}
