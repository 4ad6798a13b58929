// Stand-in for the board's tuning helper GTuner.exe, which can't be had here. It keeps the board's
// state in Board.ini in the working folder (NAME=value lines, defaults where a line is absent),
// shared with the stand-ins of HWM.dll, MFCCPU.dll and PowerControl.dll, and answers each command
// with its exit code, which stays in 0 to 255.
using System;
using System.Collections.Generic;
using System.IO;

namespace GTuner
{
    static class Program
    {
        const string State_File = "Board.ini";
        static readonly string[] Fre_Names = { "BCLK", "DRAM", "Ratio", "PCIE", "PCI", "GFX" };
        static readonly int[] DRAM_List = { 133, 166, 200, 233 };
        static readonly int[] PCIE_List = { 100, 110, 120, 130, 140, 150 };
        static readonly int[] PCI_List = { 33, 37 };
        static readonly int[] GFX_Range = { 4, 16 };
        static readonly int[][] OV_Lists =
        {
            new int[] { 155, 150, 145, 140, 135, 130, 125, 120 },
            new int[] { 200, 190, 180, 170, 160, 150 },
            new int[] { 130, 125, 120, 115, 110 }
        };
        static readonly Dictionary<string, int> Defaults = new Dictionary<string, int>
        {
            { "ETV", 0 }, { "BCLK", 133 }, { "DRAM", 200 }, { "Ratio", 20 }, { "PCIE", 100 }, { "PCI", 33 }, { "GFX", 8 },
            { "SupFF1", 100 }, { "SupFF2", 250 }, { "SupFF3", 1 }, { "SupFF5", 1 },
            { "SupFR0", 3 }, { "SupFR2", 30 }, { "SupFR7", 1 }, { "SupFR8", 1 }, { "SupFR9", 1 },
            { "SupEV", 1 }, { "SupOV1", 3 }, { "OV1", 150 }, { "OV2", 180 }, { "OV3", 120 }
        };
        static readonly Dictionary<string, int> State = new Dictionary<string, int>();

        static int Main(string[] args)
        {
            int N = args.Length > 1 ? int.Parse(args[1]) : 0;
            int V = args.Length > 2 ? int.Parse(args[2]) : 0;
            if (File.Exists(State_File))
            {
                foreach (string Line in File.ReadAllLines(State_File))
                {
                    int j = Line.IndexOf('=');
                    if (j > 0) State[Line.Substring(0, j)] = int.Parse(Line.Substring(j + 1));
                }
            }
            switch (args.Length > 0 ? args[0] : "")
            {
                case "GetETV": return Get("ETV");
                case "GetF": return Get(Fre_Names[N]);
                case "SetFF": return Set("BCLK", N);
                // Easy mode sends the ratio in tenths; ratio mode 0 repeats it once for each core.
                case "SetFR": return Set("Ratio", Get("ETV") != 0 ? N / 10 : Get("SupFR8") == 0 ? N % 100 : N);
                case "SetFG": return Set("GFX", N);
                case "SetFD": return Set("DRAM", DRAM_List[N]);
                case "SetFA": return Set("PCIE", PCIE_List[N]);
                case "SetFC": return Set("FC", N);
                case "GetFDT": return Entry(DRAM_List, N);
                case "GetFAT": return Entry(PCIE_List, N);
                case "GetFPT": return Entry(PCI_List, N);
                case "GetFG": return Entry(GFX_Range, N - 1);
                case "SupFF":
                case "SupFR":
                case "SupOV": return Get(args[0] + N);
                case "SupEV": return Get("SupEV");
                case "GetEV":
                    if (!File.Exists("EZV.dat")) File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs", "EZV.dat"), "EZV.dat");
                    return 0;
                case "SetEV": return Set("SetEV", Get("SetEV") + 1);
                case "GetOV": return Get("OV" + N);
                case "GetOVVT": return Entry(OV_Lists[0], N);
                case "GetOVDT": return Entry(OV_Lists[1], N);
                case "GetOVAT": return Entry(OV_Lists[2], N);
                case "SetOV": return Set("OV" + N, OV_Lists[N - 1][V]);
            }
            return 0;
        }

        static int Get(string Name)
        {
            int Value;
            if (State.TryGetValue(Name, out Value) || Defaults.TryGetValue(Name, out Value)) return Value;
            return 0;
        }

        static int Entry(int[] List, int Index)
        {
            return Index >= 0 && Index < List.Length ? List[Index] : 0;
        }

        // Writes the whole state to a file of this process, then moves it over Board.ini, so that no reader sees half of it.
        static int Set(string Name, int Value)
        {
            State[Name] = Value;
            List<string> Lines = new List<string>();
            foreach (KeyValuePair<string, int> Pair in State) Lines.Add(Pair.Key + "=" + Pair.Value);
            string Temp_File = State_File + "." + System.Diagnostics.Process.GetCurrentProcess().Id;
            File.WriteAllLines(Temp_File, Lines);
            if (File.Exists(State_File)) File.Replace(Temp_File, State_File, null);
            else File.Move(Temp_File, State_File);
            return 0;
        }
    }
}
