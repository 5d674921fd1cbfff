/*
 * Static values shared across the program: a locale directory and the version text the about
 * dialog shows.
 */
using System;

namespace esofokles.Engine {
	public struct Defines {
		public static string LocaleDir = "/usr/share/locale";
		public static string Version = "1.0";
	}
}
