/*
 * Shows the subjects of one class, taken from the subjects table, and edits them in place. Add and
 * Modify open a ModifyingSubjectDialog and write its fields straight to the database. Remove
 * deletes the subject together with its marks and semester marks. After each change the list is
 * reloaded from the database, so the view always reflects stored rows. Each row holds subject,
 * teacher and the subject id, and the id is not displayed.
 */
using System;
using System.Data;

using Gtk;
using Gdk;
using Glade;
using Mono.Unix;

namespace esofokles.GUI {
    /// <summary>
    /// Dialog: opened after clicking on SubjectsListButton
    /// </summary>
    public class SubjectsListDialog {

        // Glade's widgets:
        public Dialog dialog;
        private Glade.XML gui;
        
        [Widget] public TreeView SubjectsList;
        
        [Widget] private Button AddBtn;
        [Widget] private Button RemoveBtn;
        [Widget] private Button ModifyBtn;

        private int ClassID;
        
        public SubjectsListDialog(Gtk.Window parent, int ClassID) {
            // Loading glade file
            gui = Glade.XML.FromAssembly("gui.glade", "SubjectsListDialog", null);
            gui.Autoconnect(this);
            
            // Setting glade's parameters
            dialog = (Dialog)gui.GetWidget("SubjectsListDialog");
            dialog.TransientFor = parent;
            dialog.VBox.BorderWidth = 0;
            dialog.DestroyWithParent = true;
            
            // Hooking up user-events
            SubjectsList.Selection.Changed += new EventHandler(on_SubjectsList_selection_changed);

            // Icons
            Icons.AssignWindow(dialog);
            Icons.AssignImage(Icons.ADD_SUBJECT_BUTTON, "AddBtnImg", gui);
            Icons.AssignImage(Icons.REMOVE_SUBJECT_BUTTON, "RemoveBtnImg", gui);
            Icons.AssignImage(Icons.SAVE_SUBJECT_BUTTON, "ModifyBtnImg", gui);
            Icons.AssignImage(Icons.OK_BUTTON, "OkBtnImg", gui);
            Icons.AssignImage(Icons.SUBJECTS_LIST_DIALOG, "Icon", gui);

            // Colors
            Colors.Modify(Colors.HEAD, "Bg", gui);
            
            // ListStore
            Engine.Tools.SetSensitive(dialog, false);
            this.ClassID = ClassID;
            // The model must exist before ReloadSubjectsList, which casts SubjectsList.Model to
            // ListStore.
            SubjectsListCreate();
            
            // Loading data
            ReloadSubjectsList();
            Engine.Tools.SetSensitive(dialog, true);
        }
        
        protected void on_SubjectsList_selection_changed(object o, EventArgs args) {
            TreeModel model;
            TreeIter iter;
            // Remove and Modify both need a selected row, so both follow the selection state.
            RemoveBtn.Sensitive = SubjectsList.Selection.GetSelected(out model, out iter);
            ModifyBtn.Sensitive = SubjectsList.Selection.GetSelected(out model, out iter);
        }

        protected void on_SubjectsList_row_activated(object o, RowActivatedArgs args) {
            this.on_ModifyBtn_clicked(null, null);
        }

        protected void on_AddBtn_clicked(object o, EventArgs args) {
            Engine.Tools.SetSensitive(dialog, false);
            // On Add, -1 is passed in place of a subject id.
            ModifyingSubjectDialog SubjectDialog = new ModifyingSubjectDialog(dialog, -1, ClassID);
            int result = SubjectDialog.dialog.Run();
            if (result == (int)ResponseType.Ok) {
                // The Average check box is stored as 1 when active and 0 otherwise.
                Engine.DB.FastQuery(String.Format("INSERT INTO subjects (class, subject, teacher, average) VALUES ('{0}', '{1}', '{2}', '{3}');",
                    ClassID,
                    Engine.DB.Escape(SubjectDialog.Subject.Text),
                    Engine.DB.Escape(SubjectDialog.Teacher.Text),
                    Convert.ToInt32(SubjectDialog.Average.Active)));
                ReloadSubjectsList();
            }
            // The subject dialog is destroyed on any response, and the parent is re-enabled
            // afterwards.
            SubjectDialog.dialog.Destroy();
            Engine.Tools.SetSensitive(dialog, true);
            dialog.Focus = AddBtn;
        }

