/*
 * Each test starts from an empty Board.ini and no EZV.dat, so the board answers with its defaults.
 * It then logs in, posts one command form, checks that the GOTO page index.html comes back, and
 * reads the board's state through HWmonitorObj.Get_F or straight from Board.ini.
 */
using System.IO;
using MiniWERServer;
using Xunit;

namespace Tests
{
    // The commands CMD=0 to CMD=7, posted to HttpServer as Form1 starts it, checked on the board's stand-ins.
    [Collection("Program")]
    public class Board_Command_Tests
    {
        HWmonitorObj Board = new HWmonitorObj(Program_Run.Form.Log_Box);

        public Board_Command_Tests()
        {
            File.Delete("Board.ini");
            File.Delete("EZV.dat");
            // Commands need the SID cookie that the login hands out.
            Program_Run.Login();
        }

        static void Post_Command(string Fields)
        {
            // A reply equal to index.html shows that the command was taken and the GOTO page was
            // sent.
            Assert.Equal(Program_Run.Page("index.html"), Program_Run.Post(Fields + "&GOTO=index.html"));
        }

        // The six fields in Fre_Table order: BCLK, DRAM, CPU ratio, PCI-E, PCI, GFX.
        static void Post_Frequencies(int BCLK, int DRAM, int Ratio, int PCIE, int GFX)
        {
            Post_Command("CMD=0&Current_Fre_Input=" + BCLK + "&Current_Fre_Input=" + DRAM + "&Current_Fre_Input=" + Ratio
                + "&Current_Fre_Input=" + PCIE + "&Current_Fre_Input=33&Current_Fre_Input=" + GFX);
        }

        int Current(int Index)
        {
            // The index picks what the board reports: 0 BCLK, 1 DRAM, 2 Ratio, 3 PCIE, 4 PCI, 5
            // GFX.
            return Board.Get_F("GetF ", Index, 0);
        }

        [Fact]
        public void Frequencies_Reach_The_Board_In_Normal_Mode()
        {
            // PCIE starts at 120, so both the move to 130 and the move back to 100 show.
            File.WriteAllText("Board.ini", "PCIE=120\n");
            Post_Frequencies(150, 180, 25, 130, 600);
            Assert.Equal(150, Current(0));
            // 180 is not in the board's DRAM list (133, 166, 200, 233); the board reports 200, the
            // entry at index 2.
            Assert.Equal(200, Current(1));
            Assert.Equal(25, Current(2));
            Assert.Equal(130, Current(3));
            Assert.Equal(12, Current(5));
            // 100 is the first entry of the PCIE list, so index 0 must reach the board too.
            Post_Frequencies(150, 200, 25, 100, 600);
            Assert.Equal(100, Current(3));
        }

        [Fact]
        public void Frequencies_Reach_The_Board_In_Easy_Mode()
        {
            // With ETV set, SetFR stores the value divided by ten, so a ratio of 30 reads back
            // only if it is sent in tenths: 300 / 10 = 30.
            File.WriteAllText("Board.ini", "ETV=1\n");
            Post_Frequencies(160, 200, 30, 100, 10);
            Assert.Equal(160, Current(0));
            Assert.Equal(30, Current(2));
            Assert.Equal(10, Current(5));
        }

        [Fact]
        public void Voltages_Are_Written_To_EZV_dat_And_Applied()
        {
            // Volts on the form, thousandths on the board: 1.3 reads back as 1300.
            Post_Command("CMD=1&Current_Vol__Input0=1.3&Current_Vol__Input1=1.55");
            Board.Get_Vol_Table(Path.Combine(Program_Run.Folder, "EZV.dat"));
            Assert.Equal(1300, Board.EVDT_Table.Vol_Device_Array[0].Vol_Current);
            Assert.Equal(1550, Board.EVDT_Table.Vol_Device_Array[1].Vol_Current);
            // SetEV counts its calls, so 1 means the table was applied once.
            Assert.Contains("SetEV=1", File.ReadAllText("Board.ini"));
        }

        [Fact]
        public void Voltage_Takes_The_SetOV_List_Without_EZV_dat()
        {
            // With SupEV=0 the voltage goes through SetOV; 140 is index 3 of the first OV list,
            // which SetOV 1 stores as OV1.
            File.WriteAllText("Board.ini", "SupEV=0\n");
            Post_Command("CMD=1&Current_Vol__Input0=0.14");
            Assert.Equal(140, Board.Get_F("GetOV ", 1, 0));
            // A later read takes the current value from the board, not from the cached ranges.
            File.WriteAllText("Board.ini", "SupEV=0\nOV1=130\n");
            Board.Get_Vol_Table(Path.Combine(Program_Run.Folder, "EZV.dat"));
            Assert.Equal(130, Board.EVDT_Table.Vol_Device_Array[0].Vol_Current);
        }

        [Fact]
        public void Reset_And_Shutdown_Reach_PowerControl()
        {
            Post_Command("CMD=2");
            Post_Command("CMD=3");
            string State = File.ReadAllText("Board.ini");
            Assert.Contains("Reset=1", State);
            Assert.Contains("Shutdown=1", State);
        }

        [Fact]
        public void Suspend_Is_Requested_And_The_Page_Comes_Back()
        {
            Post_Command("CMD=4");
            // The reply alone doesn't show the suspend; the log line does, within 30 seconds.
            Program_Run.Wait_Log("Suspend");
        }

        [Fact]
        public void Real_Time_Ratio_Change_Reaches_The_Board()
        {
            Post_Command("CMD=7");
            // SetFC stores its argument, so FC=1 shows that the change was asked for with 1.
            Assert.Contains("FC=1", File.ReadAllText("Board.ini"));
        }
    }
}
