using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static ScreencastRecorder.Persistence;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScreencastRecorder.Tests
{
    /// <summary>
    /// Drives the program as a user would, on one UI thread: a test queues steps for the windows it
    /// expects, and a timer runs each step once its window shows, also inside modal loops.
    /// </summary>
    static class Ui
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Ui).Assembly.Location), "../../../.."));
        public static readonly string SiteData = Environment.GetEnvironmentVariable("SITE_DATA") ?? Path.Combine(Root, "stubs/site/data");
        public static readonly string Temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "screencast-tests")).FullName;
        /// <summary>What xdg-open handed to the browser, browser.sh, that run.sh sets as BROWSER.</summary>
        public static readonly string Opened = Path.Combine(Temp, "opened.txt");
        /// <summary>The texts of the message boxes answered so far.</summary>
        public static readonly List<string> Messages = new List<string>();

        static readonly Queue<Tuple<Func<Form, bool>, Action<Form>>> steps = new Queue<Tuple<Func<Form, bool>, Action<Form>>>();
        static Control invoker;
        static Exception failure;
        static DateTime deadline;
        static bool busy;

        static void Start()
        {
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                invoker = new Control();
                invoker.CreateControl();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += Tick;
                timer.Start();
                ready.Set();
                Application.Run();
            });
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ready.WaitOne();
        }

        /// <summary>Runs a test on the UI thread with fresh settings; fails it if a step fails or
        /// its windows are still waiting after the given time.</summary>
        public static void Run(Action test, int seconds = 60)
        {
            if (invoker == null)
                Start();
            Exception error = null;
            invoker.Invoke((MethodInvoker)delegate
            {
                foreach (SettingsProperty p in Persistor.Properties)
                    Persistor[p.Name] = TypeDescriptor.GetConverter(p.PropertyType).ConvertFromInvariantString((string)p.DefaultValue);
                Messages.Clear();
                File.Delete(Opened);
                steps.Clear();
                failure = null;
                deadline = DateTime.Now.AddSeconds(seconds);
                try
                {
                    test();
                    Assert.Empty(steps.Select(s => s.Item2.Method.Name));
                }
                catch (Exception e)
                {
                    error = e;
                }
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(o => !o.InvokeRequired).ToList())
                    f.Dispose();
                error = failure ?? error;
            });
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        static void Tick(object sender, EventArgs e)
        {
            if (busy)
                return;
            busy = true;
            try
            {
                if (DateTime.Now > deadline)
                    throw new TimeoutException(steps.Count > 0 ? "Still waiting for " + steps.Peek().Item2.Method.Name : "Timed out");
                Form f = steps.Count == 0 ? null
                    : Application.OpenForms.Cast<Form>().LastOrDefault(o => o.Visible && steps.Peek().Item1(o));
                if (f != null)
                    steps.Dequeue().Item2(f);
            }
            catch (Exception ex)
            {
                failure = failure ?? ex;
                steps.Clear();
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(o => o.Modal).ToList())
                    f.Close();
            }
            busy = false;
        }

        /// <summary>When a window of type T shows, act on it.</summary>
        public static void Expect<T>(Action<T> act) where T : Form
        {
            steps.Enqueue(Tuple.Create<Func<Form, bool>, Action<Form>>(f => f is T, f => act((T)f)));
        }

        /// <summary>When a message box shows, keep its text and press the button.</summary>
        public static void Answer(string button)
        {
            steps.Enqueue(Tuple.Create<Func<Form, bool>, Action<Form>>(f => f.GetType().Name == "MessageBoxForm", f =>
            {
                Messages.Add((string)Get(f, "msgbox_text"));
                Press(f, button);
            }));
        }

        /// <summary>When the file dialog shows, type the name and press the button.</summary>
        public static void SaveAs(string name, string button = "Save")
        {
            steps.Enqueue(Tuple.Create<Func<Form, bool>, Action<Form>>(f => f.GetType().Name == "DialogForm", f =>
            {
                f.Controls.OfType<ComboBox>().Single(c => c.Text == "" && c.GetType() == typeof(ComboBox)).Text = name;
                Press(f, button);
            }));
        }

        /// <summary>Presses the button once the current step is over, so that a window the press
        /// opens is answered by the next step.</summary>
        public static void Press(Control form, string button)
        {
            Button b = form.Controls.OfType<Button>().Single(o => o.Text == button);
            b.BeginInvoke((MethodInvoker)b.PerformClick);
        }

        /// <summary>Lets the windows work until done says so, or fails after the given time.</summary>
        public static void Pump(Func<bool> done, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static void Wait(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            Pump(() => DateTime.Now >= end, milliseconds / 1000 + 5);
        }

        public static MainForm Main()
        {
            MainForm main = new MainForm();
            main.Show();
            Pump(() => main.Visible);
            return main;
        }

        /// <summary>Clicks the cell of that column in that row of the main window's list.</summary>
        public static void ClickCell(MainForm main, string column, int row)
        {
            DataGridView grid = Get<DataGridView>(main, "grdCasts");
            Call(main, "grdCasts_CellClick", grid, new DataGridViewCellEventArgs(grid.Columns[column].Index, row));
        }

        public static List<ScreenCast> Casts(MainForm main)
        {
            return Get<BindingSource>(main, "bs").Cast<ScreenCast>().ToList();
        }

        public static object Get(object o, string field)
        {
            return o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        public static T Get<T>(object o, string field)
        {
            return (T)Get(o, field);
        }

        public static object Call(object o, string method, params object[] args)
        {
            try
            {
                return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>A file that ffmpeg makes, such as a short WMV to stand for a recording.</summary>
        public static string Ffmpeg(string args, string extension)
        {
            string file = Path.Combine(Temp, Guid.NewGuid() + extension);
            Process.Start(new ProcessStartInfo("ffmpeg", "-v error -y " + args + " \"" + file + "\"") { UseShellExecute = false }).WaitForExit();
            return file;
        }

        public static string Wmv(int seconds = 2)
        {
            return Ffmpeg("-f lavfi -i testsrc=size=320x240:rate=10 -f lavfi -i sine -t " + seconds + " -c:v wmv2 -c:a wmav2 -f asf", "");
        }

        /// <summary>What ffprobe says of a file's stream or format entries, such as "stream=width,height".</summary>
        public static string Probe(string file, string entries)
        {
            Process p = Process.Start(new ProcessStartInfo("ffprobe", "-v error -show_entries " + entries + " -of compact=p=0:nk=1 \"" + file + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            string answer = p.StandardOutput.ReadToEnd().Trim();
            p.WaitForExit();
            return answer;
        }

        /// <summary>An X program with a window titled as the program, once that window is there.</summary>
        public static Process XProgram(string name, string args)
        {
            Process p = Process.Start(name, args);
            // Waited for without pumping: the test's thread is not the one that runs the windows.
            Assert.True(SpinWait.SpinUntil(() => Win32.GetWindows().Any(w => w.Title == name), 20000));
            return p;
        }

        /// <summary>A new account on the site stand-in, made through its own page.</summary>
        public static string Account(string password = "secret")
        {
            string name = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
            new WebClient().UploadValues("http://clipvault.example/accounts/newaccount",
                new System.Collections.Specialized.NameValueCollection { { "username", name }, { "password", password } });
            return name;
        }

        /// <summary>Logs in through the main window's Login link and form.</summary>
        public static void LogIn(MainForm main, string name, string password = "secret")
        {
            Expect<Login>(l => Fill(l, name, password));
            Call(main, "lLogin_LinkClicked", null, null);
        }

        public static void Fill(Login l, string name, string password)
        {
            l.Username = name;
            Get<TextBox>(l, "tbPassword").Text = password;
            Press(l, "Login");
        }

        public static string LastOpened()
        {
            Pump(() => File.Exists(Opened) && File.ReadAllText(Opened).Length > 0);
            return File.ReadAllLines(Opened).Last();
        }
    }
}
