/*
 * Reads hardware values through two native libraries and through an external tuner executable run
 * once per query. It keeps two tables: a voltage table (EVDT_Table) and a six-entry frequency
 * table (Fre_Table). The voltage table is either decoded from a hex-text file into Vol_Tab_Array
 * and parsed by Set_Table, or built by querying the tuner. Create_Hw_information renders both
 * tables, plus sensor readings and first-seen defaults kept in the registry, as JavaScript
 * variables in an HTML page. Voltage changes are made in one of two ways. Set_Vol_Table patches
 * Vol_Tab_Array in memory, and Set_Vol_File saves it. Set_Vol_Table_AMD sends the new value
 * straight to the tuner. Errors are shown by appending text to a WinForms control on its UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;

namespace MiniWERServer
{
    /// <summary>
    /// Each instance owns its tables and buffers. The tables are shared between methods through
    /// fields, so the page shows whatever the fill methods last stored.
    /// </summary>
    class HWmonitorObj
    {
        public string CPU_Fre;
        public string CPU_FSP;
        public string CPU_Ratio;
        public string CPU_Name;
        public string CPU_Port;
        public string Hw_File_Name;
        /// <summary>
        /// Decoded bytes of the voltage table file. Set_Table parses this array, and Set_MEM_File
        /// patches it at the offsets that Set_Table recorded in Attr_Index and Current_Index. Those
        /// offsets are only valid for the same array that Set_Table read.
        /// </summary>
        public byte[] Vol_Tab_Array;
        /// <summary>
        /// Struct field, so statements such as EVDT_Table.Vol_Device_Array[k].Vol_Current = x
        /// change the stored element in place through the array reference.
        /// </summary>
        public EVDT_Class EVDT_Table;
        public Control Message_Obj;
        /// <summary>
        /// Bound to Post_Text_Message once in the constructor. Invok passes it to Control.Invoke so
        /// the control's text is changed on the thread that owns the control.
        /// </summary>
        public MethodInvoker mi;
        /// <summary>
        /// One output buffer, with room for 255 characters, shared by every GBFunc call. Each call
        /// overwrites it, so every result is copied out with ToString before the next call.
        /// </summary>
        public StringBuilder Temp_CPU_Str = new StringBuilder(255);
        /// <summary>
        /// True until the first Set_Fre_Table finishes. It gates the probing of the DRAM, PCI-E and
        /// PCI step lists, so later calls only refresh current values and keep the earlier ranges.
        /// </summary>
        public bool Fre_Flag = true;
        /// <summary>
        /// Positions are fixed by Set_Fre_Table: 0 BCLK, 1 System DRAM, 2 CPU Ratio, 3 System
        /// PCI-E, 4 System PCI, 5 GFX. Set_Fre_Table_2 relies on positions 0 and 2.
        /// </summary>
        public Fre_Class[] Fre_Table = new Fre_Class[6];
        /// <summary>
        /// Carries the new message from Invok to Post_Text_Message, then holds the accumulated text
        /// until the 10 KB limit clears it.
        /// </summary>
        private string Post_Message_Str = "";

        /// <summary>
        /// Returns an integer reading for a selector. Create_Hw_information treats -1 as "no value"
        /// and then asks GetFunction for text instead.
        /// </summary>
        [DllImport("HWM.dll", EntryPoint = "GetFunction_Ext")]  //这里要声明
        public static extern int GetFunction_Ext(int X);         //声明格式参加帮助

        /// <summary>
        /// Returns text for a selector. Create_Hw_information parses it as an integer, or as a
        /// decimal for the Vcore reading.
        /// </summary>
        [DllImport("HWM.dll", EntryPoint = "GetFunction")]  //这里要声明
        public static extern string GetFunction(int X,string s_sTRING);         //声明格式参加帮助

        /// <summary>
        /// The managed name GBFunc binds to the export GBFunc2. Its result text is written into the
        /// StringBuilder passed as Param2.
        /// </summary>
        [DllImport("MFCCPU.dll", EntryPoint = "GBFunc2")]  //这里要声明
        public static extern int GBFunc(int Var1, int Var2, string Param1,StringBuilder Param2);         //声明格式参加帮助


        #region 结构体定义部分
        /// <summary>
        /// One frequency row. Current, Min and Max share units with Step_Level and Vol_Precision.
        /// The units are scaled by 10 for CPU Ratio and by 50 for GFX on some branches of
        /// Set_Fre_Table. Step_Value_Table is only filled for the DRAM, PCI-E and PCI rows.
        /// </summary>
        public struct Fre_Class
        {
            public int Fre_Attr;
            public string Fre_Name;
            public int Current_Value;
            public int Max_Value;
            public int Min_Value;
            public int Vol_Precision;
            public string Fre_Desp;
            public int Step_Level;
            public Step_Table_Class[] Step_Value_Table;
        };
        /// <summary>
        /// One voltage range, from Vol_Low to Vol_Max in Step increments. Set_Vol_Table multiplies
        /// a user value by Vol_Precision to get the stored integer. In the table file each range is
        /// four dwords: precision, low, step, max.
        /// </summary>
        public struct Vol_Step_Table
        {
            public int Vol_Precision;
            public int Vol_Low;
            public int Step;
            public int Vol_Max;
        };

        /// <summary>
        /// Attr_Index and Current_Index are byte offsets into Vol_Tab_Array where Device_Attr and
        /// Vol_Current were read. Only Set_Table sets them, so they stay 0 for devices built by the
        /// probe branch of Get_Vol_Table.
        /// </summary>
        public struct Vol_Device_Class
        {
            public string Device_Name;
            public int Device_Attr;
            public int Vol_Def;
            public int Vol_Current;
            public int Res_DWOR;
            public int Res_DWOR2;
            public int Vol_Step_Num;
            public Vol_Step_Table[] Vol_Step_Array;
            public int Current_Index;
            public int Attr_Index;
        };
        /// <summary>
        /// Vol_Device_Num is the loop bound in Create_Hw_information, while Set_Default_Table loops
        /// over Vol_Device_Array.Length. Both fill paths set the two to the same count.
        /// </summary>
        public struct EVDT_Class
        {
            public int Length;
            public int Vol_Device_Num;
            public Vol_Device_Class[] Vol_Device_Array;
        };

        /// <summary>
        /// Index is the position in the probed list, and Index_Value is the value the tuner
        /// returned for that position.
        /// </summary>
        public struct Step_Table_Class
        {
            public int Index;
            public int Index_Value;
        };
        #endregion


        #region xz  post messages
        /// <summary>
        /// Post_Message_Obj must be a live control: every later error report goes through its
        /// Invoke.
        /// </summary>
        public HWmonitorObj(Control Post_Message_Obj)
        {
            Message_Obj = Post_Message_Obj;
            mi = new MethodInvoker(Post_Text_Message);
        }

        /// <summary>
        /// Runs on the UI thread. Post_Message_Str holds the newline plus the new message, and the
        /// control's old text is appended after it, so the newest message comes first. For example,
        /// text "a" plus message "b" gives "\r\nb" followed by "a". Once the text reaches 10,240
        /// characters, both the control and the buffer are cleared.
        /// </summary>
        private void Post_Text_Message()
        {
            Post_Message_Str += Message_Obj.Text;
            Message_Obj.Text = Post_Message_Str;
            if (Post_Message_Str.Length >= 10 * 1024)
            {
                Post_Message_Str = "";
                Message_Obj.Text = "";
            }
        }


        /// <summary>
        /// Control.Invoke blocks until the UI thread has run the delegate. Any exception it throws
        /// is discarded, so reporting an error never raises another one.
        /// </summary>
        private void Invok(string Message_Str)
        {
            try
            {

                Post_Message_Str = "\r\n" + Message_Str;
                Message_Obj.Invoke(mi);

            }
            catch (System.Exception ex)
            { }
        }
        #endregion

        #region 初始化构造函数

        /// <summary>
        /// 初始化构造函数
        /// </summary>
        /// <param name="Defaule_File_Name"></param>
        /// <returns>返回遍历值大小</returns>
        public int Ini_OBj(String Defaule_File_Name)
        {
            // Records the page path used by Create_Hw_information. Returns the native result for
            // selector 7 unchanged.
            int Get_Data;
            Get_Data = GetFunction_Ext(7);
            Hw_File_Name = Defaule_File_Name;
            return Get_Data;
        }

        #endregion


        #region Get_CPU信息
        public void Get_CPU_Port()
        {
            // The text stored in CPU_Port is later passed as the string argument of GBFunc
            // selector 0 in Set_Fre_Table and Set_Fre_Table_2.
            GBFunc(-1, 0, "",Temp_CPU_Str);
            CPU_Port = Temp_CPU_Str.ToString();
        }



        #endregion

        #region  Create_Hw_information
        /// <summary>
        /// Builds the whole page in one string and then writes it in a single step. The page body
        /// is empty; the data lives only in script variables read by UI.js or by script loaded with
        /// it.
        /// </summary>
        public void Create_Hw_information()
        {
            int i, j, k, m, n;
            string Device_Name;
            int Voc_L, Voc_H, Voc_precise, Voc_Value, Step_Value;
            string CPU_Fan_String;
            String Value_String;
            int Value_Int;
            int Cell_num;
            Byte[] hs;
            float Temp_Value_float;
            FileStream myFs;
            String a_Create_Message_Information = "";


            // Selector 0 is issued before selectors 3 to 6, and its result is not used.
            GetFunction_Ext(0);
            a_Create_Message_Information += "<html>\r\n";

            a_Create_Message_Information += "<head>\r\n";
            a_Create_Message_Information += " <title></title>\r\n";
            a_Create_Message_Information += " <script language=\"JavaScript\" src=\"UI.js\"></script>\r\n";
            a_Create_Message_Information += " <script language=\"JavaScript\">\r\n";

            // Each of the four readings tries the integer selector first. On -1 it parses text
            // from GetFunction; int.Parse throws on text that is not an integer.
            Value_Int = GetFunction_Ext(3);
            if (Value_Int == -1)
            {
                Value_String = GetFunction(19,null);
                Value_Int = int.Parse(Value_String);
            }
            a_Create_Message_Information += "var CPU_Fan_Value=" + Value_Int.ToString() + ";\r\n";

            Value_Int = GetFunction_Ext(4) ;
            if (Value_Int == -1)
            {
                Value_String = GetFunction(17, null);
                Value_Int = int.Parse(Value_String);
            }

            a_Create_Message_Information += "var CPU_Temp_Value=" + Value_Int.ToString() + ";\r\n";

            Value_Int = GetFunction_Ext(5);
            if (Value_Int == -1)
            {
                Value_String = GetFunction(4, null);
                // The first character is dropped, and the rest is parsed with the invariant
                // culture so the dot is always the decimal mark. If the rest is "1.250", the value
                // written is 1250, with the fraction truncated by the cast.
                Value_String = Value_String.Remove(0, 1);
                Temp_Value_float = float.Parse(Value_String, System.Globalization.CultureInfo.InvariantCulture);
                Temp_Value_float *= 1000;
                Value_Int = (int)Temp_Value_float;
            }
            a_Create_Message_Information += "var Vcore_Value=" + Value_Int.ToString() + ";\r\n";

            Value_Int = GetFunction_Ext(6);
            if (Value_Int == -1)
            {
                Value_String = GetFunction(16, null);
                Value_Int = int.Parse(Value_String);
            }
            a_Create_Message_Information += "var Sys_TempValue=" + Value_Int.ToString() + ";\r\n";

            #region  获取系统信息
            // Machine and user names go inside single-quoted JavaScript literals, so apostrophes
            // are escaped. The OS and uptime strings are built only from fixed text, digits, dots
            // and colons.
            a_Create_Message_Information += "var M_Name='" + Get_System_Info(0).Replace("'", "\\'") + "';\r\n";
            a_Create_Message_Information += "var User_Name='" + Get_System_Info(1).Replace("'", "\\'") + "';\r\n";
            a_Create_Message_Information += "var OS_Ver='" + Get_System_Info(2) + "';\r\n";
            a_Create_Message_Information += "var OS_Tick='" + Get_System_Info(3) + "';\r\n";
            #endregion


            #region   检查 CPU
            a_Create_Message_Information += "var EVDT_Table = new Array() ;\r\n";
            #endregion

            // Check_Ratio_Mode and Check_Easy_Mode each start the tuner process at least once, so
            // building the page blocks while those processes run.
            a_Create_Message_Information += "var Ratio_Mode=" + Check_Ratio_Mode() + ";\r\n";
            a_Create_Message_Information += "var Easy_Mode=" + Check_Easy_Mode() + ";\r\n";
            Step_Value = 1000;
            // For each voltage device the step size comes from the first range that holds
            // Vol_Current, bounds inclusive, checked in order. If no range holds it, range 0's
            // Step is used, and 1000 when the device has no ranges. Example: ranges 800..1200 step
            // 5 and 1200..1600 step 10 give step 10 for 1300, step 5 for 1200 (first match), and
            // step 5 for 1700. A device with no ranges shows low and max 0 and precision 1000.
            for (k = 0; k < EVDT_Table.Vol_Device_Num; k++)
            {
                Device_Name = EVDT_Table.Vol_Device_Array[k].Device_Name;
                Voc_L = EVDT_Table.Vol_Device_Array[k].Vol_Step_Num > 0 ? EVDT_Table.Vol_Device_Array[k].Vol_Step_Array[0].Vol_Low : 0;
                Voc_H = EVDT_Table.Vol_Device_Array[k].Vol_Step_Num > 0 ? EVDT_Table.Vol_Device_Array[k].Vol_Step_Array[EVDT_Table.Vol_Device_Array[k].Vol_Step_Num - 1].Vol_Max : 0;
                Voc_precise = EVDT_Table.Vol_Device_Array[k].Vol_Step_Num > 0 ? EVDT_Table.Vol_Device_Array[k].Vol_Step_Array[0].Vol_Precision : 1000;
                Voc_Value = EVDT_Table.Vol_Device_Array[k].Vol_Current;

                if (EVDT_Table.Vol_Device_Array[k].Vol_Step_Num > 0)
                {
                    for (j = 0; j < EVDT_Table.Vol_Device_Array[k].Vol_Step_Num; j++)
                    {
                        if (Voc_Value <= EVDT_Table.Vol_Device_Array[k].Vol_Step_Array[j].Vol_Max && Voc_Value >= EVDT_Table.Vol_Device_Array[k].Vol_Step_Array[j].Vol_Low)
                        {
                            Step_Value = EVDT_Table.Vol_Device_Array[k].Vol_Step_Array[j].Step;
                            break;
                        }
                        else
                            Step_Value = EVDT_Table.Vol_Device_Array[k].Vol_Step_Array[0].Step;
                    }
                }
                else
                {
                    Step_Value = 1000;
                }

                // Ini_EVDT gets name, high, low, current, precision, step and index, in that
                // order; the high bound comes before the low one. Device names are inserted
                // without escaping.
                a_Create_Message_Information += "EVDT_Table[" + k + "]=new Ini_EVDT('" + Device_Name + "'," + Voc_H + "," + Voc_L + "," + Voc_Value + "," + Voc_precise + "," + Step_Value + "," + k + ");\r\n";
            }

            #region   检查 Frequency
            a_Create_Message_Information += "var Fre_Table = new Array() ;\r\n";
            #endregion
            // All six rows are written. A row that Set_Fre_Table has not filled comes out with an
            // empty name and zeros.
            for (k = 0; k < Fre_Table.Length; k++)
            {
                Device_Name = Fre_Table[k].Fre_Name;
                Voc_L = Fre_Table[k].Min_Value;
                Voc_H = Fre_Table[k].Max_Value;
                Voc_precise = Fre_Table[k].Vol_Precision;
                Voc_Value = Fre_Table[k].Current_Value;
                CPU_Fan_String = Fre_Table[k].Fre_Desp;
                Cell_num = Fre_Table[k].Step_Level;
                // Ini_Fre_Table gets name, max, min, current, precision, unit text and step level.
                // The unit text is quoted, and the numbers are not.
                a_Create_Message_Information += "Fre_Table[" + k + "]=new Ini_Fre_Table('" + Device_Name + "'," + Voc_H + "," + Voc_L + "," + Voc_Value + "," + Voc_precise + ",'" + CPU_Fan_String + "'," + Cell_num + ");\r\n";
                if (Fre_Table[k].Step_Value_Table != null)
                {
                    // Only a row whose name contains "System DRAM" gets its step list emitted, as
                    // DDR_Table. The PCI-E and PCI lists are kept in Fre_Table but not written.
                    if (Device_Name.IndexOf("System DRAM") != -1)
                    {
                        a_Create_Message_Information += "var DDR_Table = new Array() ;\r\n";
                        for (i = 0; i < Fre_Table[k].Step_Value_Table.Length; i++)
                        {
                            a_Create_Message_Information += "DDR_Table[" + i + "]=" + Fre_Table[k].Step_Value_Table[i].Index_Value.ToString() + ";\r\n";
                        }

                    }
                }
            }

            // The default block is built only while Program.Default_HW_String_flag is true. The
            // flag is cleared first, so later pages reuse the cached text, which holds the values
            // of the first build.
            if(Program.Default_HW_String_flag)
            {
                Program.Default_HW_String_flag = false;
                Program.Default_HW_String ="";
                #region   Vol Default_Table
                Program.Default_HW_String += "var Default_EVDT_Table = new Array() ;\r\n";
                #endregion
                // The step is chosen by the same first-matching-range rule as the live table
                // above, but it is tested against the default value rather than Vol_Current.
                Step_Value = 1000;
                for (k = 0; k < EVDT_Table.Vol_Device_Num; k++)
                {
                    Device_Name = EVDT_Table.Vol_Device_Array[k].Device_Name;
                    Voc_L = EVDT_Table.Vol_Device_Array[k].Vol_Step_Num > 0 ? EVDT_Table.Vol_Device_Array[k].Vol_Step_Array[0].Vol_Low : 0;
                    Voc_H = EVDT_Table.Vol_Device_Array[k].Vol_Step_Num > 0 ? EVDT_Table.Vol_Device_Array[k].Vol_Step_Array[EVDT_Table.Vol_Device_Array[k].Vol_Step_Num - 1].Vol_Max : 0;
                    Voc_precise = EVDT_Table.Vol_Device_Array[k].Vol_Step_Num > 0 ? EVDT_Table.Vol_Device_Array[k].Vol_Step_Array[0].Vol_Precision : 1000;
                    // A registry value other than -1 wins. -1 means there is no stored default, so
                    // the live current value is used instead. A stored value of -1 cannot be told
                    // apart from a missing one.
                    if((Voc_Value = Get_Default_Table("Vol_" + k.ToString())) == -1)
                    {
                        Voc_Value = EVDT_Table.Vol_Device_Array[k].Vol_Current;
                    }
                    if (EVDT_Table.Vol_Device_Array[k].Vol_Step_Num > 0)
                    {
                        for (j = 0; j < EVDT_Table.Vol_Device_Array[k].Vol_Step_Num; j++)
                        {
                            if (Voc_Value <= EVDT_Table.Vol_Device_Array[k].Vol_Step_Array[j].Vol_Max && Voc_Value >= EVDT_Table.Vol_Device_Array[k].Vol_Step_Array[j].Vol_Low)
                            {
                                Step_Value = EVDT_Table.Vol_Device_Array[k].Vol_Step_Array[j].Step;
                                break;
                            }
                            else
                                Step_Value = EVDT_Table.Vol_Device_Array[k].Vol_Step_Array[0].Step;
                        }
                    }
                    else
                    {
                        Step_Value = 1000;
                    }
                    Program.Default_HW_String += "Default_EVDT_Table[" + k + "]=new Ini_EVDT('" + Device_Name + "'," + Voc_H + "," + Voc_L + "," + Voc_Value + "," + Voc_precise + "," + Step_Value + "," + k + ");\r\n";
                }


                #region   检查 Frequency
                Program.Default_HW_String += "var Default_Fre_Table = new Array() ;\r\n";
                #endregion
                for (k = 0; k < Fre_Table.Length; k++)
                {
                    Device_Name = Fre_Table[k].Fre_Name;
                    Voc_L = Fre_Table[k].Min_Value;
                    Voc_H = Fre_Table[k].Max_Value;
                    Voc_precise = Fre_Table[k].Vol_Precision;
                    // Frequency defaults use the same -1 fallback, with keys named "Fre_" plus the
                    // row position.
                    if ((Voc_Value = Get_Default_Table("Fre_" + k.ToString())) == -1)
                    {
                        Voc_Value = Fre_Table[k].Current_Value;
                    }
                    CPU_Fan_String = Fre_Table[k].Fre_Desp;
                    Cell_num = Fre_Table[k].Step_Level;
                    Program.Default_HW_String += "Default_Fre_Table[" + k + "]=new Ini_Fre_Table('" + Device_Name + "'," + Voc_H + "," + Voc_L + "," + Voc_Value + "," + Voc_precise + ",'" + CPU_Fan_String + "'," + Cell_num + ");\r\n";
                    if (Fre_Table[k].Step_Value_Table != null)
                    {
                        if (Device_Name.IndexOf("System DRAM") != -1)
                        {
                            Program.Default_HW_String += "var Default_DDR_Table = new Array() ;\r\n";
                            for (i = 0; i < Fre_Table[k].Step_Value_Table.Length; i++)
                            {
                                Program.Default_HW_String += "Default_DDR_Table[" + i + "]=" + Fre_Table[k].Step_Value_Table[i].Index_Value.ToString() + ";\r\n";
                            }
                        }
                    }
                }
                }
            // The cached default script is appended on every call, after the live tables and
            // before the script element closes.
            a_Create_Message_Information += Program. Default_HW_String;
            a_Create_Message_Information += "</script>";
            a_Create_Message_Information += "</head>\r\n";
            a_Create_Message_Information += "<body bgcolor=\"#0000ff\">\r\n";
            a_Create_Message_Information += "</body>\r\n";
            a_Create_Message_Information += "</html>\r\n";
            // Encoded with Encoding.Default, so how non-ASCII machine or user names are stored
            // depends on that encoding.
            hs = System.Text.Encoding.Default.GetBytes(a_Create_Message_Information);
            //将文件写入指定的文件中
            try
            {
                // FileMode.Create replaces any existing file at Hw_File_Name. An open or write
                // error is shown through Invok and is not rethrown.
                myFs = System.IO.File.Open(Hw_File_Name, System.IO.FileMode.Create);
                myFs.Write(hs, 0, hs.Length);
                myFs.Close();

            }
            catch (System.Exception ex)
            {
                Invok(ex.Message);
            }
        }

        #endregion

        #region  获取计算机系统信息
        /// <summary>
        /// Sel 0 gives the machine name, 1 the user name, 2 the OS label and 3 the uptime. Any
        /// other value gives an empty string.
        /// </summary>
        private string Get_System_Info(int Sel)
        {
            String Return_String;
            UInt32 uptime;
            uint i, h, m, s;
            Return_String = "";
            i = 0; h = 0; m = 0; s = 0;
            switch (Sel)
            {
                case 0:
                    Return_String = System.Environment.MachineName;
                    break;
                case 1:
                    Return_String = System.Environment.UserName;
                    break;
                case 2:
                    Return_String = Get_OS_String();
                    break;
                case 3:
                    // The mask clears the sign bit, so a TickCount that has wrapped negative still
                    // gives a non-negative count of milliseconds, which is then divided into whole
                    // seconds.
                    uptime = (UInt32)Environment.TickCount & 0x7fffffff;
                    uptime /= 1000;

                    // The output has no zero padding. For example, 3725 seconds gives h = 1,
                    // leaves 125, then m = 2 and s = 5, so the text is "1:2:5".
                    if (uptime >= 3600)
                    {
                        h = uptime / 3600;
                        uptime %= 3600;
                        m = uptime / 60;
                        s = uptime % 60;
                    }
                    else if (uptime >= 60)
                    {
                        h = 0;
                        m = uptime / 60;
                        s = uptime % 60;
                    }
                    else
                    {
                        s = uptime;
                    }
                    Return_String = h.ToString() + ":" + m.ToString() + ":" + s.ToString();
                    break;
                default:
                    break;
            }
            return Return_String;
            
        }
        #region  获取OS Version
        /// <summary>
        /// Major version 5 is labelled XP. Major 6 with minor 0 is labelled Vista, and any other
        /// minor under 6 is labelled Windows 7. Every other major version shows only the version
        /// number. The full version string always follows the label.
        /// </summary>
        public string Get_OS_String()
        {
            string sReturnString;

            switch (System.Environment.OSVersion.Version.Major)
            {
                case 5:
                    sReturnString = "Windows XP ";
                    sReturnString += System.Environment.OSVersion.Version.ToString();
                    break;
                case 6:
                        if (System.Environment.OSVersion.Version.Minor == 0)
                        {
                            sReturnString = "Windows Vista ";
                        }
                        else
                        {
                            sReturnString = "Windows 7 ";
                        }
                        sReturnString += System.Environment.OSVersion.Version.ToString();
                    break;
                default:
                    sReturnString = System.Environment.OSVersion.Version.ToString();
                    break;
            }
            return sReturnString;
        }
        #endregion

        #endregion

        #region 读取和保存数据
        /// <summary>
        /// Fills EVDT_Table in one of two ways. If the Tune object reports support, the table is
        /// decoded from the hex-text file. Otherwise devices and ranges are probed through the
        /// tuner executable.
        /// </summary>
        public void Get_Vol_Table(string Defaule_Vol_File_Name)
        {
            int i, j;
            int Temp;
            char Temp_Byte;
            int device_num = 0;
            string[] device_names = new string[3];
            int Vol_Max_Value, Vol_Low_Value, Temp_Value;
            Tune Tuner_Obj = new Tune();
            if (Tuner_Obj.Get_Tuner_SUP() != 0)
            {
                // Get_Tuner_Vol is called before the file is read. The file at
                // Defaule_Vol_File_Name must exist, or ReadAllText throws.
                Tuner_Obj.Get_Tuner_Vol();
                String Write_xs_file = System.IO.File.ReadAllText(Defaule_Vol_File_Name, System.Text.Encoding.Default);
                // The array is sized by the count of characters other than CR and LF, twice the
                // number of decoded bytes, so j stays in range and Set_Vol_File writes them all.
                Vol_Tab_Array = new byte[Write_xs_file.Replace("\r", "").Replace("\n", "").Length];
                i = 0; j = 0;
                
                // Characters are read in pairs, high digit first, and i++ skips the second digit
                // of each pair. The bound of Length - 1 keeps i + 1 in range, so a lone last
                // character is ignored. A pair is expected not to be split by a line break.
                for (i = 0; i < Write_xs_file.Length-1; i++)
                {
                    Temp_Byte = Write_xs_file[i];
                    if (Temp_Byte.CompareTo('\n') != 0 && Write_xs_file[i].CompareTo('\r') != 0)
                    {
                         Vol_Tab_Array[j] = Txt_2_Byte(Write_xs_file[i], Write_xs_file[i + 1]);
                           i++;
                           j++;
                   }
                }
                // Set_Table needs the header and every device record to fit in the decoded bytes;
                // otherwise it throws IndexOutOfRangeException.
                Set_Table(Vol_Tab_Array);
            }
            else
            {
                // Probe branch: only the tuner answer 3 to "SupOV 1" adds a device, named Vid. The
                // name array has room for three.
                device_num = 0;
                Temp = Get_F("SupOV ", 1, 0);
                if (Temp == 3)
                {
                    device_names[device_num] = "Vid";
                    device_num++;
                }


                EVDT_Table.Vol_Device_Array = new Vol_Device_Class[device_num];
                EVDT_Table.Vol_Device_Num = device_num;
                for (i = 0; i < device_num; i++)
                {
                    EVDT_Table.Vol_Device_Array[i].Device_Name = device_names[i];
                    // The tuner numbers devices from 1, so device i is queried as i + 1.
                    EVDT_Table.Vol_Device_Array[i].Vol_Current = Get_F("GetOV ", i + 1, 0);
                    // Program.Goble_EVT_Table is filled only on the first call, while its device
                    // count is still 0. Later calls keep the current value just read and take the
                    // cached ranges instead of querying the list again.
                    if (Program.Goble_EVT_Table.Vol_Device_Num == 0)
                    {
                        // Probe index 0 gives the maximum. It is stored at AMD_VID_VOL_Step[0],
                        // the same array Set_Vol_Table_AMD later scans when choosing an index to
                        // set.
                        Vol_Max_Value = Get_F("GetOVVT ", 0, 0);
                        Program.AMD_VID_VOL_Step[0] = Vol_Max_Value;
                        j = 1;
                        Temp_Value = 0;
                        Vol_Low_Value = 0;
                        // Probing stops at the first 0. Each nonzero value is stored at its index,
                        // and the last nonzero value becomes Vol_Low. On exit, j is one more than
                        // the number of nonzero answers.
                        while (true)
                        {
                            switch (i)
                            {
                                case 0:
                                    Temp_Value = Get_F("GetOVVT ", j, 0);
                                    break;
                                case 1:
                                    Temp_Value = Get_F("GetOVDT ", j, 0);
                                    break;
                                case 2:
                                    Temp_Value = Get_F("GetOVAT ", j, 0);
                                    break;
                            }
                            if (Temp_Value == 0)
                                break;
                            Vol_Low_Value = Temp_Value;
                            Program.AMD_VID_VOL_Step[j] = Vol_Low_Value;
                            j++;
                        }
                        EVDT_Table.Vol_Device_Array[i].Vol_Step_Num = 1;
                        EVDT_Table.Vol_Device_Array[i].Vol_Step_Array = new Vol_Step_Table[1];
                        // A single range is built from max, low and j. With max 1550 and answers
                        // 1525, 1500, then 0, j ends at 3 and low is 1500, so the step is (1550 -
                        // 1500) / 3 + 1 = 17. If the first answer is 0, low is 0 and the step is
                        // max + 1.
                        EVDT_Table.Vol_Device_Array[i].Vol_Step_Array[0].Step = (Vol_Max_Value - Vol_Low_Value) / j + 1;
                        EVDT_Table.Vol_Device_Array[i].Vol_Step_Array[0].Vol_Max = Vol_Max_Value;
                        EVDT_Table.Vol_Device_Array[i].Vol_Step_Array[0].Vol_Low = Vol_Low_Value;
                        EVDT_Table.Vol_Device_Array[i].Vol_Step_Array[0].Vol_Precision = 1000;
                        // Struct assignment copies the fields, but the copy shares this call's
                        // Vol_Device_Array, and with it the step arrays.
                        Program.Goble_EVT_Table = EVDT_Table;
                    }
                    else
                    {
                        // Later calls reuse the cached range arrays, so they only cost one tuner
                        // run per device for the current value.
                        EVDT_Table.Vol_Device_Array[i].Vol_Step_Num = Program.Goble_EVT_Table.Vol_Device_Array[i].Vol_Step_Num;
                        EVDT_Table.Vol_Device_Array[i].Vol_Step_Array = Program.Goble_EVT_Table.Vol_Device_Array[i].Vol_Step_Array;
                    }
                }
            }
        }

        #endregion


        #region 辅助函数
        /// <summary>
        /// Combines two hex digits into one byte: 'a' then '7' gives 10 * 16 + 7 = 167.
        /// </summary>
        public byte Txt_2_Byte(char Hi_byte,char Low_Byte)
        {
            int i_Temp=0;
            i_Temp = Change_Char(Hi_byte);
            i_Temp <<= 4;
            i_Temp += Change_Char(Low_Byte);
            return ((byte)i_Temp);
        }

        /// <summary>
        /// A through F in either case map to 10 to 15, and a decimal digit maps to its value. Any
        /// other character silently becomes 0, so a stray character decodes as a zero digit rather
        /// than failing.
        /// </summary>
        public int Change_Char(char Char_Value)
        {
            int result;
            switch (Char_Value)
            {
                case 'A':
                case 'a':
                    return 10;
                case 'B':
                case 'b':
                    return 11;
                case 'C':
                case 'c':
                    return 12;
                case 'D':
                case 'd':
                    return 13;
                case 'E':
                case 'e':
                    return 14;
                case 'F':
                case 'f':
                    return 15;
                default:
                    if (int.TryParse(Char_Value.ToString(), out result))
                    {
                        return result;
                    }
                    else
                    {
                        return 0;
                    }
            }
        }
        /// <summary>
        /// Parses the binary table. Bytes 8 and 9 hold Length, bytes 16 and 17 hold the device
        /// count, and device records begin at byte 32. All numbers are little-endian.
        /// </summary>
        public void Set_Table(Byte [] EVDT_Source)
        {
            int i;
            int j;
            int Cell;
            Cell = 0;

            EVDT_Table.Length = Byte_to_word(EVDT_Source[8], EVDT_Source[9]);
            Cell = 9;
            EVDT_Table.Vol_Device_Num = Byte_to_word(EVDT_Source[16], EVDT_Source[17]);
            Cell = 17 + 1;
            EVDT_Table.Vol_Device_Array = new Vol_Device_Class[EVDT_Table.Vol_Device_Num];
            // 17 + 1 + 14 = 32, the offset of the first device record.
            Cell += 14;
            for (i = 0; i < EVDT_Table.Vol_Device_Num; i++)
            {
                // Each record starts with a 32-byte name, followed by six dwords: attributes,
                // default, current, two more, and the range count.
                EVDT_Table.Vol_Device_Array[i].Device_Name = Byte_to_Str(EVDT_Source, Cell, 32);
                Cell += 32;
                EVDT_Table.Vol_Device_Array[i].Device_Attr = Byte_to_Dword(EVDT_Source[Cell], EVDT_Source[Cell + 1], EVDT_Source[Cell + 2], EVDT_Source[Cell + 3]);
                // The offsets of the attribute and current dwords are kept so Set_MEM_File can
                // overwrite those exact bytes later.
                EVDT_Table.Vol_Device_Array[i].Attr_Index = Cell;
                Cell += 4;
                EVDT_Table.Vol_Device_Array[i].Vol_Def = Byte_to_Dword(EVDT_Source[Cell], EVDT_Source[Cell + 1], EVDT_Source[Cell + 2], EVDT_Source[Cell + 3]);
                Cell += 4;
                EVDT_Table.Vol_Device_Array[i].Vol_Current = Byte_to_Dword(EVDT_Source[Cell], EVDT_Source[Cell + 1], EVDT_Source[Cell + 2], EVDT_Source[Cell + 3]); ;
                EVDT_Table.Vol_Device_Array[i].Current_Index = Cell;
                Cell += 4;
                EVDT_Table.Vol_Device_Array[i].Res_DWOR = Byte_to_Dword(EVDT_Source[Cell], EVDT_Source[Cell + 1], EVDT_Source[Cell + 2], EVDT_Source[Cell + 3]); ;
                Cell += 4;
                EVDT_Table.Vol_Device_Array[i].Res_DWOR2 = Byte_to_Dword(EVDT_Source[Cell], EVDT_Source[Cell + 1], EVDT_Source[Cell + 2], EVDT_Source[Cell + 3]); ;
                Cell += 4;
                EVDT_Table.Vol_Device_Array[i].Vol_Step_Num = Byte_to_Dword(EVDT_Source[Cell], EVDT_Source[Cell + 1], EVDT_Source[Cell + 2], EVDT_Source[Cell + 3]); ;
                EVDT_Table.Vol_Device_Array[i].Vol_Step_Array = new Vol_Step_Table[EVDT_Table.Vol_Device_Array[i].Vol_Step_Num];
                Cell += 4;
                // Each range takes 16 bytes, so a record is 56 + 16 × count bytes long. A first
                // device with two ranges occupies bytes 32 to 119, and the next device starts at
                // 120.
                for (j = 0; j < EVDT_Table.Vol_Device_Array[i].Vol_Step_Num; j++)
                {
                    EVDT_Table.Vol_Device_Array[i].Vol_Step_Array[j].Vol_Precision = Byte_to_Dword(EVDT_Source[Cell], EVDT_Source[Cell + 1], EVDT_Source[Cell + 2], EVDT_Source[Cell + 3]); ;
                    Cell += 4;
                    EVDT_Table.Vol_Device_Array[i].Vol_Step_Array[j].Vol_Low = Byte_to_Dword(EVDT_Source[Cell], EVDT_Source[Cell + 1], EVDT_Source[Cell + 2], EVDT_Source[Cell + 3]); ;
                    Cell += 4;
                    EVDT_Table.Vol_Device_Array[i].Vol_Step_Array[j].Step = Byte_to_Dword(EVDT_Source[Cell], EVDT_Source[Cell + 1], EVDT_Source[Cell + 2], EVDT_Source[Cell + 3]); ;
                    Cell += 4;
                    EVDT_Table.Vol_Device_Array[i].Vol_Step_Array[j].Vol_Max = Byte_to_Dword(EVDT_Source[Cell], EVDT_Source[Cell + 1], EVDT_Source[Cell + 2], EVDT_Source[Cell + 3]); ;
                    Cell += 4;
                }
            }
        }

        /// <summary>
        /// Reads at most Length bytes starting at offect and stops at the first zero byte. Each
        /// byte becomes the char with the same code, from 0 to 255.
        /// </summary>
        public String Byte_to_Str(byte[] S_byte,int offect,int Length)
        {
            String Return_String;
            int i;
            Return_String = "";
  
            for (i = 0; i < Length; i++)
            {
                if (S_byte[offect + i] == 0)
                    break;

                Return_String += (Char)S_byte[offect + i];
            }
            return Return_String;

        }

        /// <summary>
        /// Little-endian: the bytes 0x78, 0x56, 0x34, 0x12 give 0x12345678. A top byte of 0x80 or
        /// more pushes a bit into the sign, giving a negative int.
        /// </summary>
        public int Byte_to_Dword(byte Llobyte, byte LHibyte, byte Hlobyte, byte HHibyte)
        {
            int Return_Int;
            int Temp = 0;
            Temp = HHibyte; Temp <<= 8;
            Temp += Hlobyte; Temp <<= 16;
            Return_Int = Temp;           
            Temp = LHibyte; Temp <<= 8;
            Temp += Llobyte;
            Return_Int += Temp;
            return Return_Int;
        }

        /// <summary>
        /// Little-endian 16-bit value: 0x34, 0x12 gives 0x1234.
        /// </summary>
        public int Byte_to_word(byte lobyte, byte Hibyte)
        {
            int Return_Int;
            Return_Int = Hibyte; Return_Int <<= 8;
            Return_Int += lobyte;
            return Return_Int;
        }
        #endregion


        #region 更新电压数据

        #region Set Int and Byte
        /// <summary>
        /// Scales the user value by the first range's precision and stores it as Vol_Current. For
        /// example, 1.25 × 1000 prints as "1250". The product must print as a whole number in the
        /// current culture, because its text goes through int.Parse.
        /// </summary>
        public void Set_Vol_Table(int index, float Value)
        {
            String Defaule_Vol_File_Name;
            float f_Tep;
            Defaule_Vol_File_Name = System.IO.Directory.GetCurrentDirectory() + @"\" + "EZV.dat";
            // The table file path is built and passed on, but Set_MEM_File only changes
            // Vol_Tab_Array. Nothing reaches disk until Set_Vol_File is called.
            f_Tep = Value * EVDT_Table.Vol_Device_Array[index].Vol_Step_Array[0].Vol_Precision;
            EVDT_Table.Vol_Device_Array[index].Vol_Current =int.Parse (f_Tep.ToString());
            // When bit 0x10000 is set, the mask 0xdffff keeps that bit, clears bit 0x20000 and
            // every bit above 0xfffff, and the new attribute dword is written back at Attr_Index.
            if((EVDT_Table.Vol_Device_Array[index].Device_Attr& 0x10000)== 0x10000)
            {
                EVDT_Table.Vol_Device_Array[index].Device_Attr &= 0xdffff;
                Set_MEM_File(Defaule_Vol_File_Name, EVDT_Table.Vol_Device_Array[index].Attr_Index, EVDT_Table.Vol_Device_Array[index].Device_Attr, index);
            }
            // The new current value goes into the dword at Current_Index. This needs a device
            // whose offsets came from Set_Table.
            Set_MEM_File(Defaule_Vol_File_Name, EVDT_Table.Vol_Device_Array[index].Current_Index, EVDT_Table.Vol_Device_Array[index].Vol_Current,index);
        }
        #endregion
        #region  AMD_VOL
        /// <summary>
        /// Sends a voltage to the tuner as an index rather than a value. It scans for the first
        /// entry, in index order, that is not above the scaled target.
        /// </summary>
        public void Set_Vol_Table_AMD(int index, float Value)
        {
            int i,Temp_Int;
            float f_Tep;
            f_Tep = Value * EVDT_Table.Vol_Device_Array[index].Vol_Step_Array[0].Vol_Precision;
            EVDT_Table.Vol_Device_Array[index].Vol_Current = int.Parse(f_Tep.ToString());
            i = 0;
            Temp_Int = 0;
            switch (index)
            {
                // Device 0 scans the cached list filled by Get_Vol_Table. With the list 1550,
                // 1525, 1500, 0 and a target of 1510, the scan stops at i = 2 and sends "SetOV 1
                // 2".
                case 0:
                    while (true)
                    {
                        Temp_Int = Program.AMD_VID_VOL_Step[i];
                        // A 0 entry within the first 255 positions ends the scan with nothing
                        // sent.
                        if (Temp_Int == 0 && i <= 0xfe)
                            break;
                        if (Temp_Int <= EVDT_Table.Vol_Device_Array[index].Vol_Current)
                        {
                            Get_F("SetOV ", 1, i);
                            break;
                        }
                        i++;
                    }       
                    return;
                // Devices 1 and 2 query the tuner for every position from 0. Each step costs one
                // process run, and a 0 answer ends the scan without setting anything.
                case 1:
                    while (true)
                    {
                        Temp_Int = Get_F("GetOVDT ", i, 0);
                        if (Temp_Int == 0)
                            break;
                        if (Temp_Int <= EVDT_Table.Vol_Device_Array[index].Vol_Current)
                        {
                            Get_F("SetOV ", 2, i);
                            break;
                        }
                        i++;
                    }
                    return;
                case 2:
                    while (true)
                    {
                        Temp_Int = Get_F("GetOVAT ", i, 0);
                        if (Temp_Int == 0)
                            break;
                        if (Temp_Int <= EVDT_Table.Vol_Device_Array[index].Vol_Current)
                        {
                            Get_F("SetOV ", 3, i);
                            break;
                        }
                        i++;
                    }
                    return;
            }
        }

        #endregion
        #region  save into file
        /// <summary>
        /// Writes the bytes as lower-case hex pairs, 16 bytes per line, with lines separated by
        /// "\r\r\n" and no break at the end. For 20 bytes the file holds 16 pairs, the separator,
        /// then 4 pairs. Get_Vol_Table drops every CR and LF, so it reads the file back unchanged.
        /// </summary>
        public void Set_Vol_File(string Defaule_Vol_File_Name)
        {
            int i;
            int Cell_Count;
            string Vol_Sourcxe;
            i= 0;
            Cell_Count = 0;
             Vol_Sourcxe= "";
            // The loop runs Length / 2 times, because Vol_Tab_Array was sized at twice the number
            // of decoded bytes.
            for (i = 0; i < Vol_Tab_Array.Length/2; i++)
            {
                if (Cell_Count > 15)
                {
                    Vol_Sourcxe += "\r\r\n";
                    Cell_Count = 0;
                    // The separator turn does not consume a byte; i-- makes the same index come
                    // round again.
                    i--;
                }
                else
                {
                    Vol_Sourcxe += Vol_Tab_Array[i].ToString("x2");
                    Cell_Count++;
                }
            }      
            // WriteAllText replaces the whole file.
            System.IO.File.WriteAllText(Defaule_Vol_File_Name, Vol_Sourcxe);
        }
        #endregion
        #region  Set的作用是把EVDT_Table的当前值 写入Vol_Tab_Array 
        /// <summary>
        /// Writes Value as four little-endian bytes starting at index, which must leave room for
        /// all four. When Vol_Array_Index is 7, the byte six places back is masked with 0x0d,
        /// keeping only bits 0, 2 and 3. For a write at Current_Index, that byte is the third byte
        /// of the device's attribute dword.
        /// </summary>
        public void Set_MEM_File(string Defaule_Vol_File_Name, int index, int Value,int Vol_Array_Index)
        {
            DWORD_to_BYTE(out Vol_Tab_Array[index], out Vol_Tab_Array[index + 1], out Vol_Tab_Array[index + 2], out Vol_Tab_Array[index + 3], Value);
            if (Vol_Array_Index == 7)
            {
                Vol_Tab_Array[index - 6] = (byte)(Vol_Tab_Array[index - 6] & 0x0d);
            }
        }

        /// <summary>
        /// The inverse of Byte_to_Dword: 0x12345678 gives 0x78, 0x56, 0x34, 0x12.
        /// </summary>
        public void DWORD_to_BYTE(out byte LLByte, out byte LHByte, out byte HLByte, out byte HHByte, int Value)
        {
            LLByte = (byte)Value;
            Value >>= 8;
            LHByte = (byte)Value;
            Value >>= 8;
            HLByte = (byte)Value;
            Value >>= 8;
            HHByte = (byte)Value;            
        }
        #endregion
        #endregion

        #region 更新频率数据
        #region    Get_F
        /// <param name="Arguments"> 控制中枢指令</param>
        /// <param name="Index"> 修改的频率BCLK ,PCI ，PCI-E 等等</param>
        /// <param name="Value"> 修改变频器的参数值  频率 倍频  倍数等</param>
        /// <returns></returns>
        public int Get_F(string Arguments, int Index, int Value)
        {
            // Runs the tuner executable with a command and its arguments, waits for it to exit,
            // and returns its exit code as the result.
            int Return_int;
            if (Check_Gtuner_Run())
            {
                String exepath = @"GTuner.exe";
                // A Value of 0 is not sent. Get_F("SetOV ", 1, 3) sends "SetOV 1 3", while
                // Get_F("SetOV ", 1, 0) sends only "SetOV 1".
                if (Value == 0)
                {
                    Arguments += Index.ToString();
                }
                else
                {
                    Arguments += Index.ToString();
                    Arguments += " ";
                    Arguments += Value.ToString();
                }
                // 関数の引数 和变频器进行通讯的参数
                System.Diagnostics.Process p;
                // No shell and no window. The executable is named by a relative path, so it is
                // found by the usual process search rules.
                System.Diagnostics.ProcessStartInfo psInfo = new System.Diagnostics.ProcessStartInfo();
                psInfo.FileName = exepath;                                  //Excuteファイルのパス
                psInfo.Arguments = Arguments;                              //引数を指定
                psInfo.CreateNoWindow = true;                               //CreateNoWindowはShellExcuteがfalseのときのみ有効
                psInfo.UseShellExecute = false;                             //シェル機能を使用するかどうか(ExeFileのパス＋引数指定で実行できる)
                psInfo.WindowStyle = ProcessWindowStyle.Hidden;             //CreateNoWindowがfalseのときだけ処理がある .ウィンドウを非表示にする
                p = new System.Diagnostics.Process();
                p.StartInfo = psInfo;
                // After starting, the loop waits in one-second slices until the process ends, with
                // no overall timeout. The calling thread, often the UI one, stays blocked.
                p.Start();

                //★ ProcessのExitCodeプロパティでexeFileの戻り値を返すので呼び出し元で処理したい場合はこれを使用する
                do
                {
                    if (!p.HasExited)
                        p.Refresh();        //プロセスの最新情報に更新
                } while (!p.WaitForExit(1000));   //プロセスの終了を待つ
                // The exit code is the command's answer. Callers treat -1 and 0 as special results
                // for some commands.
                Return_int = p.ExitCode;    //★プロセスの戻り値
                p.Close();
            }
            else
            {
                Return_int = 0;
            }

            return Return_int;
        }
        #endregion

        #region 将String 类型的值 转化为 Int类型
        /// <summary>
        /// Keeps the integer part before the first dot: "133.33" gives 133. Text without a dot, a
        /// null string, or a non-numeric integer part gives 0.
        /// </summary>
        public int String_to_Value(string String_Val)
        {
            int point;
            int rint;
            try
            {
                point = String_Val.IndexOf(".");
                String_Val = String_Val.Substring(0, point);
                if (int.TryParse(String_Val, out rint))
                {
                    return rint;
                }
                else
                {
                    return 0;
                }

            }
            catch (System.Exception ex)
            {
                return 0;
            }

        }
        #endregion

        /// <summary>
        /// Refreshes only the current BCLK and CPU Ratio values, rows 0 and 2, without touching
        /// ranges, using the same branches as Set_Fre_Table.
        /// </summary>
        public void Set_Fre_Table_2()
        {
            int Check_ET;

            Check_ET = Get_F("GetETV ", 0, 0);
            if (Check_ET != 0)
            {
                // GBFunc selector 0 is sent with CPU_Port before the reads for selectors 28, 25
                // and 26. Each result is copied out of the shared buffer straight away.
                GBFunc(0, 0, CPU_Port, Temp_CPU_Str);
                GBFunc(28, 0, "", Temp_CPU_Str);
                CPU_Ratio = Temp_CPU_Str.ToString();
                GBFunc(25, 0, "", Temp_CPU_Str);
                CPU_Fre = Temp_CPU_Str.ToString();
                GBFunc(26, 0, "", Temp_CPU_Str);
                CPU_FSP = Temp_CPU_Str.ToString();
                Fre_Table[0].Current_Value = String_to_Value(CPU_FSP);
                // A nonzero easy-mode answer keeps the ratio scaled by 10, matching how
                // Set_Fre_Table set up row 2.
                Fre_Table[2].Current_Value = String_to_Value(CPU_Ratio) * 10;
            }
            else
            {
                // A -1 from "GetF 0" means the tuner has no BCLK value, so the FSP text is used.
                // Otherwise the tuner's value is taken.
                if (Get_F("GetF ", 0, 0) == -1)
                {
                    GBFunc(0, 0, CPU_Port, Temp_CPU_Str);
                    GBFunc(28, 0, "", Temp_CPU_Str);
                    CPU_Ratio = Temp_CPU_Str.ToString();
                    GBFunc(25, 0, "", Temp_CPU_Str);
                    CPU_Fre = Temp_CPU_Str.ToString();
                    GBFunc(26, 0, "", Temp_CPU_Str);
                    CPU_FSP = Temp_CPU_Str.ToString();
                    Fre_Table[0].Current_Value = String_to_Value(CPU_FSP);
                    Fre_Table[2].Current_Value = String_to_Value(CPU_Ratio);
                }
                else
                {
                    GBFunc(0, 0, CPU_Port, Temp_CPU_Str);
                    GBFunc(28, 0, "", Temp_CPU_Str);
                    CPU_Ratio = Temp_CPU_Str.ToString();
                    GBFunc(25, 0, "", Temp_CPU_Str);
                    CPU_Fre = Temp_CPU_Str.ToString();
                    GBFunc(26, 0, "", Temp_CPU_Str);
                    CPU_FSP = Temp_CPU_Str.ToString();
                    Fre_Table[0].Current_Value = Get_F("GetF ", 0, 0);
                    Fre_Table[2].Current_Value = String_to_Value(CPU_Ratio);
                }
            }
        }

        /// <summary>
        /// Fills all six Fre_Table rows in position order. Each value comes from GBFunc text or a
        /// tuner command. A row's range is pinned to its current value when no better data exists.
        /// </summary>
        public void Set_Fre_Table()
        {
            int Check_ET;
            int[] DDR_Value;
            int DDR_Cell, i;
            int DDR_index,Max_Fre;
            Check_ET = 1;
            // Reads ratio, frequency, FSP and CPU name, each copied out of the shared buffer
            // before the next call.
            GBFunc(0, 0, CPU_Port, Temp_CPU_Str);
            GBFunc(28, 0, "", Temp_CPU_Str);
            CPU_Ratio = Temp_CPU_Str.ToString();
            GBFunc(25, 0, "", Temp_CPU_Str);
            CPU_Fre = Temp_CPU_Str.ToString();
            GBFunc(26, 0, "", Temp_CPU_Str);
            CPU_FSP = Temp_CPU_Str.ToString();
            GBFunc(14, 0, "", Temp_CPU_Str);
            CPU_Name = Temp_CPU_Str.ToString();
            // Now List Frequency
            Check_ET = Get_F("GetETV ", 0, 0);
            #region xz BCLK
            // BCLK. With easy mode nonzero, the range is fixed at 100 to 333 with step 1.
            // Otherwise the range comes from the tuner.
            i = 0;
            Fre_Table[i].Fre_Attr = 1;
            Fre_Table[i].Fre_Name = "BCLK";
            if (Check_ET != 0)
            {
                Fre_Table[i].Current_Value = String_to_Value(CPU_FSP);
                Fre_Table[i].Max_Value = 333;
                Fre_Table[i].Min_Value = 100;
                Fre_Table[i].Vol_Precision = 1;
                Fre_Table[i].Step_Level = 1;
                Fre_Table[i].Fre_Desp = "MHZ";
            }
            else
            {
                Fre_Table[i].Current_Value = Get_F("GetF ", 0, 0);
                if (Fre_Table[i].Current_Value == -1)
                {
                    Fre_Table[i].Current_Value = String_to_Value(CPU_FSP);
                    Fre_Table[i].Max_Value = String_to_Value(CPU_FSP);
                    Fre_Table[i].Min_Value = String_to_Value(CPU_FSP);
                    Fre_Table[i].Vol_Precision = 1;
                    Fre_Table[i].Step_Level = 1;
                    Fre_Table[i].Fre_Desp = "MHZ";
                    // -1 marks that the tuner gave no BCLK value. The CPU Ratio block below then
                    // pins the ratio to its current value.
                    Check_ET = -1;
                }
                else
                {
                    // "SupFF" selectors 2, 1, 5 and 3 give max, min, precision and step level.
                    Fre_Table[i].Max_Value = Get_F("SupFF ", 2, 0);
                    Fre_Table[i].Min_Value = Get_F("SupFF ", 1, 0);
                    Fre_Table[i].Vol_Precision = Get_F("SupFF ", 5, 0);
                    Fre_Table[i].Step_Level = Get_F("SupFF ", 3, 0);
                    Fre_Table[i].Fre_Desp = "MHZ";
                }
            }
            #endregion
            #region xz System DRAM
            i++;
            Fre_Table[i].Fre_Attr = 2;
            Fre_Table[i].Fre_Name = "System DRAM";
            // DRAM's current value is refreshed on every call. Its step list and range are only
            // built while Fre_Flag is true.
            Fre_Table[i].Current_Value = Get_F("GetF ", 1, 0);
            if(Fre_Flag)
            {

                // Probes up to 255 positions and stops at the first 0. The count of nonzero
                // answers sizes Step_Value_Table.
                DDR_index = 0;
                DDR_Value = new int[255];
                while (DDR_index < 255)
                {
                    DDR_Value[DDR_index] = Get_F("GetFDT ", DDR_index, 0);
                    if (DDR_Value[DDR_index] == 0)
                        break;
                    DDR_index++;
                }
                if (DDR_index != 0)
                {           
                    Fre_Table[i].Step_Value_Table = new Step_Table_Class[DDR_index];
                    DDR_Cell = 0;
                    while (DDR_Cell < Fre_Table[i].Step_Value_Table.Length)
                    {
                        Fre_Table[i].Step_Value_Table[DDR_Cell].Index = DDR_Cell;
                        Fre_Table[i].Step_Value_Table[DDR_Cell].Index_Value = DDR_Value[DDR_Cell];
                        DDR_Cell++;
                    }
                    // Min and max are the first and last probed values. With no answers at all,
                    // the range is pinned to the current value.
                    Fre_Table[i].Min_Value = Fre_Table[i].Step_Value_Table[0].Index_Value;
                    Fre_Table[i].Max_Value = Fre_Table[i].Step_Value_Table[Fre_Table[i].Step_Value_Table.Length - 1].Index_Value;
                    Fre_Table[i].Vol_Precision =1;
                    Fre_Table[i].Step_Level = 1;
                    Fre_Table[i].Fre_Desp = "MHZ";
                }
                else
                {
                    Fre_Table[i].Min_Value = Fre_Table[i].Current_Value;
                    Fre_Table[i].Max_Value = Fre_Table[i].Current_Value;
                    Fre_Table[i].Vol_Precision = 1;
                    Fre_Table[i].Step_Level = 1;
                    Fre_Table[i].Fre_Desp = "MHZ";
                }
            }

            #endregion
            #region xz CPU Ratio
            i++;
            Fre_Table[i].Fre_Attr = 1;
            Fre_Table[i].Fre_Name =  "CPU Ratio";
            // CPU Ratio. A -1 sentinel pins the ratio to its current value. Any other nonzero
            // easy-mode value scales it by 10.
            if (Check_ET != 0)
            {
                if (Check_ET == -1)
                {
                    Fre_Table[i].Current_Value = String_to_Value(CPU_Ratio);
                    Fre_Table[i].Max_Value = Fre_Table[i].Current_Value;
                    Fre_Table[i].Min_Value = Fre_Table[i].Current_Value;
                    Fre_Table[i].Vol_Precision = 1;
                    Fre_Table[i].Step_Level = 1;
                    Fre_Table[i].Fre_Desp = "";
                }
                else
                {
                    // Ratio text "20.0" becomes 20 and is stored as 200. The minimum is 100, with
                    // precision and step both 10.
                    Fre_Table[i].Current_Value = String_to_Value(CPU_Ratio) * 10;
                    Max_Fre = Get_F("SupFR  ", 0, 0);
                    // When both low bits of the "SupFR" answer are set, the maximum is 640, which
                    // is 64 × 10. Otherwise the maximum is the current ratio.
                    if ((Max_Fre & 0x03) == 0x03) Fre_Table[i].Max_Value = 64 * 10;
                    else Fre_Table[i].Max_Value = String_to_Value(CPU_Ratio) * 10;
                    Fre_Table[i].Min_Value = 10 * 10;
                    Fre_Table[i].Vol_Precision = 1 * 10;
                    Fre_Table[i].Fre_Desp = "";
                    Fre_Table[i].Step_Level = 10;
                }
            }
            else
            {
                // A nonzero "SupFR 9" allows ratios from 1 upward. The max is taken from "SupFR 2"
                // when "SupFR 7" is nonzero, and is 64 otherwise. A zero answer pins the ratio.
                if (Get_F("SupFR ", 9, 0) != 0)
                {
                    Fre_Table[i].Current_Value = String_to_Value(CPU_Ratio);
                    if (Get_F("SupFR ", 7, 0) != 0)
                    {
                        Fre_Table[i].Max_Value = Get_F("SupFR ", 2, 0);
                        Fre_Table[i].Min_Value = 1;
                        Fre_Table[i].Vol_Precision = Get_F("SupFR ", 7, 0);
                        Fre_Table[i].Step_Level = 1;
                        Fre_Table[i].Fre_Desp = "";
                    }
                    else
                    {
                        Fre_Table[i].Max_Value = 64;
                        Fre_Table[i].Min_Value = 1;
                        Fre_Table[i].Vol_Precision = 1;
                        Fre_Table[i].Step_Level = 1;
                        Fre_Table[i].Fre_Desp = "";
                    }
                }
                else
                {
                    Fre_Table[i].Current_Value = String_to_Value(CPU_Ratio);
                    Fre_Table[i].Max_Value = Fre_Table[i].Current_Value;
                    Fre_Table[i].Min_Value = Fre_Table[i].Current_Value;
                    Fre_Table[i].Vol_Precision = Get_F("SupFR ", 7, 0);
                    Fre_Table[i].Step_Level = 1;
                    Fre_Table[i].Fre_Desp = "";
                }

            }
            #endregion
            #region xz System PCI-E
            i++;
            Fre_Table[i].Fre_Attr = 2;
            Fre_Table[i].Fre_Name = "System PCI-E";
            // PCI-E. A current value of 0 skips probing and pins the range at 0. Otherwise the
            // "GetFAT" list is probed, as for DRAM, while Fre_Flag is true.
            Fre_Table[i].Current_Value = Get_F("GetF ", 3, 0);
            if (Fre_Table[i].Current_Value != 0)
            {
                if (Fre_Flag)
                {
                    DDR_index = 0;
                    DDR_Value = new int[255];
                    while (DDR_index < 255)
                    {
                        DDR_Value[DDR_index] = Get_F("GetFAT ", DDR_index, 0);
                        if (DDR_Value[DDR_index] == 0)
                            break;
                        DDR_index++;
                    }
                    if (DDR_index != 0)
                    {

                        Fre_Table[i].Step_Value_Table = new Step_Table_Class[DDR_index];
                        DDR_Cell = 0;
                        while (DDR_Cell < Fre_Table[i].Step_Value_Table.Length)
                        {
                            Fre_Table[i].Step_Value_Table[DDR_Cell].Index = DDR_Cell;
                            Fre_Table[i].Step_Value_Table[DDR_Cell].Index_Value = DDR_Value[DDR_Cell];
                            DDR_Cell++;
                        }
                        Fre_Table[i].Min_Value = Fre_Table[i].Step_Value_Table[0].Index_Value;
                        Fre_Table[i].Max_Value = Fre_Table[i].Step_Value_Table[Fre_Table[i].Step_Value_Table.Length - 1].Index_Value;
                        Fre_Table[i].Vol_Precision = 1;
                        Fre_Table[i].Step_Level = 1;
                        Fre_Table[i].Fre_Desp = "MHZ";
                    }
                    else
                    {
                        Fre_Table[i].Min_Value = Fre_Table[i].Current_Value;
                        Fre_Table[i].Max_Value = Fre_Table[i].Current_Value;
                        Fre_Table[i].Vol_Precision = 1;
                        Fre_Table[i].Step_Level = 1;
                        Fre_Table[i].Fre_Desp = "MHZ";
                    }
                }
            }
            else
            {
                Fre_Table[i].Min_Value = Fre_Table[i].Current_Value;
                Fre_Table[i].Max_Value = Fre_Table[i].Current_Value;
                Fre_Table[i].Vol_Precision = 1;
                Fre_Table[i].Step_Level = 1;
                Fre_Table[i].Fre_Desp = "MHZ";
            }
            #endregion
            #region xz System PCI
            i++;
            Fre_Table[i].Fre_Attr = 2;
            Fre_Table[i].Fre_Name = "System PCI";
            // PCI follows the same pattern as PCI-E, using the "GetFPT" list.
            Fre_Table[i].Current_Value = Get_F("GetF ", 4, 0);
            if (Fre_Table[i].Current_Value != 0)
            {
                if (Fre_Flag)
                {
                    DDR_index = 0;
                    DDR_Value = new int[255];
                    while (DDR_index < 255)
                    {
                        DDR_Value[DDR_index] = Get_F("GetFPT ", DDR_index, 0);
                        if (DDR_Value[DDR_index] == 0)
                            break;
                        DDR_index++;
                    }
                    if (DDR_index != 0)
                    {
                        Fre_Table[i].Step_Value_Table = new Step_Table_Class[DDR_index];
                        DDR_Cell = 0;
                        while (DDR_Cell < Fre_Table[i].Step_Value_Table.Length)
                        {
                            Fre_Table[i].Step_Value_Table[DDR_Cell].Index = DDR_Cell;
                            Fre_Table[i].Step_Value_Table[DDR_Cell].Index_Value = DDR_Value[DDR_Cell];
                            DDR_Cell++;
                        }
                        Fre_Table[i].Min_Value = Fre_Table[i].Step_Value_Table[0].Index_Value;
                        Fre_Table[i].Max_Value = Fre_Table[i].Step_Value_Table[Fre_Table[i].Step_Value_Table.Length - 1].Index_Value;
                        Fre_Table[i].Vol_Precision = 1;
                        Fre_Table[i].Step_Level = 1;
                        Fre_Table[i].Fre_Desp = "MHZ";
                    }
                    else
                    {
                        Fre_Table[i].Min_Value = Fre_Table[i].Current_Value;
                        Fre_Table[i].Max_Value = Fre_Table[i].Current_Value;
                        Fre_Table[i].Vol_Precision = 1;
                        Fre_Table[i].Step_Level = 1;
                        Fre_Table[i].Fre_Desp = "MHZ";
                    }
                }
            }
            else
            {
                Fre_Table[i].Min_Value = Fre_Table[i].Current_Value;
                Fre_Table[i].Max_Value = Fre_Table[i].Current_Value;
                Fre_Table[i].Vol_Precision = 1;
                Fre_Table[i].Step_Level = 1;
                Fre_Table[i].Fre_Desp = "MHZ";
            }
            #endregion
            #region xz GFX
            i++;
            Fre_Table[i].Fre_Attr = 1;
            Fre_Table[i].Fre_Name = "GFX";

            // GFX. In easy mode the tuner values are used as returned. Otherwise they are
            // multiplied by 50.
            if (Check_ET != 0)
            {
                Fre_Table[i].Current_Value = Get_F("GetF ", 5, 0);
                Fre_Table[i].Max_Value = Get_F("GetFG ", 2, 0);
                Fre_Table[i].Min_Value = Get_F("GetFG ", 1, 0);
                Fre_Table[i].Step_Level = 1;
                Fre_Table[i].Vol_Precision = 1;
            }
            else
            {
                // A tuner answer of 16 gives 800, with a step level of 50.
                Fre_Table[i].Current_Value = Get_F("GetF ", 5, 0) * 50;
                Fre_Table[i].Max_Value = Get_F("GetFG ", 2, 0) * 50;
                Fre_Table[i].Min_Value = Get_F("GetFG ", 1, 0) * 50;
                Fre_Table[i].Step_Level = 50;
                Fre_Table[i].Vol_Precision = 1;
            }
            Fre_Table[i].Fre_Desp = "MHZ";
            #endregion
            // Cleared last, so only a full first pass counts as the probing pass.
            Fre_Flag = false;

         }
        #endregion 

        #region 进行Default 值 的读取和保存
        #region  Default 值
        /// <summary>
        /// Stores the current frequency and voltage values as defaults under the application's key
        /// in HKEY_CURRENT_USER, creating the key if needed. It does this only once: Default_Flag
        /// is then set to 1.
        /// </summary>
        public void Set_Default_Table()
        {
            int i;
            string Key_Name;
            RegistryKey sytem_Key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Gigabyte\\CTU", RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (sytem_Key == null)
            {
                sytem_Key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Gigabyte\\CTU", RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            // A missing flag reads as -1. Once the flag is 1, later calls leave the stored
            // defaults alone.
            if ((int)sytem_Key.GetValue("Default_Flag", -1) == -1)
            {
                for (i = 0; i < Fre_Table.Length; i++)
                {
                    Key_Name = "Fre_" + i.ToString();
                    sytem_Key.SetValue(Key_Name, Fre_Table[i].Current_Value);
                }
                // EVDT_Table.Vol_Device_Array must already be set, by Get_Vol_Table or Set_Table.
                // Voltage keys are "Vol_" plus the device index.
                for (i = 0; i < EVDT_Table.Vol_Device_Array.Length; i++)
                {
                    Key_Name = "Vol_" + i.ToString();
                    sytem_Key.SetValue(Key_Name, EVDT_Table.Vol_Device_Array[i].Vol_Current);
                }
                sytem_Key.SetValue("Default_Flag", 1);
            }
            sytem_Key.Close();
        }
        #endregion
        #region  Get_Default_Table
        /// <summary>
        /// Returns the stored default for Key_Name. It gives -1 if the key is absent, if
        /// Default_Flag is not 1, or if the name has no value.
        /// </summary>
        public int Get_Default_Table(string Key_Name)
        {
            int Retern_Val;
            RegistryKey sytem_Key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Gigabyte\\CTU", RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (sytem_Key != null)
            {
                if ((int)sytem_Key.GetValue("Default_Flag", -1) == 1)
                {
                    // The cast to int needs the stored value to be a DWORD, which is the type
                    // Set_Default_Table writes for int values.
                    Retern_Val = (int)sytem_Key.GetValue(Key_Name, -1);
                }
                else
                {
                    Retern_Val = -1;
                }
                sytem_Key.Close();
            }
            else
            {
                Retern_Val = -1;
            }
            return Retern_Val;
        }
        #endregion
        #endregion
        #region 检查easy mode 和  ratio mode
        /// <summary>
        /// Returns -1 when "GetF 0" reports no BCLK value. Otherwise it returns the tuner's answer
        /// to "SupFR 8". The result is written into the page as Ratio_Mode.
        /// </summary>
        public int Check_Ratio_Mode()
        {
            int i_Check_Return_value;
            if (Get_F("GetF ", 0, 0) == -1)
            {
                i_Check_Return_value = -1;
            }
            else
            {
                i_Check_Return_value = Get_F("SupFR ", 8, 0);
            }
            return i_Check_Return_value;
        }

        /// <summary>
        /// Returns the tuner's "GetETV" answer, the same value that Set_Fre_Table stores in
        /// Check_ET.
        /// </summary>
        public int Check_Easy_Mode()
        {
            int i_Check_Easy_Mode;
            i_Check_Easy_Mode = Get_F("GetETV ", 0, 0);
            return i_Check_Easy_Mode;
        }
        #endregion

        #region 判断gtuner正够运行
        /// <summary>
        /// Returns true on every path. When more than one process with the tuner's name is running,
        /// it ends the first one in the returned array and then returns. An exception while doing
        /// so also returns true.
        /// </summary>
        public bool Check_Gtuner_Run()
        {
            Process[] P;
            P = Process.GetProcessesByName("GTuner");
            if (P.Length > 1)
            {
                try
                {
                    foreach (Process kp in P)
                    {
                        kp.Kill();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    return true;
                }
            }
            else if (P.Length == 1)
            {
                return true;
            }
            return true;
        }
        #endregion
    }
}
