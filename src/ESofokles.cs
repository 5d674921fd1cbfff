using System;
using Gtk;
using System.IO;
using esofokles.Engine;

namespace esofokles
{
    public class ESofokles
    {	    
        public static void Main (string[] args)
        {
            /* Init GTK+ */
            Application.Init();
            
            /* Init engine while getting default home folder */
            FilesPaths.CheckHomeDir();

            /* Open program configuration */
            Engine.Settings.Open();

            /* Load all themes and set default theme */
            try
            {

                // On Windows, theme engine dlls from the theme folder are copied into the GTK
                // module directory; a failed copy of one file, for instance because it is already
                // there, is ignored.
                if (FilesPaths.IsWinSystem())
                {
                    //Copy all necessary theme dlls, if they are not in the correct place
                    foreach (string s in System.IO.Directory.GetFiles(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "theme")))
                    {
                        if (Path.GetExtension(s) == ".dll")
                        {
                            try
                            {
                                File.Copy(s, Path.Combine(Rc.ModuleDir, Path.GetFileName(s)));
                            }
                            catch
                            {
                            }
                        }

                    }
                }

                if (FilesPaths.IsWinSystem())
                {
                    // The gtkrc is parsed only on Windows; elsewhere the system GTK theme applies.
                    Gtk.Rc.Parse(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "theme\\gtk-2.0\\gtkrc"));
                }
            }
            catch
            {
                // A theme failure only logs, and startup goes on with the default look.
                Console.WriteLine("GTK+ theme couldn't load.");
            }

            /* Set the locale directory for gettext/Mono */
            /* Fix for Windows path bug */
            if (FilesPaths.IsWinSystem())
            {
		            Mono.Unix.Catalog.Init("esofokles", Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "share\\locale"));
            }
            else if (System.IO.Directory.Exists(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../share/locale")))
            {
		            Mono.Unix.Catalog.Init("esofokles", Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../share/locale"));
            }
            else
            {
		            Mono.Unix.Catalog.Init("esofokles", Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, Defines.LocaleDir));
            }

            /* Create main window */
            new GUI.MainWindow();

            /* Main loop of the program */
            Application.Run();
        }
    }
}
