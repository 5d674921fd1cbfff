/*
 * Shows a Glade dialog for adding a subject to a class or editing an existing one, and leaves the
 * entered values in its public fields for the caller. The constructor loads the widgets, adds a
 * code-built OK button and either fills the entries from the stored subject row or switches the
 * titles to adding mode. Confirming, by the button or Enter in either entry, requires a name,
 * records the texts for autocompletion, rejects a duplicate name within the class when adding, and
 * then responds Ok. Text changes keep the OK button enabled only while the name is filled.
 */
using esofokles.Engine;
using Gtk;
using Glade;
using System;
using esofokles.Widgets;
using System.Data;
using Mono.Unix;

namespace esofokles.GUI
{
    public class ModifyingSubjectDialog
    {
	    // Widgets
	    public Gtk.Dialog dialog;
	    [Widget] public Gtk.Entry Subject;
	    [Widget] public Gtk.Entry Teacher;
	    [Widget] public Gtk.CheckButton Average;
	    [Widget] Gtk.Label Title;
        Button24 OkBtn;

        // Other
        public int SubjectID;
        public int ClassID;		

        /// <summary>
        /// A subject of -1 puts the dialog in adding mode; any other value is the id of the
        /// subjects row to load and edit.
        /// </summary>
        public ModifyingSubjectDialog(Gtk.Window parent, int subject, int ClassID)
        {
            Glade.XML gxml = Glade.XML.FromAssembly("gui.glade", "ModifyingSubjectDialog", null);
            // Autoconnect binds the [Widget] fields and the on_* handlers by name, so it must run
            // before any of those fields are touched.
            gxml.Autoconnect(this);

            dialog = (Gtk.Dialog)gxml.GetWidget("ModifyingSubjectDialog");
            dialog.TransientFor = parent;
            dialog.VBox.BorderWidth = 0;
            dialog.DestroyWithParent = true;
            
            this.SubjectID = subject;
            this.ClassID = ClassID;
		    
            // The OK button is built in code rather than in Glade, so it must exist before
            // SetSensitive runs at the end of the constructor.
            OkBtn = new esofokles.Widgets.Button24(Catalog.GetString("_OK"));
            OkBtn.Clicked += new EventHandler(on_OkBtn_clicked);
            dialog.ActionArea.Add(OkBtn);
            
            OkBtn.ShowAll();
 
            if (this.SubjectID != -1)
            {
                Icons.AssignImage(Icons.MODIFY_SUBJECT_DIALOG, "Icon", gxml);

                IDataReader dr = DB.Query("SELECT * FROM subjects WHERE id = '" + this.SubjectID + "';");

                if (dr != null)
                {
                    if (dr.Read())
                    {
                        Subject.Text = (string)    dr["subject"];
                        Teacher.Text = (string)    dr["teacher"];
                    
                        // The average column is read as an int; only 1 ticks the box and any other
                        // value leaves it unticked.
                        Average.Active = (int) dr["average"] == 1;
                    }

                    // The reader is closed whether or not a row was found; with no row the entries
                    // simply stay empty.
                    dr.Close();
                }
            }
            else
            {
                Icons.AssignImage(Icons.ADD_SUBJECT_DIALOG, "Icon", gxml);

                dialog.Title = Catalog.GetString("Adding a new subject");
                Title.Markup = "<span size='x-large' weight='bold'>" + 
                    Catalog.GetString("Adding a new subject") + "</span>";
            }
            
            // Icons
            Icons.AssignWindow(dialog);
            Icons.AssignImage(Icons.OK_BUTTON, OkBtn.Img);
            Icons.AssignImage(Icons.CANCEL_BUTTON, "CancelBtnImg", gxml);	    

            // Colors
            Colors.Modify(Colors.HEAD, "Bg", gxml);	    	

            // Autocompletion
            Engine.Autocompletion.Assign(Subject, Engine.Field.SubjectsName);
            Engine.Autocompletion.Assign(Teacher, Engine.Field.SubjectsTeacher);

		    // Sets the starting state: an edited subject with a loaded name gets an enabled OK
		    // button, while an empty add dialog starts with it disabled.
		    SetSensitive();
        }
        
        protected void on_OkBtn_clicked (object o, EventArgs args)
        {
            // Name is the only required field
            if (Subject.Text == "")
                return;
		    
            // Disable everything
            Engine.Tools.SetSensitive(dialog, false); 
		    
            // Adding to autocompletion
            Engine.Autocompletion.AddText(Subject, Engine.Field.SubjectsName);
            Engine.Autocompletion.AddText(Teacher, Engine.Field.SubjectsTeacher);

            // Check for duplicates, by checking the class        

            if (SubjectID == -1)
            {
                // Only new subjects are checked for duplicates; editing an existing subject skips
                // this query entirely.
                IDataReader  dr = DB.Query("SELECT * FROM subjects WHERE class = '" + ClassID + "'" + " AND subject = '" + DB.Escape(Subject.Text) + "';");

                if (dr != null)
                {
                    if (dr.Read())
                    {
                        // Only the first returned row is compared, and only an exact,
                        // case-sensitive match of the text blocks the add.
                        if (Subject.Text == (string)dr["subject"])
                        {
                            MessageDialog md = new MessageDialog(dialog, DialogFlags.Modal, MessageType.Error, ButtonsType.Ok, Catalog.GetString("The same subject already exists !\nEnter other subject..."));
                            md.Run();
                            md.Destroy();
                            // The dialog is re-enabled so the user can change the name and try
                            // again without reopening it.
                            Engine.Tools.SetSensitive(dialog, true); 
                            dr.Close();
                            return;
                        }
                    }

                    dr.Close();
                }
            }
		        
            // Callers read the fields after this response and treat it as confirmed. Every other
            // return leaves the dialog open.
            dialog.Respond(ResponseType.Ok);

        }
        		
        protected void on_Subject_changed (object o, EventArgs args)
        {
            SetSensitive();
        }

        protected void on_Subject_activate (object o, EventArgs args)
        {
            // Enter runs the same checks as the OK button; the null arguments are harmless because
            // the handler never reads them.
            on_OkBtn_clicked(null, null);
        }

        protected void on_Teacher_changed (object o, EventArgs args)
        {
            SetSensitive();
        }
        
        protected void on_Teacher_activate (object o, EventArgs args)
        {
            on_OkBtn_clicked(null, null);
        }
	    	
        private void SetSensitive()
        {
            // Mirrors the required-name check in the OK handler, so the button is only enabled
            // while that check would pass.
            OkBtn.Sensitive = (Subject.Text != "");
        }
        
    }
}
