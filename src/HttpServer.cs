/*
 * Runs a small HTTP server that serves files from a WWWRoot folder under the current directory and
 * turns form posts into hardware-tuning and power commands. Liser binds the listener to the host's
 * IPv4 addresses, picking Bluetooth or non-Bluetooth adapters by Program.Server_Source. It then
 * loops on GetContext. GET requests map straight to a file; other methods go through
 * ShowRequestData and ProcessCommand, whose returned page name becomes the file sent back on a new
 * thread. Logins are random session strings kept in Program.Logined and carried in an SID cookie,
 * and status text reaches the UI control through Invok. Tuning values are read and written by
 * launching an external tuner executable and taking its exit code.
 */
using System;
using System.Threading;
using System.Net;
using System.Text;
using System.IO;
using System.Security.Authentication.ExtendedProtection;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Xml.Serialization;
using System.Diagnostics;
using Microsoft.Win32;

namespace MiniWERServer
{
    class HttpServer
    {
        /// <summary>
        /// Holds the message Invok is posting. Post_Text_Message then prepends it to the control's
        /// text, so until the next Invok it holds the whole log.
        /// </summary>
        private string Post_Message_Str = "";
        // The session of the request being processed, from its SID cookie.
        private string Session_ID = "";
        /// <summary>
        /// Control that shows the status log. Its Invoke runs updates on the thread that owns it,
        /// and ProcessCommand also hands it to HWmonitorObj.
        /// </summary>
        public Control Message_Obj;
        /// <summary>
        /// Delegate to Post_Text_Message, created once so that Invok can both invoke it and lock on
        /// it.
        /// </summary>
        public MethodInvoker mi;
        /// <summary>
        /// Scratch value that Send_Thread fills. Because it is a struct, Thread.Start boxes a copy,
        /// so a later request overwriting it does not change what an earlier send thread reads.
        /// </summary>
        public Send_INformation_Struct Send_Obj;
        /// <summary>
        /// Only stores the log control and builds the delegate; nothing listens until Liser is
        /// called.
        /// </summary>
        public HttpServer(Control Post_Message_Obj)
        {
            this.Message_Obj = Post_Message_Obj;
            this.mi = new MethodInvoker(this.Post_Text_Message);
        }

        /// <summary>
        /// Runs on the control's UI thread through Invoke. It puts the pending message in front of
        /// the current text, so the newest line is at the top: text A and pending CRLF+B give
        /// CRLF+B+A. Once the combined text reaches 10240 characters, both the field and the
        /// control are emptied.
        /// </summary>
        void Post_Text_Message()
        {
            Post_Message_Str = Post_Message_Str + Message_Obj.Text;
            Message_Obj.Text = Post_Message_Str;
            if (Post_Message_Str.Length >= 10240)
            {
                Post_Message_Str = "";
                Message_Obj.Text = "";
            }
        }

        /// <summary>
        /// Posts one status line to the UI. The lock on mi keeps another thread from replacing
        /// Post_Message_Str before this Invoke consumes it, and Invoke blocks until
        /// Post_Text_Message has finished. Any exception from Invoke, such as one thrown after the
        /// control is disposed, is swallowed, so logging failures never reach the caller.
        /// </summary>
        void Invok(string Message_Str)
        {
            try
            {
                lock (mi)
                {
                    Post_Message_Str = "\r\n" + Message_Str;
                    Message_Obj.Invoke(mi);
                }
            }
            catch(System.Exception)
            {
              
              
            }
        }

