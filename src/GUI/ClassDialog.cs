/*
 * Builds a GTK dialog from the embedded Glade description to create or edit one school class and
 * to manage the students in it. The constructor treats ClassID -1 as a class not yet saved;
 * otherwise it reads the class row and fills a sorted student list. ClassID is the state every
 * handler shares, and the add-student handler replaces -1 with the real id once it first inserts
 * the class. Each student action opens a child dialog modally, greys this dialog out with
 * Tools.SetSensitive while it runs, writes SQL through DB.FastQuery, then reloads the list. OK
 * only rejects a duplicate number, token and year; that handler writes nothing to the classes
 * table itself.
 */
using System;
using System.Data;
using Gtk;
using Glade;
using Gdk;
using Mono.Unix;
using esofokles.Engine;

namespace esofokles.GUI
{
	// Class dialogu engine
	public class ClassDialog
	{
		/// <summary>
		/// Public so that code outside this class can run and destroy the dialog; it is made
		/// transient for the parent passed to the constructor.
		/// </summary>
		public Gtk.Dialog dialog;

		// widgets from glade-file
		[Widget] Viewport Bg;
		[Widget] public Entry Token;
		[Widget] public Entry Description;
		[Widget] public SpinButton ClassNumber;
		/// <summary>
		/// SchoolYear holds the start year used in every class query, and SchoolYear2 shows the
		/// following year; the two value-changed handlers keep them one apart.
		/// </summary>
		[Widget] public SpinButton SchoolYear;
		[Widget] public SpinButton SchoolYear2;
		[Widget] Button CancelBtn;
		[Widget] Button RemoveStudentBtn;
		[Widget] Button MoveStudentBtn;
		[Widget] Button OpenStudentBtn;
		[Widget] Button ReportsBtn;
		[Widget] Button SubjectsListBtn;
		[Widget] Button AddMarksBtn;
		[Widget] Frame StudentsFrame;
		[Widget] Frame ClassFrame;
		[Widget] TreeView StudentsList;
		[Widget] Label ClassName;
		[Widget] Label ClassDescription;
		
		/// <summary>
		/// -1 means the class has no row yet; SetSensitive keeps ClassFrame insensitive until this
		/// holds a real id.
		/// </summary>
		public int ClassID;
		
		/// <summary>
		/// Built in code rather than taken from the Glade file, so the constructor adds it to the
		/// action area and gives its Img the OK icon.
		/// </summary>
		private esofokles.Widgets.Button24 OkBtn;
		
