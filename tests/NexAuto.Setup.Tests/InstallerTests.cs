/*
 * xUnit tests that point Installer at a throwaway root through an environment variable and check
 * the real setup code. They cover unpacking and progress during Install, and a full quiet
 * uninstall that runs the extracted uninstaller as a child process and waits for its /cleanup
 * pass. They also check that /cleanup leaves folders that are not an install alone, when
 * NormalizeTarget appends the app folder, and how CompareVersions orders unparsable strings. Child
 * processes get the stubs folder at the front of PATH.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace NexAuto.Setup.Tests
{
    public class InstallerTests
    {
        // Installer reads NEXAUTO_SETUP_TESTROOT once, when it is first touched, so it is set here
        // before any test runs; the child processes inherit it.
        static readonly string Root = Path.Combine(Path.GetTempPath(), "nexauto-test-" + Guid.NewGuid().ToString("N"));
        static readonly string ProgramFiles = Path.Combine(Root, "ProgramFiles");
        /// <summary>
        /// Points five levels above the test output folder; Run puts it first on PATH, so
        /// executables there are found before any system ones with the same name.
        /// </summary>
        static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));

        /// <summary>
        /// A static constructor runs before the first test instance is created, so every test and
        /// child process sees the variable.
        /// </summary>
        static InstallerTests()
        {
            Environment.SetEnvironmentVariable("NEXAUTO_SETUP_TESTROOT", Root);
        }

        static string NewFolder(string name, params string[] files)
        {
            var dir = Path.Combine(Root, name);
            Directory.CreateDirectory(dir);
            foreach (var f in files) File.WriteAllText(Path.Combine(dir, f), "");
            return dir;
        }

        /// <summary>Runs exe as a child process, with stubs/ on PATH, and waits for it to succeed.</summary>
        static void Run(string exe, string args)
        {
            // UseShellExecute must be false for the EnvironmentVariables changes to apply to the
            // child.
            var psi = new ProcessStartInfo(exe, args) { UseShellExecute = false };
            psi.EnvironmentVariables["PATH"] = Stubs + Path.PathSeparator + psi.EnvironmentVariables["PATH"];
            using (var p = Process.Start(psi))
            {
                // Fails the test if the child runs longer than 30 seconds or exits with a non-zero
                // code.
                Assert.True(p.WaitForExit(30000));
                Assert.Equal(0, p.ExitCode);
            }
        }

        [Fact]
        public void InstallUnpacksThePayload()
        {
            // The stray file in the target must be gone after Install, so files already in the
            // folder are not kept.
            var dir = NewFolder("Install", "libvosk.dll");
            var progress = new List<double>();
            try
            {
                Installer.Install(dir, false, (text, fraction) => progress.Add(fraction));
            }
            catch (NotImplementedException)
            {
                // Mono has no COM, so the shortcut step after unpacking stops here; on Windows it
                // goes on. The shortcuts and registry entry are therefore not checked.
            }
            Assert.True(File.Exists(Path.Combine(dir, Installer.ExeName)));
            Assert.True(File.Exists(Path.Combine(dir, Installer.UninstallerName)));
            Assert.False(File.Exists(Path.Combine(dir, "libvosk.dll")));
            // The first report Install gives is exactly 0.60, the reports never go down, and the
            // last one is above 0.65.
            Assert.Equal(0.60, progress[0]);
            Assert.Equal(progress.OrderBy(f => f), progress);
            Assert.True(progress.Last() > 0.65);
        }

        [Fact]
        public void UninstallerRemovesTheInstall()
        {
            var dir = Path.Combine(ProgramFiles, Installer.AppName);
            Directory.CreateDirectory(dir);
            var uninstaller = Path.Combine(dir, Installer.UninstallerName);
            // Builds an install by hand: the uninstaller from the embedded payload.zip, a Start
            // menu shortcut, a data folder and an uninstall registry entry pointing at the folder.
            using (var zip = new ZipArchive(typeof(Installer).Assembly.GetManifestResourceStream("payload.zip")))
                zip.GetEntry(Installer.UninstallerName).ExtractToFile(uninstaller);
            var shortcut = Installer.StartMenuShortcut;
            Directory.CreateDirectory(Path.GetDirectoryName(shortcut));
            File.WriteAllText(shortcut, "");
            Directory.CreateDirectory(Installer.DataDir);
            using (var key = Registry.CurrentUser.CreateSubKey(Installer.UninstallKey))
                key.SetValue("InstallLocation", dir);

            // With /quiet, Program asks nothing and purgeData stays false, which is why the data
            // folder must survive at the end.
            Run(uninstaller, "/quiet");
            // /cleanup deletes the folder after the uninstaller has exited.
            for (int i = 0; i < 60 && Directory.Exists(dir); i++) Thread.Sleep(500);

            Assert.False(Directory.Exists(dir));
            Assert.False(File.Exists(shortcut));
            Assert.Null(Installer.InstalledDir());
            Assert.True(Directory.Exists(Installer.DataDir));
        }

        [Fact]
        public void CleanupKeepsFoldersThatAreNotAnInstall()
        {
            var foreign = NewFolder("Foreign", "notes.txt");
            // Both folders must survive: one holds an unrelated file, and the other is the Program
            // Files root itself, even though it contains the app's exe.
            var system = NewFolder("ProgramFiles", Installer.ExeName);
            foreach (var dir in new[] { foreign, system })
            {
                // Cleanup deletes its own exe at the end, so each run gets a copy of the setup.
                var copy = Path.Combine(Root, Guid.NewGuid().ToString("N") + ".exe");
                File.Copy(typeof(Installer).Assembly.Location, copy);
                // The folder is quoted because the temp path may contain spaces; no registered
                // folder is passed, so Cleanup gets null for it.
                Run(copy, "/cleanup \"" + dir + "\" 0");
            }
            Assert.True(File.Exists(Path.Combine(foreign, "notes.txt")));
            Assert.True(File.Exists(Path.Combine(system, Installer.ExeName)));
        }

        [Fact]
        public void NormalizeTargetAddsAFolderOnlyWhereNeeded()
        {
            var own = NewFolder("Own", Installer.ExeName);
            var foreign = NewFolder("Other", "notes.txt");
            var fresh = Path.Combine(Root, "New");
            // The Program Files root and a non-empty foreign folder get the app name appended,
            // while a folder that already holds the exe and a path that does not exist yet are
            // used unchanged.
            Assert.Equal(Path.Combine(ProgramFiles, Installer.AppName), Installer.NormalizeTarget(ProgramFiles));
            Assert.Equal(Path.Combine(foreign, Installer.AppName), Installer.NormalizeTarget(foreign));
            Assert.Equal(own, Installer.NormalizeTarget(own));
            Assert.Equal(fresh, Installer.NormalizeTarget(fresh));
        }

        [Theory]
        [InlineData("1.0.0", "1.2.0", -1)]
        [InlineData("1.2.0", "1.2.0", 0)]
        [InlineData("1.2", "abc", 1)]
        [InlineData("abc", "1.2", 0)]
        public void CompareVersionsTreatsUnparsableStrings(string a, string b, int expected)
        {
            // A version that cannot be parsed ranks below a valid one ("1.2" against "abc" gives
            // 1), yet "abc" against "1.2" is reported as equal (0).
            Assert.Equal(expected, Installer.CompareVersions(a, b));
        }
    }
}
