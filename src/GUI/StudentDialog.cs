/*
 * Edits one student of a class in a Gtk dialog built from the Glade description. It covers
 * personal data, per-subject marks and semester grades, monthly attendance and remarks, plus a
 * summary page of averages, attendance totals and remark counts. The constructor loads the
 * student's row, the class's subjects and the summaries; the handlers then read and write through
 * SQL strings as the user moves between subjects, semesters, months and tabs. Fields such as
 * CurrentSubject, CurrentSemester and AttendSelectedMonth remember what is on screen, and each
 * save runs before the matching field changes, so old values go to the old key. A new student
 * (StudentID of -1) gets a row when the user first leaves the personal data tab, and from then on
 * StudentID holds its id.
 */
using System;
using System.Data;
using System.Collections;
using Mono.Unix;
using Gtk;
using Gdk;
using Glade;
using esofokles;
using esofokles.Widgets;
using esofokles.GUI;
using esofokles.Engine;
using Settings = esofokles.Engine.Settings;

namespace esofokles.GUI
{
	/// <summary>
	/// Wraps a Glade-built dialog instead of deriving from Dialog; callers work with the public
	/// dialog field and the public entries.
	/// </summary>
	public class StudentDialog
	{
		/// <summary>
		/// Indices of the rows in the SemesterMark combo. Marks 1 to 6 sit at indices 3 to 8, so
		/// index = mark + 2 (mark 4 is Good, index 6). Empty1 and Empty2 are filler rows that
		/// on_SemesterMark_changed steps over.
		/// </summary>
		private enum SemesterMarkEnum
		{
			None = 0, DescriptiveMark = 1,
			Empty1 = 2, Insufficient,	Poor,		Sufficient,
			Good,		VeryGood,	Excellent,	Empty2,
			Discharged,	Ungraded
		};
		/// <summary>
		/// Page indices of MainNotebook in tab order, used wherever the code reads or sets
		/// MainNotebook.Page.
		/// </summary>
		private enum MainNotebookEnum
		{
			Summary = 0, PersonalData,
			MarksList, Attendance, Remarks
		};
		/// <summary>
		/// Counts filled by ReloadRemarksList and shown by LoadRemarksSummary. The fields are
		/// static, so every StudentDialog instance shares one pair of counters and the last reload
		/// wins.
		/// </summary>
		private struct RemarksStats
		{
			public static int Positive = 0;
			public static int Negative = 0;
		};
		/// <summary>
		/// Class the student belongs to; used to list its subjects and to limit the PESEL duplicate
		/// check to classes of the same year.
		/// </summary>
		public int ClassID;
		/// <summary>
		/// Id of the student row, or -1 while the student is not yet inserted;
		/// on_MainNotebook_switch_page replaces -1 with the new id.
		/// </summary>
		public int StudentID;
		/// <summary>
		/// Index into SubjectsList and the Subjects combo of the subject whose grade the form
		/// shows, or -1 for none. SemesterMarkSave writes to this subject, so it must still hold
		/// the old index when a save runs before a switch.
		/// </summary>
		private int CurrentSubject = -1;
		/// <summary>
		/// Month number (1 to 12) whose attendance is loaded in the spin buttons, or 0 for none;
		/// SaveAttendance is called with it before another month is loaded.
		/// </summary>
		private int AttendSelectedMonth;
		/// <summary>
		/// 0 for the first semester and 1 for the second, from Convert.ToInt32(!Semester.Active);
		/// stored as the semester column of marks and semestermarks.
		/// </summary>
		private int CurrentSemester;
		/// <summary>
		/// Previous SemesterMark index, used to tell which way the user moved when landing on a
		/// filler row.
		/// </summary>
		private int CurrentSemestermark;
		/// <summary>
		/// True only while the constructor runs, so on_ShowFirstSemester_toggled sets
		/// CurrentSemester without saving or reloading.
		/// </summary>
		private bool Init;
		/// <summary>
		/// Subject ids parallel to the Subjects combo rows. Entry 0 is the Behaviour pseudo-subject
		/// with id 0; the rest are subjects.id values in combo order.
		/// </summary>
		private ArrayList SubjectsList;
		// General
		public Dialog dialog;
		[Glade.Widget] private Notebook MainNotebook;
		// Personal data tab
		[Glade.Widget] private Notebook MarksNotebook;
		[Glade.Widget] public Entry Name;
		[Glade.Widget] public Entry Surname;
		[Glade.Widget] public Entry Mark;
		[Glade.Widget] public Entry Description;
		[Glade.Widget] public Entry SID;
		[Glade.Widget] public Entry Pesel;
		[Glade.Widget] public Entry BirthPlace;
		[Glade.Widget] public Entry Address;
		[Glade.Widget] public Entry ParentsAddress;
		[Glade.Widget] public Entry Telephone;
		[Glade.Widget] public Entry Father;
		[Glade.Widget] public Entry Mother;
		[Glade.Widget] public Entry BirthDate;
		[Glade.Widget] public TextView Info;
		// Remarks tab
		[Glade.Widget] private Label PositiveRemarksCount;
		[Glade.Widget] private Label NegativeRemarksCount;
		// Summary tab
		[Glade.Widget] private Label NameLabel;
		[Glade.Widget] private Label MarksLabel;
		[Glade.Widget] private Label NotLeaveOfAbsence;
		[Glade.Widget] private Label YearAbsence1;
		[Glade.Widget] private Label YearLateness1;
		[Glade.Widget] private Label YearLOA1;
		[Glade.Widget] private Label YearNLOA1;
		[Glade.Widget] private Label YearAbsence2;
		[Glade.Widget] private Label YearLateness2;
		[Glade.Widget] private Label YearLOA2;
		[Glade.Widget] private Label YearNLOA2;
		[Glade.Widget] private Label AddMarkBtnLbl;
		[Glade.Widget] private Label ClassName;
		[Glade.Widget] private Label AverageS1;
		[Glade.Widget] private Label AverageS2;
		[Glade.Widget] private Label SemMarkLbl;
		[Glade.Widget] private Label BehMarkLbl;
		[Glade.Widget] private Button CancelBtn;
		[Glade.Widget] private Button RemarksRemoveBtn;
		[Glade.Widget] private Button RemarksModifyBtn;
		[Glade.Widget] private Button AddMarkBtn;
		[Glade.Widget] private Button RemoveMarkBtn;
		[Glade.Widget] private Button NewMarkBtn;
		[Glade.Widget] private Button RemarksAddBtn;
		[Glade.Widget] private TreeView RemarksList;
		[Glade.Widget] private TreeView MarksList;
		[Glade.Widget] private ComboBox AttendanceMonth;
		[Glade.Widget] private ComboBox Subjects;
		[Glade.Widget] private ComboBox SemesterMark;
		[Glade.Widget] private ComboBox BehaviourMark;
		[Glade.Widget] private SpinButton AttendanceAbsence;
		[Glade.Widget] private SpinButton Lateness;
		[Glade.Widget] private SpinButton LeaveOfAbsence;
		[Glade.Widget] private CheckButton LatenessIsLOA;
		[Glade.Widget] private Table MarkTable;
		[Glade.Widget] private RadioButton Semester;
		[Glade.Widget] private RadioButton Semester2;
		[Glade.Widget] private TextView DescriptiveMarkText;
		/// <summary>
		/// Date picker for a mark, created in code and attached to MarkTable instead of coming from
		/// the Glade file.
		/// </summary>
		private DateEdit Date;
		private Glade.XML gui;
		/// <summary>
		/// OK button added to the action area in code; it stays insensitive until name, surname and
		/// PESEL all hold text.
		/// </summary>
		private Button24 OkBtn;
		private MessageBox InvalidPeselMsg;
		private MessageBox BoldFieldsMsg;

