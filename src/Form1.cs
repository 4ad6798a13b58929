using System;
using System.Configuration;
using System.Net;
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
            Program.IP_Array_List = Dns.GetHostEntry(Program.Host_Name);
            Program.POrt_Num = ConfigurationManager.AppSettings["Port"];
            Program.Server_Source = Int32.Parse(ConfigurationManager.AppSettings["Server_Source"]);
            Program.Thread_Flag = true;
            Server_Thread = Start_Thread(new ThreadStart(new HttpServer(Log_Box).Liser));
        }

        Thread Start_Thread(ThreadStart Thread_Start)
        {
            Thread Run_Thread = new Thread(Thread_Start);
            Run_Thread.IsBackground = true;
            Run_Thread.Start();
            return Run_Thread;
        }

        void Stop_Listener()
        {
            if (Program.listener != null && Program.listener.IsListening)
            {
                Program.listener.Stop();
            }
        }

        void Start_Button_Click(object sender, EventArgs e)
        {
            Stop_Listener();
            Thread Old_Thread = Server_Thread;
            // The old Liser still touches Program.listener while it ends, so the new one waits for it.
            Server_Thread = Start_Thread(delegate { Old_Thread.Join(); new HttpServer(Log_Box).Liser(); });
        }

        void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            Program.Thread_Flag = false;
            Stop_Listener();
        }
    }
}
