/*
 * Runs InstallTool.exe as a child process, one process per call, and checks its exit code, the
 * files it leaves and the command lines that reach stderr. Run builds the environment from the
 * stubs folder and the per-test temp folder. A test may set registry or workingDirectory before
 * calling Run. Switch runs expect the warning code, while pass-through runs expect the started
 * command's own code.
 */
using System;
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
        /// <summary>
        /// The code every switch run ends with, even a successful one. Pass-through runs return the
        /// started command's code instead.
        /// </summary>
        const int Warning = 997 & 0xFF;
        /// <summary>
        /// Expected start of each 64-bit regasm command line found in stderr. The trailing space
        /// separates it from the arguments that follow.
        /// </summary>
        const string Regasm64 = "/Framework64/v2.0.50727/regasm.exe ";
        static readonly string Stubs = FindStubs();
        static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallTool.exe");
        static readonly string Assembly = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DorteRo.dll");
        /// <summary>
        /// A fresh folder for each test instance, since xUnit builds one instance per test. The
        /// constructor creates it and Dispose deletes it with its contents. Run also exports it as
        /// LOCALAPPDATA.
        /// </summary>
        readonly string temp = Path.Combine(Path.GetTempPath(), "InstallToolTests-" + Guid.NewGuid().ToString("N"));

        public ProgramTests()
        {
            Directory.CreateDirectory(temp);
        }

        public void Dispose()
        {
            Directory.Delete(temp, true);
        }

        /// <summary>
        /// Walks up from the test binaries' folder to the first ancestor that holds a stubs folder.
        /// It throws once the filesystem root is passed without finding one.
        /// </summary>
        static string FindStubs()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                    return Path.Combine(dir.FullName, "stubs");
            throw new DirectoryNotFoundException("stubs");
        }

        // What the next Run uses: the machine registry store and the working folder (null for
        // this process's own); stderr holds what the program and the tools it started wrote.
        string registry = Path.Combine(Stubs, "registry");
        string workingDirectory;
        string stderr;

        /// <summary>
        /// Puts the exe path first so mono runs it, then wraps every argument in quotes and escapes
        /// inner quotes. For example, Run("/copy", "a b") passes "…InstallTool.exe" "/copy" "a b".
        /// Returns the exit code and leaves the error output in stderr.
        /// </summary>
        int Run(params string[] args)
        {
            var info = new ProcessStartInfo("mono", string.Join(" ", new[] { Exe }.Concat(args).Select(a => "\"" + a.Replace("\"", "\\\"") + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                WorkingDirectory = workingDirectory,
            };
            // Points Mono's registry at the store named by the registry field, which
            // X86PicksFrameworkTools swaps for a changed copy.
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            // Stubs is placed before the inherited PATH, so commands the program starts are looked
            // up there first.
            info.EnvironmentVariables["PATH"] = Stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            info.EnvironmentVariables["WINDIR"] = Path.Combine(Stubs, "Windows");
            // The gadget install test creates its gadget folder under temp, which the program
            // finds through this variable.
            info.EnvironmentVariables["LOCALAPPDATA"] = temp;
            using (var process = Process.Start(info))
            {
                // Ends when the tools that the program started without waiting have ended too.
                var errors = process.StandardError.ReadToEndAsync();
                // A message box opened by mistake would wait for OK forever.
                if (!process.WaitForExit(30000))
                {
                    // Killed before throwing, so a hung run does not outlive the test.
                    process.Kill();
                    throw new TimeoutException("InstallTool did not exit; a message box may be open");
                }
                // Blocks until the error stream closes, which can be after InstallTool itself has
                // exited.
                stderr = errors.Result;
                return process.ExitCode;
            }
        }

        [Fact]
        public void NoArgumentExitsWithWarningCode()
        {
            // Even with nothing to do, the tool ends with the warning code rather than 0.
            Assert.Equal(Warning, Run());
        }

        [Fact]
        public void CopyOverwritesExistingFile()
        {
            string source = Path.Combine(temp, "source.txt"), target = Path.Combine(temp, "target.txt");
            File.WriteAllText(source, "new");
            File.WriteAllText(target, "old");

            // An existing target is replaced instead of making the copy fail.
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

            // The target has a space in its name and does not exist yet. Files are copied but sub
            // is not, hence the empty directory check.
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

            // The same switch removes a single file and a folder with content.
            Assert.Equal(Warning, Run("/del", file));
            Assert.Equal(Warning, Run("/del", folder));
            Assert.False(File.Exists(file));
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void PassThroughQuotesArgumentsWithSpacesAndReturnsExitCode()
        {
            // sh takes x as $0, so $# counts "a b" and "c". The result 2 shows that "a b" reached
            // sh as one argument.
            Assert.Equal(2, Run("sh", "-c", "exit $#", "x", "a b", "c"));
            // More output than a pipe holds.
            Assert.Equal(3, Run("sh", "-c", "head -c 200000 /dev/zero; exit 3"));
        }

        [Fact]
        public void GadgetInstallStartsRegasmWithCodebase()
        {
            string gadget = Path.Combine(temp, "Microsoft", "Windows Sidebar", "Gadgets", "AVerRadio.Gadget");
            Directory.CreateDirectory(gadget);
            File.WriteAllText(Path.Combine(gadget, "AVerRadio.dll"), "");

            Assert.Equal(Warning, Run("/installAVerRadio"));
            // The path is joined with backslashes even under Mono, and /codebase comes before the
            // dll path.
            Assert.Contains(Regasm64 + "/codebase " + temp + "\\Microsoft\\Windows Sidebar\\Gadgets\\AVerRadio.Gadget\\AVerRadio.dll", stderr);
            Assert.DoesNotContain("not found", stderr);
        }

        [Fact]
        public void RegasmSwitchPassesWholeArgumentString()
        {
            // The second argument already holds /u and a quoted path. The expected line shows it
            // reaching regasm as one string without those quotes.
            Assert.Equal(Warning, Run("/regasm", "/u \"" + Assembly + "\""));
            Assert.Contains(Regasm64 + "/u " + Assembly, stderr);
        }

        [Fact]
        public void PassThroughMapsFrameworkTools()
        {
            // Without a switch, the first argument names a tool. regasm is mapped to the 64-bit
            // framework path, and its exit code 0 is returned.
            Assert.Equal(0, Run("regasm", Assembly));
            Assert.Contains(Regasm64 + Assembly, stderr);

            // Mono's installutil reads an argument with a leading / as an option.
            workingDirectory = Path.GetDirectoryName(Assembly);
            // The relative name resolves against the working folder set above.
            Assert.Equal(0, Run("installutil", "DorteRo.dll"));
        }

        [Fact]
        public void X86PicksFrameworkTools()
        {
            string environment = Path.Combine("LocalMachine", "system", "currentcontrolset", "control", "session manager", "environment", "values.xml");
            // A private registry store under temp, so the shared one in stubs stays unchanged.
            registry = Path.Combine(temp, "registry");
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(registry, environment)));
            // Only the copied environment values file differs, with AMD64 replaced by x86. After
            // this, all three ways of reaching regasm below expect the 32-bit Framework folder.
            File.WriteAllText(Path.Combine(registry, environment), File.ReadAllText(Path.Combine(Stubs, "registry", environment)).Replace("AMD64", "x86"));
            const string regasm32 = "/Framework/v2.0.50727/regasm.exe ";

            Assert.Equal(Warning, Run("/installAVerRadio"));
            Assert.Contains(regasm32 + "/codebase ", stderr);
            Assert.Equal(Warning, Run("/regasm", Assembly));
            Assert.Contains(regasm32 + Assembly, stderr);
            Assert.Equal(0, Run("regasm", Assembly));
            Assert.Contains(regasm32 + Assembly, stderr);
        }
    }
}