		public ClassDialog (Gtk.Window parent, int ClassID)
		{
			// Loads the "ClassDialog" widget tree from the gui.glade resource; Autoconnect then
			// fills the [Widget] fields and binds the on_... handlers named in that file.
			Glade.XML gladeXML = Glade.XML.FromAssembly ("gui.glade", "ClassDialog", null);	// rigs the user interface
			gladeXML.Autoconnect (this);  // autoconnects signal handlers
			dialog = (Gtk.Dialog)gladeXML.GetWidget ("ClassDialog");
			dialog.TransientFor = parent;
			
			dialog.VBox.BorderWidth = 0;
			dialog.DestroyWithParent = true;
			
			this.ClassID = ClassID;
			
			// The selection-changed handler is connected by hand rather than through Autoconnect.
			StudentsList.Selection.Changed += on_StudentsList_selection_changed;

			OkBtn = new esofokles.Widgets.Button24 (Catalog.GetString ("OK"));
			OkBtn.Clicked += on_OkBtn_clicked;
			dialog.ActionArea.Add (OkBtn);
			OkBtn.ShowAll ();

			// Icons for dialog and all buttons
			Icons.AssignWindow (dialog);
			Icons.AssignImage (Icons.ADD_STUDENT_BUTTON, "AddStudentBtnImg", gladeXML);
			Icons.AssignImage (Icons.OPEN_STUDENT_BUTTON, "OpenStudentBtnImg", gladeXML);
			Icons.AssignImage (Icons.REMOVE_STUDENT_BUTTON, "RemoveStudentBtnImg", gladeXML);
			Icons.AssignImage (Icons.MOVE_STUDENT_BUTTON, "MoveStudentBtnImg", gladeXML);
			
			Icons.AssignImage (Icons.OK_BUTTON, OkBtn.Img);
			Icons.AssignImage (Icons.CANCEL_BUTTON, "CancelBtnImg", gladeXML);
			Icons.AssignImage (Icons.SUBJECTS_LIST_BUTTON, "SubjectsListBtnImg", gladeXML);
			Icons.AssignImage (Icons.REPORTS_BUTTON, "ReportsBtnImg", gladeXML);
			Icons.AssignImage (Icons.ADD_MARKS_BUTTON, "AddMarksBtnImg", gladeXML);
			Icons.AssignImage (Icons.CLASS_HEAD, "Icon", gladeXML);
			
			Colors.Modify (Colors.HEAD, Bg);

			// Must run before ReloadStudentsList, which casts StudentsList.Model to the ListStore
			// created here.
			StudentsListCreate ();
			// The dialog stays insensitive while it loads and is made sensitive again at the end
			// of the constructor.
			Tools.SetSensitive (dialog, false);
			
			// New class: Cancel is shown, and SetSensitive with an empty Token disables OK and
			// both frames; the years default to the current school year and the next one.
			if (ClassID == -1)
			{
				CancelBtn.Show ();

				SetSensitive ();

				SchoolYear.Value = Tools.CurrentSchoolYear ();
				SchoolYear2.Value = SchoolYear.Value + 1;
			}
			else
			{				
				// Existing class: the class-level buttons are enabled and Cancel is hidden.
				ClassButtonsSetSensitive (true);
				CancelBtn.Hide ();

				// If the query gives no reader or no row, the fields keep the values set in the
				// Glade file.
				IDataReader Reader = DB.Query (String.Format (
					"SELECT * FROM classes WHERE id LIKE '{0}';", ClassID));
				if (Reader != null)
				{
					if (Reader.Read ())
					{
						ClassNumber.Value = (int)Reader ["number"];
						Token.Text = (string)Reader ["token"];
						Description.Text = (string)Reader ["description"];

						SchoolYear.Value = (int)Reader ["year"];
						SchoolYear2.Value = SchoolYear.Value + 1;
					}

					Reader.Close ();
				}

				// The token is loaded by now, so SetSensitive enables OK and the students frame.
				ReloadStudentsList ();
				SetSensitive ();
			}

			// Attaches completion for the description field; the OK handler records the entered
			// text under the same Field key.
			Autocompletion.Assign (Description, Field.ClassesDescription);

			Tools.SetSensitive (dialog, true);
		}
		
		// At presing Ok in class dialog
		protected void on_OkBtn_clicked (object o, EventArgs args)
		{
			// Recorded before the duplicate check, so the text is stored even when the check then
			// stops the dialog from closing.
			Autocompletion.AddText (Description, Field.ClassesDescription);
			
			// Looks for another class with the same number, token and year; "id != ClassID" lets a
			// class keep its own name when edited, and for a new class (-1) every matching row
			// counts.
			IDataReader Reader = DB.Query (String.Format ("SELECT * FROM classes " +
				"WHERE number = '{0}' AND token = '{1}' AND year = '{2}' AND id != '{3}';",
				ClassNumber.Value, DB.Escape (Token.Text), SchoolYear.Value, this.ClassID));
			
			if (Reader != null)
			{
				if (Reader.Read ())
				{
					int id = (int)Reader ["id"];
					if (id != -1)
					{
						// The dialog is greyed while the error shows and restored before
						// returning, so it stays open for the name to be changed.
						Tools.SetSensitive (dialog, false);

						MessageDialog md = new MessageDialog (
							dialog,
							DialogFlags.DestroyWithParent,
							MessageType.Error,
							ButtonsType.Close,
							Catalog.GetString ("Class with the same name already exists !\nChange class name."));
						md.Run ();
						md.Destroy ();
						
						Reader.Close ();
						Tools.SetSensitive (dialog, true);
						return;
					}
				}
				
				Reader.Close ();
			}
			
			// Ends the dialog's Run loop with Ok.
			dialog.Respond (ResponseType.Ok);
		}
		
		// Event of pressing "up" or "down" buttons near ClassNumber field
		protected void on_ClassNumber_value_changed (object o, EventArgs args)
		{
			// Shows "number token" in bold, e.g. number 3 and token "A" give "3 A".
			ClassName.Markup = String.Format ("<span weight=\"bold\" size=\"x-large\">{0} {1}</span>",
				ClassNumber.Value, Token.Text);
		}
		
