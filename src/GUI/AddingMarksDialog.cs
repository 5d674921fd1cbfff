/*
 * Collects marks for one class. The class's students fill a combo, and adding a mark moves that
 * student out of the combo and StudentsList into the pending Marks list; Remove or "Add new marks"
 * moves them back. The Subjects combo rows and SubjectsList hold the same subjects in the same
 * order, so Subjects.Active indexes the id list. Save turns every pending row into an INSERT that
 * shares the chosen subject, semester, date and comment, then shows a result page. Saved rows stay
 * in Marks until "Add new marks" returns them to the combo.
 */
using System;
using System.Collections;
using System.Data;
using Gtk;
using Glade;
using Mono.Unix;
using esofokles;
using esofokles.Engine;
using esofokles.Widgets;

namespace esofokles.GUI
{
  public class AddingMarksDialog
  {

    public Dialog dialog = null;
    [Widget] private Entry Comment;
    [Widget] private Entry Mark;
    [Widget] private ComboBox Subjects;
    [Widget] private ComboBox Students;
    [Widget] private Button AddBtn;
    [Widget] private Button RemoveBtn;
    [Widget] private Button CancelBtn;
    [Widget] private Button CloseBtn;
    [Widget] private TreeView Marks;
    [Widget] private VBox DateVBox;
    [Widget] private Notebook Tabs;
    [Widget] private RadioButton FirstSemester;
    [Widget] private RadioButton SecondSemester;

    private DateEdit MarkDate;
    /// <summary>
    /// Save marks and Cancel are shown while marks are entered; after a save they are swapped for
    /// Close and Add new marks.
    /// </summary>
    private Button24 SaveMarksBtn;
    private Button24 AddNewMarksBtn;
    private ArrayList StudentsList;
    /// <summary>
    /// Subject ids are appended in the same order as the Subjects combo rows, so index
    /// Subjects.Active gives the selected subject's id.
    /// </summary>
    private ArrayList SubjectsList;

    /// <summary>
    /// Pairs a student's database id with the display name shown in the combo; the name is the only
    /// key linking a combo row back to its id. StudentsList holds the students now in the combo: a
    /// student leaves it while a mark of theirs is pending and comes back with the combo row.
    /// </summary>
    public struct Student
    {
      public int ID;
      public string Name;
      public Student(int id, string name)
      {
        ID = id;
        Name = name;
      }
    }

