/*
 * Main window: a notebook whose page 0 is the login form and page 1 the class list. Login saves
 * the connection fields to Settings and passes them to DB.Create; if DB.Connect returns true, it
 * switches to page 1, where on_MainNotebook_switch_page loads the classes. The class list model
 * keeps each class id in a hidden column, which Open and Remove read from the selected row. Add
 * and Open run ClassDialog and write its fields back as INSERT or UPDATE statements. Remove
 * deletes a class together with its students' rows. The "only current school year" filter is saved
 * on exit and logout and restored after login.
 */
using System;
using System.Collections;
using System.Data;
using Gtk;
using Glade;
using Mono.Unix;
using esofokles.Widgets;
using esofokles.Engine;
using Settings = esofokles.Engine.Settings;

namespace esofokles.GUI
{

  public class MainWindow
  {

    private Glade.XML gui;
    private Gtk.Window window;
    [Widget] private Notebook MainNotebook;
    [Widget] private Label UserName;
    [Widget] private Gtk.Entry DBServer;
    [Widget] private Gtk.Entry DBName;
    [Widget] private Gtk.Entry DBPort;
    [Widget] private Gtk.Entry DBUser;
    [Widget] private Gtk.Entry DBPassword;
    [Widget] private Button LoginBtn;
    [Widget] private Button RemoveClass;
    [Widget] private Button OpenClass;
    [Widget] private TreeView ClassesList;
    [Widget] private VBox UserBox;
    [Widget] private CheckButton ShowOnlyCurrentSchoolYear;
    [Widget] private ImageMenuItem support;

    public MainWindow()
    {

      gui = Glade.XML.FromAssembly("gui.glade", "MainWindow", null);
      gui.Autoconnect(this);
      window = (Gtk.Window)gui.GetWidget("MainWindow");
      // With tabs hidden, pages change only from code: login sets page 1, logout sets page 0.
      MainNotebook.ShowTabs = false;

      Icons.AssignWindow(window);
      Icons.AssignImage(Icons.ADD_CLASS_BUTTON, "AddClassBtnImg", gui);
      Icons.AssignImage(Icons.REMOVE_CLASS_BUTTON, "RemoveClassBtnImg", gui);
      Icons.AssignImage(Icons.OPEN_CLASS_BUTTON, "OpenClassBtnImg", gui);
      Icons.AssignImage(Icons.LOGIN_BUTTON, "LoginBtnImg", gui);
      Icons.AssignImage(Icons.LOGOUT_BUTTON, "LogoutBtnImg", gui);
      Icons.AssignImage(Icons.IMPORT_CLASSES_BUTTON, "ImportClassesBtnImg", gui);
      // The three link menu items all get the same link icon.
      Icons.AssignMenuItem(Icons.LINK_MENU, "esofokles_online", gui);
      Icons.AssignMenuItem(Icons.LINK_MENU, "melrozo_online", gui);
      Icons.AssignMenuItem(Icons.LINK_MENU, "support", gui);

      Colors.Modify(Colors.HEAD, "UserViewport", gui);

      ClassesList.Selection.Changed += new EventHandler(on_ClassesList_selection_changed);


      // Server, name, port and user are restored from Settings, but never the password, which is
      // not written to Settings here; when server, name and user are all present, focus starts on
      // the password field.
      DBServer.Text = Settings.Get("DBServer");
      DBName.Text = Settings.Get("DBName");
      DBPort.Text = Settings.Get("DBPort");
      DBUser.Text = Settings.Get("DBUser");

      if (DBServer.Text != "" && DBName.Text != "" && DBUser.Text != "")
        window.Focus = DBPassword;

      // The model and columns are built once here; rows are filled later by ClassesListReload.
      ClassesListCreate();

      MessageBox msg = new MessageBox(MessageBox.MsgType.info, false, Catalog.GetString("If you want to import classes from previous school year click on <u>Import</u> button."));
      msg.AddToBox("vbox11", gui);
    }

    /// <summary>
    /// Closing the window takes the same path as the Exit menu item.
    /// </summary>
    protected void on_MainWindow_delete_event(object o, DeleteEventArgs args)
    {
      on_exit_activate(null, null);
    }

