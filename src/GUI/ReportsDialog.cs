/*
 * Builds a GTK dialog that writes HTML report cards for the students of one class. It can write a
 * single file for the chosen student, or one file per student plus an index page in a chosen
 * folder. The constructor fills the student combo box from the database, keeping each student id
 * in StudentsList at the same position, and reads the class header. on_MakeReportBtn_clicked asks
 * for a file or folder and calls MakeReport for each student. MakeReport builds each page from
 * GetMarks, GetAttendance and GetRemarks, which read the semester chosen in Report and the two
 * checkboxes. The Pages notebook moves through the form (0), the no-students page (1), a page
 * shown before writing (2) and the result page (3); ReportUrl holds the last file written, for the
 * Show report button.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Reflection;
using System.Collections;
using Mono.Unix;
using Gtk;
using Glade;
using esofokles.Engine;
using Settings = esofokles.Engine.Settings;
using esofokles.Widgets;

namespace esofokles.GUI
{
  public class ReportsDialog
  {
    /// <summary>
    /// Top-level dialog taken from the Glade file; the buttons made in the constructor are packed
    /// into its action area.
    /// </summary>
    public Dialog dialog;

    /// <summary>
    /// Fields marked [Widget] are bound by name through gxml.Autoconnect, so each field name must
    /// match a widget id in gui.glade.
    /// </summary>
    [Widget] private Button CloseBtn;
    [Widget] private RadioButton ReportOneStudent;
    [Widget] private ComboBox ReportStudent;
    [Widget] private ComboBox Report;
    [Widget] private CheckButton PrintAttend;
    [Widget] private CheckButton PrintRemarks;
    [Widget] private Notebook Pages;

    /// <summary>
    /// Student ids in the same order as the rows of ReportStudent, so a combo index or loop counter
    /// selects the matching id.
    /// </summary>
    private ArrayList StudentsList;
    private Button24 MakeReportBtn;
    private Button24 NewReportBtn;
    private Button24 ShowReport;
    /// <summary>
    /// Path of the last file written: the single report, or index.html for a whole class.
    /// </summary>
    private string ReportUrl;
    /// <summary>
    /// Number and token joined by a space; stays null if the classes query finds no row.
    /// </summary>
    private string ClassName;
    private string EducatorName;

    public ReportsDialog(Window parent, int ClassID)
    {
      Glade.XML gxml = Glade.XML.FromAssembly ("gui.glade", "ReportsDialog", null);
      gxml.Autoconnect (this);

      dialog = (Dialog)gxml.GetWidget ("ReportsDialog");
      dialog.TransientFor = parent;
      dialog.VBox.BorderWidth = 0;
      dialog.DestroyWithParent = true;

      // Preselects the semester: current semester 1 selects index 0, any other value selects index
      // 1. The queries use that index as the semester value.
      if(Tools.GetCurrentSemester() == 1)
        Report.Active = 0;
      else
        Report.Active = 1;

      // Starts insensitive; on_ReportStudent_changed and on_ReportOneStudent_toggled set it from
      // the current selection.
      MakeReportBtn = new Button24 (Catalog.GetString ("Make report"));
      MakeReportBtn.Clicked += new EventHandler (on_MakeReportBtn_clicked);
      MakeReportBtn.Sensitive = false;
      MakeReportBtn.ShowAll();
      dialog.ActionArea.PackStart (MakeReportBtn, false, false, 6);

      // Unlike MakeReportBtn, these two buttons get no ShowAll here; they are displayed only after
      // a report has been written.
      ShowReport = new Button24 (Catalog.GetString ("Show report"));
      ShowReport.Clicked += new EventHandler (on_ShowReport_clicked);
      dialog.ActionArea.PackStart (ShowReport, false, false, 6);

      NewReportBtn = new Button24 (Catalog.GetString ("New report"));
      NewReportBtn.Clicked += new EventHandler (on_NewReportBtn_clicked);
      dialog.ActionArea.PackStart (NewReportBtn, false, false, 6);

      Icons.AssignWindow (dialog);
      Icons.AssignImage (Icons.REPORTS_DIALOG, "Icon", gxml);
      Icons.AssignImage (Icons.CLOSE_BUTTON, "CloseBtnImg", gxml);
      Icons.AssignImage (Icons.REPORTS_BUTTON, MakeReportBtn.Img);
      Icons.AssignImage (Icons.REPORTS_BUTTON, NewReportBtn.Img);
      Colors.Modify (Colors.HEAD, "Bg", gxml);

      // The dialog stays insensitive while the student list loads, and both branches below make it
      // sensitive again.
      Tools.SetSensitive (dialog, false);

      StudentsList = new ArrayList();
      IDataReader dr;
      // The combo shows "name surname" and StudentsList gets the id at the same index; the report
      // code depends on that pairing.
      dr = DB.Query (String.Format ("SELECT * FROM students WHERE class = '{0}' ORDER BY surname;", ClassID));
      bool anystudents = false;
      if(dr != null)
      {
        while(dr.Read())
        {
          ReportStudent.AppendText ((string)dr["name"] + " " + (string)dr["surname"]);
          StudentsList.Add ((int)dr["id"]);
          anystudents = true;
        }
        
        TreeIter iter;
        // Selects the first student only when the model has at least one row; otherwise Active
        // stays at -1.
        if(ReportStudent.Model.GetIterFirst (out iter))
          ReportStudent.Active = 0;
        dr.Close();
      }

      // With no students, page 1 is shown and Make report and Show report are hidden, leaving
      // focus on Close.
      if(!anystudents)
      {
        Pages.Page = 1;
        Tools.SetSensitive (dialog, true);
        MakeReportBtn.Hide();
        ShowReport.Hide();
        dialog.Focus = CloseBtn;
      }
      else
      {
        Tools.SetSensitive (dialog, true);
        dialog.Focus = PrintAttend;
      }

      // For example, number 3 and token "A" give ClassName "3 A"; the description becomes
      // EducatorName.
      dr = DB.Query (String.Format ("SELECT number,token,description FROM classes WHERE id = '{0}';", ClassID));
      if(dr != null)
      {
        if(dr.Read())
        {
          ClassName = (int)dr["number"] + " " + (string)dr["token"];
          EducatorName = (string)dr["description"];
        }
        dr.Close();
      }
    }

    /// <summary>
    /// In single-student mode Make report needs a selected student (Active -1 means none); in
    /// whole-class mode it is always enabled.
    /// </summary>
    protected void on_ReportStudent_changed (object o, EventArgs args)
    {
      if(ReportOneStudent.Active)
        MakeReportBtn.Sensitive = (ReportStudent.Active >= 0);
      else
        MakeReportBtn.Sensitive = true;
    }

    protected void on_ReportOneStudent_toggled (object o, EventArgs args)
    {
      if(ReportOneStudent.Active)
        MakeReportBtn.Sensitive = (ReportStudent.Active >= 0);
      else
        MakeReportBtn.Sensitive = true;
      // The student combo is editable only in single-student mode.
      ReportStudent.Sensitive = ReportOneStudent.Active;
    }

    /// <summary>
    /// Returns to the form page for another run; ReportUrl keeps its old path until the next report
    /// overwrites it.
    /// </summary>
    protected void on_NewReportBtn_clicked (object o, EventArgs args)
    {
      NewReportBtn.Hide();
      ShowReport.Hide();
      MakeReportBtn.Show();
      Pages.Page = 0;
    }

    protected void on_ShowReport_clicked (object o, EventArgs args)
    {
      // Opens the single report file, or index.html after a whole-class run.
      Tools.RunWebBrowser (ReportUrl);
    }

    protected void on_MakeReportBtn_clicked (object o, EventArgs args)
    {
      // The dialog is insensitive for the whole run; the last line restores it whether or not a
      // report was written.
      Tools.SetSensitive (dialog, false);
      bool madereport = false;
      if(ReportOneStudent.Active)
      {
        FileChooserDialog fc = new FileChooserDialog (Catalog.GetString ("Report file"), dialog, FileChooserAction.Save);
        // The last folder used is remembered in settings and applied only if it still exists.
        string Folder = Settings.Get ("ReportsFileDirectory");
        if(Directory.Exists (Folder))
          fc.SetCurrentFolder (Folder);
        fc.AddButton (Gtk.Stock.Cancel, ResponseType.Cancel);
        fc.AddButton (Gtk.Stock.Save, ResponseType.Accept);
        TreeIter iter;
        ReportStudent.GetActiveIter (out iter);
        // Suggests a file name from the combo text with spaces turned into underscores, e.g. "A B"
        // gives "A_B.html".
        fc.CurrentName = ((string)ReportStudent.Model.GetValue (iter, 0) + ".html").Replace (' ', '_');
        if(fc.Run() == (int)ResponseType.Accept)
        {
          fc.Hide();
          Pages.Page = 2;
          Tools.SetSensitive (dialog, true);
          Tools.SetSensitive (dialog, false);
          // Combo index and StudentsList index match, so Active gives the chosen student's id.
          MakeReport ((int)StudentsList[ReportStudent.Active], fc.Filename);
          ReportUrl = fc.Filename;
          madereport = true;
        }
        
        // Remembers the chosen file's folder for the next run; this also runs after Cancel.
        Settings.Set ("ReportsFileDirectory", Path.GetDirectoryName (fc.Filename));
        fc.Destroy();
      }
      else
      {
        // Whole-class mode: the chosen folder receives one file per student plus index.html.
        FileChooserDialog fc = new FileChooserDialog (Catalog.GetString ("Select reports directory"), dialog, FileChooserAction.SelectFolder);
        string Folder = Settings.Get ("ReportsDirectory");
        if(Directory.Exists (Folder))
          fc.SetCurrentFolder (Folder);
        fc.AddButton (Gtk.Stock.Cancel, ResponseType.Cancel);
        fc.AddButton (Gtk.Stock.Open, ResponseType.Accept);
        if(fc.Run() == (int)ResponseType.Accept)
        {
          fc.Hide();
          Pages.Page = 2;
          Tools.SetSensitive (dialog, true);
          Tools.SetSensitive (dialog, false);
          
          TreeIter iter;
          int x = 0;
          ArrayList urlsArray = new ArrayList();
          
          // Walks the combo model in order while x indexes StudentsList in step. Each file name
          // adds the 1-based position, e.g. the third student "A B" becomes "A_B.3.html", which
          // keeps students with the same name apart.
          bool res = ReportStudent.Model.GetIterFirst (out iter);
          while(res)
          {
            MakeReport ((int)StudentsList[x], fc.Filename + FilesPaths.Separator() + 
                (ReportStudent.Model.GetValue (iter, 0) as string).Replace (' ', '_') +
                "." + (x+1) + ".html");
            // The link's relative href repeats the written file name, so index.html works only
            // beside the reports; the href and the text are both HTML-encoded.
            urlsArray.Add ("<a href=\"" + HtmlEncode ((ReportStudent.Model.GetValue (iter, 0) as string).Replace (' ', '_')) + "."
                + (x+1) + ".html\">" + HtmlEncode ((string)ReportStudent.Model.GetValue (iter, 0)) + "</a>");
            x++;
            res = ReportStudent.Model.IterNext (ref iter);
          }
          
          // MakeIndex also points ReportUrl at the index file.
          MakeIndex (urlsArray, fc.Filename + FilesPaths.Separator() + "index.html");
          
          madereport = true;
        }
        
        Settings.Set ("ReportsDirectory", Path.GetDirectoryName (fc.Filename));
        fc.Destroy();
      }
      
      // Only a completed run shows the result page and swaps Make report for Show report and New
      // report; Cancel leaves the form unchanged.
      if(madereport)
      {
        Pages.Page = 3;
        MakeReportBtn.Hide();
        ShowReport.Show();
        NewReportBtn.ShowAll();
      }
      Tools.SetSensitive (dialog, true);
    }

    /// <summary>
    /// The ampersand is escaped first so that entities added afterwards are not escaped twice, e.g.
    /// "a&lt;b" becomes "a&amp;lt;b"; null becomes an empty string.
    /// </summary>
    private static string HtmlEncode (string text)
    {
      if(text == null)
        return "";
      return text.Replace ("&", "&amp;").Replace ("<", "&lt;").Replace (">", "&gt;")
                 .Replace ("\"", "&quot;").Replace ("'", "&#39;");
    }

    /// <summary>
    /// Writes a UTF-8 XHTML page, replacing any existing file, with the ready-made anchor strings
    /// one per line. The links are inserted unchanged, so callers must encode them. ReportUrl is
    /// then set to this page.
    /// </summary>
    void MakeIndex (ArrayList LinksList, string FileName)
    {
      string HTML = 
          "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">" +
          "<html xmlns=\"http://www.w3.org/1999/xhtml\"><head>" +
          "\t<title>" + Catalog.GetString ("Reports list") + "</title>" +
          "\t<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\" />" +
          "\t<meta name=\"generator\" content=\"e-Sofokles\" />" +
          "</head><body>" +
          "<b>" + Catalog.GetString ("Students") + "</b>:<br/>";

      foreach(string link in LinksList)
        HTML += link + "<br/>\n";
      
      HTML += "</body>\n</html>";
      
      StreamWriter F = new StreamWriter (FileName, false, Encoding.UTF8);
      
      F.Write (HTML);
      F.Close();

      ReportUrl = FileName;
    }

    void MakeReport(int StudentID, string FileName)
    {
      // If no student row is found, the name stays empty and the page heading is empty.
      string StudentName = "";
      IDataReader dr;
      dr = DB.Query (String.Format ("SELECT * FROM students WHERE id = '{0}';", StudentID));
      if(dr != null)
      {
        if(dr.Read())
          StudentName = (string)dr["name"] + " " + (string)dr["surname"];
        dr.Close();
      }
      
      // Report index 0 or 1 is printed as semester 1 or 2, while the queries use the raw index.
      int sem = Report.Active + 1;
      
      string HTML = 
          "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">" +
          "<html xmlns=\"http://www.w3.org/1999/xhtml\"><head>" +
          "\t<title>" + Catalog.GetString("Report") + "</title>" +
          "\t<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\" />" +
          "\t<meta name=\"generator\" content=\"e-Sofokles\" />" +
          "</head><body>";
      // Stamps the local date as day-month-year and the time in 24-hour form.
      HTML += "<div style='text-align: right; font-weight: bold; font-style: italic;'>" + String.Format(Catalog.GetString("The report was generated on {0} at {1}."),
                                                            DateTime.Now.ToString("dd-MM-yyyy"), DateTime.Now.ToString("HH:mm")) + "</div>";
      HTML += "<h1>" + HtmlEncode (StudentName) + "</h1>";
      HTML += "<b>" + Catalog.GetString("Class") + "</b>: " + HtmlEncode (ClassName) + "<br/>";
      // The educator line is left out only when the description is an empty string.
      if(EducatorName != "")
        HTML += "<b>" + Catalog.GetString ("Educator") + "</b>: " + HtmlEncode (EducatorName) + "<br/>";
      HTML += "<b>" + Catalog.GetString ("Semester") + "</b>: " + sem + "<br/>";
      // The sections follow in a fixed order; each returns an empty string when it has nothing to
      // show.
      HTML += GetMarks (StudentID);
      HTML += GetAttendance (StudentID);
      HTML += GetRemarks (StudentID);
      HTML += "</body>\n</html>";

      StreamWriter F = new StreamWriter (FileName, false, Encoding.UTF8);
      F.Write (HTML);
      F.Close();
    }

    /// <summary>
    /// Builds the marks table: one row per subject combining ordinary marks with the semester mark
    /// and description, plus a Behaviour row. The flags decide which columns exist, so a column
    /// appears only if some data of that kind was found.
    /// </summary>
    string GetMarks(int StudentID)
    {
      IDataReader dr;
      
      ArrayList rows = new ArrayList();
      Subject s;
      string out_text = "";
      
      bool has_marks = false, has_semester_marks = false, has_descriptions = false;
      
      // Sorting by subject, then mark id, lists each subject's marks in entry order; the semester
      // column is compared with Report.Active.
      dr = DB.Query (String.Format ("SELECT marks.mark,subjects.subject FROM marks,subjects "+
        "WHERE student = '{0}' AND semester = '{1}' AND subjects.id = marks.subject ORDER BY subjects.subject, marks.id;", 
                    StudentID, Report.Active));
      if(dr != null)
      {

        while(dr.Read())
        {
          has_marks = true;

          // all marks of one subject are gathered into one line
          bool found = false;

          // Linear search by subject name. Subject is a struct, so the changed copy must be
          // written back into rows[a] or the change is lost.
          for(int a=0; a<rows.Count; a++)
          {
            s = (Subject)rows[a];
            if( s.Name == (string)dr["subject"] )
            {
              // For example, marks "4" then "5" become "4, 5".
              s.Marks += ", " + (string)dr["mark"];
              rows[a] = s;
              found = true;
              break;
            }
          }

          if(!found)
          {
            // A new row starts with NoGrades, so a subject with marks but no semester mark shows
            // the Ungraded label.
            s = new Subject ( (string)dr["subject"], (string)dr["mark"], (int)Mark.NoGrades, "" );

            rows.Add (s);
          }
        }

        dr.Close();
      }

      dr = DB.Query (String.Format ("SELECT semestermarks.mark, semestermarks.description,subjects.subject FROM "+
                "semestermarks,subjects WHERE student = '{0}' AND semester = '{1}' "+
                "AND subjects.id = semestermarks.subject ORDER BY subjects.subject", StudentID, Report.Active));
      if(dr != null)
      {

        while(dr.Read())
        {
          // NotClassified turns on the descriptive column and Missing turns on nothing; any other
          // value turns on the semester-mark column.
          if((int)dr["mark"] == (int)Mark.NotClassified)
            has_descriptions = true;
          else if((int)dr["mark"] != (int)Mark.Missing)
            has_semester_marks = true;

          bool found = false;

          for(int a=0; a<rows.Count; a++)
          {
            s = (Subject)rows[a];
            if( s.Name == (string)dr["subject"] )
            {
              s.SemesterMark = (int)dr["mark"];
              s.Description = (string)dr["description"];
              rows[a] = s;
              found = true;
              break;
            }
          }

          if(!found)
          {
            // A subject with a semester mark but no ordinary marks still gets a row.
            s = new Subject ( (string)dr["subject"], "", (int)dr["mark"], (string)dr["description"] );
            rows.Add (s);
          }
        }

        dr.Close();
      }

      // The Behaviour row is added last even when it has no data; its marks come from rows with
      // subject 0.
      Subject behaviour = new Subject ( Catalog.GetString ("Behaviour"), "", (int)Mark.NoGrades, "" );

      dr = DB.Query (String.Format ("SELECT mark FROM semestermarks WHERE student = '{0}' AND semester = '{1}' AND subject = '0'", StudentID, Report.Active));

      if(dr != null)
      {
        if(dr.Read())
        {
          behaviour.SemesterMark = (int)dr["mark"];
          // Any behaviour semester-mark row turns on the semester column, even Missing, unlike the
          // subject rows.
          has_semester_marks = true;
        }
        dr.Close();
      }

      dr = DB.Query (String.Format ("SELECT mark FROM marks WHERE student = '{0}' AND semester = '{1}' AND subject = '0'", StudentID, Report.Active));

      int behaviour_count = 0;

      if(dr != null)
      {
        while(dr.Read())
        {
          // Commas go only between marks, e.g. "5", "4" and "6" give "5, 4, 6".
          if(behaviour_count == 0) {
            behaviour.Marks = behaviour.Marks + (string)dr["mark"];
          }
          else
            behaviour.Marks = behaviour.Marks + ", " + (string)dr["mark"];
          behaviour_count++;
        }

        has_marks = has_marks || ( behaviour_count > 0 );

         dr.Close();
      }

      rows.Add (behaviour);

      foreach(Subject su in rows)
      {
        string SMark = "";

        // The Behaviour row is recognised by its translated name and gets its own label set;
        // values not listed give an empty cell.
        if(su.Name == Catalog.GetString ("Behaviour"))
          switch(su.SemesterMark)
          {
            case (int)Mark.LevelSix: SMark = Catalog.GetString ("Wzorowe"); break;
            case (int)Mark.LevelFive: SMark = Catalog.GetString ("Bardzo dobre"); break;
            case (int)Mark.LevelFour: SMark = Catalog.GetString ("Dobre"); break;
            case (int)Mark.LevelThree: SMark = Catalog.GetString ("Poprawne"); break;
            case (int)Mark.LevelTwo: SMark = Catalog.GetString ("Nieodpowiednie"); break;
            case (int)Mark.LevelOne: SMark = Catalog.GetString ("Naganne"); break;
            default: SMark = ""; break;
          }

        else
          switch(su.SemesterMark)
          {
            case (int)Mark.LevelSix: SMark = Catalog.GetString ("Excellent"); break;
            case (int)Mark.LevelFive: SMark = Catalog.GetString ("Very good"); break;
            case (int)Mark.LevelFour: SMark = Catalog.GetString ("Good"); break;
            case (int)Mark.LevelThree: SMark = Catalog.GetString ("Sufficient"); break;
            case (int)Mark.LevelTwo: SMark = Catalog.GetString ("Poor"); break;
            case (int)Mark.LevelOne: SMark = Catalog.GetString ("Insufficient"); break;
            case (int)Mark.Missing: SMark = ""; break;
            case (int)Mark.Discharged: SMark = Catalog.GetString ("Discharged"); break;
            case (int)Mark.NoGrades: SMark = Catalog.GetString ("Ungraded"); break;
          }

        string CatMark = "";

        // Once a flag is set, that cell is written for every row, so all rows have as many cells
        // as the header.
        if(has_marks)
          CatMark = "<td>"+HtmlEncode (su.Marks)+"</td>";

        string SemMark = "";

        if(has_semester_marks)
          SemMark = "<td>"+SMark+"</td>";

        string SemDesc = "";

        if(has_descriptions)
          SemDesc = "<td>"+HtmlEncode (su.Description)+"</td>";

        out_text += String.Format ("<tr><td><b>{0}</b></td>{1}{2}{3}</tr>",HtmlEncode (su.Name), CatMark, SemMark, SemDesc);
      }

      // With no data of any kind the whole section is left out, even though out_text was already
      // built.
      if(has_marks || has_semester_marks || has_descriptions)
      {
        string MarksStr = "";
        if(has_marks)
          MarksStr = "<td><b>" + Catalog.GetString ("Marks") + "</b></td>";

        string SemesterMarkStr = "";
        if(has_semester_marks)
          SemesterMarkStr = "<td><b>" + Catalog.GetString ("Semester mark") + "</b></td>";

        string DescriptiveMarkStr = "";
        if(has_descriptions)
          DescriptiveMarkStr = "<td><b>" + Catalog.GetString ("Descriptive mark") + "</b></td>";

        return  "<h2>" + Catalog.GetString ("Marks") + "</h2>" +
                "<table style=\"border: 1px none #333333;\" border=\"1\" cellpadding=\"6\" cellspacing=\"0\">" +
                    "<tbody>" +
                        "<tr style=\"background: #EEEEEE;\">" +
                            "<td><b>" + Catalog.GetString ("Subjects") + "</b></td>" +
                            MarksStr + SemesterMarkStr + DescriptiveMarkStr + 
                        "</tr>" +
                        out_text +
                    "</tbody>" +
                "</table>" +
                "<br/>";
      }
      else
        return "";
    }

    /// <summary>
    /// Adds totals only when PrintAttend is checked and at least one attendance row exists.
    /// </summary>
    string GetAttendance(int StudentID)
    {
      if(PrintAttend.Active == true)
      {
        IDataReader d_r;

        string query = "";

        // Semester index 0 covers September to January and index 1 covers February to June; months
        // 7 and 8 are never counted.
        if(Report.Active == 0)
          query = "AND ((month >= '9' AND month <= '12') OR (month = '1'))";
        else
          query = "AND month >= '2' AND month <= '6'";

        d_r = DB.Query (String.Format ("SELECT * FROM attendance WHERE student = '{0}' {1};", StudentID, query));

        int absence = 0, lateness = 0, loabsence = 0, unjust = 0;
        bool has_attendance = false;

        if (d_r != null)
        {
          while(d_r.Read())
          {
            absence += (int)d_r["absence"];
            lateness += (int)d_r["lateness"];
            loabsence += (int)d_r["loabsence"];
            // Unjustified hours are absences minus leaves of absence, recomputed after each row,
            // e.g. 10 absences with 4 leave give 6.
            unjust = absence - loabsence;
            has_attendance = true;
          }

          d_r.Close();
        }

        if(has_attendance == true)
          return String.Format (
                  "<h2>" + Catalog.GetString ("Attendance") + "</h2>" +
                  "<ul><li>" + Catalog.GetString ("Absences") + ": {0}</li>" +
                  "<li>" + Catalog.GetString ("Latenesses") + ": {1}</li>" +
                  "<li>" + Catalog.GetString ("Leave of absences") + ": {2}</li>" +
                  "<li>" + Catalog.GetString ("Unjustified hours") + ": {3}</li>" +
                  "</ul>",
                  absence.ToString(),
                  lateness.ToString(), 
                  loabsence.ToString(),
                  unjust.ToString() );
      }

      return "";
    }

    /// <summary>
    /// Lists all of the student's remarks, with no semester filter. A positive value of 1 marks a
    /// positive remark and any other value a negative one. Each heading appears only when its list
    /// has items.
    /// </summary>
    string GetRemarks(int StudentID)
    {
      if(PrintRemarks.Active == true)
      {
        IDataReader dr;
        dr = DB.Query(String.Format("SELECT * FROM remarks WHERE student = '{0}';", StudentID));

        string positive_remarks = "";
        string negative_remarks = "";
        string out_r = "";


        if (dr != null) { 
          while(dr.Read())
          {
            if((int)dr["positive"] == 1)
              positive_remarks += "<li>" + HtmlEncode ((string)dr["text"]) + "</li>";
            else
              negative_remarks += "<li>" + HtmlEncode ((string)dr["text"]) + "</li>";
          }

          dr.Close();
        }

        if(positive_remarks != "")
          out_r += "<h2>" + Catalog.GetString ("Positive remarks") + "</h2><ul>\n" + positive_remarks + "</ul>";
        if(negative_remarks != "")
          out_r += "<h2>" + Catalog.GetString ("Negative remarks") + "</h2><ul>\n" + negative_remarks + "</ul>";

        if(out_r != "")
        {
          return out_r;
        }
        
      }

      return "";
    }

    /// <summary>
    /// One row of the marks table: Marks holds comma-joined ordinary marks, SemesterMark a Mark
    /// value as int, and Description the descriptive mark. As a value type, a copy taken from the
    /// list must be stored back after changes.
    /// </summary>
    struct Subject
    {
      public string Name;
      public string Marks;
      public string Description;
      public int SemesterMark;

      public Subject(string name, string marks, int smark, string description)
      {
          Name          = name;
          Marks         = marks;
          SemesterMark  = smark;
          Description   = description;
      }

    }
  }
}
