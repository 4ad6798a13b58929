/*
 * Checks the hardware page from two sides. Hw_Page_Tests waits for Form1's running refresh loop to
 * put Board.ini values into WWWRoot/button.htm, then posts a frequency change and waits for the
 * page to show it. Hw_Rules_Tests drives an HWmonitorObj of its own on tables it sets up, writing
 * to scratch files so the live page is untouched. Both join the Program collection, so they run
 * one at a time against the same running form.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using MiniWERServer;
using Xunit;

namespace Tests
{
    [Collection("Program")]
    public class Hw_Page_Tests
    {
        [Fact]
        public void Form1_Keeps_The_Hardware_Page_Current()
        {
            File.Delete("EZV.dat");
            // A file that can't be sent must not hold the refresh.
            System.Net.HttpWebRequest Request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create("http://127.0.0.1:18080/Missing.js");
            // A one-second timeout makes a hung server fail the test at once instead of holding
            // it.
            Request.Timeout = 1000;
            System.Net.WebException Ex = Assert.Throws<System.Net.WebException>(delegate () { Request.GetResponse(); });
            Assert.Equal(System.Net.HttpStatusCode.NotFound, ((System.Net.HttpWebResponse)Ex.Response).StatusCode);
            File.WriteAllText("Board.ini", "Fan=2345\nCPU_Temp=51\n");
            // Wait_Page polls for up to 30 seconds, since the loop writes only once a second.
            Program_Run.Wait_Page("button.htm", "var CPU_Fan_Value=2345;\r\nvar CPU_Temp_Value=51;");
            Program_Run.Login();
            Program_Run.Post("CMD=0&Current_Fre_Input=171&Current_Fre_Input=200&Current_Fre_Input=20&Current_Fre_Input=100"
                + "&Current_Fre_Input=33&Current_Fre_Input=400&GOTO=index.html");
            // The posted BCLK of 171 appears as the table's current value.
            string Content = Program_Run.Wait_Page("button.htm", "\nFre_Table[0]=new Ini_Fre_Table('BCLK',250,100,171,1,'MHZ',1);");
            Assert.Contains("var CPU_Fan_Value=2345;", Content);
            Assert.Contains("\nEVDT_Table[0]=new Ini_EVDT('CPU Vcore',1600,800,1250,1000,10,0);", Content);
            // 233 is the last entry of the board's DRAM list, read back through GetFDT.
            Assert.Contains("\nDDR_Table[3]=233;", Content);
            Assert.Contains("Default_EVDT_Table[1]=new Ini_EVDT('DRAM Voltage',2000,1500,1500,1000,10,1);", Content);
            // The default table keeps the board's default BCLK of 133, stored before the change to
            // 171.
            Assert.Contains("Default_Fre_Table[0]=new Ini_Fre_Table('BCLK',250,100,133,1,'MHZ',1);", Content);
        }
    }

    // The rules that the hardware page rests on.
    [Collection("Program")]
    public class Hw_Rules_Tests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts with a fresh HWmonitorObj.
        /// </summary>
        HWmonitorObj HW = new HWmonitorObj(Program_Run.Form.Log_Box);

        static void Add_Dwords(List<byte> Bytes, params int[] Values)
        {
            // Each int adds four bytes in the machine's byte order.
            foreach (int Value in Values) Bytes.AddRange(System.BitConverter.GetBytes(Value));
        }

        /// <summary>
        /// Two ranges, both with precision 1000: 800 to 1200 in steps of 5, then 1200 to 1600 in
        /// steps of 10.
        /// </summary>
        static HWmonitorObj.Vol_Device_Class Device(string Name, int Current)
        {
            HWmonitorObj.Vol_Device_Class Device = new HWmonitorObj.Vol_Device_Class();
            Device.Device_Name = Name;
            Device.Vol_Current = Current;
            Device.Vol_Step_Num = 2;
            Device.Vol_Step_Array = new HWmonitorObj.Vol_Step_Table[2];
            Device.Vol_Step_Array[0] = new HWmonitorObj.Vol_Step_Table { Vol_Precision = 1000, Vol_Low = 800, Step = 5, Vol_Max = 1200 };
            Device.Vol_Step_Array[1] = new HWmonitorObj.Vol_Step_Table { Vol_Precision = 1000, Vol_Low = 1200, Step = 10, Vol_Max = 1600 };
            return Device;
        }

        [Fact]
        public void Hex_Voltage_Table_Decodes_Into_Devices_And_Ranges()
        {
            // A 32-byte header whose byte 8 and byte 16 come back as Length 192 and Vol_Device_Num
            // 2.
            List<byte> Bytes = new List<byte>(new byte[32]);
            Bytes[8] = 192;
            Bytes[16] = 2;
            Bytes.AddRange(System.Text.Encoding.ASCII.GetBytes("CPU".PadRight(32, '\0')));
            // CPU's dwords hold two ranges and DRAM's hold one, so the two records differ in
            // length.
            Add_Dwords(Bytes, 0x10000, 1250, 1300, 0, 0, 2, 1000, 800, 5, 1200, 1000, 1200, 10, 1600);
            Bytes.AddRange(System.Text.Encoding.ASCII.GetBytes("DRAM".PadRight(32, '\0')));
            Add_Dwords(Bytes, 0, 1500, 1550, 0, 0, 1, 1000, 1500, 10, 2000);
            string Hex = "";
            // Sixteen bytes per line, each as two upper-case hex digits, with lines split by CRLF.
            for (int i = 0; i < Bytes.Count; i++) Hex += (i % 16 == 0 && i > 0 ? "\r\n" : "") + Bytes[i].ToString("X2");
            File.WriteAllText("Hex_Test.dat", Hex + "\r\n");
            HW.Get_Vol_Table(Path.Combine(Program_Run.Folder, "Hex_Test.dat"));
            Assert.Equal(192, HW.EVDT_Table.Length);
            Assert.Equal(2, HW.EVDT_Table.Vol_Device_Num);
            Assert.Equal("CPU", HW.EVDT_Table.Vol_Device_Array[0].Device_Name);
            Assert.Equal(0x10000, HW.EVDT_Table.Vol_Device_Array[0].Device_Attr);
            Assert.Equal(1300, HW.EVDT_Table.Vol_Device_Array[0].Vol_Current);
            Assert.Equal(1600, HW.EVDT_Table.Vol_Device_Array[0].Vol_Step_Array[1].Vol_Max);
            Assert.Equal(10, HW.EVDT_Table.Vol_Device_Array[0].Vol_Step_Array[1].Step);
            Assert.Equal("DRAM", HW.EVDT_Table.Vol_Device_Array[1].Device_Name);
            Assert.Equal(1550, HW.EVDT_Table.Vol_Device_Array[1].Vol_Current);
            // Offsets into the bytes: DRAM starts at 32 + 32 + 14 × 4 = 120, so its first dword
            // follows the name at 152 and its third, 1550, sits at 160.
            Assert.Equal(152, HW.EVDT_Table.Vol_Device_Array[1].Attr_Index);
            Assert.Equal(160, HW.EVDT_Table.Vol_Device_Array[1].Current_Index);
        }

        [Fact]
        public void Voltage_Step_Comes_From_The_First_Range_That_Holds_It_Else_Range_0()
        {
            // A's 1300 lies only in range 1, giving step 10. B's 1200 lies in both ranges and
            // takes range 0's step of 5, so the first match wins and range 0 holds its upper
            // bound. C's 1700 lies in none and falls back to range 0. D has no ranges at all.
            HWmonitorObj.Vol_Device_Class No_Ranges = new HWmonitorObj.Vol_Device_Class { Device_Name = "D", Vol_Current = 1100, Vol_Step_Array = new HWmonitorObj.Vol_Step_Table[0] };
            HW.EVDT_Table.Vol_Device_Array = new HWmonitorObj.Vol_Device_Class[] { Device("A", 1300), Device("B", 1200), Device("C", 1700), No_Ranges };
            HW.EVDT_Table.Vol_Device_Num = 4;
            // A scratch file, so Form1's own button.htm is not overwritten.
            HW.Hw_File_Name = Path.Combine(Program_Run.Folder, "Step_Test.htm");
            HW.Create_Hw_information();
            string Content = File.ReadAllText(HW.Hw_File_Name);
            Assert.Contains("EVDT_Table[0]=new Ini_EVDT('A',1600,800,1300,1000,10,0);", Content);
            Assert.Contains("EVDT_Table[1]=new Ini_EVDT('B',1600,800,1200,1000,5,1);", Content);
            Assert.Contains("EVDT_Table[2]=new Ini_EVDT('C',1600,800,1700,1000,5,2);", Content);
            Assert.Contains("EVDT_Table[3]=new Ini_EVDT('D',0,0,1100,1000,1000,3);", Content);
        }

        [Fact]
        public void Vcore_Text_Reads_Alike_In_A_Comma_Culture()
        {
            File.WriteAllText("Board.ini", "HWM_Text=1\nVcore=1250\n");
            HW.EVDT_Table.Vol_Device_Array = new HWmonitorObj.Vol_Device_Class[0];
            HW.Hw_File_Name = Path.Combine(Program_Run.Folder, "Culture_Test.htm");
            System.Globalization.CultureInfo Culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // In de-DE the decimal separator is a comma; the page must still show the same 1250 as
            // under any other culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            // The culture is restored in finally, so later tests on this thread don't run under
            // de-DE.
            try { HW.Create_Hw_information(); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = Culture; }
            Assert.Contains("var Vcore_Value=1250;", File.ReadAllText(HW.Hw_File_Name));
        }

        [Fact]
        public void Defaults_Are_Stored_Once_And_Read_Back()
        {
            RegistryKey Key = Registry.CurrentUser.CreateSubKey(Program_Run.Key_Name);
            // With Default_Flag gone, nothing counts as stored, and Get_Default_Table answers -1.
            Key.DeleteValue("Default_Flag", false);
            Assert.Equal(-1, HW.Get_Default_Table("Fre_0"));
            HW.EVDT_Table.Vol_Device_Array = new HWmonitorObj.Vol_Device_Class[] { Device("A", 1300) };
            HW.Fre_Table[0].Current_Value = 140;
            HW.Set_Default_Table();
            HW.Fre_Table[0].Current_Value = 150;
            HW.EVDT_Table.Vol_Device_Array[0].Vol_Current = 1400;
            // The second call finds defaults already stored and keeps 140 and 1300, not 150 and
            // 1400.
            HW.Set_Default_Table();
            Assert.Equal(140, HW.Get_Default_Table("Fre_0"));
            Assert.Equal(1300, HW.Get_Default_Table("Vol_0"));
            Key.Close();
        }
    }
}
