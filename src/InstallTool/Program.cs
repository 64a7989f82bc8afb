/*
 * Runs install steps from the command line: it reads the processor architecture from the machine
 * environment key to choose between the 32-bit and 64-bit .NET 2.0 Framework folders, then
 * dispatches on the first argument. /installAVerRadio registers a fixed gadget DLL with regasm,
 * /copy, /del and /regasm do single file or registration tasks, and any other first argument is
 * launched as a program with the remaining arguments. Child processes run through Execute, and
 * only the last branch passes a child's exit code on as the process exit code.
 */
using System;
using System.Windows.Forms;
using System.IO;

using DorteRo ;

namespace InstallTool
{
    static class Program
    {

        [STAThread]
        static int Main(string[] args)
        {
            // Remains the exit code with no arguments, for every named command and after a
            // reported exception, since only the pass-through branch assigns ret.
            int ret = 997;//warning;
            try
            {
                if (args.Length == 0)
                {
                    return ret;
                }
                // Lowercased and trimmed for the utility and pass-through tests; the
                // /installAVerRadio test uses args[0] as typed, so it alone is case-sensitive.
                String workArg = args[0].ToLower().Trim();

                // If the value is absent Read returns null and ToString throws into the outer
                // catch; if reading fails it returns "", which every later test treats as not x86,
                // picking Framework64.
                String  CPU_Enum = DorteRo.RegistryAdapter.Read(DorteRo.RegistryAdapter.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment", "PROCESSOR_ARCHITECTURE").ToString() ;
                AVerDebug.Log("arch=" + CPU_Enum);

                if (args.Length > 0 && args[0] == "/installAVerRadio")
                {
                    // Only the exact text "x86" selects the 32-bit folder; "AMD64" or any other
                    // value selects Framework64.
                    if (CPU_Enum == "x86")
                    {
                        // A wait of -1 makes Execute return 998 at once, so registration continues
                        // after this tool exits and its result is never seen.
                        Execute(Environment.GetEnvironmentVariable("WINDIR") + @"\Microsoft.NET\Framework\v2.0.50727\regasm.exe", "/codebase \"" + Environment.GetEnvironmentVariable("LOCALAPPDATA") + "\\Microsoft\\Windows Sidebar\\Gadgets\\AVerRadio.Gadget\\AVerRadio.dll\"", -1);
                    }
                    else
                    {
                        Execute(Environment.GetEnvironmentVariable("WINDIR") + @"\Microsoft.NET\Framework64\v2.0.50727\regasm.exe", "/codebase \"" + Environment.GetEnvironmentVariable("LOCALAPPDATA") + "\\Microsoft\\Windows Sidebar\\Gadgets\\AVerRadio.Gadget\\AVerRadio.dll\"", -1);

                    }
                }
                else if (args.Length >= 2 && (workArg.Equals("/copy") || workArg.Equals("/del") || workArg.Equals("/regasm")))
                {
                    //util
                    if (workArg.Equals("/copy") && args.Length >= 3)
                    {
                        // A source directory goes through xcopy /y, which overwrites without
                        // prompting and, lacking /s, copies only its top-level files; the target
                        // is created first and a failure there is ignored.
                        if (Directory.Exists(args[1]))
                        {
                            if (!Directory.Exists(args[2]))
                            {
                                try
                                {
                                    Directory.CreateDirectory(args[2]);
                                }
                                catch (System.Exception ) { }
                            }
                            Execute("xcopy.exe", "/y \"" + args[1] + "\" \"" + args[2] + "\"", 0);
                        }
                        else
                        {
                            if (!File.Exists(args[1]))
                            {
                                MessageBox.Show("Can't copy " + args[1] + " to " + args[2] + ", because file not exist", "warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else
                            {
                                File.Copy(args[1], args[2], true);
                            }
                        }
                    }
                    else if (workArg.Equals("/del") && args.Length >= 2)
                    {
                        // Makes up to five attempts one second apart; the break ends the loop
                        // after a deletion or when the path does not exist, so only a thrown
                        // exception reaches the log and sleep. A file released after 1.5 seconds
                        // fails attempts 0 and 1 and is deleted on attempt 2; five failures end
                        // silently with 997.
                        for (int i = 0; i < 5; i++)
                        {
                            try
                            {
                                if (File.Exists(args[1]))
                                {
                                    File.Delete(args[1]);
                                }
                                else if (Directory.Exists(args[1]))
                                {
                                    Directory.Delete(args[1], true);
                                }
                                else
                                {
                                    AVerDebug.Log("warning: File not exist " + args[1]);
                                }
                                break;
                            }
                            catch (System.Exception e)
                            {
                                AVerDebug.Log("error: " + e);
                            }
                            AVerDebug.Log("warning: delete " + args[1] + " failed " + i);
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    else if (workArg.Equals("/regasm") && args.Length >= 2)
                    {
                        // args[1] becomes regasm's whole argument string as is, so regasm splits
                        // it again at spaces; arguments after args[1] are ignored and the call
                        // does not wait.
                        if (CPU_Enum == "x86")
                        {
                            Execute(Environment.GetEnvironmentVariable("WINDIR") + @"\Microsoft.NET\Framework\v2.0.50727\regasm.exe", args[1], -1);
                        }
                        else
                        {
                            Execute(Environment.GetEnvironmentVariable("WINDIR") + @"\Microsoft.NET\Framework64\v2.0.50727\regasm.exe", args[1], -1);
                        }
                    }
                }
                else
                {
                    //help
                    if (workArg.Equals("regasm.exe") || workArg.Equals("regasm"))
                    {
                        if (CPU_Enum == "x86")
                        {
                            workArg = Environment.GetEnvironmentVariable("WINDIR") + @"\Microsoft.NET\Framework\v2.0.50727\regasm.exe";
                        }
                        else
                        {
                            workArg = Environment.GetEnvironmentVariable("WINDIR") + @"\Microsoft.NET\Framework64\v2.0.50727\regasm.exe";
                        }
                    }
                    else if (workArg.Equals("installutil.exe") || workArg.Equals("installutil"))
                    {
                        if (CPU_Enum == "x86")
                        {
                            workArg = Environment.GetEnvironmentVariable("WINDIR") + @"\Microsoft.NET\Framework\v2.0.50727\installutil.exe";
                        }
                        else
                        {
                            workArg = Environment.GetEnvironmentVariable("WINDIR") + @"\Microsoft.NET\Framework64\v2.0.50727\installutil.exe";
                        }
                    }

                    String parameter = "";
                    // Rebuilds a command line, quoting arguments that contain a space because the
                    // shell removed their quotes: {"regasm", "C:\My Dir\a.dll", "/codebase"} gives
                    // "\"C:\My Dir\a.dll\" /codebase " with a trailing space.
                    for (int i = 1; i < args.Length; i++)
                    {
                        if (!args[i].Contains(" "))
                        {
                            parameter += args[i] + " ";
                        }
                        else
                        {
                            parameter += "\"" + args[i] + "\" ";

                        }
                    }
                    // Waits without limit, so this branch returns the child's exit code, or 999 if
                    // it could not be started.
                    ret = Execute(workArg, parameter, 0);
                }
            }
            catch (System.Exception e)
            {
                MessageBox.Show("error: " + e.Message, "warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            Application.Exit();
            return ret;
        }

        /// <summary>
        /// Starts dosCommand hidden with its output captured and returns its exit code or a marker:
        /// 999 for an empty command, a failed start or a child still running, 998 for milliseconds
        /// -1. Zero waits without limit; a positive value waits that many milliseconds, e.g. 5000
        /// for five seconds, and then kills the child.
        /// </summary>
        public static int Execute(string dosCommand, string dosArguments, int milliseconds)
        {
            int ret = 999;
            if (dosCommand != null && dosCommand != "")
            {
                System.Diagnostics.Process _Process = new System.Diagnostics.Process();
                System.Diagnostics.ProcessStartInfo _ProcessStartInfo = new System.Diagnostics.ProcessStartInfo();
                bool started = false;
                _ProcessStartInfo.FileName = dosCommand;
                _ProcessStartInfo.Arguments = dosArguments;
                // Shell execution must be off for output redirection; the command then starts
                // directly as an executable, found by name as with "xcopy.exe".
                _ProcessStartInfo.UseShellExecute = false;
                _ProcessStartInfo.RedirectStandardInput = false;
                _ProcessStartInfo.RedirectStandardOutput = true;
                _ProcessStartInfo.CreateNoWindow = true;
                _Process.StartInfo = _ProcessStartInfo;

                try
                {
                    if (_Process.Start())
                    {
                        started = true;
                        // Drained while the wait runs, so that a tool writing more than the pipe
                        // holds is not left blocked on it.
                        System.Threading.Tasks.Task<string> output = _Process.StandardOutput.ReadToEndAsync();
                        if (milliseconds == 0)
                        {
                            _Process.WaitForExit();
                        }
                        else
                        {
                            if (milliseconds == -1)
                            {
                                AVerDebug.Log("warning: no wait finish");
                                // The finally block still runs and closes the handle while the
                                // child keeps running; changes to ret there do not alter the 998
                                // already returned.
                                return 998;
                            }
                            _Process.WaitForExit(milliseconds);
                        }
                        try
                        {
                            if (!_Process.HasExited)
                            {
                                // Kill can throw if the child exits between the check and the
                                // call; that case is ignored.
                                _Process.Kill();
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                        // Waits until the output is drained. The text is not used.
                        output.Wait();
                    }
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    // ExitCode can only be read once a started process has exited, so otherwise
                    // ret stays 999.
                    if (started && _Process.HasExited)
                    {
                        ret = _Process.ExitCode;
                    }
                    if (_Process != null)
                    {
                        _Process.Close();
                    }
                }
            }
            return ret;
        }

    }

}