		// Event of typing new class name token
		protected void on_Token_changed (object o, EventArgs args)
		{
			// Token emptiness decides whether OK and the frames are enabled.
			SetSensitive ();
			
			ClassName.Markup = String.Format ("<span weight=\"bold\" size=\"x-large\">{0} {1}</span>",
				ClassNumber.Value, Token.Text);
		}
		
		// Event of typing new class description
		protected void on_Description_changed (object o, EventArgs args)
		{
			SetSensitive ();
			
			// Mirrors the description into the header label after the translated "Educator"
			// prefix.
			ClassDescription.Text = Catalog.GetString ("Educator") + ": " + Description.Text;
		}

		// Event of changing active row in students list
		protected void on_StudentsList_selection_changed (object o, EventArgs args)
		{
			TreeModel model;
			TreeIter iter;

			// Remove, Move and Open are enabled only while a row is selected.
			if (StudentsList.Selection.GetSelected (out model, out iter))
			{
				StudentsButtonsSetSensitive (true);
			}
			else
			{
				StudentsButtonsSetSensitive (false);
			}
		}
		
		// Event of pressing "Add student"-button
		protected void on_AddStudentBtn_clicked (object o, EventArgs args)
		{
			// The dialog stays greyed for the whole handler, and every return path restores it.
			Tools.SetSensitive (dialog, false);
			
			// Save a new class before adding its first student
			if (ClassID == -1)
			{
				// Same duplicate check as the OK handler, repeated because the class is inserted
				// here, before OK is ever pressed.
				IDataReader Reader = DB.Query (String.Format ("SELECT * FROM classes " +
					"WHERE number = '{0}' AND token = '{1}' AND year = '{2}' AND id != '{3}';",
					ClassNumber.Value, DB.Escape (Token.Text), SchoolYear.Value, this.ClassID));
				
				if (Reader != null)
				{
					if (Reader.Read ())
					{
						int id = (int)Reader ["id"];
						if (id != -1)
						{
							Tools.SetSensitive (dialog, false);

							MessageDialog md = new MessageDialog (
								dialog,
								DialogFlags.DestroyWithParent,
								MessageType.Error,
								ButtonsType.Close,
								"Class with the same name already exists !\nChange class name.");
							md.Run ();
							md.Destroy ();
							
							Reader.Close ();
							Tools.SetSensitive (dialog, true);
							return;
						}
					}
					
					Reader.Close ();
				}
				
				// Inserts the class, then reads its id back by year, number and token, the triple
				// the check above found free.
				DB.FastQuery (String.Format
					("INSERT INTO classes (year, description, number, token) VALUES ('{0}', '{1}', '{2}', '{3}');",
					SchoolYear.Value.ToString (),
					DB.Escape (Description.Text),
					ClassNumber.Value.ToString (),
					DB.Escape (Token.Text)));
				
				IDataReader CIDR = DB.Query (
					String.Format ("SELECT id from classes where " +
					"(year = '{0}') AND (number = '{1}') AND (token = '{2}');",
					SchoolYear.Value.ToString (),
					ClassNumber.Value.ToString (),
					DB.Escape (Token.Text)));

				if (CIDR != null)
				{
					// Takes the first matching row; Cancel is hidden once the class row exists, as
					// the constructor does for an existing class.
					CIDR.Read ();
					
					ClassID = (int)CIDR ["id"];
					CancelBtn.Hide ();
					
					CIDR.Close ();
				}
				else
				{
					// With no reader the student dialog is not opened and ClassID stays -1.
					Tools.SetSensitive (dialog, true);
					return;
				}
			}
			
			// Opened with student id -1; sd.StudentID is checked afterwards, so both a new and an
			// existing id are handled below.
			StudentDialog sd = new StudentDialog (dialog, -1, ClassID);
			if (sd.dialog.Run () == (int)ResponseType.Ok)
			{
				// -1 inserts a new student row in this class; any other id updates that student
				// row.
				if (sd.StudentID == -1)
				{
					DB.FastQuery (
						String.Format ("INSERT INTO students (class, name, surname, pesel, sid, birthdate, birthplace, address, parentsaddress, telephone, father, mother, info) " +
						"VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}', '{12}');",
						ClassID,
						DB.Escape (sd.Name.Text),
						DB.Escape (sd.Surname.Text),
						DB.Escape (sd.Pesel.Text),
						DB.Escape (sd.SID.Text),
						DB.Escape (sd.BirthDate.Text),
						DB.Escape (sd.BirthPlace.Text),
						DB.Escape (sd.Address.Text),
						DB.Escape (sd.ParentsAddress.Text),
						DB.Escape (sd.Telephone.Text),
						DB.Escape (sd.Father.Text),
						DB.Escape (sd.Mother.Text),
						DB.Escape (sd.Info.Buffer.Text)));
				}
				else
				{
					DB.FastQuery (
						String.Format ("UPDATE students SET " + 
							"name='{0}', " +
							"surname='{1}', " +
							"pesel='{2}', " +
							"sid='{3}', " +
							"birthdate='{4}', " +
							"birthplace='{5}', " + 
							"address='{6}', " +
							"parentsaddress='{7}', " +
							"telephone='{8}', " +
							"father='{9}', " +
							"mother='{10}', " +
							"info='{11}'" +
						"WHERE id = '{12}';",
						
						DB.Escape (sd.Name.Text),
						DB.Escape (sd.Surname.Text),
						DB.Escape (sd.Pesel.Text),
						DB.Escape (sd.SID.Text),
						DB.Escape (sd.BirthDate.Text),
						DB.Escape (sd.BirthPlace.Text),
						DB.Escape (sd.Address.Text),
						DB.Escape (sd.ParentsAddress.Text),
						DB.Escape (sd.Telephone.Text),
						DB.Escape (sd.Father.Text),
						DB.Escape (sd.Mother.Text),
						DB.Escape (sd.Info.Buffer.Text),
						
						sd.StudentID));
				}
				
				// The list is reloaded only after Ok.
				ReloadStudentsList ();
			}
			sd.dialog.Destroy ();
			// SetSensitive runs again so that ClassFrame is enabled now that ClassID holds a real
			// id.
			StudentsButtonsSetSensitive (false);
			SetSensitive ();
			
			Tools.SetSensitive (dialog, true);
		}
		
