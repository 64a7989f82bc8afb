using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace InstallTool.Tests
{
    /// <summary>
    /// Starts the built InstallTool.exe under Mono, as its users do. Linux keeps the low 8 bits
    /// of the exit code: 997 is seen as 229.
    /// </summary>
    public class ProgramTests
    {
        const int Warning = 997 & 0xFF;

        static int Run(params string[] args)
        {
            string stderr;
            return Run(null, out stderr, args);
        }

        static int Run(Dictionary<string, string> env, out string stderr, params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallTool.exe");
            var info = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a.Replace("\"", "\\\"") + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            if (env != null)
                foreach (var pair in env)
                    info.EnvironmentVariables[pair.Key] = pair.Value;
            using (var process = Process.Start(info))
            {
                var errors = process.StandardError.ReadToEndAsync();
                // A message box opened by mistake would wait for OK forever.
                if (!process.WaitForExit(30000))
                {
                    process.Kill();
                    throw new TimeoutException("InstallTool did not exit; a message box may be open");
                }
                stderr = errors.Result;
                return process.ExitCode;
            }
        }

        [Fact]
        public void NoArgumentExitsWithWarningCode()
        {
            Assert.Equal(Warning, Run());
        }
    }
}
