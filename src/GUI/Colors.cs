/*
 * Three shared colours and helpers that apply a colour to a widget's normal state, either to its
 * background or to its base, the area behind entry text. The widget is given either directly or by
 * its name in a loaded Glade tree.
 */
using Gtk;
using Gdk;
using GtkSharp;
using Mono.Unix;

namespace esofokles.GUI {
	public static class Colors {

		public static Gdk.Color BG = new Gdk.Color(209, 209, 208);
		public static Gdk.Color HEAD = new Gdk.Color(226, 226, 225);
		public static Gdk.Color INFO = new Gdk.Color(255, 255, 186);

		public static void Modify(Gdk.Color color, Gtk.Widget widget) {
			widget.ModifyBg(Gtk.StateType.Normal, color);
		}

		public static void Modify(Gdk.Color color, string widget, Glade.XML xml) {
			Modify(color, xml.GetWidget(widget));
		}

		public static void ModifyBase(Gdk.Color color, Gtk.Widget widget) {
			widget.ModifyBase(Gtk.StateType.Normal, color);
		}

		public static void ModifyBase(Gdk.Color color, string widget, Glade.XML xml) {
			ModifyBase(color, xml.GetWidget(widget));
		}
	}
}