		// Event of pressing "Remove student"-button
		protected void on_RemoveStudentBtn_clicked (object o, EventArgs args)
		{
			TreeModel model;
			TreeIter iter;

			// Store columns: 0 first name, 1 last name, 2 student id.
			if (StudentsList.Selection.GetSelected (out model, out iter))
			{
				Tools.SetSensitive (dialog, false);
			
				ListStore store = (ListStore)StudentsList.Model;
			
				MessageDialog md = new MessageDialog (
					dialog,
					DialogFlags.DestroyWithParent,
					MessageType.Warning,
					ButtonsType.YesNo,
					String.Format (Catalog.GetString ("Are you really sure to remove <b>{0} {1}</b> student ?"),
						(string)store.GetValue (iter, 0),
						(string)store.GetValue (iter, 1)));
				// Only a Yes answer deletes anything.
				if (md.Run () == (int)ResponseType.Yes)
				{
					StudentsButtonsSetSensitive (false);
					
					// Remove student data
					String Query;
					
					// One multi-statement string deletes the student row and that student's
					// attendance, marks, remarks and semester marks, sent in a single FastQuery
					// call.
					Query = "";
					Query += String.Format ("DELETE FROM students WHERE id = '{0}';", (int)store.GetValue (iter, 2));
					Query += String.Format ("DELETE FROM attendance WHERE student = '{0}';", (int)store.GetValue (iter, 2));
					Query += String.Format ("DELETE FROM marks WHERE student = '{0}';", (int)store.GetValue (iter, 2));
					Query += String.Format ("DELETE FROM remarks WHERE student = '{0}';", (int)store.GetValue (iter, 2));
					Query += String.Format ("DELETE FROM semestermarks WHERE student = '{0}';", (int)store.GetValue (iter, 2));
					
					DB.FastQuery (Query);
					
					// The row is taken out of the store directly instead of reloading the list.
					store.Remove (ref iter);
				}
				md.Destroy ();
				
				Tools.SetSensitive (dialog, true);
			}
		}
		