    protected void on_exit_activate(object o, EventArgs args)
    {
      // The filter state is stored before Settings.Close; only then is the connection dropped and
      // the main loop ended.
      Settings.SetBool("ShowOnlyCurrentSchoolYear", ShowOnlyCurrentSchoolYear.Active);
      Settings.Close();
      DB.Disconnect();
      Application.Quit();
    }

    /// <summary>
    /// Each link menu item passes a fixed address to Tools.RunWebBrowser.
    /// </summary>
    protected void on_esofokles_online_activate(object o, EventArgs args)
    {
      Tools.RunWebBrowser("http://www.gradebook.example/");
    }

    protected void on_melrozo_online_activate(object o, EventArgs args)
    {
      Tools.RunWebBrowser("http://www.vendor.example/");
    }

    protected void on_support_activate(object o, EventArgs args)
    {
      Tools.RunWebBrowser("http://www.support.vendor.example/gradebook/");
    }


    protected void on_about_activate(object o, EventArgs args)
    {

      // The About dialog runs modally, and the main window stays insensitive until it is
      // destroyed.
      AboutDialog about = new AboutDialog(window);

      window.Sensitive = false;
      about.dialog.Run();
      about.dialog.Destroy();
      window.Sensitive = true;
    }

    /// <summary>
    /// Each switch to page 1 reloads with the filter the checkbox shows.
    /// </summary>
    protected void on_MainNotebook_switch_page(object o, SwitchPageArgs args)
    {
      if (MainNotebook.Page == 1)
      {
        ClassesListReload(ShowOnlyCurrentSchoolYear.Active);
      }
    }


    private void DBRemoteSensitive()
    {
      // Login needs only a database name and a user; server, port and password may be empty.
      LoginBtn.Sensitive = (DBName.Text != "" && DBUser.Text != "");
    }