		public StudentDialog(Gtk.Window parent, int StudentID, int ClassID)
		{
			// Set before any widget is touched, so handlers fired by the initial setup can tell
			// they run during construction.
			Init = true;

			// Builds only the StudentDialog tree from the embedded gui.glade resource. Autoconnect
			// then fills the [Glade.Widget] fields and binds the on_* handlers by name, so those
			// fields are null before this call.
			gui = Glade.XML.FromAssembly("gui.glade", "StudentDialog", null);
			gui.Autoconnect(this);

			dialog = (Dialog)gui.GetWidget("StudentDialog");
			dialog.TransientFor = parent;
			dialog.VBox.BorderWidth = 0;

			dialog.DestroyWithParent = true;
			this.StudentID = StudentID;
			this.ClassID = ClassID;

			// Selection changes are wired by hand because they come from the TreeSelection
			// objects, not from widgets in the Glade tree.
			MarksList.Selection.
				Changed += new EventHandler(on_MarksList_selection_changed);
			RemarksList.Selection.
				Changed += new EventHandler(on_RemarksList_selection_changed);

			// Picks the radio button for the current semester; with Init still true,
			// on_ShowFirstSemester_toggled only records CurrentSemester, which the queries below
			// depend on.
			if (Tools.GetCurrentSemester() == 1)
			{
				Semester.Active = true;
			}
			else
			{
				Semester2.Active = true;
			}

			// Created disabled: for a new student it is turned on only through SetSensitive once
			// the three required fields hold text.
			OkBtn = new Button24(Catalog.GetString("OK"));
			OkBtn.Clicked += new EventHandler(on_OkBtn_clicked);
			dialog.ActionArea.Add(OkBtn);
			OkBtn.Sensitive = false;
			OkBtn.ShowAll();

			// Set the icons so they look pretty
			Icons.AssignWindow(dialog);
			Icons.AssignImage(Icons.STUDENT_HEAD, 
				"StudentImg", gui);
			Icons.AssignImage(Icons.ADD_REMARK_BUTTON, 
				"RemarksAddBtnImg", gui);
			Icons.AssignImage(Icons.REMOVE_REMARK_BUTTON, 
				"RemarksRemoveBtnImg", gui);
			Icons.AssignImage(Icons.MODIFY_REMARK_BUTTON, 
				"RemarksModifyBtnImg", gui);
			Icons.AssignImage(Icons.ADD_MARK_BUTTON, 
				"AddMarkBtnImg", gui);
			Icons.AssignImage(Icons.REMOVE_MARK_BUTTON, 
				"RemoveMarkBtnImg", gui);
			Icons.AssignImage(Icons.NEW_MARK_BUTTON, 
				"NewMarkBtnImg", gui);
			Icons.AssignImage(Icons.OK_BUTTON, 
				OkBtn.Img);
			Icons.AssignImage(Icons.CANCEL_BUTTON, 
				"CancelBtnImg", gui);
			Icons.AssignImage(Icons.SUBJECTS_LIST_BUTTON, 
				"SubjectsListBtnImg", gui);
			Icons.AssignImage(Icons.SUMMARY_TAB, 
				"SummaryImg", gui);
			Icons.AssignImage(Icons.PERSONAL_DATA, 
				"PersonalDataImg", gui);
			Icons.AssignImage(Icons.MARKS, 
				"MarksListImg", gui);
			Icons.AssignImage(Icons.ATTENDANCE, 
				"AttendanceImg", gui);
			Icons.AssignImage(Icons.REMARKS, 
				"RemarksImg", gui);
			Icons.AssignImage(Icons.NEXT_BUTTON, 
				"MoreBtnImg2", gui);
			Icons.AssignImage(Icons.NEXT_BUTTON, 
				"MoreBtnImg3", gui);
			Icons.AssignImage(Icons.NEXT_BUTTON, 
				"MoreBtnImg4", gui);
			Colors.Modify(Colors.HEAD, "NameViewport", gui);
			Colors.Modify(Colors.BG, "SummaryBg", gui);

			// The bold-fields hint and the PESEL error are placed on the personal data page and
			// hidden; later handlers show them as the fields change.
			BoldFieldsMsg = new MessageBox(MessageBox.MsgType.info, 
				false, 8, 300, 
				Catalog.GetString("<b>Bold fields</b> must be filled in !"));
			BoldFieldsMsg.AddToBox("PersonalDataPage", gui);
			BoldFieldsMsg.Hide();

			MessageBox InfoMsg = new MessageBox(MessageBox.MsgType.info, 
				false, 0, 300, 
				Catalog.GetString("If you want to add a subject to above list, click on <u>Subjects list</u> button."));
			InfoMsg.AddToBox("info1", gui);

			InvalidPeselMsg = new MessageBox(MessageBox.MsgType.error,
				false, 8, 200, 
				Catalog.GetString("Invalid PESEL number !"));
			InvalidPeselMsg.AddToBox("PersonalDataPage", gui);
			InvalidPeselMsg.Hide();

			IDataReader reader;
			// Fills the class heading from the first classes row; with no row the label keeps its
			// Glade text.
			reader = DB.Query("SELECT * FROM classes where id = " + ClassID + ";");
			
			if (reader != null)
			{
				if (reader.Read())
				{
					ClassName.Text = string.Format(
						Catalog.GetString("Class: {0} {1}, Educator: {2}"),
						reader["number"], (string)reader["token"],
						(string)reader["description"]);
				}
				reader.Close();
			}

			// Both lists need their stores and columns before anything reloads into them.
			RemarksListCreate();
			MarksListCreate();
			ReloadBehaviourMark();

			Date = new DateEdit();
			MarkTable.Attach(Date, 2, 3, 1, 2);

			// New students open on the personal data tab, since leaving it is refused until name,
			// surname and PESEL are filled.
			if (StudentID == -1)
			{
				MainNotebook.Page = (int) MainNotebookEnum.PersonalData;
			}

			Tools.SetSensitive(dialog, false);

			// For a new student Cancel is offered and the bold-fields hint is shown, because
			// nothing is stored yet.
			if (StudentID == -1)
			{
				CancelBtn.Show();
				BoldFieldsMsg.Show();
				// Finds no remarks, so the shared counters start from zero for the new student.
				ReloadRemarksList();
			}
			else
			{
				// An existing student has no Cancel: the handlers write changes as the user works,
				// so there is nothing to undo.
				CancelBtn.Hide();

				// Copies every personal field into the form; the casts expect the row to exist and
				// each column to be a non-null string.
				reader = DB.Query(string.Format(
					"SELECT * FROM students WHERE id = '{0}';", StudentID));
				
				if (reader != null)
				{
					/* Load all fields known from DB */
					reader.Read();
					Name.Text = (string)reader["name"];
					Surname.Text = (string)reader["surname"];
					Pesel.Text = (string)reader["pesel"];
					SID.Text = (string)reader["sid"];
					BirthPlace.Text = (string)reader["birthplace"];
					Address.Text = (string)reader["address"];
					ParentsAddress.Text = (string)reader["parentsaddress"];
					Telephone.Text = (string)reader["telephone"];
					Father.Text = (string)reader["father"];
					Mother.Text = (string)reader["mother"];
					Info.Buffer.Text = (string)reader["info"];
					BirthDate.Text = (string)reader["birthdate"];
					reader.Close();
				}
				// Fills the remark counters that LoadRemarksSummary shows below, then enables OK
				// for the loaded data.
				ReloadRemarksList();
				SetSensitive();
			}
			// Restores the last choice of whether lateness counts toward excusable absence;
			// on_LatenessIsLOA_toggled stores it back.
			LatenessIsLOA.Active = Settings.GetBool("LatenessIsLOA");

			Autocompletion.Assign(Name, 
								  Field.StudentsName);
			Autocompletion.Assign(BirthPlace, 
								  Field.StudenstBirthplace);
			Autocompletion.Assign(Description, 
								  Field.MarksComment);

			// Builds the Subjects combo and SubjectsList side by side, so a combo index maps to a
			// subject id. Behaviour comes first with id 0, the same subject value used for
			// behaviour rows in semestermarks.
			SubjectsList = new ArrayList();

			Subjects.AppendText(Catalog.GetString("Behaviour"));
			SubjectsList.Add(0);

			reader = DB.Query(string.Format(
				"SELECT * FROM subjects WHERE class = '{0}' ORDER by subject;", 
				ClassID
				));

			if (reader != null)
			{
				while (reader.Read())
				{
					Subjects.AppendText((string)reader["subject"]);
					SubjectsList.Add((int)reader["id"]);
				}
				reader.Close();

				/* Activate first subject in the list */
				TreeIter iter;
				// When on_Subjects_changed runs for this selection, CurrentSubject is still -1, so
				// its save step does nothing and only the Behaviour grade and marks are loaded.
				if (Subjects.Model.GetIterFirst(out iter))
				{
					Subjects.Active = 0;
				}

				// The summaries are loaded only when the subjects query returned a reader.
				LoadSchoolYearAttendanceSummary();
				LoadRemarksSummary();
				LoadAverage();
			}

			// Selects today's month through SetSelectedMonth, so July and August select index 0
			// and leave the attendance inputs disabled.
			SetSelectedMonth(DateTime.Today.Month);

			Init = false;
		}

