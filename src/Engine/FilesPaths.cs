/*
 * Builds the per-user settings location, choosing by platform between the USERPROFILE or HOME
 * variable, a plain or dot-prefixed folder name, and a backslash or slash separator. CheckHomeDir
 * creates the folder when it is missing, which is needed before Settings.Close can write the file
 * into it.
 */
using System;
using System.IO;

namespace esofokles.Engine {

	public class FilesPaths {

		public FilesPaths() {

		}

		/// <summary>
		/// Every Windows platform ID counts; all others take the Unix-style branch.
		/// </summary>
		public static bool IsWinSystem() {
			if(Environment.OSVersion.Platform == PlatformID.WinCE
				   || Environment.OSVersion.Platform == PlatformID.Win32NT
				   || Environment.OSVersion.Platform == PlatformID.Win32S
				   || Environment.OSVersion.Platform == PlatformID.Win32Windows) return true;
			return false;
		}

		public static string HomeDirectory() {
			if(IsWinSystem()) return Environment.GetEnvironmentVariable("USERPROFILE");
			else return Environment.GetEnvironmentVariable("HOME");
		}

		public static string Directory() {
			if(IsWinSystem()) return "esofokles";
			else return ".esofokles";
		}

		public static char Separator() {
			if(IsWinSystem()) return '\\';
			else return '/';
		}

		public static void CheckHomeDir() {
			if(System.IO.Directory.Exists(HomeDirectory() + Separator() + Directory()) == false)
				System.IO.Directory.CreateDirectory(HomeDirectory() + Separator() + Directory());
		}

		public static string SettingsFile() {
			return HomeDirectory() + Separator() + Directory() + Separator() + "settings.v1.esof";
		}
	}

}
