/*
 * Wraps single calls to the external tuner executable. Each method starts it hidden with one fixed
 * command word, waits until it exits and returns its exit code as the result. No state is kept in
 * the class, so every read or write is a separate process launch. Unlike HttpServer.Get_F, these
 * methods do not check for copies already running. HttpServer uses Set_FSB, Get_Tuner_SUP and
 * Set_Tuner_Vol.
 */
using System.Diagnostics;

namespace MiniWERServer
{
    class Tune
    {
        /// <summary>
        /// Sends SetFF with the value as its argument. Depending on GetETV and whether the input
        /// has a decimal point, HttpServer may already have multiplied it by the SupFF result
        /// before calling.
        /// </summary>
        public int Set_FSB(int FSB_Value)
        {
            Process Set_FSB = new Process();
            ProcessStartInfo Set_FSB_Start_Info = new ProcessStartInfo();
            Set_FSB_Start_Info.FileName = "GTuner.exe";
            Set_FSB_Start_Info.Arguments = "SetFF " + FSB_Value.ToString();
            // UseShellExecute must be false for CreateNoWindow to take effect; it also starts the
            // file directly rather than through the shell.
            Set_FSB_Start_Info.UseShellExecute = false;
            Set_FSB_Start_Info.CreateNoWindow = true;
            Set_FSB_Start_Info.WindowStyle = ProcessWindowStyle.Hidden;
            Set_FSB.StartInfo = Set_FSB_Start_Info;
            Set_FSB.Start();
            // Loops on one-second waits until the tool exits, with no upper limit, so the caller
            // waits as long as the tool runs; Refresh only renews cached process data.
            do
            {
                if (!Set_FSB.HasExited)
                {
                    Set_FSB.Refresh();
                }
            }
            while (!Set_FSB.WaitForExit(1000));
            int Exit_Code;
            // ExitCode must be read before Close releases the process information.
            Exit_Code = Set_FSB.ExitCode;
            Set_FSB.Close();
            return Exit_Code;
        }

        /// <summary>
        /// Same query as GetETV through HttpServer.Get_F, but without an index argument.
        /// </summary>
        public int Check_EVT()
        {
            Process Set_FSB = new Process();
            ProcessStartInfo Set_FSB_Start_Info = new ProcessStartInfo();
            Set_FSB_Start_Info.FileName = "GTuner.exe";
            Set_FSB_Start_Info.Arguments = "GetETV";
            Set_FSB_Start_Info.UseShellExecute = false;
            Set_FSB_Start_Info.CreateNoWindow = true;
            Set_FSB_Start_Info.WindowStyle = ProcessWindowStyle.Hidden;
            Set_FSB.StartInfo = Set_FSB_Start_Info;
            Set_FSB.Start();
            do
            {
                if (!Set_FSB.HasExited)
                {
                    Set_FSB.Refresh();
                }
            }
            while (!Set_FSB.WaitForExit(1000));
            int Exit_Code;
            Exit_Code = Set_FSB.ExitCode;
            Set_FSB.Close();
            return Exit_Code;
        }

        /// <summary>
        /// Fixed argument GetF 1, the same query HttpServer's DDR case makes through Get_F.
        /// </summary>
        public int Get_FSB()
        {
            Process Get_FSB_Process = new Process();
            ProcessStartInfo Get_FSB_Start_Info = new ProcessStartInfo();
            Get_FSB_Start_Info.FileName = "GTuner.exe";
            Get_FSB_Start_Info.Arguments = "GetF 1";
            Get_FSB_Start_Info.CreateNoWindow = true;
            Get_FSB_Start_Info.UseShellExecute = false;
            Get_FSB_Start_Info.WindowStyle = ProcessWindowStyle.Hidden;
            Get_FSB_Process.StartInfo = Get_FSB_Start_Info;
            Get_FSB_Process.Start();
            do
            {
                if (!Get_FSB_Process.HasExited)
                {
                    Get_FSB_Process.Refresh();
                }
            }
            while (!Get_FSB_Process.WaitForExit(1000));
            int Exit_Code;
            Exit_Code = Get_FSB_Process.ExitCode;
            Get_FSB_Process.Close();
            return Exit_Code;
        }

        /// <summary>
        /// Runs GetEV with no argument and returns its exit code.
        /// </summary>
        public int Get_Tuner_Vol()
        {
            Process Get_FSB_Process = new Process();
            ProcessStartInfo Get_FSB_Start_Info = new ProcessStartInfo();
            Get_FSB_Start_Info.FileName = "GTuner.exe";
            Get_FSB_Start_Info.Arguments = "GetEV";
            Get_FSB_Start_Info.CreateNoWindow = true;
            Get_FSB_Start_Info.UseShellExecute = false;
            Get_FSB_Start_Info.WindowStyle = ProcessWindowStyle.Hidden;
            Get_FSB_Process.StartInfo = Get_FSB_Start_Info;
            Get_FSB_Process.Start();
            do
            {
                if (!Get_FSB_Process.HasExited)
                {
                    Get_FSB_Process.Refresh();
                }
            }
            while (!Get_FSB_Process.WaitForExit(1000));
            int Exit_Code;
            Exit_Code = Get_FSB_Process.ExitCode;
            Get_FSB_Process.Close();
            return Exit_Code;
        }


        /// <summary>
        /// Runs SupEV. On a nonzero result ProcessCommand writes the voltage file and calls
        /// Set_Tuner_Vol; on zero it uses Set_Vol_Table_AMD instead.
        /// </summary>
        public int Get_Tuner_SUP()
        {
            Process Get_FSB_Process = new Process();
            ProcessStartInfo Get_FSB_Start_Info = new ProcessStartInfo();
            Get_FSB_Start_Info.FileName = "GTuner.exe";
            Get_FSB_Start_Info.Arguments = "SupEV";
            Get_FSB_Start_Info.CreateNoWindow = true;
            Get_FSB_Start_Info.UseShellExecute = false;
            Get_FSB_Start_Info.WindowStyle = ProcessWindowStyle.Hidden;
            Get_FSB_Process.StartInfo = Get_FSB_Start_Info;
            Get_FSB_Process.Start();
            do
            {
                if (!Get_FSB_Process.HasExited)
                {
                    Get_FSB_Process.Refresh();
                }
            }
            while (!Get_FSB_Process.WaitForExit(1000));
            int Exit_Code;
            Exit_Code = Get_FSB_Process.ExitCode;
            Get_FSB_Process.Close();
            return Exit_Code;
        }
        /// <summary>
        /// Takes no value; ProcessCommand calls it right after writing the table file with
        /// Set_Vol_File.
        /// </summary>
        public int Set_Tuner_Vol()
        {
            Process Set_FSB = new Process();
            ProcessStartInfo Set_FSB_Start_Info = new ProcessStartInfo();
            Set_FSB_Start_Info.FileName = "GTuner.exe";
            Set_FSB_Start_Info.Arguments = "SetEV";
            Set_FSB_Start_Info.CreateNoWindow = true;
            Set_FSB_Start_Info.UseShellExecute = false;
            Set_FSB_Start_Info.WindowStyle = ProcessWindowStyle.Hidden;
            Set_FSB.StartInfo = Set_FSB_Start_Info;
            Set_FSB.Start();
            do
            {
                if (!Set_FSB.HasExited)
                {
                    Set_FSB.Refresh();
                }
            }
            while (!Set_FSB.WaitForExit(1000));
            int Exit_Code;
            Exit_Code = Set_FSB.ExitCode;
            Set_FSB.Close();
            return Exit_Code;
        }
    }
}