		/// <summary>
		/// Checks PESEL uniqueness across all classes of this class's school year, then writes what
		/// is still only on screen. An existing student's own row is excluded by id. While
		/// StudentID is still -1, nothing is saved and the check covers every student of that year.
		/// </summary>
		protected void on_OkBtn_clicked(object o, EventArgs args)
		{
			if (StudentID != -1)
			{
				IDataReader reader;
				reader = DB.Query(string.Format(
					"SELECT * FROM students WHERE pesel = '{0}' AND id != '{1}' AND class = ANY(select id from classes where year = ANY(SELECT year from classes where id = '{2}'));",
					DB.Escape(Pesel.Text), StudentID, ClassID));

				if (reader != null)
				{
					if (reader.Read())
					{
						Tools.SetSensitive(dialog, false);
						MainNotebook.Page = (int) MainNotebookEnum.PersonalData;
						MessageDialog dlg = new MessageDialog(dialog, 
							DialogFlags.DestroyWithParent,
							MessageType.Error, ButtonsType.Close,
							Catalog.GetString("Student with the same PESEL number already exists !"));
						dlg.Run();
						dlg.Destroy();
						Tools.SetSensitive(dialog, true);
						dialog.Focus = Pesel;
						reader.Close();
						return;
					}
					reader.Close();
				}

				// Attendance, semester grade and behaviour grade are written only when something
				// switches away from them, so the values still on screen are flushed here before
				// closing.
				SaveAttendance(AttendSelectedMonth);
				SemesterMarkSave();
				// With no subject current, SemesterMarkSave skips its own SaveBehaviourMark call,
				// so behaviour is saved here instead.
				if (CurrentSubject == -1)
				{
					SaveBehaviourMark();
				}
			}
			// else If user adds new student
			else 
			{
				IDataReader reader;
				reader = DB.Query(string.Format(
					"SELECT * FROM students WHERE pesel = '{0}' AND class = ANY(select id from classes where year = ANY(SELECT year from classes where id = '{1}'));",
					DB.Escape(Pesel.Text), ClassID));

				if (reader != null)
				{
					if (reader.Read())
					{
						Tools.SetSensitive(dialog, false);
						MainNotebook.Page = (int) MainNotebookEnum.PersonalData;
						MessageDialog dlg = new MessageDialog(dialog, 
							DialogFlags.DestroyWithParent,
							MessageType.Error, ButtonsType.Close,
							Catalog.GetString("Student with the same PESEL number already exists !"));
						dlg.Run();
						dlg.Destroy();
						Tools.SetSensitive(dialog, true);
						dialog.Focus = Pesel;
						reader.Close();
						return;
					}
					reader.Close();
				}
			}
			// Remembers the entered name and birthplace for later autocompletion, but only after
			// the checks pass.
			Autocompletion.AddText(Name, Field.StudentsName);
			Autocompletion.AddText(BirthPlace, Field.StudenstBirthplace);

			dialog.Respond(ResponseType.Ok);
		}
		/// <summary>
		/// Guards every tab change. It requires name, surname and PESEL and rejects a PESEL used by
		/// another student of the same year. It inserts a new student the first time the checks
		/// pass, and it saves and refreshes the summary when the summary page is reported.
		/// </summary>
		protected void on_MainNotebook_switch_page(object o, SwitchPageArgs args)
		{
			if (MainNotebook.Page == (int) MainNotebookEnum.PersonalData)
			{
				return;
			}

			IDataReader reader;

			// Each refusal switches back to the personal data tab and shows a modal message,
			// returning before any insert.
			if (Name.Text == "" || Surname.Text == "" || Pesel.Text == "")
			{
				Tools.SetSensitive(dialog, false);
				MainNotebook.Page = (int) MainNotebookEnum.PersonalData;
				MessageDialog dlg = new MessageDialog(dialog, 
					DialogFlags.DestroyWithParent,
					MessageType.Warning, ButtonsType.Close,
					Catalog.GetString("First you must fill <b>First name</b>, <b>Last name</b> and <b>PESEL</b> fields !")
					);
				dlg.Run();
				dlg.Destroy();
				Tools.SetSensitive(dialog, true);
				return;
			}

			reader = DB.Query(string.Format(
				"SELECT * FROM students WHERE pesel = '{0}' AND id != '{1}' AND class = ANY(select id from classes where year = ANY(SELECT year from classes where id = '{2}'));",
				DB.Escape(Pesel.Text), StudentID, ClassID));

			if (reader != null)
			{
				if (reader.Read())
				{
					Tools.SetSensitive(dialog, false);
					MainNotebook.Page = (int) MainNotebookEnum.PersonalData;
					MessageDialog dlg = new MessageDialog(dialog, 
						DialogFlags.DestroyWithParent,
						MessageType.Error, ButtonsType.Close,
						Catalog.GetString("Student with the same PESEL number already exists !"));
					dlg.Run();
					dlg.Destroy();
					Tools.SetSensitive(dialog, true);
					dialog.Focus = Pesel;
					reader.Close();
					return;
				}
				reader.Close();
			}

			// Insert new student
			if (StudentID == -1)
			{
				Tools.SetSensitive(dialog, false);

				// Inserts the student with every personal field, then looks the new row up by
				// class, surname and PESEL to learn its id. From here on StudentID is valid, and
				// Cancel is hidden because the row already exists.
				DB.FastQuery(string.Format(
					"INSERT INTO students (class, name, surname, pesel, sid, birthdate, birthplace, address, parentsaddress, telephone, father, mother, info) " +
					"VALUES ({0}, '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}', '{12}');",
					ClassID, 
					DB.Escape(Name.Text), 
					DB.Escape(Surname.Text),
					DB.Escape(Pesel.Text), 
					DB.Escape(SID.Text), 
					DB.Escape(BirthDate.Text),
					DB.Escape(BirthPlace.Text), 
					DB.Escape(Address.Text), 
					DB.Escape(ParentsAddress.Text),
					DB.Escape(Telephone.Text), 
					DB.Escape(Father.Text), 
					DB.Escape(Mother.Text), 
					DB.Escape(Info.Buffer.Text)
					));

				reader = DB.Query(string.Format(
					"SELECT id from students where (class = '{0}') AND (surname = '{1}') AND (pesel = '{2}');",
					ClassID, DB.Escape(Surname.Text), DB.Escape(Pesel.Text)));

				if (reader != null)
				{
					reader.Read();
					StudentID = (int) reader["id"];
					reader.Close();
				}

				CancelBtn.Hide();

				Tools.SetSensitive(dialog, true);
			}

			// Before the summary is shown, the grade, the current month's attendance and behaviour
			// are written, so the year totals and averages read back include them.
			if (MainNotebook.Page == (int) MainNotebookEnum.Summary)
			{
				Tools.SetSensitive(dialog, false);
				SemesterMarkSave();
				SaveAttendance(AttendSelectedMonth);
				LoadSchoolYearAttendanceSummary();
				LoadRemarksSummary();
				if (CurrentSubject == -1)
				{
					SaveBehaviourMark();
				}
				LoadAverage();
				Tools.SetSensitive(dialog, true);
			}

		}

		/// <summary>
		/// OK is enabled and the bold-fields hint is hidden exactly when name, surname and PESEL
		/// are all non-empty; the two conditions are complements.
		/// </summary>
		private void SetSensitive()
		{
			OkBtn.Sensitive = Name.Text != "" && 
				Surname.Text != "" && Pesel.Text != "";
			BoldFieldsMsg.Visible = Name.Text == "" || 
				Surname.Text == "" || Pesel.Text == "";
		}

		protected void on_Name_changed(object o, EventArgs args)
		{
			SetSensitive();

			// Keeps the summary heading in step with both name fields; the surname handler builds
			// the same markup.
			NameLabel.Markup = "<span weight='bold' size='x-large'>" 
				+ Name.Text + " " + Surname.Text + "</span>";
		}

		protected void on_Surname_changed(object o, EventArgs args)
		{
			SetSensitive();

			NameLabel.Markup = "<span weight='bold' size='x-large'>" 
				+ Name.Text + " " + Surname.Text + "</span>";
		}

