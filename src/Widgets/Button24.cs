/*
 * A button whose child is a centred row holding an image and a markup label; Img starts empty for
 * callers to set.
 */
using Gtk;
using Gdk;
using GtkSharp;

namespace esofokles.Widgets {
	public class Button24 : Button {
		public Gtk.Image Img;
		public Label Lbl;
		public Button24(string Title) {

			// remove mnemonic
			if(Title[0] == '_') Title = Title.Substring(1);
		
			Alignment align = new Alignment(0.5f, 0.5f, 0.0f, 0.0f);
			Add(align);
			
			HBox hbox = new HBox();
			hbox.Spacing = 2;
			align.Add(hbox);

			Img = new Gtk.Image();
			hbox.PackStart(Img, false, false, 2);
			
			Lbl = new Label();
			Lbl.UseMarkup = true;
			Lbl.Markup = Title;
			Lbl.Xalign = 0;
			hbox.PackStart(Lbl, true, true, 0);

			align.ShowAll();
		}
	}
}