    private bool DBRemoteSetFocus()
    {
      // Returns true after moving focus to the first empty required field (name is checked before
      // user), false when both are filled. For example, with name filled and user empty, focus
      // moves to user, the method returns true and no login happens.
      if (DBName.Text == "")
      {
        window.Focus = DBName;
        return true;
      }
      if (DBUser.Text == "")
      {
        window.Focus = DBUser;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Pressing Enter in any connection field logs in only when DBRemoteSetFocus found nothing
    /// missing.
    /// </summary>
    protected void on_DBServer_activate(object o, System.EventArgs args)
    {
      if (!DBRemoteSetFocus())
        on_LoginBtn_clicked(null, null);
    }

    protected void on_DBName_changed(object o, System.EventArgs args)
    {
      DBRemoteSensitive();
    }

    protected void on_DBName_activate(object o, System.EventArgs args)
    {
      if (!DBRemoteSetFocus())
        on_LoginBtn_clicked(null, null);
    }

    protected void on_DBPort_activate(object o, System.EventArgs args)
    {
      if (!DBRemoteSetFocus())
        on_LoginBtn_clicked(null, null);
    }

    protected void on_DBUser_changed(object o, System.EventArgs args)
    {
      DBRemoteSensitive();
    }

    protected void on_DBUser_activate(object o, System.EventArgs args)
    {
      if (!DBRemoteSetFocus())
        on_LoginBtn_clicked(null, null);
    }

    protected void on_DBPassword_activate(object o, System.EventArgs args)
    {
      if (!DBRemoteSetFocus())
        on_LoginBtn_clicked(null, null);
    }

    protected void on_LoginBtn_clicked(object o, System.EventArgs args)
    {

      // The fields are written to Settings before connecting, so they persist even when the
      // connection fails.
      Settings.Set("DBServer", DBServer.Text);
      Settings.Set("DBName", DBName.Text);
      Settings.Set("DBPort", DBPort.Text);
      Settings.Set("DBUser", DBUser.Text);

      Tools.SetSensitive(window, false);
      // The port is passed as the text typed, alongside the MySQL type and the other fields.
      DB.Create(DBType.MySQL, DBServer.Text, DBUser.Text, DBPassword.Text, DBPort.Text, DBName.Text);
      if (DB.Connect())
      {
        UserName.Text = DBUser.Text;
        DBPassword.Text = "";
        MainNotebook.Page = 1;
        UserBox.Show();
        // Autocompletion is initialised only after a successful connect, and the saved filter is
        // restored after page 1 is selected.
        Autocompletion.Init();
        ShowOnlyCurrentSchoolYear.Active = Settings.GetBool("ShowOnlyCurrentSchoolYear");
        Tools.SetSensitive(window, true);
      }
      else
      {
        // On failure the fields stay filled, the window is re-enabled and focus returns to the
        // password for another try.
        MessageDialog err = new MessageDialog(window, DialogFlags.DestroyWithParent, MessageType.Error, ButtonsType.Close,
                                              Catalog.GetString("Could not connect to the database.\nCheck your user name and password."));
        err.Run();
        err.Destroy();
        Tools.SetSensitive(window, true);
        window.Focus = DBPassword;
      }
    }

    protected void on_LogoutBtn_clicked(object o, System.EventArgs args)
    {

      // The filter is saved on logout as on exit; the class rows stay in the model until the next
      // reload clears them.
      Settings.SetBool("ShowOnlyCurrentSchoolYear", ShowOnlyCurrentSchoolYear.Active);

      DB.Disconnect();
      MainNotebook.Page = 0;
      UserBox.Hide();

      window.Focus = DBPassword;
    }



    private void ClassesListCreate()
    {

      // Columns: 0 year text with markup, 1 class number, 2 token, 3 description shown as
      // Educator, 4 class id, never displayed. The initial sort is descending on column 0, which
      // compares the year text including any <b> tags.
      ListStore Classes = new ListStore(typeof(string), typeof(int), typeof(string), typeof(string), typeof(int));
      Classes.SetSortColumnId(0, SortType.Descending);

      ClassesList.Model = Classes;
      ClassesList.AppendColumn(Catalog.GetString("School year"), new CellRendererText(), "markup", 0);
      ClassesList.AppendColumn(Catalog.GetString("Class"), new CellRendererText(), "text", 1);
      ClassesList.AppendColumn(Catalog.GetString("Token"), new CellRendererText(), "text", 2);
      ClassesList.AppendColumn(Catalog.GetString("Educator"), new CellRendererText(), "text", 3);

      // Each header sorts by its own model column when clicked.
      ClassesList.Columns[0].Clickable = true;
      ClassesList.Columns[0].SortIndicator = true;
      ClassesList.Columns[0].SortColumnId = 0;
      ClassesList.Columns[1].Clickable = true;
      ClassesList.Columns[1].SortIndicator = true;
      ClassesList.Columns[1].SortColumnId = 1;
      ClassesList.Columns[2].Clickable = true;
      ClassesList.Columns[2].SortIndicator = true;
      ClassesList.Columns[2].SortColumnId = 2;
      ClassesList.Columns[3].Clickable = true;
      ClassesList.Columns[3].SortIndicator = true;
      ClassesList.Columns[3].SortColumnId = 3;
    }

    private void ClassesListReload(bool CurrentYear)
    {

      Tools.SetSensitive(window, false);

      ListStore Classes = (ListStore)ClassesList.Model;
      IDataReader Data;
      // True limits the query to Tools.CurrentSchoolYear(); false loads every class.
      if (CurrentYear)
      {
        Data = DB.Query(String.Format("SELECT * FROM classes WHERE year = '{0}';", Tools.CurrentSchoolYear()));
      }
      else
      {
        Data = DB.Query("SELECT * FROM classes;");
      }
      string YearColumn = "";

      // Rows are cleared only when a reader comes back, so a null result leaves the previous rows
      // shown.
      if (Data != null)
      {
        Classes.Clear();
        while (Data.Read())
        {
          // Rows of the current school year get <b> tags, which column 0 renders through its
          // markup attribute.
          if ((int)Data["year"] == Tools.CurrentSchoolYear())
            YearColumn = "<b>" + Tools.SchoolYear((int)Data["year"]) + "</b>";
          else
            YearColumn = Tools.SchoolYear((int)Data["year"]);
          Classes.AppendValues(
            YearColumn,
            (int)Data["number"],
            (string)Data["token"],
            (string)Data["description"],
            (int)Data["id"]
          );
        }
        Data.Close();
      }

      Tools.SetSensitive(window, true);
    }

    protected void on_ShowOnlyCurrentSchoolYear_toggled(object o, EventArgs args)
    {
      ClassesListReload(ShowOnlyCurrentSchoolYear.Active);
      // The reload clears the rows and thus any selection, so Open and Remove are disabled
      // explicitly before focus returns to the checkbox.
      ClassesButtonsSetSensitive(false);
      window.Focus = ShowOnlyCurrentSchoolYear;
    }

    private void ClassesButtonsSetSensitive(bool sensitive)
    {
      OpenClass.Sensitive = sensitive;
      RemoveClass.Sensitive = sensitive;
    }

    protected void on_AddClass_clicked(object o, EventArgs args)
    {
      ClassesButtonsSetSensitive(false);
      Tools.SetSensitive(window, false);
      // Passing -1 opens the dialog for a new class; after Ok, a ClassID still at -1 means insert,
      // otherwise the class with that id is updated.
      ClassDialog ClassDlg = new ClassDialog(window, -1);
      int response = ClassDlg.dialog.Run();
      if (response == (int)ResponseType.Ok)
      {
        if (ClassDlg.ClassID == -1)
        {
          // Numbers are written through ToString and text fields through DB.Escape.
          DB.FastQuery(
            String.Format("INSERT INTO classes (year, description, number, token) VALUES ('{0}', '{1}', '{2}', '{3}');",
                          ClassDlg.SchoolYear.Value.ToString(),
                          DB.Escape(ClassDlg.Description.Text),
                          ClassDlg.ClassNumber.Value.ToString(),
                          DB.Escape(ClassDlg.Token.Text)
            )
          );
        }
        else
        {
          // One UPDATE per column, each matched on the same class id.
          DB.FastQuery(String.Format("UPDATE classes SET token='{0}' WHERE id = {1};", DB.Escape(ClassDlg.Token.Text), ClassDlg.ClassID));
          DB.FastQuery(String.Format("UPDATE classes SET number='{0}' WHERE id = {1};", ClassDlg.ClassNumber.Value.ToString(), ClassDlg.ClassID));
          DB.FastQuery(String.Format("UPDATE classes SET description='{0}' WHERE id = {1};", DB.Escape(ClassDlg.Description.Text), ClassDlg.ClassID));
          DB.FastQuery(String.Format("UPDATE classes SET year='{0}' WHERE id = {1};", ClassDlg.SchoolYear.Value.ToString(), ClassDlg.ClassID));
        }

        // The list reloads only after Ok; any other response leaves it untouched.
        ClassesListReload(ShowOnlyCurrentSchoolYear.Active);
      }

      ClassDlg.dialog.Destroy();
      Tools.SetSensitive(window, true);
    }

    /// <summary>
    /// Deleting a class also removes its students and their attendance, marks, remarks and
    /// semester-mark rows. The class row is deleted first, then its students are looked up by class
    /// id.
    /// </summary>
    protected void on_RemoveClass_clicked(object o, EventArgs args)
    {

      TreeModel model;
      TreeIter iter;

      if (ClassesList.Selection.GetSelected(out model, out iter))
      {

        // The confirmation names the class by its description (column 3), while every delete uses
        // the id in column 4.
        ListStore store = (ListStore)ClassesList.Model;

        Tools.SetSensitive(window, false);
        MessageDialog msg = new MessageDialog(window, DialogFlags.DestroyWithParent, MessageType.Question, (ButtonsType.YesNo),
                                              String.Format(
                                                Catalog.GetString("Are you really sure to delete <i>{0}</i> class ?\n" +
                                                                  "<b>All the students</b> in this class will be also removed !"),
                                                (string)store.GetValue(iter, 3))
                        );
        if (msg.Run() == (int)ResponseType.Yes)
        {

          ClassesButtonsSetSensitive(false);
          DB.FastQuery(String.Format("DELETE FROM classes WHERE id = {0};", (int)store.GetValue(iter, 4)));
          // Student ids are collected and the reader closed before any per-student delete is
          // issued. Each student's attendance, marks, remarks and semestermarks rows go first, and
          // the student row last.
          IDataReader Data = DB.Query(String.Format("SELECT * FROM students WHERE class = '{0}';", (int)store.GetValue(iter, 4)));
          ArrayList list = new ArrayList();
          if (Data != null)
          {
            while (Data.Read())
            {
              list.Add((int)Data["id"]);
            }
            Data.Close();
          }
          foreach (int del in list)
          {
            DB.FastQuery(String.Format("DELETE FROM attendance WHERE student = {0};", del));
            DB.FastQuery(String.Format("DELETE FROM marks WHERE student = {0};", del));
            DB.FastQuery(String.Format("DELETE FROM remarks WHERE student = {0};", del));
            DB.FastQuery(String.Format("DELETE FROM semestermarks WHERE student = {0};", del));
            DB.FastQuery(String.Format("DELETE FROM students WHERE id = {0};", del));
          }

          // Only the view row is removed; no reload follows.
          store.Remove(ref iter);
        }

        Tools.SetSensitive(window, true);
        msg.Destroy();
      }
    }

    protected void on_ImportClassesBtn_clicked(object o, EventArgs args)
    {

      // Classes are imported from the school year before the current one; for example, if
      // Tools.CurrentSchoolYear() returns 10, the dialog gets 9.
      int year = Tools.CurrentSchoolYear() - 1;

      ImportClassesDialog dlg = new ImportClassesDialog(window, year);
      Tools.SetSensitive(window, false);

      if (dlg.dialog.Run() == (int)ResponseType.Ok)
      {
        ClassesListReload(ShowOnlyCurrentSchoolYear.Active);
      }

      dlg.dialog.Destroy();
      Tools.SetSensitive(window, true);
    }

    protected void on_ClassesList_row_activated(object o, RowActivatedArgs args)
    {
      // Activating a row does the same as the Open button.
      on_OpenClass_clicked(null, null);
    }

    protected void on_OpenClass_clicked(object o, EventArgs args)
    {

      TreeIter iter;
      TreeModel model;

      if (ClassesList.Selection.GetSelected(out model, out iter))
      {

        ClassesButtonsSetSensitive(false);
        Tools.SetSensitive(window, false);
        // The dialog opens on the class whose id is stored in hidden column 4 of the selected row.
        ClassDialog ClassDlg = new ClassDialog(window, (int)((ListStore)model).GetValue(iter, 4));
        int response = ClassDlg.dialog.Run();

        // Unlike Add, Open always updates by ClassID and reloads the list after any response.
        if (response == (int)ResponseType.Ok)
        {
          DB.FastQuery(String.Format("UPDATE classes SET token='{0}' WHERE id = {1};", DB.Escape(ClassDlg.Token.Text), ClassDlg.ClassID));
          DB.FastQuery(String.Format("UPDATE classes SET number='{0}' WHERE id = {1};", ClassDlg.ClassNumber.Value.ToString(), ClassDlg.ClassID));
          DB.FastQuery(String.Format("UPDATE classes SET description='{0}' WHERE id = {1};", DB.Escape(ClassDlg.Description.Text), ClassDlg.ClassID));
          DB.FastQuery(String.Format("UPDATE classes SET year='{0}' WHERE id = {1};", ClassDlg.SchoolYear.Value.ToString(), ClassDlg.ClassID));
        }

        ClassDlg.dialog.Destroy();
        ClassesListReload(ShowOnlyCurrentSchoolYear.Active);
        Tools.SetSensitive(window, true);
      }
    }

    protected void on_ClassesList_selection_changed(object o, EventArgs args)
    {

      TreeIter iter;
      TreeModel model;

      // Open and Remove are enabled only while a class row is selected.
      if (ClassesList.Selection.GetSelected(out model, out iter))
      {
        ClassesButtonsSetSensitive(true);
      }
      else
      {
        ClassesButtonsSetSensitive(false);
      }
    }

  }
}