		protected void on_Pesel_changed(object o, EventArgs args)
		{
			SetSensitive();
			
			// Only a full 11-character PESEL is validated: a valid one resets the entry colours
			// and hides the error, an invalid one tints the background and shows InvalidPeselMsg.
			// Any other length gets a neutral tint and no error, so the message does not flash
			// while typing.
			if (Pesel.Text.Length == 11)
			{
				if (Tools.CheckPesel(Pesel.Text))
				{
					Pesel.ModifyText(StateType.Normal);
					Pesel.ModifyBase(StateType.Normal);
					InvalidPeselMsg.Hide();
				}
				else
				{
					Pesel.ModifyBase(StateType.Normal, 
						new Gdk.Color(255, 185, 185));
					InvalidPeselMsg.Show();
				}
			}
			else
			{
				Pesel.ModifyText(StateType.Normal);
				Pesel.ModifyBase(StateType.Normal, 
					new Gdk.Color(255, 255, 226));
				InvalidPeselMsg.Hide();
			}
		}

		protected void on_ParentsAddress_focus_in_event(object o, FocusInEventArgs args)
		{
			// Pre-fills the parents' address with the student's own only while it is empty, so a
			// typed value is not overwritten.
			if (ParentsAddress.Text == "")
			{
				ParentsAddress.Text = Address.Text;
			}
		}

		protected void on_Pesel_focus_out_event(object o, FocusOutEventArgs args)
		{
			// Derives the birth date from a valid PESEL only when BirthDate is empty; an invalid
			// PESEL leaves it untouched.
			if (BirthDate.Text == "" && Tools.CheckPesel(Pesel.Text))
			{
				BirthDate.Text = 
					Tools.GetDateFromPesel(Pesel.Text);
			}
		}

		protected void on_MoreAttendance_clicked(object o, EventArgs args)
		{
			MainNotebook.Page = (int) MainNotebookEnum.Attendance;
		}

		protected void on_MoreAverage_clicked(object o, EventArgs args)
		{
			MainNotebook.Page = (int) MainNotebookEnum.MarksList;
		}

		protected void on_MoreRemarks_clicked(object o, EventArgs args)
		{
			MainNotebook.Page = (int) MainNotebookEnum.Remarks;
		}

		/// <summary>
		/// Shows the RemarksStats counters as they stand; they match this student only after
		/// ReloadRemarksList has run for them.
		/// </summary>
		private void LoadRemarksSummary()
		{
			NegativeRemarksCount.Text = 
				RemarksStats.Negative.ToString();
			PositiveRemarksCount.Text = 
				RemarksStats.Positive.ToString();
		}

		/// <summary>
		/// Computes per-semester averages of final grades from semestermarks, limited to subjects
		/// flagged average = 1 and leaving out subject 0 (Behaviour). Only marks 2 to 6 count, so
		/// mark 1 and special codes are skipped. Semester 0 feeds the first average and any other
		/// value the second.
		/// </summary>
		private void LoadAverage()
		{
			IDataReader reader = DB.Query(
				"SELECT semestermarks.mark,semestermarks.semester,subjects.average FROM semestermarks,subjects " +
				"WHERE semestermarks.student = '" + StudentID + "' AND subjects.average = '1' AND " +
				"semestermarks.subject = subjects.id " +
				"AND (semestermarks.subject != '0');");
			float Aver1 = 0, Aver2 = 0;
			int Subj = 0, Subj2 = 0;
			int temp = 0;

			if (reader != null)
			{
				while (reader.Read())
				{
					// For first-semester marks 4, 5 and 1, the 1 is skipped and the result is (4 +
					// 5) / 2 = 4.5.
					if ((int)reader["mark"] >= 2 && 
						(int)reader["mark"] <= 6)
					{
						temp = (int) reader["mark"];
					}
					else
					{
						continue;
					}

					if ((int)reader["semester"] == 0)
					{
						Aver1 += temp;
						++Subj;
					}
					else
					{
						Aver2 += temp;
						++Subj2;
					}
				}
				reader.Close();
			}

			// With no counted marks, the float division 0 / 0 gives NaN instead of throwing; the
			// Subj checks below then show None instead of the number.
			Aver1 = Aver1 / Subj;
			Aver2 = Aver2 / Subj2;

			if (Subj > 0)
			{
				// Rounded to two places, so a total of 13 over 3 subjects shows as 4.33.
				AverageS1.Text =
					string.Format("{0}", 
						decimal.Round(Convert.ToDecimal(Aver1), 2));
			}
			else
			{
				AverageS1.Text = Catalog.GetString("None");
			}

			if (Subj2 > 0)
			{
				AverageS2.Text = 
					string.Format("{0}", 
						decimal.Round(Convert.ToDecimal(Aver2), 2));
			}
			else
			{
				AverageS2.Text = Catalog.GetString("None");
			}
		}

		/// <summary>
		/// Four columns: date, mark and comment are shown and sortable, while column 3 keeps
		/// marks.id hidden for updates and deletes.
		/// </summary>
		private void MarksListCreate()
		{
			ListStore store = new ListStore (typeof(string), 
				typeof(string), typeof(string), typeof(int));
			
			store.SetSortColumnId(0, SortType.Ascending);
			MarksList.Model = store;

			MarksList.AppendColumn(Catalog.GetString("Date"), new CellRendererText(), "text", 0);
			MarksList.AppendColumn(Catalog.GetString("Mark"), new CellRendererText(), "text", 1);
			MarksList.AppendColumn(Catalog.GetString("Comment"), new CellRendererText(), "text", 2);
			MarksList.Columns[0].Clickable = true;
			MarksList.Columns[0].SortIndicator = true;
			MarksList.Columns[0].SortColumnId = 0;
			MarksList.Columns[1].Clickable = true;
			MarksList.Columns[1].SortIndicator = true;
			MarksList.Columns[1].SortColumnId = 1;
			MarksList.Columns[2].Clickable = true;
			MarksList.Columns[2].SortIndicator = true;
			MarksList.Columns[2].SortColumnId = 2;
		}

		private void ReloadMarksList()
		{
			// Nothing is loaded while no subject is active. The store is cleared only when a
			// reader comes back, so otherwise the previous list stays.
			if (Subjects.Active == -1) return;

			// Marks for the active subject's id in the current semester.
			IDataReader reader = DB.Query(
				"SELECT * FROM marks WHERE student = '" + StudentID
				+ "' AND subject = '" 
				+ DB.Escape(SubjectsList[Subjects.Active].ToString())
				+ "' AND semester = '" + CurrentSemester + "';"
				);
			
			if (reader != null)
			{
				ListStore store = (ListStore) MarksList.Model;

				store.Clear();

				while (reader.Read())
				{
					store.AppendValues((string) reader["date"],
						(string) reader["mark"],
						(string) reader["description"],
						(int) reader["id"]);
				}
				reader.Close();
			}
		}

		/// <summary>
		/// The behaviour grade is stored as the BehaviourMark combo index itself under subject 0;
		/// with no row for this semester the combo falls back to index 0.
		/// </summary>
		private void ReloadBehaviourMark()
		{
			IDataReader reader = DB.Query(
				"SELECT * FROM semestermarks WHERE student = '" 
				+ this.StudentID
				+ "' AND subject = '0' AND semester = '" 
				+ CurrentSemester + "';"
				);
			
			if (reader != null)
			{
				if (reader.Read())
				{
					BehaviourMark.Active = (int) reader["mark"];
				}
				else
				{
					BehaviourMark.Active = 0;
				}
				reader.Close();
			}
		}

		/// <summary>
		/// Maps the stored grade of the active subject to a SemesterMark index. Special codes go to
		/// their own rows and marks 1 to 6 go to mark + 2 (5 becomes 7, VeryGood). Any other value,
		/// or a missing row, gives None. The descriptive text is loaded with it.
		/// </summary>
		private void ReloadSemesterMark()
		{
			TreeIter iter;

			if (Subjects.GetActiveIter(out iter))
			{
				IDataReader reader = DB.Query(
					"SELECT * FROM semestermarks WHERE student = '" 
					+ StudentID + "' AND subject = '"
					+ DB.Escape(SubjectsList[Subjects.Active].ToString()) 
					+ "' AND semester = '" + CurrentSemester + "';"
					);

				if (reader != null)
				{
					if (reader.Read())
					{
						if ((int) reader["mark"] == (int) Engine.Mark.Missing)
						{
							SemesterMark.Active = (int) SemesterMarkEnum.None;
						}
						else if ((int) reader["mark"] == (int) Engine.Mark.Discharged)
						{
							SemesterMark.Active = (int) SemesterMarkEnum.Discharged;
						}
						else if ((int) reader["mark"] == (int) Engine.Mark.NoGrades)
						{
							SemesterMark.Active = (int) SemesterMarkEnum.Ungraded;
						}
						else if ((int) reader["mark"] == (int) Engine.Mark.NotClassified)
						{
							SemesterMark.Active = (int) SemesterMarkEnum.DescriptiveMark;
						}
						else if ((int) reader["mark"] >= 1 && (int) reader["mark"] <= 6)
						{
							SemesterMark.Active = (int) reader["mark"] + 2;
						}
						else
						{
							SemesterMark.Active = (int) SemesterMarkEnum.None;
						}
						DescriptiveMarkText.Buffer.Text = (string) reader["description"];
					}
					else
					{
						SemesterMark.Active = (int) SemesterMarkEnum.None;
						DescriptiveMarkText.Buffer.Text = "";
					}
					reader.Close();
				}
			}
		}

