/*
 * Copies classes from one school year into the next. The constructor fills the left list with the
 * classes of SchoolYear that have no successor yet in SchoolYear + 1, meaning the same token with
 * the number raised by one. The arrow buttons and double clicks move rows between the left list
 * and the right list. The Import button then copies every row of the right list as a new class,
 * carrying over its subjects and students. The Tabs page tracks progress: page 1 while importing,
 * page 2 when finished, and page 3 when there was nothing to import. Both list stores hold the
 * display name "number token" in column 0 and the source class id in column 1.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;

using GLib;
using Gdk;
using Gtk;
using Glade;
using Mono.Unix;

namespace esofokles.GUI {
    /// <summary>
    /// Dialog: for importing class list from previous school year
    /// </summary>
    public class ImportClassesDialog {

        // Glade's widgets:
        public Dialog dialog;
        
        [Widget] private Button LeftBtn;
        [Widget] private Button RightBtn;
        [Widget] private Button CancelBtn;
        [Widget] private Notebook Tabs;

        // Glade's style widget:
        [Widget] private VBox ImportClassesDialogVBox;
        
        [Widget] public TreeView PreviousSchoolYear;
        [Widget] public TreeView CurrentSchoolYear;

        // Variables
        public int SchoolYear;
        /// <summary>
        /// Built in code rather than in Glade, so it has no [Widget] attribute; its label and image
        /// are swapped once the import finishes.
        /// </summary>
        private Widgets.Button24 ImportBtn;

        /// <summary>
        /// SchoolYear is the source year; the new classes are written to SchoolYear + 1.
        /// </summary>
        public ImportClassesDialog(Gtk.Window parent, int SchoolYear) {
            // Loading glade file
            Glade.XML gui = Glade.XML.FromAssembly("gui.glade", "ImportClassesDialog", null);
            // Autoconnect fills the [Widget] fields and binds handlers named in the Glade file,
            // such as the row_activated and arrow-button handlers that are not attached in this
            // constructor, so it must run before any field is used.
            gui.Autoconnect(this);
            
            // Setting glade's parameters
            dialog = (Dialog)gui.GetWidget("ImportClassesDialog");
            dialog.TransientFor = parent;
            dialog.Icon = new Pixbuf(Assembly.GetEntryAssembly(), Icons.LOGO_MINI);
            dialog.DestroyWithParent = true;
            ImportClassesDialogVBox.BorderWidth = 0;

            // Hooking up user-events
            PreviousSchoolYear.Selection.Changed += new EventHandler(on_PreviousSchoolYear_selection_changed);
            CurrentSchoolYear.Selection.Changed += new EventHandler(on_CurrentSchoolYear_selection_changed);
            ImportBtn = new esofokles.Widgets.Button24(Catalog.GetString("_Import classes"));
            ImportBtn.Clicked += new EventHandler(on_ImportBtn_clicked);
            ImportBtn.ShowAll();
            // The action area gets the Import button here because the Glade dialog does not define
            // it.
            dialog.ActionArea.Add(ImportBtn);
            
            // Icons
            Icons.AssignWindow(dialog);
            Icons.AssignImage(Icons.IMPORT_CLASSES_DIALOG, "Icon", gui);
            Icons.AssignImage(Icons.IMPORT_CLASSES_BUTTON, ImportBtn.Img);
            Icons.AssignImage(Icons.CANCEL_BUTTON, "CancelBtnImg", gui);
            Icons.AssignImage(Icons.LEFT_BUTTON, "LeftArrowImg", gui);
            Icons.AssignImage(Icons.RIGHT_BUTTON, "RightArrowImg", gui);

            // Colors
            Colors.Modify(Colors.HEAD, "Bg", gui);
            
            // Info
            esofokles.Widgets.MessageBox infobox = new esofokles.Widgets.MessageBox(esofokles.Widgets.MessageBox.MsgType.info, false, "<span size='small'>" + Catalog.GetString("To import classes from previous school year, select them on <u>Previous school year</u> list. Then click on right arrow or just double click on selected class. Lastly click on <u>Import classes</u> button.") + "</span>");
            infobox.AddToBox("ImportBox", gui);
            
            // Creating Lists
            ListStore pre = new ListStore(typeof(string), typeof(int));
			// Sorting is by the name string, so "10 a" sorts before "2 a".
			pre.SetSortColumnId(0, SortType.Ascending);
            PreviousSchoolYear.Model = pre;
			PreviousSchoolYear.AppendColumn("", new CellRendererText(), "text", 0);
            
            ListStore cur = new ListStore(typeof(string), typeof(int));
			cur.SetSortColumnId(0, SortType.Ascending);
			CurrentSchoolYear.Model = cur;
			CurrentSchoolYear.AppendColumn("", new CellRendererText(), "text", 0);
            
            // Begin Data
            Engine.Tools.SetSensitive(dialog, false);
            // Collects the names of the classes already present in the target year, for use as a
            // filter.
            ArrayList CurrentClasses = new ArrayList();
            
            // Load Data From Database
            IDataReader cursor = Engine.DB.Query(String.Format("SELECT * FROM classes WHERE year = '{0}';", SchoolYear + 1));
            // A null cursor leaves CurrentClasses empty, so no source class is filtered out.
            if (cursor != null) {
                while(cursor.Read())
                        CurrentClasses.Add(String.Format("{0} {1}", cursor["number"], cursor["token"]));
                cursor.Close();
            }
            
            bool FoundAnyClass = false;
            cursor = Engine.DB.Query(String.Format("SELECT * FROM classes WHERE year = '{0}';", SchoolYear));
            if (cursor != null) {
                while(cursor.Read()) {
                    bool HasBeenAdded = false;
                    // A source class is skipped when its successor exists; for example "2 a" is
                    // hidden when "3 a" is already in SchoolYear + 1.
                    foreach (string cc in CurrentClasses)
                        if (String.Format("{0} {1}", ((int)cursor["number"]) + 1, cursor["token"]) == cc) {
                            HasBeenAdded = true;
                            break;
                        }
                    if (HasBeenAdded)
                        continue;

                    pre.AppendValues(String.Format("{0} {1}", cursor["number"], cursor["token"]), (int)cursor["id"]);
                    FoundAnyClass = true;
                }
                cursor.Close();
            }
            
            // Stored after loading because on_ImportBtn_clicked and SearchClass rely on it.
            this.SchoolYear = SchoolYear;

            // With nothing to import, the dialog shows page 3 and hides Import, leaving only
            // Cancel.
            if (!FoundAnyClass) {
                Tabs.Page = 3;
                ImportBtn.Hide();
            }
            
            Engine.Tools.SetSensitive(dialog, true);
            
        }
        
        protected void on_ImportBtn_clicked(object o, EventArgs args) {
            // After a finished import the same button reads "Finish", and a second click closes
            // the dialog with Ok.
            if (Tabs.Page == 2) {
                dialog.Respond(ResponseType.Ok);
                return;
            }
            
            Tabs.Page = 1;
            Engine.Tools.SetSensitive(dialog, false);
            
            TreeIter item;
            ListStore model = (ListStore)CurrentSchoolYear.Model;
            
            // Every row of the right list is imported, whatever the selection.
            if (model.GetIterFirst(out item)) {
                do {
                    // INSERT ... SELECT copies the class row, raising year and number by one, so
                    // "2 a" in SchoolYear becomes "3 a" in SchoolYear + 1.
                    Engine.DB.FastQuery(String.Format("INSERT INTO classes (year, description, number, token) (select year + 1, description, number + 1, token from classes where id = '{0}');", (int)model.GetValue(item, 1)));
                    // The new id is found by name; SearchClass itself adds one to both number and
                    // year. If no match exists it returns -1, and the two copies below are
                    // inserted with -1 as their class.
                    int NewClassID = SearchClass((string)model.GetValue(item, 0), this.SchoolYear);
                    // Only the subject rows are copied, re-pointed at the new class id.
                    Engine.DB.FastQuery(String.Format("INSERT INTO subjects (class, subject, teacher, average) (select '{0}', subject, teacher, average from subjects where class = '{1}');", NewClassID, (int)model.GetValue(item, 1)));
                    // Students are copied with their personal fields and attached to the new
                    // class; these statements copy no other tables.
                    Engine.DB.FastQuery(String.Format("INSERT INTO students (class, name, surname, pesel, sid, birthdate, birthplace, address, parentsaddress, telephone, father, mother, info) (select '{0}', name, surname, pesel, sid, birthdate, birthplace, address, parentsaddress, telephone, father, mother, info from students where class = '{1}');", NewClassID, (int)model.GetValue(item, 1)));
                } while (model.IterNext(ref item));
            }

            // Relabelling the button and moving to page 2 routes the next click into the Respond
            // branch above.
            ImportBtn.Lbl.Text = Catalog.GetString("Finish");
            Icons.AssignImage(Icons.RIGHT_BUTTON, ImportBtn.Img);
            CancelBtn.Hide();
            Tabs.Page = 2;

            Engine.Tools.SetSensitive(dialog, true);
        }
        
        
        /// <summary>
        /// Splits the name at its first space, so "2 a" gives number 2 and token "a", then looks up
        /// number 3 with token "a" in year + 1 and returns the first id found, or -1. A name
        /// without a space leaves number 0 and an empty token; a non-numeric prefix makes
        /// Convert.ToInt32 throw.
        /// </summary>
        private int SearchClass(string ClassFullName, int year) {
            /* Split class name from number */
            string ClassToken = "";
            int ClassNumber = 0;
            for (int i = 0; i < ClassFullName.Length; i ++)
                if (ClassFullName[i] == ' ') {
                    ClassNumber = Convert.ToInt32(ClassFullName.Substring(0, i));
                    ClassToken = ClassFullName.Substring(i + 1, ClassFullName.Length - i - 1);
                    break;
                }

            IDataReader cursor = Engine.DB.Query(String.Format("SELECT * FROM classes WHERE number = '{0}' AND token = '{1}' AND year = '{2}';", ClassNumber + 1, Engine.DB.Escape(ClassToken), year + 1));
            if (cursor != null) {
                if (cursor.Read()) {
                    int ID = (int)cursor["id"];
                    cursor.Close();
                    return ID;
                }
                cursor.Close();
            }
            return -1;
        }

        protected void on_PreviousSchoolYear_selection_changed(object o, EventArgs args) {
            TreeModel model;
            TreeIter iter;
            // The right arrow is usable only while a row is selected in the left list.
            RightBtn.Sensitive = PreviousSchoolYear.Selection.GetSelected(out model, out iter);
        }
        
        protected void on_CurrentSchoolYear_selection_changed(object o, EventArgs args) {
			TreeModel model;
			TreeIter iter;
			LeftBtn.Sensitive = CurrentSchoolYear.Selection.GetSelected(out model, out iter);
        }
        
        /// <summary>
        /// A double click does the same as pressing the matching arrow.
        /// </summary>
        protected void on_PreviousSchoolYear_row_activated(object o, RowActivatedArgs args) {
            this.on_RightBtn_clicked(null, null);
        }

        protected void on_CurrentSchoolYear_row_activated(object o, RowActivatedArgs args) {
            this.on_LeftBtn_clicked(null, null);
        }

        protected void on_RightBtn_clicked(object o, EventArgs args) {
            /* From previous year list to current year list */
            TreeModel model;
            TreeIter iter;
            if (PreviousSchoolYear.Selection.GetSelected(out model, out iter)) {
                ListStore pre = (ListStore)PreviousSchoolYear.Model;
                ListStore cur = (ListStore)CurrentSchoolYear.Model;

                // The row's name and id are appended to the other list before the source row is
                // removed; removal drops the selection, so the arrow is disabled by hand.
                cur.AppendValues(pre.GetValue(iter, 0), pre.GetValue(iter, 1));
                pre.Remove(ref iter);
                
                RightBtn.Sensitive = false;
            }
        }

        protected void on_LeftBtn_clicked(object o, EventArgs args) {
            /* From current year list to previous year list */
            TreeModel model;
            TreeIter iter;
            if (CurrentSchoolYear.Selection.GetSelected(out model, out iter)) {
                ListStore pre = (ListStore)PreviousSchoolYear.Model;
                ListStore cur = (ListStore)CurrentSchoolYear.Model;

                // This mirrors the right-arrow move, putting the row back into the left list.
                pre.AppendValues(cur.GetValue(iter, 0), cur.GetValue(iter, 1));
                cur.Remove(ref iter);

                LeftBtn.Sensitive = false;
            }
        }
    }
}