		// Event of pressing "Move students"-button
		protected void on_MoveStudentBtn_clicked (object o, EventArgs args)
		{
			TreeModel model;
			TreeIter iter;
			
			if (StudentsList.Selection.GetSelected (out model, out iter))
			{
				Tools.SetSensitive (dialog, false);
			
				// The move dialog gets the display name "first last" and this class's id.
				MoveStudentDialog msd = new MoveStudentDialog (
					dialog,
					(string)StudentsList.Model.GetValue (iter, 0) + " " +
						(string)StudentsList.Model.GetValue (iter, 1),
					this.ClassID);
				if (msd.dialog.Run () == (int)ResponseType.Ok)
				{
					int StudentID = (int)StudentsList.Model.GetValue (iter, 2);
					
					TreeIter tr;
					
					// Moving students in same class
					if (msd.MoveClass.Active)
					{
						if (msd.ClassesList.GetActiveIter (out tr))
						{
							// SearchClass looks the chosen name up within this dialog's
							// SchoolYear.
							int NewClassID = SearchClass (
								(string)msd.ClassesList.Model.GetValue (tr, 0));
						
							String s;
							
							s = "";
							s += String.Format ("UPDATE students SET class = '{0}' WHERE id = '{1}';",
								NewClassID, StudentID);
							s += String.Format ("DELETE FROM attendance WHERE student = '{0}';", StudentID);
							
							// With ImportMarks, each mark and semester mark is pointed at the
							// subject of the new class whose name matches case-insensitively, e.g.
							// "Math" becomes "MATH"; rows still on a subject of class msd.ClassID
							// afterwards, those without a match, are then deleted.
							if (msd.ImportMarks.Active)
							{
								s += String.Format (
									"update marks,subjects set marks.subject = subjects.id  " +
									"where UPPER(subjects.subject) = ANY(select " +
									"UPPER(subject) from subjects where id=marks.subject) and " +
									"marks.student = '{0}' and subjects.class='{1}';",
									StudentID, NewClassID);
								s += String.Format (
									"update semestermarks,subjects set " +
									"semestermarks.subject = subjects.id  where UPPER(subjects.subject)" +
									" = ANY(select UPPER(subject) from subjects where " +
									"id=semestermarks.subject) and semestermarks.student = '{0}' AND " +
									"subjects.class='{1}';",
									StudentID, NewClassID);
								s += String.Format (
									"DELETE FROM marks WHERE subject = " +
									"ANY(select id from subjects where class='{0}') AND " +
									"student = '{1}';",
									msd.ClassID,
									StudentID);
								s += String.Format (
									"DELETE FROM semestermarks WHERE subject = " +
									"ANY(select id from subjects where class='{0}') AND " +
									"student = '{1}';",
									msd.ClassID,
									StudentID);
							}
							else
							{
								// Without ImportMarks, all of the student's marks and semester
								// marks are deleted.
								s += String.Format ("DELETE FROM marks WHERE student = '{0}';", StudentID);
								s += String.Format ("DELETE FROM semestermarks WHERE " +
									"student = '{0}';", StudentID);
							}
							// Remarks are kept only when ImportRemarks is checked.
							if (!msd.ImportRemarks.Active)
							{
								s += String.Format ("DELETE FROM remarks WHERE student = '{0}';", StudentID);
							}
							
							// All statements are sent in one call.
							DB.FastQuery (s);
						}
					}
					
					// Moving student in other class
					else if (msd.OtherClassesList.GetActiveIter (out tr))
					{
						// Copies the student row under a new id into the other class, then deletes
						// the old row; marks, term grades, remarks and attendance rows are moved
						// over to the new id.
						string s = String.Format (
							"INSERT INTO students " +
							"(class, name, surname, pesel, sid, birthdate, birthplace, address, parentsaddress, telephone, father, mother, info) " +
							"(select '{0}', name, surname, pesel, sid, birthdate, birthplace, address, parentsaddress, telephone, father, mother, info from students where id = '{1}');",
							SearchClass ((string)msd.OtherClassesList.Model.GetValue (tr, 0)), StudentID);
						// The old row is deleted only after the INSERT has copied it.
						s += String.Format ("DELETE FROM students WHERE id = '{0}';", StudentID);
						// LAST_INSERT_ID() returns the id generated by the INSERT at the start of
						// this string, so these updates depend on that INSERT running first and on
						// the same connection.
						s += String.Format ("UPDATE marks SET student = LAST_INSERT_ID() WHERE student = '{0}';", StudentID);
						s += String.Format ("UPDATE semestermarks SET student = LAST_INSERT_ID() WHERE student = '{0}';", StudentID);
						s += String.Format ("UPDATE remarks SET student = LAST_INSERT_ID() WHERE student = '{0}';", StudentID);
						s += String.Format ("UPDATE attendance SET student = LAST_INSERT_ID() WHERE student = '{0}';", StudentID);
						
						DB.FastQuery (s);
					}
					
					// Reloaded once after either branch, so a student moved out of this class
					// drops out of the list.
					ReloadStudentsList ();
				}
				msd.dialog.Destroy ();
				
				Tools.SetSensitive (dialog, true);
			}
		}
	