		/// <summary>
		/// Inverse of the mapping in ReloadSemesterMark: a special row gives its Engine.Mark code,
		/// and any other index gives index - 2 (Excellent, 8, gives 6). Returns double although
		/// every value is whole.
		/// </summary>
		private double GetSemesterMark()
		{
			if (SemesterMark.Active == (int) SemesterMarkEnum.None)
			{
				return (int) Engine.Mark.Missing;
			}
			else if (SemesterMark.Active == (int) SemesterMarkEnum.Discharged)
			{
				return (int) Engine.Mark.Discharged;
			}
			else if (SemesterMark.Active == (int) SemesterMarkEnum.Ungraded)
			{
				return (int) Engine.Mark.NoGrades;
			}
			else if (SemesterMark.Active == (int) SemesterMarkEnum.DescriptiveMark)
			{
				return (int) Engine.Mark.NotClassified;
			}
			else
			{
				return SemesterMark.Active - 2;
			}
		}

		/// <summary>
		/// Writes the behaviour grade for this student and semester: an existing subject 0 row is
		/// updated, otherwise one is inserted, always with an empty description. The reader is
		/// closed before the write runs.
		/// </summary>
		private void SaveBehaviourMark()
		{
			IDataReader reader = DB.Query(
				"SELECT * FROM semestermarks WHERE student = '" 
				+ this.StudentID + "' AND subject = '0' AND semester = '" 
				+ CurrentSemester + "';"
				);
			
			if (reader != null)
			{
				if (reader.Read())
				{
					reader.Close();
					DB.FastQuery(string.Format(
						"UPDATE semestermarks SET mark = '{0}', description = '{1}' " +
						"WHERE student = '{2}' AND subject = '0' AND semester = '{3}';",
						BehaviourMark.Active, "", StudentID, CurrentSemester
						));
				}
				else
				{
					reader.Close();
					DB.FastQuery(string.Format(
						"INSERT INTO semestermarks(semester, student, subject, mark, description) " +
						"VALUES('{0}', '{1}', '0', '{2}', '');",
						CurrentSemester, StudentID, BehaviourMark.Active
						));
				}
			}
		}

		/// <summary>
		/// Writes the grade on screen to the subject at CurrentSubject for the current semester,
		/// updating the semestermarks row or inserting one. Callers run it before changing
		/// CurrentSubject or CurrentSemester, so the grade reaches the old key. Does nothing when
		/// CurrentSubject is -1.
		/// </summary>
		private void SemesterMarkSave()
		{
			if (CurrentSubject != -1)
			{
				IDataReader reader = DB.Query(string.Format(
					"SELECT * FROM semestermarks " +
					"WHERE student = '{0}' AND subject = '{1}' AND semester = '{2}';",
					StudentID, SubjectsList[CurrentSubject], 
					CurrentSemester
					));

				if (reader != null)
				{
					if (reader.Read())
					{
						reader.Close();
						DB.FastQuery(string.Format(
							"UPDATE semestermarks SET mark = '{0}', description = '{1}' " +
							"WHERE student = '{2}' AND subject = '{3}' AND semester = '{4}';",
							GetSemesterMark(),
							DB.Escape(DescriptiveMarkText.Buffer.Text), 
							StudentID, SubjectsList[CurrentSubject], 
							CurrentSemester
							));
					}
					else
					{
						reader.Close();
						DB.FastQuery(string.Format(
							"INSERT INTO semestermarks(semester, student, subject, mark, description) " +
							"VALUES('{0}', '{1}', '{2}', '{3}', '{4}');",
							CurrentSemester, StudentID,
							SubjectsList[CurrentSubject],
							GetSemesterMark(), 
							DB.Escape(DescriptiveMarkText.Buffer.Text)
							));
					}
				}

				// When Behaviour (index 0, id 0) is current, the write above puts the SemesterMark
				// value into the subject 0 row; this call then overwrites it with the
				// BehaviourMark index, so the order matters.
				SaveBehaviourMark();
			}
		}

		/// <summary>
		/// Shows the descriptive text page for DescriptiveMark and the marks page otherwise, and
		/// keeps a filler row from staying selected.
		/// </summary>
		protected void on_SemesterMark_changed(object o, EventArgs args)
		{
			MarksLabel.Visible = 
				(SemesterMark.Active != (int) SemesterMarkEnum.DescriptiveMark);

			if (SemesterMark.Active == (int) SemesterMarkEnum.DescriptiveMark)
			{
				MarksNotebook.Page = 1;
			}
			else
			{
				MarksNotebook.Page = 0;
			}

			// A filler row is stepped over in the direction of the move: going from
			// DescriptiveMark (1) onto Empty1 (2) continues to Insufficient (3), and going from
			// Insufficient (3) onto Empty1 goes back to DescriptiveMark (1). The assignment fires
			// this handler again for the new row.
			if (SemesterMark.Active == (int) SemesterMarkEnum.Empty1 || 
				SemesterMark.Active == (int) SemesterMarkEnum.Empty2)
			{
				if (CurrentSemestermark < SemesterMark.Active)
				{
					++SemesterMark.Active;
				}
				else
				{
					--SemesterMark.Active;
				}
			}

			// Recorded after the skip, so the next move is judged from the row actually selected.
			CurrentSemestermark = SemesterMark.Active;
		}

		/// <summary>
		/// Saves the grade of the subject being left while CurrentSubject still points at it,
		/// clears the mark editor, then loads the new subject's marks and grade. Index 0 swaps the
		/// semester-grade combo for the behaviour combo.
		/// </summary>
		protected void on_Subjects_changed(object o, EventArgs args)
		{
			Tools.SetSensitive(dialog, false);
			SemesterMarkSave();
			ClearMarksFields();
			TreeIter iter;

			if (Subjects.GetActiveIter(out iter))
			{
				CurrentSubject = Subjects.Active;
				ReloadMarksList();
				ReloadSemesterMark();
				MarkTable.Sensitive = true;
				MarksList.Sensitive = true;
				BehMarkLbl.Visible = (Subjects.Active == 0);
				SemMarkLbl.Visible = (Subjects.Active != 0);
				SemesterMark.Visible = (Subjects.Active != 0);
				BehaviourMark.Visible = (Subjects.Active == 0);
			}
			else
			{
				MarkTable.Sensitive = false;
				MarksList.Sensitive = false;
			}

			Tools.SetSensitive(dialog, true);
		}

		/// <summary>
		/// Saves the current grade first, because the subject dialog can change the list and the
		/// old index would no longer match.
		/// </summary>
		protected void on_SubjectsListBtn_clicked(object o, EventArgs args)
		{
			SemesterMarkSave();
			SubjectsListDialog subjectslistDialog = 
				new SubjectsListDialog(dialog, ClassID);
			Tools.SetSensitive(dialog, false);

			if (subjectslistDialog.dialog.Run() == (int) ResponseType.Ok)
			{
				ListStore store = (ListStore) subjectslistDialog.SubjectsList.Model;
				TreeIter iter;

				// Rebuilds the combo from the subject dialog's store, taking the name from column
				// 0 and the id from column 2. Behaviour is put back in front as entry 0. The old
				// grade was saved above, and its index means nothing in the new list.
				CurrentSubject = -1;
				// Empties the combo one row at a time from the front until the model has no first
				// row.
				while (Subjects.Model.GetIterFirst(out iter))
				{
					Subjects.RemoveText(0);
				}

				SubjectsList = new ArrayList();

				Subjects.AppendText(Catalog.GetString("Behaviour"));
				SubjectsList.Add(0);

				// Walks the returned store in order, so the combo follows the subject dialog's
				// order instead of the ORDER BY subject used in the constructor.
				bool go = store.GetIterFirst(out iter);
				while (go)
				{
					Subjects.AppendText((string) store.GetValue(iter, 0));
					SubjectsList.Add((int) store.GetValue(iter, 2));
					go = store.IterNext(ref iter);
				}

				// Behaviour was just appended, so this check always succeeds; selecting index 0
				// re-enables the editor and loads the Behaviour grade.
				if (Subjects.Model.GetIterFirst(out iter))
				{
					Subjects.Active = 0;
					MarkTable.Sensitive = true;
					MarksList.Sensitive = true;
				}
				else
				{
					MarkTable.Sensitive = false;
					MarksList.Sensitive = false;
				}
			}

			subjectslistDialog.dialog.Destroy();
			Tools.SetSensitive(dialog, true);
		}

