/*
 * Builds the server window, a read-only log box under a Start button, and on load starts the
 * program's work from the app settings. Form1_Load fills Program's static settings and then starts
 * three background threads: HttpServer.Liser, the hardware-page refresh loop, and
 * ServerSocketOBJ's session loop on a TCP socket bound here. It writes the music page last. The
 * threads share Program's static fields: Thread_Flag keeps the refresh loop running, and
 * Program.listener is what Start and closing stop. Start replaces the HttpServer thread, but only
 * after the old one has ended.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace MiniWERServer
{
    class Form1 : Form
    {
        public TextBox Log_Box;
        public Button Start_Button;
        Thread Server_Thread;

        public Form1()
        {
            Text = "MiniWERServer";
            Log_Box = new TextBox();
            Log_Box.Multiline = true;
            Log_Box.ReadOnly = true;
            Log_Box.ScrollBars = ScrollBars.Vertical;
            Log_Box.Dock = DockStyle.Fill;
            Start_Button = new Button();
            Start_Button.Text = "Start";
            Start_Button.Dock = DockStyle.Top;
            Start_Button.Click += new EventHandler(Start_Button_Click);
            Controls.Add(Log_Box);
            Controls.Add(Start_Button);
            Load += new EventHandler(Form1_Load);
            FormClosing += new FormClosingEventHandler(Form1_FormClosing);
        }

        void Form1_Load(object sender, EventArgs e)
        {
            Program.Host_Name = ConfigurationManager.AppSettings["Host_Name"];
            // The resolved address list is kept in Program and picks the socket's bind address
            // below.
            Program.IP_Array_List = Dns.GetHostEntry(Program.Host_Name);
            Program.POrt_Num = ConfigurationManager.AppSettings["Port"];
            // Int32.Parse throws on a missing or non-numeric Server_Source, before Thread_Flag is
            // set and before any thread starts.
            Program.Server_Source = Int32.Parse(ConfigurationManager.AppSettings["Server_Source"]);
            // Set before the refresh thread starts; once false, the loop in Refresh_Hw_Page ends
            // at its next check.
            Program.Thread_Flag = true;
            // Kept so that Start_Button_Click can wait for this thread to end.
            Server_Thread = Start_Thread(new ThreadStart(new HttpServer(Log_Box).Liser));
            Start_Thread(new ThreadStart(Refresh_Hw_Page));
            Socket Server_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Only the first IPv4 address in the list is bound, at Socket_Port; the loop stops
            // there.
            for (int i = 0; i < Program.IP_Array_List.AddressList.Length; i++)
            {
                if (Program.IP_Array_List.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                {
                    Server_Socket.Bind(new IPEndPoint(Program.IP_Array_List.AddressList[i], Int32.Parse(ConfigurationManager.AppSettings["Socket_Port"])));
                    break;
                }
            }
            // Up to 10 pending connections wait in the backlog.
            Server_Socket.Listen(10);
            ServerSocketOBJ Socket_Obj = new ServerSocketOBJ();
            // The bound socket goes to ServerSocketOBJ, whose session loop then runs on its own
            // background thread.
            Socket_Obj.Ini_ServerSocketOBJ(Server_Socket, Log_Box);
            Start_Thread(new ThreadStart(Socket_Obj.HTTPSessionThread));
            // Runs on the UI thread after all servers have started.
            Write_Music_Page(ConfigurationManager.AppSettings["Music_Dir"]);
        }

        // WWWRoot/Music.htm lists the .MP3 files in the folders under Music_Dir.
        internal void Write_Music_Page(string Music_Dir)
        {
            // The page path is built from the working folder, so it lands in the program's WWWRoot
            // only when the process runs from that folder; the calls go in this order: set target
            // and root, walk, close.
            File_Search Music_Search = new File_Search();
            Music_Search.Ini_Fille_Search(Directory.GetCurrentDirectory() + "\\WWWRoot\\Music.htm", Music_Dir);
            Music_Search.DirSearch(Music_Dir);
            Music_Search.Close_File();
        }

        /// <summary>
        /// Prepends the message so the newest line is on top. Invoke runs the change on the UI
        /// thread, since the callers are worker threads. Any exception, as when the form's handle
        /// is gone while closing, is dropped so the caller's loop goes on.
        /// </summary>
        void Invok(string Message_Str)
        {
            try
            {
                Log_Box.Invoke(new MethodInvoker(delegate { Log_Box.Text = "\r\n" + Message_Str + Log_Box.Text; }));
            }
            catch (System.Exception)
            {
            }
        }

        // Keeps WWWRoot/button.htm current: all tables at start and after each command, else BCLK and ratio.
        void Refresh_Hw_Page()
        {
            // A setup that fails is logged, but the loop below still runs and retries the table
            // work each second.
            HWmonitorObj HW_Obj = new HWmonitorObj(Log_Box);
            try
            {
                HW_Obj.Ini_OBj(Directory.GetCurrentDirectory() + "\\WWWRoot\\button.htm");
                HW_Obj.Get_CPU_Port();
            }
            catch (System.Exception Ex)
            {
                Invok(Ex.Message);
            }
            // Polls once a second until FormClosing clears Thread_Flag.
            while (Program.Thread_Flag)
            {
                try
                {
                    // No work is done while Program.Get_info_Flag_OK is true.
                    if (!Program.Get_info_Flag_OK)
                    {
                        if (Program.Reflah_Info)
                        {
                            // Cleared before the rebuild, so a request raised during it is not
                            // lost but gives one more full pass.
                            Program.Reflah_Info = false;
                            HW_Obj.Set_Fre_Table();
                            HW_Obj.Get_Vol_Table(Directory.GetCurrentDirectory() + "\\EZV.dat");
                            // Default tables are stored only on the first full pass of the
                            // process.
                            if (!Program.Ini_Flag)
                            {
                                HW_Obj.Set_Default_Table();
                                Program.Ini_Flag = true;
                            }
                        }
                        else
                        {
                            HW_Obj.Set_Fre_Table_2();
                        }
                        // The page is rewritten on every pass, full or not.
                        HW_Obj.Create_Hw_information();
                    }
                }
                catch (System.Exception Ex)
                {
                    // A failed pass is logged, and the next one runs a second later.
                    Invok(Ex.Message);
                }
                Thread.Sleep(1000);
            }
        }

        Thread Start_Thread(ThreadStart Thread_Start)
        {
            Thread Run_Thread = new Thread(Thread_Start);
            // Background threads don't keep the process alive after the window closes.
            Run_Thread.IsBackground = true;
            Run_Thread.Start();
            return Run_Thread;
        }

        void Stop_Listener()
        {
            // Skips a listener that is not made yet or has already stopped.
            if (Program.listener != null && Program.listener.IsListening)
            {
                Program.listener.Stop();
            }
        }

        void Start_Button_Click(object sender, EventArgs e)
        {
            // Stopping the listener lets the running Liser return.
            Stop_Listener();
            // Copied to a local because Server_Thread is reassigned next; a delegate that read the
            // field would join its own thread and never go on.
            Thread Old_Thread = Server_Thread;
            // The old Liser still touches Program.listener while it ends, so the new one waits for it.
            Server_Thread = Start_Thread(delegate { Old_Thread.Join(); new HttpServer(Log_Box).Liser(); });
        }

        void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Ends the refresh loop within a second; the other threads are background ones and end
            // with the process.
            Program.Thread_Flag = false;
            Stop_Listener();
        }
    }
}