		protected void on_StudentsList_row_activated(object o, Gtk.RowActivatedArgs args)
		{
			// A double-click or Enter on a row reuses the Open handler, which ignores its
			// arguments.
			on_OpenStudentBtn_clicked (null, null);
		}

		// Event of pressing "Open student"-button
		protected void on_OpenStudentBtn_clicked (object o, EventArgs args)
		{
			TreeModel model;
			TreeIter iter;

			if (StudentsList.Selection.GetSelected (out model, out iter))
			{
				Tools.SetSensitive (dialog, false);
			
				// The existing student's id comes from column 2 of the store.
				StudentDialog sd = new StudentDialog (
					dialog,
					(int)(model as ListStore).GetValue (iter, 2),
					this.ClassID);
				if (sd.dialog.Run () == (int)ResponseType.Ok)
				{
					// The update writes every field of the child dialog back to the row with
					// sd.StudentID.
					DB.FastQuery (
						String.Format ("UPDATE students SET " + 
							"name='{0}', " +
							"surname='{1}', " +
							"pesel='{2}', " +
							"sid='{3}', " +
							"birthdate='{4}', " +
							"birthplace='{5}', " + 
							"address='{6}', " +
							"parentsaddress='{7}', " +
							"telephone='{8}', " +
							"father='{9}', " +
							"mother='{10}', " +
							"info='{11}'" +
						"WHERE id = '{12}';",
						
						DB.Escape (sd.Name.Text),
						DB.Escape (sd.Surname.Text),
						DB.Escape (sd.Pesel.Text),
						DB.Escape (sd.SID.Text),
						DB.Escape (sd.BirthDate.Text),
						DB.Escape (sd.BirthPlace.Text),
						DB.Escape (sd.Address.Text),
						DB.Escape (sd.ParentsAddress.Text),
						DB.Escape (sd.Telephone.Text),
						DB.Escape (sd.Father.Text),
						DB.Escape (sd.Mother.Text),
						DB.Escape (sd.Info.Buffer.Text),

						sd.StudentID));
					
					ReloadStudentsList ();
				}
				sd.dialog.Destroy ();
				
				Tools.SetSensitive (dialog, true);
				// The buttons are disabled again after the child dialog closes.
				StudentsButtonsSetSensitive (false);
			}
		}
		
		// Event of pressing "Reports"-button
		protected void on_ReportsBtn_clicked (object o, EventArgs args)
		{
			Tools.SetSensitive (dialog, false);

			// These child dialogs get only the class id; this handler reads nothing back from
			// them.
			ReportsDialog rd = new ReportsDialog(dialog, this.ClassID);
			rd.dialog.Run ();
			rd.dialog.Destroy ();

			Tools.SetSensitive (dialog, true);
		}

		// Event of pressing "Subjects list"-button
		protected void on_SubjectsListBtn_clicked (object o, EventArgs args)
		{
			Tools.SetSensitive (dialog, false);
			
			SubjectsListDialog sld = new SubjectsListDialog(dialog, this.ClassID);
			sld.dialog.Run ();
			sld.dialog.Destroy ();

			Tools.SetSensitive (dialog, true);
		}
		
		// Event of pressing "Add marks"-button
		protected void on_AddMarksBtn_clicked (object o, EventArgs args)
		{
			Tools.SetSensitive (dialog, false);
			
			AddingMarksDialog amd = new AddingMarksDialog (dialog, this.ClassID);
			amd.dialog.Run ();
			amd.dialog.Destroy ();

			Tools.SetSensitive (dialog, true);
		}
		
		// Pressing up or down in "SchoolYear" field
		protected void on_SchoolYear_value_changed (object o, EventArgs args)
		{
			// Setting SchoolYear2 fires its own handler, which writes back the value SchoolYear
			// already has. GTK emits value-changed only when a value actually changes, so the pair
			// does not loop. Example: start 5 sets end 6, and that handler sets start back to 5
			// with no further signal.
			SchoolYear2.Value = SchoolYear.Value + 1;
		}
		