		/// <summary>
		/// Switching semester saves the grade and behaviour under the old CurrentSemester, then
		/// flips it and reloads marks, grade and behaviour for the new one. This order of save,
		/// flip and reload keeps each semester's values apart.
		/// </summary>
		protected void on_ShowFirstSemester_toggled(object o, EventArgs args)
		{
			if (Init)
			{
				CurrentSemester = Convert.ToInt32(!Semester.Active);
				return;
			}

			Tools.SetSensitive(dialog, false);
			SemesterMarkSave();
			SaveBehaviourMark();
			CurrentSemester = Convert.ToInt32(!Semester.Active);
			TreeIter iter;

			if (Subjects.GetActiveIter(out iter))
			{
				// Ties CurrentSubject to the active combo row, so the next save targets the
				// subject on screen.
				CurrentSubject = Subjects.Active;
			}
			ReloadMarksList();
			ReloadSemesterMark();
			ReloadBehaviourMark();
			Tools.SetSensitive(dialog, true);
		}

		/// <summary>
		/// Non-empty text enables Add and New; empty text disables only Add and leaves the others
		/// as they were (-1).
		/// </summary>
		protected void on_Mark_changed(object o, EventArgs args)
		{
			if (Mark.Text != "")
			{
				MarksBtnsSetSensitive(1, -1, 1);
			}
			else
			{
				MarksBtnsSetSensitive(0, -1, -1);
			}
		}

		/// <summary>
		/// Enter in either mark entry acts like the Add or Save button.
		/// </summary>
		protected void on_Mark_activate(object o, EventArgs args)
		{
			on_AddMarkBtn_clicked(null, null);
		}

		protected void on_Description_activate(object o, EventArgs args)
		{
			on_AddMarkBtn_clicked(null, null);
		}

		/// <summary>
		/// Selecting a row loads it into the editor and turns Add into Save for that row;
		/// ClearMarksFields runs first so no leftover value stays. Losing the selection disables
		/// Remove and goes back to Add mode.
		/// </summary>
		protected void on_MarksList_selection_changed(object o, EventArgs args)
		{
			TreeModel model;
			TreeIter iter;

			if (MarksList.Selection.GetSelected(out model, out iter))
			{
				ClearMarksFields();
				Date.SetDate((string) model.GetValue(iter, 0));
				Mark.Text = (string) model.GetValue(iter, 1);
				Description.Text = (string) model.GetValue(iter, 2);
				MarksBtnsSetSensitive(-1, 1, 1);
				SetButtonSave(true);
			}
			else
			{
				MarksBtnsSetSensitive(-1, 0, 1);
				SetButtonSave(false);
			}
		}

		/// <summary>
		/// Clears the editor and goes back to Add mode; all three buttons stay off until typing in
		/// Mark enables Add and New.
		/// </summary>
		protected void on_NewMarkBtn_clicked(object o, EventArgs args)
		{
			ClearMarksFields();
			MarksBtnsSetSensitive(0, 0, 0);
			SetButtonSave(false);
			dialog.Focus = Mark;
		}

		/// <summary>
		/// Inserts or updates a mark depending on the button label. SetButtonSave sets the
		/// translated Save text for an edited row, so the label text itself is the mode flag. An
		/// empty Mark does nothing.
		/// </summary>
		protected void on_AddMarkBtn_clicked(object o, EventArgs args)
		{
			if (Mark.Text == "") return;

			TreeIter iter;
			Subjects.GetActiveIter(out iter);

			Tools.SetSensitive(dialog, false);

			if (AddMarkBtnLbl.Text == Catalog.GetString("Save"))
			{
				TreeModel model;
				TreeIter sel_iter;

				// The update uses the hidden marks.id from column 3 and sends three UPDATE
				// statements as one string.
				if (MarksList.Selection.GetSelected(out model, out sel_iter))
				{
					string query = "";

					query += string.Format(
						"UPDATE marks SET mark = '{0}' WHERE id = '{1}';",
						DB.Escape(Mark.Text), model.GetValue(sel_iter, 3)
						);
					query += string.Format(
						"UPDATE marks SET description = '{0}' WHERE id = '{1}';",
						DB.Escape(Description.Text), model.GetValue(sel_iter, 3)
						);
					query += string.Format(
						"UPDATE marks SET date = '{0}' WHERE id = '{1}';",
						Date.GetDateString(), model.GetValue(sel_iter, 3)
						);

					DB.FastQuery(query);
				}
			}
			else
			{
				// A new mark goes to the active subject's id and the current semester, with the
				// picker's date.
				DB.FastQuery(string.Format(
					"INSERT INTO marks (student, semester, subject, mark, date, description) " +
					"VALUES('{0}', '{1}', '{2}', '{3}', '{4}', '{5}');",
					StudentID, CurrentSemester,
					DB.Escape(SubjectsList[Subjects.Active].ToString()),
					DB.Escape(Mark.Text), 
					Date.GetDateString(), DB.Escape(Description.Text)
					));
			}

			// Afterwards the list is reloaded, the editor is cleared and back in Add mode, and
			// focus returns to Mark for the next entry.
			Autocompletion.AddText(Description, Field.MarksComment);
			ReloadMarksList();
			ClearMarksFields();
			SetButtonSave(false);
			Tools.SetSensitive(dialog, true);
			dialog.Focus = Mark;
		}

		/// <summary>
		/// Deletes the selected mark by its hidden id, then resets the editor and turns all three
		/// mark buttons off.
		/// </summary>
		protected void on_RemoveMarkBtn_clicked(object o, EventArgs args)
		{
			TreeModel model;
			TreeIter iter;

			if (MarksList.Selection.GetSelected(out model, out iter))
			{
				Tools.SetSensitive(dialog, false);

				DB.FastQuery(
					"DELETE FROM marks WHERE id = '" + 
					model.GetValue(iter, 3).ToString() + "';" 
					);
				ReloadMarksList();
				ClearMarksFields();
				SetButtonSave(false);
				MarksBtnsSetSensitive(0, 0, 0);

				Tools.SetSensitive(dialog, true);
			}
		}

		/// <summary>
		/// Each argument is tri-state: 1 enables, 0 disables, and any other value (callers pass -1)
		/// leaves that button unchanged.
		/// </summary>
		private void MarksBtnsSetSensitive(int Add, int Remove, int New)
		{
			if (Add == 1)
			{
				AddMarkBtn.Sensitive = true;
			}
			else if (Add == 0)
			{
				AddMarkBtn.Sensitive = false;
			}

			if (Remove == 1)
			{
				RemoveMarkBtn.Sensitive = true;
			}
			else if (Remove == 0)
			{
				RemoveMarkBtn.Sensitive = false;
			}

			if (New == 1)
			{
				NewMarkBtn.Sensitive = true;
			}
			else if (New == 0)
			{
				NewMarkBtn.Sensitive = false;
			}
		}

		/// <summary>
		/// Resets the editor to today's date with an empty mark and comment.
		/// </summary>
		private void ClearMarksFields()
		{
			Date.SetDate(DateTime.Today);
			Mark.Text = "";
			Description.Text = "";
		}

		/// <summary>
		/// Switches the add button between the Save and Add mark label and icon;
		/// on_AddMarkBtn_clicked reads the label to choose update or insert.
		/// </summary>
		private void SetButtonSave(bool Save)
		{
			if (Save)
			{
				AddMarkBtnLbl.Text = Catalog.GetString("Save");
				Icons.AssignImage(Icons.SAVE_MARK_BUTTON, 
					"AddMarkBtnImg", gui);
			}
			else
			{
				AddMarkBtnLbl.Text = Catalog.GetString("Add mark");
				Icons.AssignImage(Icons.ADD_MARK_BUTTON, 
					"AddMarkBtnImg", gui);
			}
		}