    public AddingMarksDialog(Window parent, int ClassID)
    {

      Glade.XML gui = Glade.XML.FromAssembly("gui.glade", "AddingMarksDialog", null);
      gui.Autoconnect(this);

      dialog = (Dialog)gui.GetWidget("AddingMarksDialog");
      dialog.TransientFor = parent;
      dialog.VBox.BorderWidth = 0;

      StudentsList = new ArrayList();
      SubjectsList = new ArrayList();

      Marks.Selection.Changed += new EventHandler(on_Marks_selection_changed);

      // Save starts disabled and becomes sensitive only once a pending row exists and a subject is
      // selected.
      SaveMarksBtn = new Button24(Catalog.GetString("Save marks"));
      SaveMarksBtn.Clicked += new EventHandler(on_SaveBtn_clicked);
      dialog.ActionArea.Add(SaveMarksBtn);
      SaveMarksBtn.Sensitive = false;
      SaveMarksBtn.ShowAll();

      AddNewMarksBtn = new Button24(Catalog.GetString("Add new marks"));
      AddNewMarksBtn.Clicked += new EventHandler(on_AddNewMarksBtn_clicked);
      dialog.ActionArea.Add(AddNewMarksBtn);
      AddNewMarksBtn.ShowAll();
      // ShowAll then Hide makes the button's image and label visible while keeping the button
      // itself hidden, so a later Show is enough to display it complete.
      AddNewMarksBtn.Hide();

      Icons.AssignWindow(dialog);
      Icons.AssignImage(Icons.ADD_MARKS_DIALOG, "Icon", gui);
      Icons.AssignImage(Icons.CANCEL_BUTTON, "CancelBtnImg", gui);
      Icons.AssignImage(Icons.CLOSE_BUTTON, "CloseBtnImg", gui);
      Icons.AssignImage(Icons.ADD_MARK_BUTTON, AddNewMarksBtn.Img);
      Icons.AssignImage(Icons.SAVE_MARK_BUTTON, SaveMarksBtn.Img);

      Colors.Modify(Colors.HEAD, "Bg", gui);
      Colors.Modify(Colors.BG, "Msg1Bg", gui);
      Colors.Modify(Colors.BG, "Msg2Bg", gui);

      MarkDate = new DateEdit();
      DateVBox.PackStart(MarkDate, true, true, 0);

      // Students are loaded sorted by surname, and each combo entry is "name surname". Lookups
      // match on that text; two students with the same full name still get a mark each, because a
      // marked student is taken out of StudentsList.
      IDataReader Data = DB.Query(String.Format("SELECT * FROM students WHERE class = '{0}' ORDER by surname;", ClassID));
      // A null reader leaves the combo empty, and the branch below then treats the class as having
      // no students.
      if (Data != null)
      {
        while (Data.Read())
        {
          Students.AppendText(((string)Data["name"]) + " " + ((string)Data["surname"]));
          StudentsList.Add(new Student((int)Data["id"], ((string)Data["name"]) + " " + ((string)Data["surname"])));
        }
        Data.Close();
      }
      // With no students, setup stops here: page 1 of Tabs is shown with only Close, and the
      // subjects, Marks columns, semester and autocompletion are left unset.
      if (Students.Model.IterNChildren() > 0)
      {
        Students.Active = 0;
      }
      else
      {
        Tabs.Page = 1;
        SaveMarksBtn.Hide();
        CancelBtn.Hide();
        CloseBtn.Show();

        return;
      }

      // If the class has no subjects, Subjects.Active stays -1 and Save can never become
      // sensitive.
      Data = DB.Query(String.Format("SELECT * FROM subjects WHERE class = '{0}' ORDER by subject;", ClassID));
      if (Data != null)
      {
        while (Data.Read())
        {
          Subjects.AppendText((string)Data["subject"]);
          SubjectsList.Add((int)Data["id"]);
        }
        Data.Close();
      }
      if (Subjects.Model.IterNChildren() > 0)
      {
        Subjects.Active = 0;
      }

      // Pending-marks model: column 0 is the student id (not displayed), 1 the display name, 2 the
      // mark text exactly as typed.
      ListStore MarksStore = new ListStore(typeof(int), typeof(string), typeof(string));
      Marks.Model = MarksStore;
      Marks.AppendColumn(Catalog.GetString("Name"), new CellRendererText(), "text", 1);
      Marks.AppendColumn(Catalog.GetString("Mark"), new CellRendererText(), "text", 2);

      // Preselects the radio for Tools.GetCurrentSemester(); the user may change it before saving.
      if (Tools.GetCurrentSemester() == 1)
        FirstSemester.Active = true;
      else
        SecondSemester.Active = true;

      Autocompletion.Assign(Comment, Field.MarksComment);

      dialog.Focus = Mark;
    }

    protected void on_SaveBtn_clicked(object o, EventArgs args)
    {

      Tools.SetSensitive(dialog, false);

      // The comment text is offered to autocompletion once per save, whatever the number of rows.
      Autocompletion.AddText(Comment, Field.MarksComment);

      SaveMarksBtn.Hide();
      CancelBtn.Hide();
      CloseBtn.Show();
      AddNewMarksBtn.Show();

      ListStore DataStore = (ListStore)Marks.Model;
      TreeIter Element = TreeIter.Zero;
      // All INSERTs are concatenated into this one string and passed to DB.FastQuery in a single
      // call after the loop; with two pending rows it holds two statements, each ending in a
      // semicolon.
      string Query = "";
      bool ret = DataStore.GetIterFirst(out Element);

      while (ret)
      {

        // Every row gets 0 when the first-semester radio is active and 1 otherwise; for example,
        // with second semester selected each INSERT carries '1'.
        int sem = 0;
        if (!FirstSemester.Active)
          sem = 1;

        // SubjectsList[Subjects.Active] needs a selected subject; Save stays disabled while the
        // class has no subject (Active -1).
        Query += String.Format("INSERT INTO marks (student, semester, subject, mark, date, description) VALUES('{0}', '{1}', '{2}', '{3}', '{4}', '{5}');",
                               (int)DataStore.GetValue(Element, 0),
                               sem,
                               SubjectsList[Subjects.Active],
                               DB.Escape((string)DataStore.GetValue(Element, 2)),
                               MarkDate.GetDateString(),
                               DB.Escape(Comment.Text));
        ret = DataStore.IterNext(ref Element);
      }

      DB.FastQuery(Query);

      // The saved rows remain in Marks; only on_AddNewMarksBtn_clicked clears them.
      Tabs.Page = 2;
      Tools.SetSensitive(dialog, true);

      dialog.Focus = AddNewMarksBtn;
    }

