/*
 * Tests logging in, the current-year filter on the classes list, and what the settings file keeps
 * across logout, exit and a fresh Settings.Open that acts as a restart.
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
  public class MainWindowTests : GuiTest
  {
    [Fact]
    public void WrongPasswordShowsTheErrorAndStaysOnTheLoginPage()
    {
      MainWindow mw = LoginPage("wrong");
      // The failed login raises a message box, so its answer is queued before the login handler
      // runs.
      Func<string> message = AnswerMessage(ResponseType.Close);
      Call(mw, "on_LoginBtn_clicked");
      Assert.Contains("Could not connect to the database", message());
      Assert.Equal(0, Get<Notebook>(mw, "MainNotebook").Page);
      Assert.False(Get<VBox>(mw, "UserBox").Visible);
    }

    [Fact]
    public void LoginListsTheCurrentYearInBoldAndTheFilterShowsEveryYear()
    {
      int year = Tools.CurrentSchoolYear();
      // One class in the current year and one a year earlier; with the filter on at login, only
      // the first is listed.
      Insert("INSERT INTO classes (year, number, token, description) VALUES (@0, 2, @1, @2);", year, "a", "Anna Nowak");
      Insert("INSERT INTO classes (year, number, token, description) VALUES (@0, 1, @1, @2);", year - 1, "a", "Anna Nowak");
      MainWindow mw = LoginPage("school");
      Call(mw, "on_LoginBtn_clicked");

      Assert.Equal(1, Get<Notebook>(mw, "MainNotebook").Page);
      Assert.Equal("teacher", Get<Label>(mw, "UserName").Text);
      // A successful login clears the password field.
      Assert.Equal("", Get<Entry>(mw, "DBPassword").Text);
      TreeView list = Get<TreeView>(mw, "ClassesList");
      Assert.Equal(1, Rows(list));
      TreeIter iter;
      list.Model.GetIterFirst(out iter);
      // Column 0 holds the school year as bold markup, and column 1 holds the class number.
      Assert.Equal("<b>" + Tools.SchoolYear(year) + "</b>", list.Model.GetValue(iter, 0));
      Assert.Equal(2, list.Model.GetValue(iter, 1));

      Get<CheckButton>(mw, "ShowOnlyCurrentSchoolYear").Active = false;
      Assert.Equal(2, Rows(list));
      Get<CheckButton>(mw, "ShowOnlyCurrentSchoolYear").Active = true;
      Assert.Equal(1, Rows(list));
    }

    [Fact]
    public void TheListFollowsTheRememberedFilterAfterLoggingInAgainAndAfterARestart()
    {
      Class(Tools.CurrentSchoolYear(), 2, "a");
      Class(Tools.CurrentSchoolYear() - 1, 1, "a");
      MainWindow mw = LoggedIn();
      // Turning the filter off is remembered across logout and login.
      Get<CheckButton>(mw, "ShowOnlyCurrentSchoolYear").Active = false;
      Call(mw, "on_LogoutBtn_clicked");
      Get<Entry>(mw, "DBPassword").Text = "school";
      Call(mw, "on_LoginBtn_clicked");
      Assert.False(Get<CheckButton>(mw, "ShowOnlyCurrentSchoolYear").Active);
      Assert.Equal(2, Rows(Get<TreeView>(mw, "ClassesList")));

      // Exit writes the settings; Settings.Open rereads the file, so the next window behaves as it
      // would after a restart.
      Call(mw, "on_exit_activate");
      Settings.Open();
      MainWindow next = LoggedIn();
      Assert.False(Get<CheckButton>(next, "ShowOnlyCurrentSchoolYear").Active);
      Assert.Equal(2, Rows(Get<TreeView>(next, "ClassesList")));
    }

    [Fact]
    public void LogoutAndExitKeepTheFieldsAndTheFilterButNotThePassword()
    {
      MainWindow mw = LoginPage("school");
      // The port typed before login is saved too.
      Get<Entry>(mw, "DBPort").Text = "3306";
      Call(mw, "on_LoginBtn_clicked");
      Get<CheckButton>(mw, "ShowOnlyCurrentSchoolYear").Active = false;
      Call(mw, "on_LogoutBtn_clicked");
      Assert.Equal(0, Get<Notebook>(mw, "MainNotebook").Page);
      Call(mw, "on_exit_activate");

      // The settings file keeps each field as an option element, but not the password.
      string saved = File.ReadAllText(FilesPaths.SettingsFile());
      Assert.Contains("<option key=\"DBName\">" + TestDB + "</option>", saved);
      Assert.Contains("<option key=\"DBUser\">teacher</option>", saved);
      Assert.Contains("<option key=\"DBServer\">localhost</option>", saved);
      Assert.Contains("<option key=\"DBPort\">3306</option>", saved);
      Assert.Contains("<option key=\"ShowOnlyCurrentSchoolYear\">False</option>", saved);
      Assert.DoesNotContain("school", saved);

      // The next start fills the fields from the settings file and leaves the password empty.
      Settings.Open();
      // A fresh window fills its fields from the reread settings.
      MainWindow next = new MainWindow();
      Assert.Equal(TestDB, Get<Entry>(next, "DBName").Text);
      Assert.Equal("", Get<Entry>(next, "DBPassword").Text);
    }
  }
}
