using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Gtk;
using Xunit;
using esofokles.Engine;
using Settings = esofokles.Engine.Settings;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace esofokles.Tests
{
  /// <summary>
  /// Base of every test: GTK, a temporary HOME with its own settings file, and the empty database
  /// gradebook_test (made from src/schema.sql by tools/setup-db.sh), reached through the program's
  /// own DB class with the login that the setup creates.
  /// </summary>
  public abstract class GuiTest : IDisposable
  {
    public const string TestDB = "gradebook_test";
    static bool started;
    protected readonly string Home;

    protected GuiTest()
    {
      if (!started)
      {
        Application.Init();
        started = true;
      }
      Home = Path.Combine(Path.GetTempPath(), "gradebook-test-" + Guid.NewGuid().ToString("N"));
      Environment.SetEnvironmentVariable("HOME", Home);
      FilesPaths.CheckHomeDir();
      Settings.Open();
      DB.Create(DBType.MySQL, "localhost", "teacher", "school", "", TestDB);
      Assert.True(DB.Connect());
      DB.FastQuery("DELETE FROM classes; DELETE FROM students; DELETE FROM subjects; DELETE FROM marks;" +
                   "DELETE FROM semestermarks; DELETE FROM attendance; DELETE FROM remarks; DELETE FROM autocompletion;");
      Autocompletion.Init();
    }

    public virtual void Dispose()
    {
      foreach (Window w in Window.ListToplevels())
        w.Destroy();
      Flush();
      DB.Disconnect();
      Directory.Delete(Home, true);
    }

    public static void Flush()
    {
      while (Application.EventsPending())
        Application.RunIteration();
    }

    /// <summary>A private or public field of one of the program's objects.</summary>
    public static T Get<T>(object o, string field)
    {
      return (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);
    }

    /// <summary>Invokes a protected signal handler as its signal would.</summary>
    public static void Call(object o, string handler, object args = null)
    {
      o.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
        .Invoke(o, new object[] { null, args ?? EventArgs.Empty });
    }

    /// <summary>The widget that gui.glade names so, inside a window.</summary>
    public static T Find<T>(Widget root, string name) where T : Widget
    {
      if (root.Name == name && root is T)
        return (T)root;
      Container c = root as Container;
      if (c != null)
        foreach (Widget w in c.AllChildren)
        {
          T found = Find<T>(w, name);
          if (found != null)
            return found;
        }
      return null;
    }

    /// <summary>The button with this label text in a dialog's action area (the code's own buttons).</summary>
    public static Button Action(Dialog d, string text)
    {
      return d.ActionArea.Children.OfType<esofokles.Widgets.Button24>().First(b => b.Lbl.Text == text);
    }

    /// <summary>
    /// Answers the next window of type T that shows up (a dialog's nested Run()) from a GLib
    /// timeout: act fills and ends it. Where the act throws, the window is still ended.
    /// </summary>
    public static void Answer<T>(Action<T> act) where T : Window
    {
      GLib.Timeout.Add(30, () =>
      {
        T w = Window.ListToplevels().OfType<T>().LastOrDefault(x => x.Visible && x.Modal || x.Visible && x is Dialog);
        if (w == null)
          return true;
        act(w);
        return false;
      });
    }

    /// <summary>Answers the next message dialog with the response, keeping its text.</summary>
    public static Func<string> AnswerMessage(ResponseType response)
    {
      string text = null;
      Answer<MessageDialog>(d =>
      {
        text = AllLabels(d);
        d.Respond(response);
      });
      return () => text;
    }

    static string AllLabels(Widget w)
    {
      if (w is Label)
        return ((Label)w).Text + "\n";
      Container c = w as Container;
      return c == null ? "" : string.Concat(c.AllChildren.Cast<Widget>().Select(AllLabels));
    }

    /// <summary>Runs SQL through the program's connection and gives the first column of the first row.</summary>
    public static object Scalar(string sql)
    {
      System.Data.IDataReader r = DB.Query(sql);
      object v = r.Read() ? r[0] : null;
      r.Close();
      return v;
    }

    public static int Insert(string sql)
    {
      Assert.True(DB.FastQuery(sql));
      return Convert.ToInt32(Scalar("SELECT LAST_INSERT_ID();"));
    }
  }
}