        /// <summary>
        /// Returns true when the adapter that ServerSocketOBJ.Get_Adapter_Info reports for the
        /// address has a description containing BLUETOOTH. The description is upper-cased first, so
        /// any casing matches.
        /// </summary>
        public bool Check_BT_Connection_Source(string ADDR)
        {
            string Info;
            NetworkInterface Adapter_Info;
            ServerSocketOBJ Server_Obj = new ServerSocketOBJ();
            Adapter_Info = Server_Obj.Get_Adapter_Info(ADDR);
            Info = Adapter_Info.Description.ToUpper();
            if (Info.IndexOf("BLUETOOTH") != -1)
            {
                return true;
            }
            return false;

        }
        /// <summary>
        /// Blocking server loop that handles requests one at a time until Program.Thread_Flag is
        /// false. The flag is only checked after GetContext returns, so clearing it takes effect
        /// after the next request. An exception inside the loop logs, stops the listener and
        /// returns, so one failed request ends serving until Liser runs again.
        /// </summary>
        public void Liser()
        {
            // HttpListener needs OS support. Without it the method writes to the console and
            // returns before Program.listener is created.
            if (!System.Net.HttpListener.IsSupported)
            {
                Console.WriteLine("Windows XP SP2 or Server 2003 is required to use the HttpListener class.");
                return;
            }
            Program.listener = new HttpListener();
            // Add the prefixes.
            try
            {
                if (Program.Server_Source == 0)
                {
                    for (int i = 0; i < Program.IP_Array_List.AddressList.Length; i++)
                    {
                        if (Program.IP_Array_List.AddressList[i].AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && Check_BT_Connection_Source(Program.IP_Array_List.AddressList[i].ToString()) == false)
                        {
                            string Prefixes_Str;
                            Prefixes_Str = "http://";
                            Prefixes_Str += Program.IP_Array_List.AddressList[i].ToString();
                            Prefixes_Str += ":";
                            Prefixes_Str += Program.POrt_Num;
                            Prefixes_Str += "/";
                            Program.listener.Prefixes.Add(Prefixes_Str);
                            
                        }

                    }
                }
                else
                {
                    // In this branch the adapter lookup runs before the IPv4 test, so it is also
                    // made for IPv6 addresses.
                    for (int i = 0; i < Program.IP_Array_List.AddressList.Length; i++)
                    {
                        if (Check_BT_Connection_Source(Program.IP_Array_List.AddressList[i].ToString()) == true && Program.IP_Array_List.AddressList[i].AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            string Prefixes_Str;
                            Prefixes_Str = "http://";
                            Prefixes_Str += Program.IP_Array_List.AddressList[i].ToString();
                            Prefixes_Str += ":";
                            Prefixes_Str += Program.POrt_Num;
                            Prefixes_Str += "/";
                            Program.listener.Prefixes.Add(Prefixes_Str);
                            
                        }

                    }
                }

                // A failure here or while adding prefixes falls to the outer catch, which logs and
                // asks the user to press Start again.
                Program.listener.Start();

                Invok("Listening...\r\n");


                while (Program.Thread_Flag == true)
                {

                    try
                    {
                        HttpListenerContext Server_Context;
                        // Blocks until a request arrives. Everything except the file send runs on
                        // this thread, so requests are parsed and commands executed strictly in
                        // order.
                        Server_Context = Program.listener.GetContext();
                        HttpListenerRequest Server_Request;
                        

                        Server_Request = Server_Context.Request;

                        string Root;
                        string Current_URI;
                        string DEFAULT_URL;
                        string ResponseString;
                        DEFAULT_URL = "index.html";
                        // The trailing backslash lets file names be appended directly. Files are
                        // looked up relative to the process's working directory, so WWWRoot must
                        // sit there.
                        Root = Directory.GetCurrentDirectory() + "\\WWWRoot\\";
                        // Only a starting value; every branch below replaces it before it is used.
                        Current_URI = Root + Server_Request.Url.AbsoluteUri;

                        if (Server_Request.HttpMethod.CompareTo("GET") == 0)
                        {


                            // A GET of / serves index.html whether or not the client is logged in.
                            if (Server_Request.Url.AbsolutePath.CompareTo("/") == 0)
                            {
                                Current_URI = Root + DEFAULT_URL;

                            }
                            else if (Current_URI.IndexOf(".html") != -1 || Current_URI.IndexOf(".htm") != -1)
                            {
                                // A path containing .html or .htm is served only to a session in
                                // Program.Logined; any other session gets index.html instead. A
                                // request with no SID cookie gives an empty session, which
                                // New_Session never produces. Files of other types are served
                                // without a session check.
                                if (Program.Logined.Contains(Get_Session(Server_Request)))
                                {
                                    // Substring(1) drops the leading slash so the path joins Root;
                                    // for example, /setup.html becomes Root followed by
                                    // setup.html.
                                    Current_URI = Root + Server_Request.Url.AbsolutePath.Substring(1);
                                }
                                else
                                {
                                    Current_URI = Root + DEFAULT_URL;
                                }

                            }
                            else
                            {
                                Current_URI = Root + Server_Request.Url.AbsolutePath.Substring(1);
                            }

                        }
                        else
                        {
                            // Any non-GET request is treated as a command. The page name
                            // ProcessCommand returns becomes the file sent back, and an empty
                            // result leaves the root folder itself as the path.
                            ResponseString = "";
                            ResponseString = ShowRequestData(Server_Request);
                            // Session_ID now holds the cookie's session, or the new one after a
                            // successful login. Returning it as SID lets the browser present it on
                            // later requests.
                            if (Program.Logined.Contains(Session_ID))
                            {
                                Server_Context.Response.SetCookie(new Cookie("SID", Session_ID));
                            }

                            Current_URI = Root + ResponseString;

                        }

                        // GetFullPath resolves segments such as .., so a path that leaves WWWRoot,
                        // or one that cannot be resolved, gets 404 before any file is opened. The
                        // loop then waits for the next request.
                        if (!Is_Under_Root(Root, Current_URI))
                        {
                            Server_Context.Response.StatusCode = 404;
                            Server_Context.Response.Close();
                            continue;
                        }

                        // The file is read and written on a new thread, so this loop can return to
                        // GetContext; that thread also closes the response.
                        Send_Thread(Server_Context.Response, Current_URI);

                    }
                    catch (System.Exception Ex)
                    {
                        // Any failure while handling one request logs, stops the listener and
                        // leaves Liser. Serving resumes only if Liser is run again.
                        Invok(Ex.Message);
                        Invok("Send Error \r\n");
                        if (Program.listener.IsListening)
                        {
                            Program.listener.Stop();
                        }

                        return;
                    }
                }
                // Reached when Thread_Flag was cleared between requests.
                Program.listener.Stop();
            }
            catch (System.Exception e)
            {
                Invok(e.Message);
                Invok("please press Start to restart server \r\n");
                if (Program.listener.IsListening)
                {
                    Program.listener.Stop();
                }
            }


        }

