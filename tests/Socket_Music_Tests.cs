/*
 * Drives ServerSocketOBJ's TCP server on port 18081 with hand-written HTTP requests, and checks
 * the music page that Form1 writes. Replies are checked by their ending: a blank line after the
 * headers, then the file's text. Setting BCLK through this server takes the SID cookie that the
 * web server's login hands out.
 */
using System.IO;
using System.Net.Sockets;
using System.Text;
using MiniWERServer;
using Xunit;

namespace Tests
{
    [Collection("Program")]
    public class Socket_Music_Tests
    {
        // One request to ServerSocketOBJ's server, as curl sends it; the answer is read to its end.
        static string Socket_Request(string Request)
        {
            using (TcpClient Client = new TcpClient("127.0.0.1", 18081))
            {
                NetworkStream Stream = Client.GetStream();
                byte[] Bytes = Encoding.ASCII.GetBytes(Request);
                Stream.Write(Bytes, 0, Bytes.Length);
                // ReadToEnd returns only once the server closes the connection.
                return new StreamReader(Stream, Encoding.Default).ReadToEnd();
            }
        }

        [Fact]
        public void Socket_Server_Sends_Files_Builds_The_Hardware_Page_And_Sets_BCLK()
        {
            // Board state that the answer for button.htm must reflect.
            File.WriteAllText("Board.ini", "Fan=2222\n");
            Assert.EndsWith("\r\n\r\n" + Program_Run.Page("index.html"), Socket_Request("GET /index.html HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n"));
            string Hw_Page = Socket_Request("GET /button.htm HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
            Assert.Contains("var CPU_Fan_Value=2222;", Hw_Page);
            // Board.ini has no BCLK line, so the board's default of 133 shows.
            Assert.Contains("\nFre_Table[0]=new Ini_Fre_Table('BCLK',250,100,133,1,'MHZ',1);", Hw_Page);
            string Body = "CMD=0&VALUE=150&GOTO=UI.js";
            // Only a client with the web server's login may set BCLK.
            Assert.EndsWith("\r\n\r\n" + Program_Run.Page("index.html"), Socket_Request("POST / HTTP/1.1\r\nHost: 127.0.0.1\r\nContent-Length: "
                + Body.Length + "\r\n\r\n" + Body));
            // Still 133: the request without a cookie got index.html and changed nothing.
            Assert.Equal(133, new HWmonitorObj(Program_Run.Form.Log_Box).Get_F("GetF ", 0, 0));
            Program_Run.Login();
            // The same body with the login's SID sets BCLK and gets the GOTO file UI.js.
            Assert.EndsWith("\r\n\r\n" + Program_Run.Page("UI.js"), Socket_Request("POST / HTTP/1.1\r\nHost: 127.0.0.1\r\nCookie: SID="
                + Program_Run.Session() + "\r\nContent-Length: " + Body.Length + "\r\n\r\n" + Body));
            Assert.Equal(150, new HWmonitorObj(Program_Run.Form.Log_Box).Get_F("GetF ", 0, 0));
        }

        [Fact]
        public void Socket_Server_Reads_Long_And_Late_Requests()
        {
            // A header of 1200 characters must not cut the request short.
            Assert.EndsWith("\r\n\r\n" + Program_Run.Page("index.html"), Socket_Request("GET /index.html HTTP/1.1\r\nHost: 127.0.0.1\r\nX-Pad: "
                + new string('a', 1200) + "\r\n\r\n"));
            using (TcpClient Client = new TcpClient("127.0.0.1", 18081))
            {
                // The request arrives a second after the connection opens; the server must still
                // wait for it.
                System.Threading.Thread.Sleep(1000);
                byte[] Bytes = Encoding.ASCII.GetBytes("GET /UI.js HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                Client.GetStream().Write(Bytes, 0, Bytes.Length);
                Assert.EndsWith("\r\n\r\n" + Program_Run.Page("UI.js"), new StreamReader(Client.GetStream(), Encoding.Default).ReadToEnd());
            }
        }

        [Fact]
        public void Music_Page_Lists_The_MP3_Files_Of_Each_Folder()
        {
            string Music_Dir = Path.Combine(Program_Run.Folder, "Music_Test");
            Directory.CreateDirectory(Path.Combine(Music_Dir, "Sub1"));
            Directory.CreateDirectory(Path.Combine(Music_Dir, "Sub2"));
            File.WriteAllText(Path.Combine(Music_Dir, "Sub1", "A.MP3"), "");
            File.WriteAllText(Path.Combine(Music_Dir, "Sub1", "Don't.MP3"), "");
            File.WriteAllText(Path.Combine(Music_Dir, "Sub2", "B.MP3"), "");
            // An apostrophe in a folder name, as in a file name, must come out escaped with a
            // backslash inside the quoted strings.
            Directory.CreateDirectory(Path.Combine(Music_Dir, "It's"));
            File.WriteAllText(Path.Combine(Music_Dir, "It's", "C.MP3"), "");
            // Rewrites Music.htm from the test folder instead of the configured Music_Dir.
            Program_Run.Form.Write_Music_Page(Music_Dir);
            // Pages need a login.
            Program_Run.Login();
            string Content = Program_Run.Get("/Music.htm");
            Assert.Contains("] = new Ini_Music_Array('" + Path.Combine(Music_Dir, "Sub1") + "','A.MP3');", Content);
            Assert.Contains("] = new Ini_Music_Array('" + Path.Combine(Music_Dir, "Sub1") + "','Don\\'t.MP3');", Content);
            Assert.Contains("] = new Ini_Music_Array('" + Path.Combine(Music_Dir, "Sub2") + "','B.MP3');", Content);
            Assert.Contains("] = new Ini_Music_Array('" + Path.Combine(Music_Dir, "It\\'s") + "','C.MP3');", Content);
            // There are four MP3 files in all, so an entry with index 3 must be present.
            Assert.Contains("Music_Array[3] = ", Content);
        }
    }
}
