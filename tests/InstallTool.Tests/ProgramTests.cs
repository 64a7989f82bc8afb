using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace InstallTool.Tests
{
    /// <summary>
    /// Starts the built InstallTool.exe under Mono, as its users do, with the stand-ins of
    /// stubs/ in place. Linux keeps the low 8 bits of the exit code: 997 is seen as 229.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        const int Warning = 997 & 0xFF;
        static readonly string Stubs = FindStubs();
        readonly string temp = Path.Combine(Path.GetTempPath(), "InstallToolTests-" + Guid.NewGuid().ToString("N"));

        public ProgramTests()
        {
            Directory.CreateDirectory(temp);
        }

        public void Dispose()
        {
            Directory.Delete(temp, true);
        }

        static string FindStubs()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                    return Path.Combine(dir.FullName, "stubs");
            throw new DirectoryNotFoundException("stubs");
        }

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
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Stubs, "registry");
            info.EnvironmentVariables["PATH"] = Stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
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

        [Fact]
        public void CopyOverwritesExistingFile()
        {
            string source = Path.Combine(temp, "source.txt"), target = Path.Combine(temp, "target.txt");
            File.WriteAllText(source, "new");
            File.WriteAllText(target, "old");

            Assert.Equal(Warning, Run("/copy", source, target));
            Assert.Equal("new", File.ReadAllText(target));
        }

        [Fact]
        public void CopyOfFolderCreatesTargetWithTopLevelFilesOnly()
        {
            string source = Path.Combine(temp, "source"), target = Path.Combine(temp, "new target");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "b c.txt"), "b c");
            File.WriteAllText(Path.Combine(source, "sub", "inner.txt"), "x");

            Assert.Equal(Warning, Run("/copy", source, target));
            Assert.Equal("a", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal("b c", File.ReadAllText(Path.Combine(target, "b c.txt")));
            Assert.Empty(Directory.GetDirectories(target));
        }

        [Fact]
        public void DelRemovesFileAndFolderWithContent()
        {
            string file = Path.Combine(temp, "file.txt"), folder = Path.Combine(temp, "folder");
            File.WriteAllText(file, "x");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "inner.txt"), "x");

            Assert.Equal(Warning, Run("/del", file));
            Assert.Equal(Warning, Run("/del", folder));
            Assert.False(File.Exists(file));
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void PassThroughQuotesArgumentsWithSpacesAndReturnsExitCode()
        {
            Assert.Equal(2, Run("sh", "-c", "exit $#", "x", "a b", "c"));
        }
    }
}