        /// <summary>
        /// Both paths are made absolute and compared as strings, ignoring case as Windows paths do.
        /// Because Root ends in a backslash, a sibling folder such as WWWRoot2 does not pass the
        /// prefix test. For example, root C:\app\WWWRoot\ and a request that resolves to
        /// C:\app\other.txt give false. Invalid path characters make GetFullPath throw, and that
        /// returns false.
        /// </summary>
        private static bool Is_Under_Root(string Root, string Path_Str)
        {
            try
            {
                string Full_Root = Path.GetFullPath(Root);
                string Full_Path = Path.GetFullPath(Path_Str);
                return Full_Path.StartsWith(Full_Root, StringComparison.OrdinalIgnoreCase);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Carries the response and the resolved file path to the send thread as the single object
        /// a ParameterizedThreadStart accepts.
        /// </summary>
        public struct Send_INformation_Struct
        {
            public HttpListenerResponse Server_Response;
            public string httpRequest;
        }
        /// <summary>
        /// Fills the shared Send_Obj and starts a thread with it. The boxed copy passed to Start is
        /// what the thread reads. New threads are foreground by default, so a send in progress
        /// keeps the process alive until it finishes.
        /// </summary>
        public void Send_Thread(HttpListenerResponse Server_Response, string httpRequest)
        {
            ParameterizedThreadStart Send_Thread_Run;
           Send_Obj.httpRequest = httpRequest;
           Send_Obj.Server_Response = Server_Response;
            Send_Thread_Run = new ParameterizedThreadStart(Send_Response_to_Client);
            Thread TTT = new Thread(Send_Thread_Run);
            TTT.Start(Send_Obj);
        }

        /// <summary>
        /// Synchronous variant of the send. It reads the whole file into memory, sets
        /// ContentLength64 to its size and writes it. Exceptions from opening or writing go to the
        /// caller, and only the output stream is closed, not the response.
        /// </summary>
        public void Send_Response_to_Client2(HttpListenerResponse Server_Response, string httpRequest)
        {
            FileStream fs;
            BinaryReader br;
            byte[] bFile;
            fs = new FileStream(httpRequest, FileMode.Open, FileAccess.Read, FileShare.None);
            br = new BinaryReader(fs);
            bFile = new byte[fs.Length];
            br.Read(bFile, 0, (int)fs.Length);
            br.Close();
            fs.Close();

            Server_Response.ContentLength64 = bFile.Length;
            Stream output;
            output = Server_Response.OutputStream;
            output.Write(bFile, 0, bFile.Length);
            output.Close();
        }


        /// <summary>
        /// Thread body started by Send_Thread. It reads the whole file, sends it with an exact
        /// Content-Length and closes the response. Program.Get_info_Flag_OK is true while a send
        /// runs; it is cleared after a successful write or on any exception, and stays true when
        /// the stream cannot be written.
        /// </summary>
        public void Send_Response_to_Client(Object Send_Obj_Thread_Obj)
        {
            try
            {
                Program.Get_info_Flag_OK = true;
                Send_INformation_Struct Send_Thread_Info;
                Send_Thread_Info = (Send_INformation_Struct)Send_Obj_Thread_Obj;

                FileStream fs;
                BinaryReader br;
                byte[] bFile;
                // FileShare.None asks for exclusive access, so two threads sending the same file
                // at once can collide. The one that loses gets an IOException, which the catch
                // below answers with 500.
                fs = new FileStream(Send_Thread_Info.httpRequest, FileMode.Open, FileAccess.Read, FileShare.None);
                br = new BinaryReader(fs);
                bFile = new byte[fs.Length];
                br.Read(bFile, 0, (int)fs.Length);
                br.Close();
                fs.Close();
                Send_Thread_Info.Server_Response.ContentLength64 = bFile.Length;
                Stream output;
                output = Send_Thread_Info.Server_Response.OutputStream;

                // CanWrite is false once the stream is closed. In that case only a log line is
                // written, and the response is still closed below.
                if (output.CanWrite)
                {
                    output.Write(bFile, 0, bFile.Length);
                    output.Close();
                   
                    
                    Program.Get_info_Flag_OK = false;
                }
                else
                {
                    Invok("Write LAN Stream Fail!.\r\n");
                }
                Send_Thread_Info.Server_Response.Close();
            }
            catch (System.Exception E)
            {
                Program.Get_info_Flag_OK = false;
                Invok(E.Message + "Write LAN Stream Fail!.\r\n");
                // The thread argument is unboxed again because the local copy from the try block
                // is out of scope here.
                HttpListenerResponse Fail_Response = ((Send_INformation_Struct)Send_Obj_Thread_Obj).Server_Response;
                try
                {
                    // A missing file or folder answers 404. Any other failure, such as a sharing
                    // conflict or a path that names a directory, answers 500. If the headers are
                    // already sent, setting the status or closing throws, and Abort drops the
                    // connection instead.
                    Fail_Response.StatusCode = (E is FileNotFoundException || E is DirectoryNotFoundException) ? 404 : 500;
                    Fail_Response.Close();
                }
                catch (System.Exception)
                {
                    Fail_Response.Abort();
                }
            }

        }
        /// <summary>
        /// Records the request's session in Session_ID first, because ProcessCommand checks
        /// Program.Logined against it. It then reads the body as form text and splits it on &amp;
        /// into fields. With no body it returns an empty page name, and no command or login is
        /// processed.
        /// </summary>
        public string ShowRequestData(HttpListenerRequest request)
        {
            String Response_Str = "";
            Session_ID = Get_Session(request);
            if (!request.HasEntityBody)
            {
                Invok("No client data was sent with the request.\r\n");
                return Response_Str;
            }

            Stream body;
            System.Text.Encoding encoding;
            StreamReader reader;
            String[] Cmd_Array;
            String s;

            body = request.InputStream;
            // The body is decoded with the encoding the request declares. Fields are not
            // URL-decoded, so markers and values are matched exactly as sent; for example, %2E is
            // not read as a dot.
            encoding = request.ContentEncoding;

            reader = new System.IO.StreamReader(body, encoding);

            s = reader.ReadToEnd();
            body.Close();

            reader.Close();
            // Trim removes surrounding whitespace, such as a trailing newline, before the split. A
            // body like CMD=3&UID=a&PWD=b yields three fields.
            Cmd_Array = s.Trim().Split("&".ToCharArray());
            Response_Str = ProcessCommand(Cmd_Array);

            return Response_Str;
        }

        /// <summary>
        /// The first pass scans each field for markers anywhere in its text. It keeps the last CMD,
        /// GOTO, UID and PWD values and collects frequency and voltage fields in arrival order.
        /// Then a logged-in session runs the command number, while any other session is treated as
        /// a login attempt whatever CMD says. Returns the GOTO page, or Fail_login.html after a
        /// failed login; any exception is logged and the page set so far is returned.
        /// </summary>
        string ProcessCommand(String[] Cmd_Array)
        {
            PowerControl Power_Ctrl_Obj = new PowerControl();
            HWmonitorObj CPU_Vol = new HWmonitorObj(Message_Obj);
            Tune OC = new Tune();
            string[] Vol_String;
            string[] Freq_String;
            int i, j, Cmd_Nst, GOTO_Nst, Vol_Nst, Vol_Count;
            int Cmd, Vol_value, Fre_value;
            int UID_Nst;
            int PWD_Nst;
            string Response_Str, UID_Str, PWD_Str, Tmp_Str;
            int Play_List_Nst;
            string VDT_Path;
            Response_Str = "";
            UID_Str = "";
            PWD_Str = "";
            Cmd = -1;
            Cmd_Nst = -1;
            GOTO_Nst = -1;
            Vol_Nst = -1;
            j = 0;
            Vol_Count = 0;
            Vol_String = new string[Cmd_Array.Length];
            Freq_String = new string[Cmd_Array.Length];
            Vol_Nst = -1;
            Fre_value = -1;
            Vol_value = -1;
            // Voltage table file in the working directory, read and written through HWmonitorObj
            // by command 1.
            VDT_Path = Directory.GetCurrentDirectory() + "\\EZV.dat";
            try
            {
                for (i = 0; i < Cmd_Array.Length; i++)
                {

                    Cmd_Nst = Cmd_Array[i].IndexOf("CMD=");
                    GOTO_Nst = Cmd_Array[i].IndexOf("GOTO=");
                    Vol_Nst = Cmd_Array[i].IndexOf("Current_Vol__Input");
                    Fre_value = Cmd_Array[i].IndexOf("Current_Fre_Input");
                    UID_Nst = Cmd_Array[i].IndexOf("UID");
                    PWD_Nst = Cmd_Array[i].IndexOf("PWD");
                    Play_List_Nst = Cmd_Array[i].IndexOf("Play_List");
                    if (Cmd_Nst != -1)
                    {
                        // The offset of 4 skips CMD and the equals sign, so CMD=3 gives 3. A
                        // non-number makes Int32.Parse throw, which goes to the catch, and no
                        // command runs.
                        Cmd = Int32.Parse(Cmd_Array[i].Substring(Cmd_Nst + 4));

                    }
                    // Frequency fields are kept in arrival order, and command 0 picks the target
                    // by position, not by name. Fre_value holds only a marker offset here; command
                    // 0 overwrites it with each parsed value.
                    if (Fre_value != -1)
                    {
                        Freq_String[j] = Cmd_Array[i];
                        j++;
                    }
                    if (GOTO_Nst != -1)
                    {
                        // The offset of 5 skips GOTO and the equals sign, so GOTO=main.html gives
                        // main.html as the page to send.
                        Response_Str = Cmd_Array[i].Substring(GOTO_Nst + 5);

                    }
                    // Voltage fields are stored in order. Command 1 takes the table index from the
                    // text between the 18-character Current_Vol__Input marker and the equals sign.
                    if (Vol_Nst != -1)
                    {
                        Vol_String[Vol_Count] = Cmd_Array[i];
                        Vol_Count++;
                    }
                    if (UID_Nst != -1)
                    {
                        // UID= and PWD= are four characters long, so each value starts right after
                        // the equals sign; when a marker repeats, the last field wins.
                        UID_Str = Cmd_Array[i].Substring(UID_Nst + 4);
                    }
                    if (PWD_Nst != -1)
                    {
                        PWD_Str = Cmd_Array[i].Substring(PWD_Nst + 4);
                    }
                    if (Play_List_Nst != -1)
                    {
                        Tmp_Str = Cmd_Array[i].Substring(Play_List_Nst + 10);
                    }

                }
                // Commands run only for a session already in Program.Logined, compared against the
                // session ShowRequestData read from the cookie.
                if (Program.Logined.Contains(Session_ID))
                {
                    switch (Cmd)
                    {
                        case 0://Change Fre
                            for (i = 0; i < Freq_String.Length; i++)
                            {
                                // Only the first fields are filled; the remaining slots are null
                                // and are skipped. From here on, j no longer counts fields but
                                // holds the position of the equals sign.
                                if (Freq_String[i] != null && Freq_String[i].Length != 0)
                                {
                                    j = Freq_String[i].IndexOf("=");
                                    Tmp_Str = Freq_String[i].Substring(j + 1, Freq_String[i].Length - (j + 1));
                                    float Vol_Tmp;
                                    // A value with a dot is parsed as a float into Vol_Tmp and
                                    // sets Fre_value to -1. Any other value is parsed as an int
                                    // into Fre_value and sets Vol_Tmp to -1.
                                    if (Tmp_Str.IndexOf(".") == -1)
                                    {
                                        Vol_Tmp = -1;
                                        Fre_value = Int32.Parse(Tmp_Str);
                                    }
                                    else
                                    {
                                        Fre_value = -1;
                                        Vol_Tmp = float.Parse(Tmp_Str, System.Globalization.CultureInfo.InvariantCulture);
                                    }


                                    switch (i)
                                    {
                                        case 0://BCLK 
                                            // When GetETV returns 0, the requested value is
                                            // multiplied by the tool's SupFF 5 result before it is
                                            // compared with the current GetF 0 value; for example,
                                            // 100 with a factor of 10 gives 1000. The set is
                                            // skipped when the two are equal, and the break leaves
                                            // only the inner switch, so the loop moves on to the
                                            // next field.
                                            if (Get_F("GetETV ", 0) == 0)
                                            {
                                                int BCLK_Lim_Cur;

                                                BCLK_Lim_Cur = Get_F("GetF ", 0);
                                                if (Fre_value != -1)
                                                {
                                                    Fre_value = Fre_value * Get_F("SupFF ", 5);
                                                    if (BCLK_Lim_Cur == Fre_value)
                                                    {
                                                        break;
                                                    }


                                                    OC.Set_FSB(Fre_value);

                                                    Invok("Set BCLK to " + Fre_value.ToString() + " MHZ\r\n");
                                                }
                                                else
                                                {



                                                    // Decimal input is scaled the same way and then
                                                    // truncated to an int for the comparison and the
                                                    // call.
                                                    Vol_Tmp = Vol_Tmp * Get_F("SupFF ", 5);
                                                    if (BCLK_Lim_Cur == (int)Vol_Tmp)
                                                    {
                                                        break;
                                                    }

                                                    OC.Set_FSB((int)Vol_Tmp);
                                                    Invok("Set BCLK to " + Vol_Tmp.ToString() + " MHZ\r\n");
                                                }
                                            }
                                            else
                                            {
                                                // When GetETV is nonzero, only whole-number input is
                                                // applied, unscaled; a decimal value changes nothing
                                                // here.
                                                int BCLK_Lim_Cur;
                                                BCLK_Lim_Cur = Get_F("GetF ", 0);

                                                if (Fre_value != -1)
                                                {
                                                    if (BCLK_Lim_Cur == Fre_value)
                                                    {
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        OC.Set_FSB(Fre_value);

                                                        Invok("Set BCLK to " + Fre_value.ToString() + " MHZ\r\n");
                                                    }
                                                }

                                            }
                                            break;
                                        case 1: //DDR Clock
                                            int ddr_Cur, Index, Ddr_Fre;
                                            // If the value differs from GetF 1, the tool's table
                                            // is read through GetFDT 0 to 9, and the first entry
                                            // at or above the request is selected by its index
                                            // with SetFD. A 0 entry ends the table. For example,
                                            // entries 800, 1066 and 1333 with a request of 1000
                                            // select index 1; the log shows the requested value,
                                            // not the chosen entry.
                                            ddr_Cur = Get_F("GetF ", 1);
                                            if (ddr_Cur != Fre_value)
                                            {
                                                for (Index = 0; Index < 10; Index++)
                                                {
                                                    Ddr_Fre = Get_F("GetFDT ", Index);
                                                    if (Ddr_Fre == 0)
                                                    {
                                                        break;
                                                    }
                                                    if (Fre_value <= Ddr_Fre)
                                                    {
                                                        Get_F("SetFD ", Index);
                                                        Invok("Set DDR to " + Fre_value.ToString() + " MHZ\r\n");
                                                        break;
                                                    }
                                                }

                                            }
                                            break;
                                        case 2://二分頻倍頻
                                            int Btn_Mul_Div_Cur;
                                            String ratio_Str;

                                            Btn_Mul_Div_Cur = Get_F("GetF ", 2);

                                            // When GetETV is nonzero, the value is sent multiplied
                                            // by ten, so 12 becomes 120. Otherwise nothing is sent
                                            // if GetF 0 returns -1.
                                            if (Get_F("GetETV ", 0) != 0)
                                            {
                                                Fre_value = Fre_value * 10;



                                                Get_F("SetFR ", Fre_value);
                                                Invok("Set Ratio to " + Fre_value.ToString() + "\r\n");
                                            }
                                            else
                                            {
                                                if (Get_F("GetF ", 0) == -1)
                                                {
                                                    break;
                                                }
                                                if (Get_F("SupFR ", 8) == 0)
                                                {
                                                    // When SupFR 8 returns 0, the digits are repeated
                                                    // four times, so 9 becomes 9999. A value of three or
                                                    // more digits, such as 100, makes a twelve-digit
                                                    // string that overflows Int32.Parse and ends the
                                                    // command in the catch.
                                                    ratio_Str = Fre_value.ToString() + Fre_value.ToString() + Fre_value.ToString() + Fre_value.ToString();
                                                    Fre_value = Int32.Parse(ratio_Str);
                                                    Get_F("SetFR ", Fre_value);
                                                    Invok("Set Ratio to " + Fre_value.ToString() + "\r\n");
                                                }
                                                else
                                                {
                                                    Get_F("SetFR ", Fre_value);
                                                    Invok("Set Ratio to " + Fre_value.ToString() + "\r\n");
                                                }



                                            }


                                            break;
                                        case 3://AGP_PCIe_Frequency
                                            int Agp_pcie_fre_cur, agp_pcie_index;
                                            // Walks GetFAT from index 0 until an entry equals the
                                            // request exactly, then selects it by index with
                                            // SetFA. A 0 entry ends the walk, so a value not in
                                            // the table changes nothing.
                                            Agp_pcie_fre_cur = Get_F("GetF ", 3);

                                            if (Agp_pcie_fre_cur != Fre_value)
                                            {
                                                String Tmp_Str_asd;
                                                int Fre_value_asd;
                                                agp_pcie_index = 0;
                                                Tmp_Str_asd = Get_F("GetFAT ", agp_pcie_index).ToString();
                                                Int32.TryParse(Tmp_Str_asd, out Fre_value_asd);

                                                while (Fre_value_asd != 0)
                                                {
                                                    if (Fre_value == Fre_value_asd)
                                                    {
                                                        Get_F("SetFA ", agp_pcie_index);
                                                        Invok("Set AGP/PCIE to " + Fre_value.ToString() + " MHZ\r\n");
                                                        break;
                                                    }
                                                    agp_pcie_index++;
                                                    Tmp_Str_asd = Get_F("GetFAT ", agp_pcie_index).ToString();
                                                    Int32.TryParse(Tmp_Str_asd, out Fre_value_asd);
                                                    if (Fre_value_asd == 0)
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                            break;
                                        case 4:
                                            break;
                                        case 5://GFX_Clock_Value
                                            // When GetETV is nonzero, the value is compared and
                                            // sent unchanged. Otherwise it is first divided by 50
                                            // with integer division, so 425 becomes 8, and it is
                                            // logged both before and after.
                                            if (Get_F("GetETV ", 0) != 0)
                                            {
                                                int GFX_Cur;
                                                GFX_Cur = Get_F("GetF ", 5);

                                                if (GFX_Cur != Fre_value)
                                                {
                                                    Get_F("SetFG ", Fre_value);
                                                    Invok("Set GFX to " + Fre_value.ToString() + "\r\n");
                                                }
                                            }
                                            else
                                            {
                                                Invok("Set New GFX to " + Fre_value.ToString() + "\r\n");
                                                int GFX_Cur;
                                                Fre_value = Fre_value / 50;
                                                GFX_Cur = Get_F("GetF ", 5);
                                                if (GFX_Cur != Fre_value)
                                                {

                                                    Get_F("SetFG ", Fre_value);
                                                    Invok("Set New GFX to " + Fre_value.ToString() + "\r\n");
                                                }
                                            }
                                            break;

                                    }

                                }
                            }
                            break;
                        // Loads the table from VDT_Path, then sets each sent entry by the index in
                        // its field name; for example, Current_Vol__Input3=1.25 sets entry 3 to
                        // 1.25. When SupEV returns nonzero, the table is written back to the file
                        // and SetEV is run. Otherwise each entry goes through Set_Vol_Table_AMD,
                        // and neither of those two steps runs.
                        case 1://Change Vol
                            Invok("Set Vol\r\n");
                            if (OC.Get_Tuner_SUP() != 0)
                            {
                                CPU_Vol.Get_Vol_Table(VDT_Path);
                                for (i = 0; i < Vol_String.Length; i++)
                                {
                                    if (Vol_String[i] != null && Vol_String[i].Length != 0)
                                    {

                                        j = Vol_String[i].IndexOf("=");
                                        Tmp_Str = Vol_String[i].Substring(j + 1, Vol_String[i].Length - (j + 1));
                                        float Vol_Tmp;
                                        // InvariantCulture keeps the dot as the decimal separator
                                        // whatever the machine's locale.
                                        Vol_Tmp = float.Parse(Tmp_Str, System.Globalization.CultureInfo.InvariantCulture);
                                        Tmp_Str = Vol_String[i].Substring(18, (j - 18));
                                        Vol_Nst = Int32.Parse(Tmp_Str);

                                        CPU_Vol.Set_Vol_Table(Vol_Nst, Vol_Tmp);




                                    }
                                }
                                CPU_Vol.Set_Vol_File(VDT_Path);
                                OC.Set_Tuner_Vol();
                            }
                            else
                            {
                                CPU_Vol.Get_Vol_Table(VDT_Path);
                                for (i = 0; i < Vol_String.Length; i++)
                                {
                                    if (Vol_String[i] != null && Vol_String[i].Length != 0)
                                    {

                                        j = Vol_String[i].IndexOf("=");
                                        Tmp_Str = Vol_String[i].Substring(j + 1, Vol_String[i].Length - (j + 1));
                                        float Vol_Tmp;
                                        Vol_Tmp = float.Parse(Tmp_Str, System.Globalization.CultureInfo.InvariantCulture);
                                        Tmp_Str = Vol_String[i].Substring(18, (j - 18));
                                        Vol_Nst = Int32.Parse(Tmp_Str);

                                        CPU_Vol.Set_Vol_Table_AMD(Vol_Nst, Vol_Tmp);

                                    }
                                }
                            }
                            break;
                        case 2://Reset
                            Invok("Restart\r\n");
                            Power_Ctrl_Obj.Set_To_Reset();

                            break;
                        case 3://Shutdown
                            Invok("Shutdown\r\n");
                            Power_Ctrl_Obj.Set_To_Shutdown();
                            break;
                        case 4://Suspend
                            Invok("Suspend\r\n");
                            // With force false the system does not force the suspend, and the last
                            // false leaves wake events enabled.
                            Application.SetSuspendState(PowerState.Suspend, false, false);
                            break;
                        case 5://Hibernate
                            Invok("Suspend\r\n");
                            Application.SetSuspendState(PowerState.Hibernate, false, false);
                            break;
                        // A session that is already logged in can log in again. Success adds a
                        // second, new session and makes Session_ID that one, which Liser then
                        // sends as the cookie.
                        case 6://Login check;
                            Invok("Check UID and PWD\r\n");
                            if (Check_User(UID_Str, PWD_Str) == false)
                            {
                                Response_Str = "Fail_login.html";
                            }
                            else
                            {
                                Program.Logined.Add(Session_ID = New_Session());
                            }
                            break;
                        case 7://真實時變頻
                            Invok("Set realtime ratio change to enabled!\r\n");
                            Get_F("SetFC ", 1);

                            break;
                        default:
                            Invok("No Command get \r\n");
                            break;
                    }

                    // Set after any command from a logged-in session, including unknown numbers;
                    // the login-only path below does not set it.
                    Program.Reflah_Info = true;
                }
                else
                {
                    // For a session not logged in, only the credentials are checked, whatever CMD
                    // was. Failure sends Fail_login.html in place of any GOTO page. Success stores
                    // a fresh session from New_Session instead of the cookie value, so the client
                    // does not choose its own session.
                    Invok("Check UID and PWD\r\n");
                    if (Check_User(UID_Str, PWD_Str) == false)
                    {
                        Response_Str = "Fail_login.html";
                    }
                    else
                    {
                        Program.Logined.Add(Session_ID = New_Session());
                    }

                }
            }
            catch (System.Exception Ex)
            {
                // Parse errors and failing tuner or registry calls land here, and the page set
                // before the failure is still returned.
                Invok(Ex.Message);
            }

            return Response_Str;
        }
        /// <summary>
        /// Returns false only when two or more processes with the tuner tool's name are running.
        /// Get_F skips its call in that case.
        /// </summary>
        public bool Check_Gtuner_Run()
        {
            Process[] p;
            p = Process.GetProcessesByName("GTuner");

            if (p.Length > 1 )
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Runs the tuner executable with the command word and index joined; each caller's word
        /// ends in a space, so GetF and 2 give the arguments GetF 2. The exit code is returned as
        /// the value. The request loop waits until the tool exits. When Check_Gtuner_Run is false,
        /// nothing runs and 0 is returned, which callers treat as a real result; for example, a 0
        /// GetFDT entry ends the table search.
        /// </summary>
        public int Get_F(string Arguments, int Index)
        {
            int Exit_Code;
            
            if (Check_Gtuner_Run() == true)
            {
                Arguments = Arguments + Index.ToString();
                Process Get_Dt_Process = new Process();
                ProcessStartInfo Get_FDT = new ProcessStartInfo();
                Get_FDT.FileName = "GTuner.exe";
                Get_FDT.Arguments = Arguments;
                Get_FDT.CreateNoWindow = true;
                Get_FDT.UseShellExecute = false;
                Get_FDT.WindowStyle = ProcessWindowStyle.Hidden;
                Get_Dt_Process.StartInfo = Get_FDT;
                Get_Dt_Process.Start();
                do
                {
                    // Refresh only renews cached process data; the loop itself is driven by
                    // WaitForExit with a one-second wait per pass.
                    if (!Get_Dt_Process.HasExited)
                    {
                        Get_Dt_Process.Refresh();
                    }
                }
                while (!Get_Dt_Process.WaitForExit(1000));

                // ExitCode is read before Close, because Close releases the process information it
                // comes from.
                Exit_Code = Get_Dt_Process.ExitCode;
                Get_Dt_Process.Close();                
            }      
            else
            {
                Exit_Code = 0;
            }
            return Exit_Code;
        }


        // The client's session from its SID cookie, "" when it sent none.
        string Get_Session(HttpListenerRequest Request)
        {
            // The cookie collection is indexed by name and yields null when the client sent no SID
            // cookie.
            Cookie Session_Cookie = Request.Cookies["SID"];
            return Session_Cookie == null ? "" : Session_Cookie.Value;
        }

        // A new random session, handed to the client as its SID cookie.
        string New_Session()
        {
            // Sixteen bytes from the cryptographic generator become 32 hexadecimal characters once
            // BitConverter's dashes are removed, so a session is never empty.
            byte[] Session_Bytes = new byte[16];
            new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(Session_Bytes);
            return BitConverter.ToString(Session_Bytes).Replace("-", "");
        }

        /// <summary>
        /// Reads the stored credentials from a key under the current user's Software hive and
        /// returns true when the sent password equals the stored one. The key must exist; otherwise
        /// OpenSubKey returns null and GetValue throws, which ProcessCommand's catch logs.
        /// </summary>
        public Boolean Check_User( string UID,string  PWD)
        {

            RegistryKey RegKey;
            string Reg_UID, Reg_Pwd;

            RegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\GIGABYTE\\CTU");

            Reg_UID = RegKey.GetValue("UID", "").ToString(); 
            // GetValue's second argument is the fallback when no PWD value exists, so the
            // Default_PWD app setting applies until a password is stored.
            Reg_Pwd = RegKey.GetValue("PWD", System.Configuration.ConfigurationManager.AppSettings["Default_PWD"]).ToString();
            RegKey.Close();
            if (PWD.CompareTo(Reg_Pwd) == 0)
            {
                return true;
            }

            return false;

          
        }
    }
}
