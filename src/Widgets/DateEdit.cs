/*
 * A date picker made of a read-only entry showing dd-MM-yyyy and a toggle button that shows or
 * hides a separate undecorated modal window. That window holds a calendar with OK and Cancel
 * buttons. OK, or a double-click on a day, copies the calendar date into the entry; Cancel and
 * losing focus only hide the window. Every path that hides the window also clears the toggle, so
 * the next press opens it again.
 */
using System;
using Gtk;
using Gdk;
using GtkSharp;
using Char = System.Char;

namespace esofokles.Widgets {

	public class DateEdit : HBox {
		Entry DateEntry;
		ToggleButton SelectBtn;
		Gtk.Window CalendarWindow;
		Calendar Calendar;

		public DateEdit() {
			HBox hbox = new HBox();
			Add(hbox);
			hbox.Spacing = 1;

			// Calendar Window
			CalendarWindow = new Gtk.Window(" ");
			CalendarWindow.TypeHint = Gdk.WindowTypeHint.Dialog;
			CalendarWindow.Decorated = false;
			// Opening at the pointer puts the popup beside the button that was just pressed.
			CalendarWindow.WindowPosition = WindowPosition.Mouse;
			CalendarWindow.Modal = true;
			CalendarWindow.FocusOutEvent += new FocusOutEventHandler(on_CalendarWindow_focus_out);
			// The calendar is a toplevel of its own, so it goes when this widget goes.
			Destroyed += new EventHandler(on_Destroyed);

			// Calendar
			Viewport viewport = new Viewport();

			VBox vbox = new VBox();
			vbox.Spacing = 3;

			Calendar = new Calendar();
			Calendar.Show();
			Calendar.Date = System.DateTime.Today;
			Calendar.DaySelectedDoubleClick += new EventHandler(on_Calendar_day_selected_double_clicked);
			vbox.Add(Calendar);

			HButtonBox buttonbox = new HButtonBox();
			buttonbox.BorderWidth = 6;
			buttonbox.Spacing = 6;
			vbox.Add(buttonbox);

			Button Ok = new Button("OK");
			Ok.Clicked += new EventHandler(on_OkBtn_clicked);
			buttonbox.Add(Ok);

			Button Cancel = new Button("Anuluj");
			Cancel.Clicked += new EventHandler(on_CancelBtn_clicked);
			buttonbox.Add(Cancel);

			viewport.Add(vbox);
			viewport.ShowAll();
			CalendarWindow.Add(viewport);

			// Date
			DateEntry = new Entry();
			DateEntry.WidthRequest = 70;
			DateEntry.IsEditable = false;
			DateEntry.Text = FormatDate(Calendar.Date);
			DateEntry.Show();
			hbox.PackStart(DateEntry, true, true, 1);

			// Buttons
			SelectBtn = new ToggleButton();
			SelectBtn.Add(new Gtk.Image(Stock.GoDown, IconSize.Menu));
			SelectBtn.Clicked += new EventHandler(on_SelectBtn_clicked);
			hbox.PackEnd(SelectBtn, false, true, 0);
			ShowAll();
		}

		void on_SelectBtn_clicked(object obj, EventArgs args) {
			ToggleButton Btn = (ToggleButton)obj;
			if(Btn.Active) {
				CalendarWindow.Show();
			}
			else {
				CalendarWindow.Hide();
			}
		}

		void on_OkBtn_clicked (object o, EventArgs args) {
			DateEntry.Text = FormatDate(Calendar.Date);
			CalendarWindow.Hide();
			// Clearing Active makes GTK emit Clicked, so on_SelectBtn_clicked runs again with
			// Active false and hides the window that is already hidden.
			SelectBtn.Active = false;
		}

		void on_CancelBtn_clicked (object o, EventArgs args) {
			CalendarWindow.Hide();
			SelectBtn.Active = false;
		}
		
		void on_Destroyed(object o, EventArgs args) {
			CalendarWindow.Destroy();
		}

		void on_CalendarWindow_focus_out(object obj, FocusOutEventArgs args) {
			CalendarWindow.Hide();
			SelectBtn.Active = false;
		}
		
		void on_Calendar_day_selected_double_clicked(object o, EventArgs args) {
			DateEntry.Text = FormatDate(Calendar.Date);
			CalendarWindow.Hide();
			SelectBtn.Active = false;
		}

		public string FormatDate(System.DateTime date) {
			return date.ToString("dd-MM-yyyy");
		}

		public void SetDate(System.DateTime date) {
			Calendar.Date = date;
			DateEntry.Text = FormatDate(date);
		}

		/// <summary>
		/// Expects day, month and year parts split at '-', as FormatDate and Tools.GetDateFromPesel
		/// produce. A missing part, a non-number or an impossible date throws, and today's date is
		/// used instead.
		/// </summary>
		public void SetDate(string date) {
			try {
				string[] tmp = date.Split(new Char[] {'-'});
				Calendar.Date = new System.DateTime(Convert.ToInt32(tmp[2]), Convert.ToInt32(tmp[1]), Convert.ToInt32(tmp[0]));
				DateEntry.Text = FormatDate(Calendar.Date);
			}
			catch {
				SetDate(System.DateTime.Today);
			}
		}

		/// <summary>
		/// This method and GetDate read the calendar's current selection, not the entry text, so
		/// after Cancel they return the date last picked in the calendar.
		/// </summary>
		public string GetDateString() {
			return FormatDate(Calendar.Date);
		}

		public System.DateTime GetDate() {
			return Calendar.Date;
		}

	}
}
