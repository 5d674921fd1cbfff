/*
 * Lets the user choose a target class for a student; the move itself is done by the caller. The
 * constructor reads the student's current class and sorts the other classes of the same year into
 * two combo boxes: classes with the same number but a different token, and classes with a
 * different number. After Run, the caller reads the combo selections, the MoveClass and
 * MoveOtherClass radio buttons and the ImportMarks and ImportRemarks check boxes.
 */
using System;
using System.Data;

using Gdk;
using Gtk;
using Glade;
using Mono.Unix;

namespace esofokles.GUI {
    /// <summary>
    /// Dialog: moving student to another class
    /// </summary>
    public class MoveStudentDialog {

        // Glade's widgets:
        public Dialog dialog;
        
        [Widget] private Button MoveBtn;
        [Widget] private Button CancelBtn;
        
        [Widget] private Label StudentName;

        [Widget] public ComboBox ClassesList;
        [Widget] public ComboBox OtherClassesList;

        [Widget] public RadioButton MoveClass;
        [Widget] public RadioButton MoveOtherClass;

        [Widget] private Gtk.Table MoveClassTable;
        [Widget] private Gtk.Table MoveOtherClassTable;

        [Widget] private Frame MoveClassFrame;
        [Widget] private Frame MoveOtherClassFrame;

        [Widget] public CheckButton ImportMarks;
        [Widget] public CheckButton ImportRemarks;

        [Widget] private Notebook Pages;
        
        public int ClassID;

        /// <summary>
        /// Name is only displayed; ClassID is the student's current class.
        /// </summary>
        public MoveStudentDialog(Gtk.Window parent, string Name, int ClassID) {
            // Loading glade file
            Glade.XML gui = Glade.XML.FromAssembly("gui.glade", "MoveStudentDialog", null);
            gui.Autoconnect(this);
            
            // Setting glade's parameters
            dialog = (Dialog)gui.GetWidget("MoveStudentDialog");
            dialog.TransientFor = parent;
            dialog.VBox.BorderWidth = 0;
            dialog.DestroyWithParent = true;
            
            StudentName.Text = Name;
            this.ClassID = ClassID;

            // Icons
            Icons.AssignWindow(dialog);
            Icons.AssignImage(Icons.MOVE_STUDENT_HEAD, "Icon", gui);
            Icons.AssignImage(Icons.MOVE_STUDENT_BUTTON, "MoveBtnImg", gui);
            Icons.AssignImage(Icons.CANCEL_BUTTON, "CancelBtnImg", gui);
            
            // Colors
            Colors.Modify(Colors.HEAD, "Bg", gui);

            // Loading data
            
            /* Get Current Class Details */
            IDataReader cursor = Engine.DB.Query(String.Format("SELECT * FROM classes WHERE id = '{0}';", ClassID));
            
            string CurrToken = "";
            int CurrYear = 0, CurrNumber = 0;
            
            if (cursor != null) {
                // A missing class id leaves the defaults, so neither list finds a class.
                if (cursor.Read()) {
                    CurrNumber = (int)cursor["number"];
                    CurrToken = (string)cursor["token"];
                    CurrYear = (int)cursor["year"];
                }
                cursor.Close();
            }
            
            cursor = Engine.DB.Query(String.Format("SELECT * FROM classes WHERE year = '{0}';", CurrYear));
            if (cursor != null) {
                while (cursor.Read()) {
                    // For current class "2 a", "2 b" goes to ClassesList, "3 a" goes to
                    // OtherClassesList, and "2 a" itself is skipped.
                    if ((int)cursor["number"] == CurrNumber) {
                        if ((string)cursor["token"] != CurrToken)
                            ClassesList.AppendText(String.Format("{0} {1}", cursor["number"], cursor["token"]));
                    } else
                        OtherClassesList.AppendText(String.Format("{0} {1}", cursor["number"], cursor["token"]));
                }

                cursor.Close();
            }
            
            // Each frame is enabled only when its list has entries; without same-number classes,
            // the other-class option is preselected.
            MoveClassFrame.Sensitive = (ClassesList.Model.IterNChildren() != 0);
            MoveOtherClass.Active = !MoveClassFrame.Sensitive;
            MoveOtherClassFrame.Sensitive = (OtherClassesList.Model.IterNChildren() != 0);
            // The first entry is preselected so that a choice always exists whenever a list is
            // non-empty.
            if (ClassesList.Model.IterNChildren() != 0)
                ClassesList.Active = 0;
            
            if (OtherClassesList.Model.IterNChildren() != 0)
                OtherClassesList.Active = 0;

            // With no possible target, the dialog shows the explanation page and leaves only a
            // Close button.
            if (!MoveClassFrame.Sensitive && !MoveOtherClassFrame.Sensitive) {
                Pages.Page = 1;
                MoveBtn.Hide();
                CancelBtn.Label = Catalog.GetString("_Close");
            } else
                Pages.Page = 0;

        }
        
        /// <summary>
        /// Bound through Autoconnect; exactly one of the two tables is editable, following the
        /// radio button.
        /// </summary>
        protected void on_MoveClass_toggled(object o, EventArgs args) {
            if (MoveClass.Active) {
                MoveClassTable.Sensitive = true;
                MoveOtherClassTable.Sensitive = false;
            } else {
                MoveClassTable.Sensitive = false;
                MoveOtherClassTable.Sensitive = true;
            }
        }
        
        protected void on_ClassesList_changed(object o, EventArgs args) {
            TreeIter iter;
            // Enables Move whenever the list has any row, regardless of which entry is active.
            MoveBtn.Sensitive = ClassesList.Model.GetIterFirst(out iter);
        }
        
        protected void on_OtherClassesList_changed(object o, EventArgs args) {
            TreeIter iter;
            MoveBtn.Sensitive = OtherClassesList.Model.GetIterFirst(out iter);
        }
    }
}
