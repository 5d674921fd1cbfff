using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Gtk;
using MySql.Data.MySqlClient;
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
    readonly MySqlConnection connection;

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
      connection = new MySqlConnection("Server=localhost;Database=" + TestDB + ";UserID=teacher;Password=school;Pooling=false");
      connection.Open();
    }

    public virtual void Dispose()
    {
      Exception e = failure;
      failure = null;
      // GTK's own popups (tooltips, combo lists) belong to their widgets and go with them.
      foreach (Window w in Window.ListToplevels())
        if (w.Type == WindowType.Toplevel)
          w.Destroy();
      Flush();
      DB.Disconnect();
      connection.Close();
      Directory.Delete(Home, true);
      if (e != null)
        throw new Exception("answering a dialog failed", e);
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
    public static void Call(object o, string handler)
    {
      o.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
        .Invoke(o, new object[] { null, EventArgs.Empty });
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

    /// <summary>An error raised while answering a dialog; the test fails with it.</summary>
    static Exception failure;

    /// <summary>
    /// Answers the next window of type T (named so in gui.glade, where a name is given) that shows
    /// up, as a dialog's nested Run() does, from a GLib timeout: act fills and ends it.
    /// </summary>
    public static void Answer<T>(string name, Action<T> act) where T : Window
    {
      int tries = 0;
      GLib.Timeout.Add(30, () =>
      {
        T w = Window.ListToplevels().OfType<T>().LastOrDefault(x => x.Visible && (name == null || x.Name == name));
        if (w == null)
        {
          if (++tries < 300)
            return true;
          failure = failure ?? new Exception("no window " + (name ?? typeof(T).Name) + " showed up");
          return false;
        }
        try
        {
          act(w);
        }
        catch (Exception e)
        {
          failure = failure ?? e;
          Dialog d = w as Dialog;
          if (d != null)
            d.Respond(ResponseType.DeleteEvent);
        }
        return false;
      });
    }

    /// <summary>Answers the next message dialog with the response, keeping its text.</summary>
    public static Func<string> AnswerMessage(ResponseType response)
    {
      string text = null;
      Answer<MessageDialog>(null, d =>
      {
        text = AllLabels(d);
        d.Respond(response);
      });
      return () => text;
    }

    public static string AllLabels(Widget w)
    {
      if (w is Label)
        return ((Label)w).Text + "\n";
      Container c = w as Container;
      return c == null ? "" : string.Concat(c.AllChildren.Cast<Widget>().Select(AllLabels));
    }

    /// <summary>A new main window with the login fields filled in.</summary>
    public static GUI.MainWindow LoginPage(string password)
    {
      GUI.MainWindow mw = new GUI.MainWindow();
      Get<Entry>(mw, "DBServer").Text = "localhost";
      Get<Entry>(mw, "DBName").Text = TestDB;
      Get<Entry>(mw, "DBUser").Text = "teacher";
      Get<Entry>(mw, "DBPassword").Text = password;
      return mw;
    }

    /// <summary>The main window after logging in with the right password.</summary>
    public static GUI.MainWindow LoggedIn()
    {
      GUI.MainWindow mw = LoginPage("school");
      Call(mw, "on_LoginBtn_clicked");
      return mw;
    }

    /// <summary>
    /// Puts a small "firefox" first on PATH that notes each address it is started with; the
    /// function gives the addresses noted so far, waiting a little for the last one.
    /// </summary>
    public Func<int, string[]> Browser()
    {
      string dir = Path.Combine(Home, "bin"), log = Path.Combine(dir, "opened");
      Directory.CreateDirectory(dir);
      File.WriteAllText(Path.Combine(dir, "firefox"), "#!/bin/sh\necho \"$1\" >> '" + log + "'\n");
      Mono.Unix.Native.Syscall.chmod(Path.Combine(dir, "firefox"), Mono.Unix.Native.FilePermissions.ALLPERMS);
      Environment.SetEnvironmentVariable("PATH", dir + ":" + Environment.GetEnvironmentVariable("PATH"));
      return count =>
      {
        for (int i = 0; i < 100 && (!File.Exists(log) || File.ReadAllLines(log).Length < count); i++)
          System.Threading.Thread.Sleep(50);
        return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
      };
    }

    /// <summary>Moves the keyboard focus to the widget, as a click into it would.</summary>
    public static void Focus(Widget w)
    {
      ((Window)w.Toplevel).GdkWindow.Focus(0);
      Flush();
      w.GrabFocus();
      Flush();
    }

    /// <summary>Selects the row whose column holds the value, as a click on it would.</summary>
    public static void Select(TreeView list, int column, object value)
    {
      TreeIter iter;
      bool more = list.Model.GetIterFirst(out iter);
      while (more && !value.Equals(list.Model.GetValue(iter, column)))
        more = list.Model.IterNext(ref iter);
      Assert.True(more, "no row with " + value);
      list.Selection.SelectIter(iter);
    }

    public static int Rows(TreeView list)
    {
      return list.Model.IterNChildren();
    }

    /// <summary>Runs SQL on the test's own connection, the values given as parameters @0, @1, ...</summary>
    MySqlCommand Command(string sql, object[] values)
    {
      MySqlCommand cmd = new MySqlCommand(sql, connection);
      for (int i = 0; i < values.Length; i++)
        cmd.Parameters.AddWithValue("@" + i, values[i]);
      return cmd;
    }

    public void Exec(string sql, params object[] values)
    {
      Command(sql, values).ExecuteNonQuery();
    }

    public object Scalar(string sql, params object[] values)
    {
      return Command(sql, values).ExecuteScalar();
    }

    public int Insert(string sql, params object[] values)
    {
      MySqlCommand cmd = Command(sql, values);
      cmd.ExecuteNonQuery();
      return (int)cmd.LastInsertedId;
    }

    public int Count(string table, string where, params object[] values)
    {
      return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM " + table + " WHERE " + where + ";", values));
    }

    public int Class(int year, int number, string token, string educator = "")
    {
      return Insert("INSERT INTO classes (year, number, token, description) VALUES (@0, @1, @2, @3);", year, number, token, educator);
    }

    public int Student(int classId, string name, string surname, string pesel = "")
    {
      return Insert("INSERT INTO students (class, name, surname, pesel, info) VALUES (@0, @1, @2, @3, '');", classId, name, surname, pesel);
    }

    public int Subject(int classId, string subject, int average = 1)
    {
      return Insert("INSERT INTO subjects (class, subject, teacher, average) VALUES (@0, @1, '', @2);", classId, subject, average);
    }
  }
}
