/*
 * Entry point and shared state for the server. Main starts the Windows Forms UI unless another
 * process with this executable's name is already running. The static fields hold the listener,
 * bound addresses, port, login sessions and flags that HttpServer and the UI read and write from
 * different threads, and an exception escaping the form is shown in a message box before exit.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;

namespace MiniWERServer
{
    static class Program
    {
        public static  NotifyIcon My_notifyIcon;

        public static Icon UICO;
        /// <summary>
        /// Win32 PostMessage queues a message for a window and returns without waiting for it to be
        /// handled.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, uint wParam, uint lParam);
        #region Global_Variable
        public static HttpListener listener;
        public static IPHostEntry IP_Array_List;
        public static Boolean Thread_Flag = true;
        /// <summary>
        /// Session strings that passed login; HttpServer adds to it and searches it on every
        /// request.
        /// </summary>
        public static System.Collections.Generic.List<string> Logined = new System.Collections.Generic.List<string>();
        public static Boolean Check_Set_PWD = false;
        public static String Host_Name;
        public static String POrt_Num;
        /// <summary>
        /// 0 binds non-Bluetooth adapters and any other value binds Bluetooth ones; Liser reads it
        /// when it starts.
        /// </summary>
        public static int Server_Source = 0;
        public static Boolean Get_info_Flag_OK = false;
        public static Boolean Ini_Flag = false;
        public static Boolean Reflah_Info = true;
        public static string Default_HW_String;
        public static Boolean Default_HW_String_flag = true;
        public static HWmonitorObj.EVDT_Class Goble_EVT_Table;
        public static int[] AMD_VID_VOL_Step;
        #endregion
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            AMD_VID_VOL_Step = new int[512];
  
            // The count includes this process, so a second launch exits at once.
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            { Application.Exit(); return; }
                try
                {

                    Application.Run(new Form1());

                }
                catch (Exception Ex)
                {
                    MessageBox.Show(Ex.Message);
                    Application.Exit();
                }

        }
    }
}
