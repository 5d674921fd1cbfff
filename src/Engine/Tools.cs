/*
 * Small helpers: school-year and semester arithmetic from today's date, an event pump for
 * sensitivity changes, checks and date extraction for 11-digit PESEL numbers, and launching a web
 * browser found on the system.
 */
using System;
using System.IO;
using System.Diagnostics;
using Gtk;

namespace esofokles.Engine {

	public class Tools {
		public Tools() {
		}
		
		/// <summary>
		/// A school year is named by the year its July falls in: in months 7–12 of year Y this
		/// returns Y, in months 1–6 it returns Y-1.
		/// </summary>
		public static int CurrentSchoolYear() {
			if(System.DateTime.Today.Month >= 7)
				return System.DateTime.Today.Year;
			else
				return System.DateTime.Today.Year - 1;
		}

		/// <summary>
		/// Semester 1 runs from July through January, semester 2 from February through June.
		/// </summary>
		public static int GetCurrentSemester() {
			if(System.DateTime.Today.Month >= 7 && System.DateTime.Today.Month <= 12)
				return 1;

			if(System.DateTime.Today.Month == 1)
				return 1;

			return 2;
		}
		
		public static string SchoolYear(int year) {
			return String.Format("{0} / {1}", year, year + 1);
		}

		/// <summary>
		/// Inverse of SchoolYear: "Y / Y+1" splits at '/', and the conversion accepts the trailing
		/// space on the first part.
		/// </summary>
		public static int GetSchoolYear(string year) {
			string[] tmp = year.Split(new Char[] {'/'});
			return Convert.ToInt16(tmp[0]);
		}

		/// <summary>
		/// Pumping the pending events puts the change on screen before the caller goes on with
		/// blocking work.
		/// </summary>
		public static void SetSensitive(Widget widget, bool sensitive) {
			widget.Sensitive = sensitive;
			// process incoming events
			while(Gtk.Application.EventsPending())
				Gtk.Application.RunIteration();
		}

		// Returns if PESEL is valid
		public static bool CheckPesel(string pesel) {
			// Example: for 12345678903 the weighted digits before the last sum to 217, the last
			// digit adds 3, and 220 ends in 0, so the number is valid. A non-digit makes the
			// conversion throw and the result false; any length other than 11 also gives false.
			int sum = 0;
			int x;
			bool ok = true;

			if(pesel.Length == 11) {
				for(int i = 0; i < pesel.Length; i++) {
					try {
						x = Convert.ToInt16(pesel[i].ToString());

						switch(i+1) {
							case 1:
								sum += x * 1;
							break;
							case 2:
								sum += x * 3;
							break;
							case 3:
								sum += x * 7;
							break;
							case 4:
								sum += x * 9;
							break;
							case 5:
								sum += x * 1;
							break;
							case 6:
								sum += x * 3;
							break;
							case 7:
								sum += x * 7;
							break;
							case 8:
								sum += x * 9;
							break;
							case 9:
								sum += x * 1;
							break;
							case 10:
								sum += x * 3;
							break;
							case 11:
								sum += x * 1;
							break;
						}
					}
					catch {
						ok = false;
						break;
					}
				}
			}
			else ok = false;

			return ok && (sum.ToString()[sum.ToString().Length-1] == '0');
		}
		
		public static string GetDateFromPesel(string pesel) {
		    Console.WriteLine("Getting");
			string output;
			int year, month, day;

			try {
				year = Convert.ToInt32(pesel.Substring(0,2));
				month = Convert.ToInt32(pesel.Substring(2,2));
				day = Convert.ToInt32(pesel.Substring(4,2));

				// The month digits carry a century offset. For example, month 27 becomes 7 with
				// 2000 added to the two-digit year. The output has no zero padding, in
				// day-month-year order.
				if(month >= 81 && month <= 92) {
					year += 1800;
					month -= 80;
				}
				else if(month >= 1 && month <= 12) year += 1900;
				else if(month >= 21 && month <= 32) {
					year += 2000;
					month -= 20;
				}
				else if(month >= 41 && month <= 52) {
					year += 2100;
					month -= 40;
				}
				else if(month >= 61 && month <= 72) {
					year += 2200;
					month -= 60;
				}

				output = String.Format("{0}-{1}-{2}", day, month, year);
			}
			catch {
				output = "";
			}

			return output;
		}
		
		public static void RunWebBrowser(string Url) {
			Process.Start(GetInternetBrowser(), "\"" + Url + "\"");
		}

		/// <summary>
		/// On Windows a fixed executable name is returned. Elsewhere each PATH directory is checked
		/// in order for five browser names; the first hit wins, or an empty string when none is
		/// found.
		/// </summary>
		static string GetInternetBrowser() {
			if(FilesPaths.IsWinSystem()) return "iexplore.exe";
			string[] Paths = Environment.GetEnvironmentVariable("PATH").Split(new Char [] {':'});
			foreach(string p in Paths) {
				if(File.Exists(p + "/firefox")) return p + "/firefox";
				if(File.Exists(p + "/epiphany")) return p + "/epiphany";
				if(File.Exists(p + "/mozilla")) return p + "/mozilla";
				if(File.Exists(p + "/konqueror")) return p + "/konqueror";
				if(File.Exists(p + "/opera")) return p + "/opera";
			}
			return "";
		}
	}

}
