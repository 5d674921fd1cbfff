/*
 * A pale-tinted message panel: a framed viewport holding an icon and a wrapped markup label. All
 * constructors pass to Create, using border 0 and width -1 (no width request) when those are not
 * given.
 */
using System;
using System.Reflection;
using Gtk;
using Gdk;
using GtkSharp;
using esofokles.GUI;

namespace esofokles.Widgets {

	public class MessageBox : HBox {

		public enum MsgType {
			info = 0,
			warning = 3,
			error = 1,
			question = 2
		}

		public MessageBox(MsgType type, bool big, string message) {
			Create(type, big, 0, -1, message);
		}

		public MessageBox(MsgType type, bool big, string message, int width) {
			Create(type, big, 0, width, message);
		}

		public MessageBox(MsgType type, bool big, uint border, string message) {
			Create(type, big, border, -1, message);
		}

		public MessageBox(MsgType type, bool big, uint border, int width, string message) {
			Create(type, big, border, width, message);
		}

		public void Create(MsgType type, bool big, uint border, int width, string message) {
			// The viewport adds 3 pixels of its own. Border 10 gives 7 here plus 3, for a total of
			// 10; any value up to 3 leaves only the viewport's 3.
			if(border > 3) BorderWidth = border - 3;
			else BorderWidth = 0;

			Viewport viewport = new Viewport();
			viewport.BorderWidth = 3;
			viewport.ModifyBg(StateType.Normal, Colors.INFO);
			Add(viewport);

			HBox hbox = new HBox();
			viewport.Add(hbox);
			
			String Size = "";
			if(big) Size = "48";
			else Size = "20";
			
			Gtk.Image Img = new Gtk.Image();
			
			// Icons are embedded resources of the entry assembly, named from type and size; a
			// small warning, for example, loads warning-20.png. The cases go by member name, so
			// the enum's numbers do not matter here.
			switch(type) {
				case MsgType.error:
					Img = new Gtk.Image(new Pixbuf(Assembly.GetEntryAssembly(), String.Format("error-{0}.png",Size)));
				break;
				case MsgType.info:
					Img = new Gtk.Image(new Pixbuf(Assembly.GetEntryAssembly(), String.Format("info-{0}.png",Size)));
				break;
				case MsgType.question:
					Img = new Gtk.Image(new Pixbuf(Assembly.GetEntryAssembly(), String.Format("question-{0}.png",Size)));
				break;
				case MsgType.warning:
					Img = new Gtk.Image(new Pixbuf(Assembly.GetEntryAssembly(), String.Format("warning-{0}.png",Size)));
				break;
			}
			hbox.PackStart(Img, false, false, 6);
			
			Label Msg = new Label();
			Msg.UseMarkup = true;
			Msg.Wrap = true;
			Msg.WidthRequest = width;
			// The message is markup, so callers must escape characters such as & and <. Small
			// messages are also shrunk through a span.
			if(big) Msg.Markup = message;
			else Msg.Markup = "<span size='small'>"+message+"</span>";
			Msg.Xalign = 0;
			hbox.PackEnd(Msg, true, true, 6);
			ShowAll();
		}
		/// <summary>
		/// Looks up the named Glade box and packs this panel at its end without expanding it.
		/// </summary>
		public void AddToBox(string WidgetName, Glade.XML xml) {
		Box tempbox = (Box)xml.GetWidget(WidgetName);
		tempbox.PackEnd(this, false, false, 0);
		tempbox.ShowAll();
		}

	}

}