		// Pressing up or down in "SchoolYear2" field
		protected void on_SchoolYear2_value_changed (object o, EventArgs args)
		{
			// Mirror of the handler above: the end year moves the start year to one less.
			SchoolYear.Value = SchoolYear2.Value - 1;
		}
		
		// change sensitive status of buttons for students list operations
		private void StudentsButtonsSetSensitive (bool sensitive)
		{
			RemoveStudentBtn.Sensitive = sensitive;
			MoveStudentBtn.Sensitive = sensitive;
			OpenStudentBtn.Sensitive = sensitive;
		}
		
		/// <summary>
		/// Called only with true, and only in the constructor for an existing class.
		/// </summary>
		private void ClassButtonsSetSensitive (bool sensitive)
		{
			ReportsBtn.Sensitive = sensitive;
			AddMarksBtn.Sensitive = sensitive;
			SubjectsListBtn.Sensitive = sensitive;
		}
		
		// change sensitive status of OK button and students list frame
		private void SetSensitive ()
		{
			// An empty token disables OK and both frames; ClassFrame also needs a saved class
			// (ClassID not -1).
			if (Token.Text != "")
			{
				OkBtn.Sensitive = true;
				
				StudentsFrame.Sensitive = true;
				
				ClassFrame.Sensitive = ClassID != -1;
			}
			else
			{
				OkBtn.Sensitive = false;
				
				StudentsFrame.Sensitive = false;
				ClassFrame.Sensitive = false;
			}
		}
		
		// creat clolumns for students list
		private void StudentsListCreate ()
		{
			// Column 2 holds the student id and gets no view column; the list starts sorted by
			// last name.
			ListStore store = new ListStore (typeof (string), typeof (string), typeof (int));
			store.SetSortColumnId (1, SortType.Ascending);

			StudentsList.Model = store;
			StudentsList.AppendColumn (Catalog.GetString ("First name"), new Gtk.CellRendererText (), "text", 0);
			StudentsList.AppendColumn (Catalog.GetString ("Last name"), new Gtk.CellRendererText (), "text", 1);

			// Clicking a header sorts the store by that column.
			StudentsList.Columns[0].Clickable = true;
			StudentsList.Columns[0].SortIndicator = true;
			StudentsList.Columns[0].SortColumnId = 0;
			StudentsList.Columns[1].Clickable = true;
			StudentsList.Columns[1].SortIndicator = true;
			StudentsList.Columns[1].SortColumnId = 1;
		}
		
		// reload students list
		private void ReloadStudentsList ()
		{
			Tools.SetSensitive (dialog, false);
			
			// For a new class, ClassID -1 matches no students; a null reader leaves the list as it
			// was.
			IDataReader Reader = DB.Query (String.Format ("SELECT * FROM students WHERE class = {0};", this.ClassID));

			if (Reader != null)
			{
				ListStore store = (ListStore)StudentsList.Model;
				// Cleared only once a reader exists, then refilled with name, surname and id per
				// row.
				store.Clear ();
				
				while (Reader.Read ())
				{
					store.AppendValues (
						(string)Reader ["name"],
						(string)Reader ["surname"],
						(int)Reader ["id"]);
				}
				Reader.Close ();
			}
			
			Tools.SetSensitive (dialog, true);
		}
		
		/// <summary>
		/// Splits the name at the first space into number and token, e.g. "3 A b" gives num "3" and
		/// token "A b". With no space, both stay empty. It then looks the class up in this dialog's
		/// SchoolYear.
		/// </summary>
		private int SearchClass (string ClassFullName)
		{
			string num = "";
			string token = "";

			for (int i=0; i<ClassFullName.Length; i++)
			{
				if (ClassFullName [i] == ' ')
				{
					num = ClassFullName.Substring (0, i);
					token = ClassFullName.Substring (i+1, ClassFullName.Length - i -1);
					break;
				}
			}

			IDataReader Reader = DB.Query (
				String.Format ("SELECT * FROM classes WHERE " +
					"number = '{0}' AND token = '{1}' AND year = '{2}';",
					DB.Escape (num), DB.Escape (token), SchoolYear.Value));
			if (Reader != null)
			{
				if (Reader.Read ())
				{
					int id = (int)Reader ["id"];
					Reader.Close ();
					return id;
				}
				Reader.Close ();
			}
			// -1 when no class row matches or no reader is returned.
			return -1;
		}
	}
}