        protected void on_ModifyBtn_clicked(object o, EventArgs args) {
            TreeModel model;
            TreeIter iter;
            if (SubjectsList.Selection.GetSelected(out model, out iter)) {
                Engine.Tools.SetSensitive(dialog, false);
                // The subject id comes from the hidden column 2 of the selected row.
                ModifyingSubjectDialog SubjectDialog = new ModifyingSubjectDialog(dialog, (int)((ListStore)SubjectsList.Model).GetValue(iter, 2), ClassID);
                int result = SubjectDialog.dialog.Run();
                if (result == (int)ResponseType.Ok) {
                    string query = "";
                    // The three UPDATE statements are joined into one string and sent in a single
                    // FastQuery call, keyed by SubjectDialog.SubjectID.
                    query += String.Format("UPDATE subjects SET subject = '{0}' WHERE id = '{1}';", Engine.DB.Escape(SubjectDialog.Subject.Text), SubjectDialog.SubjectID);
                    query += String.Format("UPDATE subjects SET teacher = '{0}' WHERE id = '{1}';", Engine.DB.Escape(SubjectDialog.Teacher.Text), SubjectDialog.SubjectID);
                    query += String.Format("UPDATE subjects SET average = '{0}' WHERE id = '{1}';", Convert.ToInt32(SubjectDialog.Average.Active), SubjectDialog.SubjectID);
                    Engine.DB.FastQuery(query);
                    ReloadSubjectsList();
                }
                SubjectDialog.dialog.Destroy();
                Engine.Tools.SetSensitive(dialog, true);
                dialog.Focus = SubjectsList;
            }
        }

        protected void on_RemoveBtn_clicked(object o, EventArgs args) {
            TreeModel model;
            TreeIter iter;
            if (SubjectsList.Selection.GetSelected(out model, out iter)) {
                Engine.Tools.SetSensitive(dialog, false);
                MessageDialog QuestionDialog = new MessageDialog(this.dialog, DialogFlags.DestroyWithParent, MessageType.Warning, ButtonsType.YesNo, Catalog.GetString("Are you really sure to delete selected subject ?!\nAll the marks of students from this class will be deleted, too !"));
                int result = QuestionDialog.Run();
                if (result == (int)ResponseType.Yes) {
                    // The subject row, its marks and its semester marks are all deleted by the
                    // same id taken from column 2.
                    Engine.DB.FastQuery(String.Format("DELETE FROM subjects WHERE id = '{0}';", model.GetValue(iter, 2).ToString()));
                    Engine.DB.FastQuery(String.Format("DELETE FROM marks WHERE subject = '{0}';", model.GetValue(iter, 2).ToString()));
                    Engine.DB.FastQuery(String.Format("DELETE FROM semestermarks WHERE subject = '{0}';", model.GetValue(iter, 2).ToString()));
                    ((ListStore)model).Remove(ref iter);
                }
                QuestionDialog.Destroy();
                // Runs on both Yes and No, rebuilding the list from the database.
                ReloadSubjectsList();
                Engine.Tools.SetSensitive(this.dialog, true);
                this.dialog.Focus = SubjectsList;
            }
        }
        
        private void SubjectsListCreate() {
            /* Create list */
            ListStore model = new ListStore(typeof(string), typeof(string), typeof(int));
            // Rows start sorted by subject name; the clickable headers let the user sort by
            // subject or by teacher.
            model.SetSortColumnId(0, SortType.Ascending);
            SubjectsList.Model = model;
            SubjectsList.AppendColumn(Catalog.GetString("Subject"), new CellRendererText(), "text", 0);
			SubjectsList.AppendColumn(Catalog.GetString("Teacher"), new CellRendererText(), "text", 1);
            SubjectsList.Columns[0].Clickable = true;
            SubjectsList.Columns[0].SortIndicator = true;
            SubjectsList.Columns[0].SortColumnId = 0;
            SubjectsList.Columns[1].Clickable = true;
            SubjectsList.Columns[1].SortIndicator = true;
            SubjectsList.Columns[1].SortColumnId = 1;
        }
        
        private void ReloadSubjectsList() {
            IDataReader cursor = Engine.DB.Query(String.Format("SELECT * FROM subjects WHERE class = '{0}';", ClassID));
            if (cursor != null) {
				ListStore model = (ListStore)SubjectsList.Model;
				// The list is cleared only once a cursor is available, so a failed query keeps the
				// old rows.
				model.Clear();
				while (cursor.Read())
					model.AppendValues((string)cursor["subject"], (string)cursor["teacher"], (int)cursor["id"]);
				cursor.Close();
            }
            // Reloading leaves no row selected, so both buttons start disabled.
            RemoveBtn.Sensitive = false;
            ModifyBtn.Sensitive = false;
        }
    }
}
