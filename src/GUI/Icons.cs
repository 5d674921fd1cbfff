/*
 * Holds the resource names of the images the windows and dialogs show, and provides helpers that
 * attach those images to widgets. Each helper loads the named image from the entry assembly's
 * embedded resources into a Pixbuf and attaches it to an Image, a tool button, a menu item or a
 * window icon. The overloads that take a widget name and a Glade.XML look the widget up, cast it
 * to the expected type and pass it to the widget-based overload.
 */
using System.Reflection;

using Gtk;
using Gdk;
using Glade;
using Image = Gtk.Image;
using Window = Gtk.Window;

namespace esofokles.GUI {
    /// <summary>
    /// Icons helper class
    /// </summary>
    public static class Icons {
        /// <summary>
        /// These are public static fields that are not readonly, so assigning one changes the image
        /// that every later caller loads under that name.
        /// </summary>
        public static string MELROZO = "melrozo.png";
        
        // Other images
        public static string LOGO_MINI = "esofokles.png";
        public static string ABOUT_HEAD = "about.png";
        public static string PERSONAL_DATA = "personal_data.png";
        public static string ATTENDANCE = "attendance.png";
        public static string MARKS = "marks.png";
        public static string REMARKS = "remarks.png";
        
        // Main Window
        public static string ADD_CLASS_BUTTON = "add_class.png";
        public static string REMOVE_CLASS_BUTTON = "remove_class.png";
        public static string OPEN_CLASS_BUTTON = "open_class.png";
        public static string LOGIN_BUTTON = "login.png";
        public static string LOGOUT_BUTTON = "logout.png";
        
        // Import Dialog
        public static string IMPORT_CLASSES_BUTTON = "importclasses-20.png";
        public static string IMPORT_CLASSES_DIALOG = "importclasses-48.png";
        
        // Class Window
        public static string ADD_STUDENT_BUTTON = "add_student.png";
        public static string OPEN_STUDENT_BUTTON = "open_student.png";
        public static string REMOVE_STUDENT_BUTTON = "remove_student.png";
        public static string MOVE_STUDENT_BUTTON = "move_student.png";

        public static string OK_BUTTON = "ok.png";
        public static string CANCEL_BUTTON = "cancel.png";
        /// <summary>
        /// CLOSE_BUTTON and CANCEL_BUTTON point at the same file.
        /// </summary>
        public static string CLOSE_BUTTON = "cancel.png";
        
        public static string CLASS_HEAD = "class.png";
        
        public static string SUBJECTS_LIST_BUTTON = "subjects_list.png";
        public static string SUBJECTS_LIST_DIALOG = "subjects_list-48.png";
        
        public static string REPORTS_BUTTON = "reports.png";
        public static string REPORTS_DIALOG = "reports-48.png";

        public static string MOVE_STUDENT_HEAD = "move_student_48.png";
        
        // Student window
        public static string STUDENT_HEAD = "student.png";
        
        public static string ADD_REMARK_BUTTON = "add_remark.png";
        public static string REMOVE_REMARK_BUTTON = "remove_remark.png";
        public static string MODIFY_REMARK_BUTTON = "modify_remark.png";
        
        public static string ADD_MARK_BUTTON = "add_mark.png";
        /// <summary>
        /// ADD_MARK_BUTTON, ADD_MARKS_BUTTON and NEW_MARK_BUTTON all share one image.
        /// </summary>
        public static string ADD_MARKS_BUTTON = "add_mark.png";
        public static string ADD_MARKS_DIALOG = "add_marks-dialog.png";
        public static string REMOVE_MARK_BUTTON = "remove_mark.png";
        
        public static string NEW_MARK_BUTTON = "add_mark.png";
        public static string SAVE_MARK_BUTTON = "save_mark.png";
        
        public static string LEFT_BUTTON = "left.png";
        public static string RIGHT_BUTTON = "right.png";
        
        public static string ADD_SUBJECT_BUTTON = "add_subject.png";
        public static string ADD_SUBJECT_DIALOG = "add-subject-dialog.png";
        public static string SAVE_SUBJECT_BUTTON = "save_subject.png";
        /// <summary>
        /// MODIFY_SUBJECT_BUTTON reuses the save_subject image.
        /// </summary>
        public static string MODIFY_SUBJECT_BUTTON = "save_subject.png";
        public static string MODIFY_SUBJECT_DIALOG = "modify_subject-48.png";
        public static string REMOVE_SUBJECT_BUTTON = "remove_subject.png";
        public static string NEW_SUBJECT_BUTTON = "new_subject.png";
        
        public static string SUMMARY_TAB = "summary.png";

        public static string NEXT_BUTTON = "next.png";
        public static string LINK_MENU = "link-menu.png";
        
        /// <summary>
        /// The Pixbuf(Assembly, string) constructor reads an embedded resource, so the name must
        /// match a manifest resource of the entry assembly, not a file on disk.
        /// </summary>
        public static void AssignImage(string name, Image icon) {
            icon.Pixbuf = new Pixbuf(Assembly.GetEntryAssembly(), name);
        }
        /// <summary>
        /// The looked-up widget is cast to Image, so a widget of any other type makes the cast
        /// throw.
        /// </summary>
        public static void AssignImage(string name, string WidgetName, Glade.XML xml) {
            AssignImage(name, (Image)xml.GetWidget(WidgetName));
        }
        
        /* ToolBar-Icons */
        public static void AssignToolButton(string name, ToolButton button) {
            // A fresh Image is hidden by default, and the tool button does not show its icon
            // widget for us, so Show is required or the button appears without an icon.
            button.IconWidget = new Image(new Pixbuf(Assembly.GetEntryAssembly(), name));
            button.IconWidget.Show();
        }
        
        /* Menu-items */
        public static void AssignMenuItem(string name, string WidgetName, Glade.XML xml) {
            AssignMenuItem(name, (ImageMenuItem)xml.GetWidget(WidgetName));
        }
        public static void AssignMenuItem(string name, ImageMenuItem item) {
            // As with tool buttons, the new Image has to be shown explicitly or the menu item
            // displays no picture.
            item.Image = new Image(new Pixbuf(Assembly.GetEntryAssembly(), name));
            item.Image.Show();
        }
        
        public static void AssignToolButton(string name, string WidgetName, Glade.XML xml) {
            AssignToolButton(name, (ToolButton)xml.GetWidget(WidgetName));
        }
        
        /// <summary>
        /// Every dialog calls this so that all windows carry the same LOGO_MINI icon.
        /// </summary>
        public static void AssignWindow(Window window) {
            window.Icon = new Pixbuf(Assembly.GetEntryAssembly(), LOGO_MINI);
        }
    }
}
