using System.IO;
using System.Net;
using System.Windows.Forms;
using MiniWERServer;
using Xunit;

namespace Tests
{
    [Collection("Program")]
    public class Web_Server_Tests
    {
        [Fact]
        public void Form1_Starts_The_Server_And_Start_Restarts_It()
        {
            Assert.Equal(Program_Run.Page("index.html"), Program_Run.Get("/"));
            Program_Run.Form.Invoke(new MethodInvoker(Program_Run.Form.Start_Button.PerformClick));
            // A second "Listening..." in the log, giving three split parts, shows the new Liser is
            // up; the loop waits up to 10 seconds.
            for (int i = 0; i < 100 && Program_Run.Log().Split(new string[] { "Listening..." }, System.StringSplitOptions.None).Length < 3; i++) System.Threading.Thread.Sleep(100);
            Assert.Equal(Program_Run.Page("index.html"), Program_Run.Get("/"));
        }

        [Fact]
        public void Pages_Need_Login_Other_Files_Do_Not_And_Paths_Stay_Under_WWWRoot()
        {
            // A new cookie container drops the SID, so the client is logged out.
            Program_Run.Cookies = new CookieContainer();
            // Without a login, a page request is answered with index.html.
            Assert.Equal(Program_Run.Page("index.html"), Program_Run.Get("/Fail_login.html"));
            Assert.Equal(Program_Run.Page("UI.js"), Program_Run.Get("/UI.js"));
            Program_Run.Login();
            // A path that leaves WWWRoot gets 404, even when logged in.
            WebException Ex = Assert.Throws<WebException>(delegate () { Program_Run.Post("GOTO=../MiniWERServer.exe.config"); });
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)Ex.Response).StatusCode);
        }

        [Fact]
        public void Login_Checks_The_Stored_Password()
        {
            Program_Run.Cookies = new CookieContainer();
            Assert.Equal(Program_Run.Page("Fail_login.html"), Program_Run.Post("CMD=6&PWD=wrong&GOTO=index.html"));
            Assert.Equal(Program_Run.Page("index.html"), Program_Run.Get("/Fail_login.html"));
            Program_Run.Login();
            Assert.Equal(Program_Run.Page("Fail_login.html"), Program_Run.Get("/Fail_login.html"));
            // The login holds for its own client only.
            Assert.Equal(Program_Run.Page("index.html"), new WebClient().DownloadString("http://127.0.0.1:18080/Fail_login.html"));
            // A command from a client without the cookie gets the failed-login page.
            Assert.Equal(Program_Run.Page("Fail_login.html"), new WebClient().UploadString("http://127.0.0.1:18080/", "CMD=7&GOTO=index.html"));
        }
    }
}