    protected void on_AddNewMarksBtn_clicked(object o, EventArgs args)
    {

      CloseBtn.Hide();
      AddNewMarksBtn.Hide();

      SaveMarksBtn.Show();
      CancelBtn.Show();

      // Each pass takes the first pending row, appends its name to the end of the combo, puts its
      // Student back into StudentsList and deletes the row. Students therefore return in the order
      // they were marked, not sorted by surname, and Save ends insensitive.
      while (Marks.Model.IterNChildren() > 0)
      {
        TreeIter Element;
        if (Marks.Model.GetIterFirst(out Element))
        {
          Students.AppendText((string)(Marks.Model as ListStore).GetValue(Element, 1));
          StudentsList.Add(new Student((int)(Marks.Model as ListStore).GetValue(Element, 0), (string)(Marks.Model as ListStore).GetValue(Element, 1)));
          (Marks.Model as ListStore).Remove(ref Element);
          if (Students.Model.IterNChildren() > 0)
          {
            Students.Active = 0;
          }
          RemoveBtn.Sensitive = false;
          SaveMarksBtn.Sensitive = (Marks.Model.IterNChildren() > 0);
        }
      }

      Tabs.Page = 0;
      dialog.Focus = Mark;
    }

    protected void on_Marks_selection_changed(object o, EventArgs args)
    {
      TreeModel model;
      TreeIter selected;
      RemoveBtn.Sensitive = Marks.Selection.GetSelected(out model, out selected);
    }

    /// <summary>
    /// Mark, Add and the combo are enabled only while students remain to be marked, Add only with
    /// mark text as well.
    /// </summary>
    protected void on_Students_changed(object o, EventArgs args)
    {
      AddBtn.Sensitive = Students.Model.IterNChildren() > 0 && Mark.Text.Length > 0;
      Students.Sensitive = Students.Model.IterNChildren() > 0;
      Mark.Sensitive = Students.Model.IterNChildren() > 0;
    }

    protected void on_Mark_activate(object o, EventArgs args)
    {
      // Pressing Enter in Mark adds only when Add is enabled, so an empty mark or no selected
      // student does nothing.
      if (AddBtn.Sensitive)
        on_AddBtn_clicked(null, null);
    }

    protected void on_Mark_changed(object o, EventArgs args)
    {
      // Whether any students remain is handled in on_Students_changed; here only text and a
      // selection are checked.
      AddBtn.Sensitive = (Mark.Text.Length > 0) && (Students.Active >= 0);
    }

    protected void on_AddBtn_clicked(object o, EventArgs args)
    {

      TreeIter Element = new TreeIter();
      // The active combo row's text is the lookup key; it is compared with each Student.Name, and
      // the first match supplies the id.
      Students.GetActiveIter(out Element);

      foreach (Student s in StudentsList)
      {
        if (s.Name == (string)Students.Model.GetValue(Element, 0))
        {
          (Marks.Model as ListStore).AppendValues(s.ID, s.Name, Mark.Text);
          (Students.Model as ListStore).Remove(ref Element);
          // Once the combo row is removed, Add, the combo and Mark are disabled if no student is
          // left, and Mark is cleared for the next entry.
          AddBtn.Sensitive = Students.Model.IterNChildren() > 0;
          Students.Sensitive = Students.Model.IterNChildren() > 0;
          Mark.Sensitive = Students.Model.IterNChildren() > 0;
          Mark.Text = "";
          if (Students.Model.IterNChildren() > 0)
          {
            Students.Active = 0;
          }
          if (Students.Model.IterNChildren() > 0)
          {
            dialog.Focus = Mark;
          }
          else
          {
            // With every student marked, focus moves to Save marks.
            dialog.Focus = SaveMarksBtn;
          }
          SaveMarksBtn.Sensitive = (Marks.Model.IterNChildren() > 0) && (Subjects.Active >= 0);
          // The Student leaves StudentsList and the loop exits at once, because changing an
          // ArrayList during foreach makes the enumerator throw on its next step. Remove drops the
          // first equal entry, and struct equality compares both ID and Name.
          StudentsList.Remove(s);
          break;
        }
      }
    }


    /// <summary>
    /// Returns the selected pending row's student to the end of the combo and drops its mark. Save
    /// stays enabled only while rows remain and a subject is selected.
    /// </summary>
    protected void on_RemoveBtn_clicked(object o, EventArgs args)
    {

      TreeModel model;
      TreeIter selected;

      if (Marks.Selection.GetSelected(out model, out selected))
      {
        Students.AppendText((string)(model as ListStore).GetValue(selected, 1));
        // The Student is rebuilt from the row's id and name columns, so StudentsList again matches
        // the combo rows.
        StudentsList.Add(new Student((int)(model as ListStore).GetValue(selected, 0), (string)(model as ListStore).GetValue(selected, 1)));
        (model as ListStore).Remove(ref selected);
        if (Students.Model.IterNChildren() > 0)
        {
          Students.Active = 0;
        }
        RemoveBtn.Sensitive = false;
        SaveMarksBtn.Sensitive = (Marks.Model.IterNChildren() > 0) && (Subjects.Active >= 0);
      }
    }
  }
}