		/// <summary>
		/// Keeps the excused-absence limit and the unexcused count consistent. When LatenessIsLOA
		/// is on, up to absence + lateness can be excused; otherwise only absence can. Example:
		/// absence 10, lateness 3 and excused 8 give 5 unexcused with the option on and 2 with it
		/// off.
		/// </summary>
		protected void on_AttendanceAbsence_value_changed(object o, EventArgs args)
		{
			if (LatenessIsLOA.Active)
			{
				// SetRange also clamps the current excused value to the new maximum.
				LeaveOfAbsence.SetRange(0, AttendanceAbsence.Value + 
					Lateness.Value);
				NotLeaveOfAbsence.Text = string.Format("{0}", 
					AttendanceAbsence.Value + 
					Lateness.Value - LeaveOfAbsence.Value);
			}
			else
			{
				LeaveOfAbsence.SetRange(0, AttendanceAbsence.Value);
				NotLeaveOfAbsence.Text = string.Format("{0}", 
					AttendanceAbsence.Value - 
					LeaveOfAbsence.Value);
			}
		}

		/// <summary>
		/// Lateness matters only when it counts toward excusable absence, so nothing changes
		/// otherwise.
		/// </summary>
		protected void on_Lateness_value_changed(object o, EventArgs args)
		{
			if (LatenessIsLOA.Active)
			{
				LeaveOfAbsence.SetRange(0, AttendanceAbsence.Value + 
					Lateness.Value);
				NotLeaveOfAbsence.Text = string.Format("{0}", 
					AttendanceAbsence.Value + 
					Lateness.Value - LeaveOfAbsence.Value);
			}
		}

		/// <summary>
		/// Recomputes only the unexcused count; the range is set by the other handlers.
		/// </summary>
		protected void on_LeaveOfAbsence_value_changed(object o, EventArgs args)
		{
			if (LatenessIsLOA.Active)
			{
				NotLeaveOfAbsence.Text = 
					string.Format("{0}", 
						AttendanceAbsence.Value + Lateness.Value - LeaveOfAbsence.Value);
			}
			else
			{
				NotLeaveOfAbsence.Text = 
					string.Format("{0}", 
						AttendanceAbsence.Value - LeaveOfAbsence.Value);
			}
		}

		/// <summary>
		/// Does the same recalculation as the absence handler, then stores the choice in the
		/// settings so the next dialog starts with it.
		/// </summary>
		protected void on_LatenessIsLOA_toggled(object o, EventArgs args)
		{
			if (LatenessIsLOA.Active)
			{
				LeaveOfAbsence.SetRange(0, AttendanceAbsence.Value + Lateness.Value);
				NotLeaveOfAbsence.Text = 
					string.Format("{0}", AttendanceAbsence.Value + Lateness.Value - LeaveOfAbsence.Value);
			}
			else
			{
				LeaveOfAbsence.SetRange(0, AttendanceAbsence.Value);
				NotLeaveOfAbsence.Text = 
					string.Format("{0}", AttendanceAbsence.Value - LeaveOfAbsence.Value);
			}
			Settings.SetBool("LatenessIsLOA", LatenessIsLOA.Active);
		}

