/*
 * Builds the about dialog from the AboutDialog tree in the embedded gui.glade resource.
 * Autoconnect fills the [Widget] fields by name and binds the on_..._clicked handlers, which open
 * fixed web pages through Tools.RunWebBrowser. The constructor keeps the dialog above its parent,
 * shows the version text, and sets icons, images and the background colour by widget name.
 */
using System;
using Glade;
using Gtk;
using Gdk;
using GtkSharp;
using Mono.Unix;
using esofokles.Engine;

namespace esofokles.GUI {

	public class AboutDialog {
		public Dialog dialog;
		[Widget] Button CloseBtn;
		[Widget] VBox AboutDialogVBox;
		[Widget] Label VersionLabel;			
		
		public AboutDialog(Gtk.Window parent) {
			Glade.XML xml = Glade.XML.FromAssembly("gui.glade", "AboutDialog", null);
			xml.Autoconnect(this);

			dialog = (Dialog) xml.GetWidget("AboutDialog");

			dialog.TransientFor = parent;

			AboutDialogVBox.BorderWidth = 0;
			VersionLabel.Text = Defines.Version;

			Icons.AssignWindow(dialog);
			Icons.AssignImage(Icons.CLOSE_BUTTON, "CloseBtnImg", xml);
			
			Icons.AssignImage(Icons.MELROZO, "MELROZO_logo", xml);

			Icons.AssignImage(Icons.ABOUT_HEAD, "AboutImg", xml);
			
			Colors.Modify(Colors.BG, "Bg", xml);
		}

		protected void on_WebpageBtn_clicked(object o, EventArgs args) {
		    Tools.RunWebBrowser("http://www.product.example/");
		}
		
		protected void on_MelroZoBtn_clicked(object o, EventArgs args) {
			Tools.RunWebBrowser("http://www.maker.example/");
		}

	}
}
