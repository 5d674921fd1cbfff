/*
 * Dialog for entering a remark's text and whether it is positive or negative. For an existing
 * remark, it loads both from the remarks table using the id in column 2 of the caller's list
 * store. The caller reads Remark, RemarkGood and RemarkBad after Run and performs the save.
 */
using System;
using System.Data;

using GLib;
using Gdk;
using Gtk;
using Glade;
using Mono.Unix;

namespace esofokles.GUI {
    /// <summary>
    /// Dialog: of adding/modifying remarks.
    /// </summary>
    public class RemarkDialog {

        public Dialog dialog;

        // Glade's widgets:
        [Widget] public TextView Remark;
        [Widget] public RadioButton RemarkGood;
        [Widget] public RadioButton RemarkBad;

        /// <summary>
        /// When New is true, RemarksListStore and RemarksListIter are not read and the widgets keep
        /// their Glade defaults.
        /// </summary>
        public RemarkDialog(Gtk.Window parent, bool New, ListStore RemarksListStore, TreeIter RemarksListIter) {
            Glade.XML gui = Glade.XML.FromAssembly("gui.glade", "RemarkDialog", null);
            gui.Autoconnect(this);
            dialog = (Dialog)gui.GetWidget("RemarkDialog");

            dialog.TransientFor = parent;
            dialog.VBox.BorderWidth = 0;
			dialog.DestroyWithParent = true;
            
            Icons.AssignWindow(dialog);
            Icons.AssignImage(Icons.OK_BUTTON, "OkBtnImg", gui);
            Icons.AssignImage(Icons.CANCEL_BUTTON, "CancelBtnImg", gui);

            /* Load Remark */
            Engine.Tools.SetSensitive(dialog, false);
            if (!New) {
                IDataReader cursor = Engine.DB.Query(String.Format("SELECT * FROM remarks WHERE id = '{0}';", (int)RemarksListStore.GetValue(RemarksListIter, 2)));
                if (cursor != null) {
                    cursor.Read();
                    Remark.Buffer.Text = (string)cursor["text"];
                    // A positive value of 1 selects the good option; any other value selects the
                    // bad one.
                    if ((int)cursor["positive"] == 1)
                        RemarkGood.Active = true;
                    else
                        RemarkBad.Active = true;
                                        
                    cursor.Close();
                }
            }
            Engine.Tools.SetSensitive(dialog, true);
        }
        
    }
}