		/// <summary>
		/// Converts the combo index to a month number. Index 0 means no month (0), 1 to 4 are
		/// September to December (9 to 12), and 5 onward map to January onward (5 gives 1, 10 gives
		/// 6).
		/// </summary>
		private int GetSelectedMonth()
		{
			if (AttendanceMonth.Active >= 1 && 
				AttendanceMonth.Active <= 4)
			{
				return AttendanceMonth.Active + 8;
			}
			else if (AttendanceMonth.Active > 4)
			{
				return AttendanceMonth.Active - 4;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Inverse of GetSelectedMonth: 9 to 12 become indices 1 to 4 and 1 to 6 become 5 to 10,
		/// while July, August or any other value select index 0.
		/// </summary>
		private void SetSelectedMonth(int MonthNumber)
		{
			if (MonthNumber >= 9 && 
				MonthNumber <= 12)
			{
				AttendanceMonth.Active = MonthNumber - 8;
			}
			else if (MonthNumber >= 1 && 
				MonthNumber <= 6)
			{
				AttendanceMonth.Active = MonthNumber + 4;
			}
			else
			{
				AttendanceMonth.Active = 0;
			}
		}

		/// <summary>
		/// Loads one month's absence, lateness and excused counts into the spin buttons and records
		/// the month for the next save. Month 0 disables the inputs and zeroes them, and a month
		/// with no row shows zeros.
		/// </summary>
		private void LoadAttendance(int month)
		{
			AttendanceAbsence.Sensitive = (month != 0);
			Lateness.Sensitive = (month != 0);
			LeaveOfAbsence.Sensitive = (month != 0);

			if (month == 0)
			{
				AttendanceAbsence.Value = 0;
				Lateness.Value = 0;
				LeaveOfAbsence.Value = 0;
				NotLeaveOfAbsence.Text = "0";
				AttendSelectedMonth = 0;
				return;
			}

			IDataReader reader = DB.Query(
				"SELECT * FROM attendance WHERE student = '" + StudentID + 
				"' AND month = '" + month + "';"
				);

			if (reader != null)
			{
				if (reader.Read())
				{
					AttendanceAbsence.Value = (int) reader["absence"];
					Lateness.Value = (int) reader["lateness"];
					LeaveOfAbsence.Value = (int) reader["loabsence"];
					if (LatenessIsLOA.Active)
					{
						// Uses the same formula as the value-changed handlers, chosen by
						// LatenessIsLOA.
						NotLeaveOfAbsence.Text = string.Format("{0}", 
							(int) reader["absence"] + 
							(int) reader["lateness"] - 
							(int) reader["loabsence"]);
					}
					else
					{
						NotLeaveOfAbsence.Text = string.Format("{0}",
							(int) reader["absence"] - 
							(int) reader["loabsence"]);
					}
				}
				else
				{
					AttendanceAbsence.Value = 0;
					Lateness.Value = 0;
					LeaveOfAbsence.Value = 0;
					NotLeaveOfAbsence.Text = "0";
				}
				
				reader.Close();
			}

			// Set even when no reader came back, so the next save writes the on-screen values to
			// this month.
			AttendSelectedMonth = month;
		}

		/// <summary>
		/// Writes the spin values for the given month: an existing row gets three UPDATE statements
		/// sent together, otherwise a row is inserted. Month 0 writes nothing.
		/// </summary>
		private void SaveAttendance(int month)
		{
			if (month == 0)
			{
				return;
			}

			IDataReader reader = DB.Query(string.Format(
				"SELECT * FROM attendance WHERE student = '{0}' " +
				"AND month = '{1}';", StudentID, month
				));
			if (reader != null)
			{
				if (reader.Read())
				{
					reader.Close();

					string query = "";

					query += string.Format(
						"UPDATE attendance SET absence = '{0}' " +
						"WHERE student = '{1}' AND month = '{2}';",
						AttendanceAbsence.Value.ToString(), 
						StudentID, month
						);
					query += string.Format(
						"UPDATE attendance SET lateness = '{0}' " +
						"WHERE student = '{1}' AND month = '{2}';",
						Lateness.Value.ToString(), 
						StudentID, month
						);
					query += string.Format(
						"UPDATE attendance SET loabsence = '{0}' " +
						"WHERE student = '{1}' AND month = '{2}';",
						LeaveOfAbsence.Value.ToString(), 
						StudentID, month
						);

					DB.FastQuery(query);
				}
				else
				{
					reader.Close();

					DB.FastQuery(string.Format(
						"INSERT INTO attendance (student, month, absence, lateness, loabsence) " +
						"VALUES('{0}', '{1}', '{2}', '{3}', '{4}');",
						StudentID, month, 
						AttendanceAbsence.Value.ToString(), 
						Lateness.Value.ToString(), 
						LeaveOfAbsence.Value.ToString()
						));
				}
			}
		}

		/// <summary>
		/// Totals every attendance row of the student into two semesters: months 9 to 12 and 1
		/// count toward the first, every other month toward the second. The unexcused figure is
		/// recomputed from the running totals after each row. Example with the option off:
		/// September (4 absent, 1 excused) and October (2 absent, 0 excused) give 6 absent and 5
		/// unexcused for the first semester.
		/// </summary>
		private void LoadSchoolYearAttendanceSummary()
		{
			IDataReader reader = DB.Query(string.Format(
				"SELECT * FROM attendance WHERE student = '{0}';",
				StudentID));

			int FSem_Abs = 0, FSem_Lat = 0, FSem_LOA = 0, FSem_NLOA = 0;
			int SSem_Abs = 0, SSem_Lat = 0, SSem_LOA = 0, SSem_NLOA = 0;
			int temp = 0;

			if (reader != null)
			{
				while (reader.Read())
				{
					temp = (int) reader["month"];
					if (temp >= 9 && temp <= 12 ||
						temp == 1)
					{
						FSem_Abs += (int) reader["absence"];
						FSem_Lat += (int) reader["lateness"];
						FSem_LOA += (int) reader["loabsence"];

						if (LatenessIsLOA.Active)
						{
							FSem_NLOA = FSem_Abs + FSem_Lat - FSem_LOA;
						}
						else
						{
							FSem_NLOA = FSem_Abs - FSem_LOA;
						}
					}
					else
					{
						SSem_Abs += (int) reader["absence"];
						SSem_Lat += (int) reader["lateness"];
						SSem_LOA += (int) reader["loabsence"];

						if (LatenessIsLOA.Active)
						{
							SSem_NLOA = SSem_Abs + SSem_Lat - SSem_LOA;
						}
						else
						{
							SSem_NLOA = SSem_Abs - SSem_LOA;
						}
					}
				}
				reader.Close();
			}

			YearAbsence1.Text = FSem_Abs.ToString();
			YearLateness1.Text = FSem_Lat.ToString();
			YearLOA1.Text = FSem_LOA.ToString();
			YearNLOA1.Text = FSem_NLOA.ToString();
			YearAbsence2.Text = SSem_Abs.ToString();
			YearLateness2.Text = SSem_Lat.ToString();
			YearLOA2.Text = SSem_LOA.ToString();
			YearNLOA2.Text = SSem_NLOA.ToString();
		}

		/// <summary>
		/// Writes the month being left before loading the new one; reversing the calls would lose
		/// the unsaved figures of the old month.
		/// </summary>
		protected void on_AttendanceMonth_changed(object o, EventArgs args)
		{
			Tools.SetSensitive(dialog, false);

			SaveAttendance(AttendSelectedMonth);
			LoadAttendance(GetSelectedMonth());

			Tools.SetSensitive(dialog, true);
		}

		/// <summary>
		/// Opens the remark editor in add mode with an empty iter; on OK it inserts the remark with
		/// positive as 0 or 1 and reloads the list and counters.
		/// </summary>
		protected void on_RemarksAddBtn_clicked(object o, EventArgs args)
		{
			Tools.SetSensitive(dialog, false);

			RemarkDialog remarkDialog = 
				new RemarkDialog(dialog, true, (ListStore) RemarksList.Model, new TreeIter());
			dialog.Sensitive = false;

			if (remarkDialog.dialog.Run() == (int) ResponseType.Ok)
			{
				DB.FastQuery(string.Format(
					"INSERT INTO remarks (student, positive, text) " +
					"VALUES ('{0}', '{1}', '{2}');",
					StudentID,
					Convert.ToInt32(remarkDialog.RemarkGood.Active),
					DB.Escape(remarkDialog.Remark.Buffer.Text)
					));

				ReloadRemarksList();
			}

			remarkDialog.dialog.Destroy();
			dialog.Sensitive = true;
			Tools.SetSensitive(dialog, true);
			dialog.Focus = RemarksAddBtn;
		}

		/// <summary>
		/// Asks for confirmation before deleting the selected remark, and turns the edit buttons
		/// off once the user agrees.
		/// </summary>
		protected void on_RemarksRemoveBtn_clicked(object o, EventArgs args)
		{
			TreeModel model;
			TreeIter iter;

			if (RemarksList.Selection.GetSelected(out model, out iter))
			{
				Tools.SetSensitive(dialog, false);

				ListStore store = (ListStore) RemarksList.Model;

				MessageDialog confirmDlg = new MessageDialog(dialog, 
					DialogFlags.DestroyWithParent, MessageType.Question, 
					ButtonsType.YesNo, 
					Catalog.GetString("Are you really sure to remove selected remark ?"));
				if (confirmDlg.Run() == (int) ResponseType.Yes)
				{
					RemarksButtonsSetSensitive(false);
					// The list and the counts are only reloaded if the delete query reports success.
					// Column 2 holds remarks.id.
					if (DB.FastQuery(string.Format(
						"DELETE FROM remarks WHERE id = {0};",
						(int) store.GetValue(iter, 2)
						)))
					{
						ReloadRemarksList();
					}
				}

				confirmDlg.Destroy();
				Tools.SetSensitive(dialog, true);
			}
			dialog.Focus = RemarksList;
		}

		/// <summary>
		/// Activating a remark row opens it for editing, the same as the modify button.
		/// </summary>
		protected void on_RemarksList_row_activated(object o, RowActivatedArgs args)
		{
			on_RemarksModifyBtn_clicked(null, null);
		}

		/// <summary>
		/// Opens the remark editor on the selected row. On OK it updates the text and positive flag
		/// with two statements sent together, keyed by the id in column 2, then reloads.
		/// </summary>
		protected void on_RemarksModifyBtn_clicked(object o, EventArgs args)
		{
			TreeModel model;
			TreeIter iter;

			if (RemarksList.Selection.GetSelected(out model, out iter))
			{
				Tools.SetSensitive(dialog, false);

				RemarkDialog remarkDialog = 
					new RemarkDialog(dialog, false, (ListStore) model, iter);
				dialog.Sensitive = false;

				if (remarkDialog.dialog.Run() == (int) ResponseType.Ok)
				{
					ListStore store = (ListStore) model;

					string query = "";

					query += string.Format(
						"UPDATE remarks SET text='{0}' WHERE id = {1};",
						DB.Escape(remarkDialog.Remark.Buffer.Text),
						(int) store.GetValue(iter, 2)
						);
					query += string.Format(
						"UPDATE remarks SET positive='{0}' WHERE id = {1};",
						Convert.ToInt32(remarkDialog.RemarkGood.Active),
						(int) store.GetValue(iter, 2)
						);

					DB.FastQuery(query);

					ReloadRemarksList();
					RemarksButtonsSetSensitive(false);
				}

				dialog.Sensitive = true;
				remarkDialog.dialog.Destroy();
				Tools.SetSensitive(dialog, true);
			}
			dialog.Focus = RemarksList;
		}

		/// <summary>
		/// Remove and modify are enabled only while a remark is selected.
		/// </summary>
		protected void on_RemarksList_selection_changed(object o, EventArgs args)
		{
			TreeModel model;
			TreeIter selected;
			
			if (RemarksList.Selection.GetSelected(out model, out selected))
			{
				RemarksButtonsSetSensitive(true);
			}
			else
			{
				RemarksButtonsSetSensitive(false);
			}
		}

		private void RemarksButtonsSetSensitive(bool sensitive)
		{
			RemarksRemoveBtn.Sensitive = 
				RemarksModifyBtn.Sensitive = 
				sensitive;
		}

		/// <summary>
		/// Columns 0 and 1 show the remark type and text; column 2 keeps remarks.id hidden for
		/// edits and deletes.
		/// </summary>
		private void RemarksListCreate()
		{
			ListStore store = new ListStore (typeof(string), 
				typeof(string), typeof(int));

			store.SetSortColumnId(0, SortType.Ascending);

			RemarksList.Model = store;

			RemarksList.AppendColumn(Catalog.GetString("Remark type"), 
				new CellRendererText(), "text", 0);
			RemarksList.AppendColumn(Catalog.GetString("Remark"), 
				new CellRendererText(), "text", 1);
			RemarksList.Columns[0].Clickable = true;
			RemarksList.Columns[0].SortIndicator = true;
			RemarksList.Columns[0].SortColumnId = 0;
			RemarksList.Columns[1].Clickable = true;
			RemarksList.Columns[1].SortIndicator = true;
			RemarksList.Columns[1].SortColumnId = 1;
		}

		/// <summary>
		/// Rebuilds the remark list and recounts the shared RemarksStats from zero: positive = 1
		/// counts as positive and any other value as negative. The counters are reset only when a
		/// reader comes back.
		/// </summary>
		private void ReloadRemarksList()
		{
			IDataReader reader = DB.Query(
				"SELECT * FROM remarks WHERE student = '" + StudentID + "';"
				);
			
			if (reader != null)
			{
				ListStore store = (ListStore) RemarksList.Model;

				store.Clear();
				RemarksStats.Positive = 0;
				RemarksStats.Negative = 0;

				while (reader.Read())
				{
					string temp;

					if ((int) reader["positive"] == 1)
					{
						temp = Catalog.GetString("Positive");
						++RemarksStats.Positive;
					}
					else
					{
						temp = Catalog.GetString("Negative");
						++RemarksStats.Negative;
					}

					store.AppendValues(temp, 
						(string) reader["text"], 
						(int) reader["id"]);
				}
				reader.Close();
			}
		}
	}
}
