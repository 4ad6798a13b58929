using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using MiniWERServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    [CollectionDefinition("Program")]
    public class Program_Collection : ICollectionFixture<Program_Run>
    {
    }

    // Starts the program once for all tests, as Program.Main does: Form1 under Application.Run on its own thread.
    public class Program_Run : IDisposable
    {
        /// <summary>
        /// Stored as PWD under the key before the form starts; Login posts it.
        /// </summary>
        public const string Password = "test_pwd";
        public const string Key_Name = "Software\\GIGABYTE\\CTU";
        internal static Form1 Form;
        public static string Folder = AppDomain.CurrentDomain.BaseDirectory;
        // The tests' browser: it keeps the SID cookie that the login hands out; a new one logs out.
        public static CookieContainer Cookies = new CookieContainer();

        public Program_Run()
        {
            // Form1 and the board calls use relative paths, so the working folder must be the test
            // folder.
            Directory.SetCurrentDirectory(Folder);
            // A fresh board, page and registry key, with the tests' password.
            File.Delete("Board.ini");
            File.Delete("EZV.dat");
            File.Delete(Path.Combine("WWWRoot", "button.htm"));
            // With false, deleting a key that is absent raises no error.
            Registry.CurrentUser.DeleteSubKeyTree(Key_Name, false);
            RegistryKey Key = Registry.CurrentUser.CreateSubKey(Key_Name);
            Key.SetValue("PWD", Password);
            Key.Close();
            Program.AMD_VID_VOL_Step = new int[512];
            Form = Start_Form();
            Wait_Log("Listening...");
            Wait_Page("button.htm", "</html>");
        }

        public void Dispose()
        {
            // Closing runs on the form's own thread; FormClosing then stops the refresh loop and
            // the listener.
            Form.Invoke(new MethodInvoker(Form.Close));
            Registry.CurrentUser.DeleteSubKeyTree(Key_Name, false);
        }

        static Form1 Start_Form()
        {
            Form1 New_Form = null;
            ManualResetEvent Loaded = new ManualResetEvent(false);
            Thread Form_Thread = new Thread(delegate ()
            {
                New_Form = new Form1();
                // Added after Form1's own Load handler, so it fires only once Form1_Load has
                // started all servers.
                New_Form.Load += delegate { Loaded.Set(); };
                Application.Run(New_Form);
            });
            // Windows Forms needs a single-threaded apartment.
            Form_Thread.SetApartmentState(ApartmentState.STA);
            Form_Thread.IsBackground = true;
            Form_Thread.Start();
            Loaded.WaitOne();
            return New_Form;
        }

        public static string Log()
        {
            // Log_Box belongs to the form's thread, so it is read through Invoke.
            return (string)Form.Invoke(new Func<string>(delegate () { return Form.Log_Box.Text; }));
        }

        public static void Wait_Log(string Text)
        {
            // Up to 300 tries, 100 ms apart; the Assert then reports a text that never came.
            for (int i = 0; i < 300 && Log().IndexOf(Text) == -1; i++) Thread.Sleep(100);
            Assert.Contains(Text, Log());
        }

        public static string Get(string Path)
        {
            return new Browser().DownloadString("http://127.0.0.1:18080" + Path);
        }

        public static string Post(string Body)
        {
            return new Browser().UploadString("http://127.0.0.1:18080/", Body);
        }

        public static string Page(string Name)
        {
            return File.ReadAllText(Path.Combine(Folder, "WWWRoot", Name));
        }

        // Waits until Form1's refresh has written Text into the page, which it may be writing at the time.
        public static string Wait_Page(string Name, string Text)
        {
            string Content = "";
            for (int i = 0; i < 300 && Content.IndexOf(Text) == -1; i++)
            {
                Thread.Sleep(100);
                // The page may be locked while the loop writes it; a failed read just waits for
                // the next try.
                try { Content = Page(Name); } catch (IOException) { }
            }
            Assert.Contains(Text, Content);
            return Content;
        }

        public static void Login()
        {
            Assert.Equal(Page("index.html"), Post("CMD=6&PWD=" + Password + "&GOTO=index.html"));
        }

        public static string Session()
        {
            // The indexer gives null when there is no SID cookie, so this throws before any login.
            return Cookies.GetCookies(new Uri("http://127.0.0.1:18080/"))["SID"].Value;
        }

        class Browser : WebClient
        {
            protected override WebRequest GetWebRequest(Uri Address)
            {
                HttpWebRequest Request = (HttpWebRequest)base.GetWebRequest(Address);
                Request.CookieContainer = Cookies;
                return Request;
            }
        }
    }
}
