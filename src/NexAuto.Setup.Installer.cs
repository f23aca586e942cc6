/*
 * Installs, updates and removes the app on Windows. Install clears running copies, unpacks the
 * embedded payload.zip, creates shortcuts and writes the uninstall registry entry. InstallRuntime
 * can be run before it to download and silently install the desktop runtime; the two split a 0–1
 * progress range through the report callback. Uninstall removes shortcuts, registration, autostart
 * and the scheduled task. It then starts a temporary copy of this executable with /cleanup, which
 * calls Cleanup to delete the install folder after the parent has exited. When
 * NEXAUTO_SETUP_TESTROOT is set, every path and registry write is redirected, through Folder and
 * Hive, into a test folder and the current-user hive.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace NexAuto.Setup
{
    /// <summary>
    /// Логика установщика. Всё, что пишет файлы и реестр, — здесь.
    /// </summary>
    static class Installer
    {
        public const string AppName = "Nex Auto";
        public const string FolderName = "NexAuto";
        public const string ExeName = "NexAuto.exe";
        public const string UninstallerName = "Uninstall.exe";
        /// <summary>
        /// The same key is written by Install, read by InstalledDir and InstalledVersion, and
        /// deleted by Uninstall, always under Hive, so a test run and a real install never see each
        /// other's entry.
        /// </summary>
        public const string UninstallKey =
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\NexAuto";
        /// <summary>
        /// Opened only under the current-user hive, where Uninstall removes the autostart value
        /// named FolderName.
        /// </summary>
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        public static string Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(3); }
        }

        // ---- служебные: тестовый прогон ------------------
        // Если задан NEXAUTO_SETUP_TESTROOT, установка идёт не в Program Files, а в тестовую
        // папку — тогда файлы и /uninstall /cleanup можно гонять без прав администратора, не
        // трогая реальную программу. Обычная установка эту переменную не видит.
        static readonly string TestRoot = Environment.GetEnvironmentVariable("NEXAUTO_SETUP_TESTROOT");
        /// <summary>
        /// In a test run the uninstall key goes to the current user's hive, so it can be written
        /// without administrator rights.
        /// </summary>
        static RegistryKey Hive { get { return TestRoot != null ? Registry.CurrentUser : Registry.LocalMachine; } }
        /// <summary>
        /// In a test run the special folder is replaced by a subfolder of the test root with the
        /// given name, e.g. ProgramFiles becomes TestRoot\ProgramFiles.
        /// </summary>
        static string Folder(Environment.SpecialFolder f, string testName)
        {
            return TestRoot != null ? Path.Combine(TestRoot, testName) : Environment.GetFolderPath(f);
        }

        public static string DefaultDir
        {
            get { return Path.Combine(Folder(Environment.SpecialFolder.ProgramFiles, "ProgramFiles"), AppName); }
        }
        public static string StartMenuShortcut
        {
            get { return Path.Combine(Folder(Environment.SpecialFolder.CommonPrograms, "StartMenu"), AppName + ".lnk"); }
        }
        public static string DesktopShortcut
        {
            get { return Path.Combine(Folder(Environment.SpecialFolder.CommonDesktopDirectory, "Desktop"), AppName + ".lnk"); }
        }
        public static bool HasDesktopShortcut { get { return File.Exists(DesktopShortcut); } }
        public static string DataDir
        {
            get { return Path.Combine(Folder(Environment.SpecialFolder.LocalApplicationData, "LocalAppData"), FolderName); }
        }
        /// <summary>
        /// True only when the installer carries the embedded resource that Install unpacks.
        /// </summary>
        public static bool HasPayload
        {
            get { return Assembly.GetExecutingAssembly().GetManifestResourceNames().Contains("payload.zip"); }
        }

        // ---- уже установленное -------------------------------------------
        public static string InstalledDir()
        {
            // Returns null when the key is missing or the value is absent or not a string.
            using (var k = Hive.OpenSubKey(UninstallKey))
            {
                return k == null ? null : k.GetValue("InstallLocation") as string;
            }
        }
        public static string InstalledVersion()
        {
            using (var k = Hive.OpenSubKey(UninstallKey))
            {
                return k == null ? null : k.GetValue("DisplayVersion") as string;
            }
        }
        /// <summary>
        /// A string that does not parse counts as equal when it is the first argument and as newer
        /// when only the second fails. So ("1.2", "abc") gives 1, and ("abc", "1.2") gives 0.
        /// </summary>
        public static int CompareVersions(string a, string b)
        {
            System.Version x, y;
            if (!System.Version.TryParse(a, out x)) return 0;
            if (!System.Version.TryParse(b, out y)) return 1;
            return x.CompareTo(y);
        }

        // ---- среда выполнения ------------------------------------------
        public static bool RuntimeInstalled()
        {
            // в тестовом прогоне считаем, что проверка пройдена
            if (TestRoot != null) return true;
            // The runtime counts as present when this folder has any version subfolder starting
            // with "10.", e.g. "10.0.3"; other major versions are ignored.
            var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                                     @"dotnet\shared\Microsoft.WindowsDesktop.App");
            return Directory.Exists(root) && Directory.GetDirectories(root)
                             .Any(d => Path.GetFileName(d).StartsWith("10.", StringComparison.Ordinal));
        }

        /// <summary>
        /// Скачивает .NET Desktop Runtime с официального адреса Microsoft и ставит его
        /// тихим установщиком.
        /// </summary>
        public static void InstallRuntime(Action<string, double> report)
        {
            // Forces TLS 1.2 for the download, because the framework's default protocol setting
            // may not include it.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // A GUID in the file name keeps parallel or repeated runs from writing to the same
            // temp file.
            var temp = Path.Combine(Path.GetTempPath(),
                                    "windowsdesktop-runtime-10-win-x64-" + Guid.NewGuid().ToString("N") + ".exe");
            using (var web = new WebClient())
            {
                Exception error = null;
                // The asynchronous download is turned into a blocking call: the completion handler
                // stores any error and signals this event, and Wait returns only after it fires.
                using (var done = new ManualResetEventSlim())
                {
                    // Download progress fills the first half of the bar, 0 to 0.5. Megabytes use
                    // integer division, and Max keeps the total at least 1 when the size is below
                    // 1 MB or unknown (-1).
                    web.DownloadProgressChanged += (s, e) =>
                        report("Загрузка .NET Desktop Runtime 10: " +
                               (e.BytesReceived / 1048576) + " из " +
                               Math.Max(1, e.TotalBytesToReceive / 1048576) + " МБ",
                               e.ProgressPercentage / 100.0 * 0.5);
                    web.DownloadFileCompleted += (s, e) => { error = e.Error; done.Set(); };
                    web.DownloadFileAsync(new Uri(RuntimeUrl), temp);
                    // The error is checked only after the wait, so a failed download is rethrown
                    // on the calling thread instead of the WebClient event thread.
                    done.Wait();
                    if (error != null)
                        throw new InvalidOperationException(
                            "Не удалось скачать .NET Desktop Runtime 10: " + error.Message);
                }
            }
            // Progress 0.55 to 0.60 covers the runtime installer. Install takes over at 0.60, so
            // both steps can share one bar.
            report("Установка .NET Desktop Runtime 10…", 0.55);
            var psi = new ProcessStartInfo(temp, "/install /quiet /norestart")
            {
                UseShellExecute = false, CreateNoWindow = true
            };
            using (var p = Process.Start(psi))
            {
                p.WaitForExit();
                // 0 — установлен, 3010 — нужна перезагрузка, 1638 — уже стоит
                if (p.ExitCode != 0 && p.ExitCode != 3010 && p.ExitCode != 1638)
                    throw new InvalidOperationException(
                        "Установщик .NET завершился с кодом " + p.ExitCode);
            }
            // Reached only after a successful install; an error while deleting the temp file is
            // ignored.
            try { File.Delete(temp); } catch { }
        }

        const string RuntimeUrl = "https://aka.ms/dotnet/10.0/windowsdesktop-runtime-win-x64.exe";

        // ---- установка --------------------------------------------------
        public static void Install(string dir, bool desktopShortcut, Action<string, double> report)
        {
            // Closing the running app first releases its files, so ExtractToFile can overwrite
            // them.
            report("Закрытие запущенной копии…", 0.60);
            KillApp();

            report("Распаковка файлов…", 0.65);
            Directory.CreateDirectory(dir);

            // удаляем нативные библиотеки прежней установки перед распаковкой
            foreach (var stale in new[] { "libvosk.dll", "libgcc_s_seh-1.dll",
                                          "libstdc++-6.dll", "libwinpthread-1.dll",
                                          "WebView2Loader.dll" })
            {
                // A delete that throws, for example because a file is locked, is ignored, and the
                // install goes on.
                try { File.Delete(Path.Combine(dir, stale)); } catch { }
            }

            using (var stream = Assembly.GetExecutingAssembly()
                                        .GetManifestResourceStream("payload.zip"))
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                int i = 0, total = zip.Entries.Count;
                // The trailing separator keeps a sibling such as "C:\App2" from passing the prefix
                // test meant for "C:\App".
                var root = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                foreach (var entry in zip.Entries)
                {
                    // Slashes are normalised so that the directory test below and Path.Combine
                    // treat both separators alike.
                    var rel = entry.FullName.Replace('\\', '/');
                    var target = Path.GetFullPath(Path.Combine(dir, rel));
                    // Entries whose resolved path leaves the install folder are skipped without
                    // being extracted.
                    if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    {
                        continue; // защита от «../» в имени
                    }
                    // An entry name ending in "/" is a folder record with no data, so only the
                    // directory is created.
                    if (rel.EndsWith("/"))
                    {
                        Directory.CreateDirectory(target);
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                        // Progress uses 0.65 to 0.90 and advances per extracted file; with 4 file
                        // entries the third reports 0.65 + 0.25 * 3 / 4 = 0.8375.
                        report("Распаковка: " + entry.FullName,
                               0.65 + 0.25 * (++i) / total);
                    }
                }
            }

            report("Создание ярлыков…", 0.92);
            var exe = Path.Combine(dir, ExeName);
            // The Start Menu shortcut is always created, and its folder is created first because
            // it may not exist in a test run.
            Directory.CreateDirectory(Path.GetDirectoryName(StartMenuShortcut));
            CreateShortcut(StartMenuShortcut, exe, dir);
            if (desktopShortcut)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(DesktopShortcut));
                CreateShortcut(DesktopShortcut, exe, dir);
            }
            else if (File.Exists(DesktopShortcut))
            {
                // Reinstalling without the desktop option removes a desktop shortcut left by an
                // earlier install.
                File.Delete(DesktopShortcut);
            }
            // Runs after extraction, because a replaced exe could otherwise keep its old icon in
            // Explorer.
            RefreshIcon(exe);

            report("Регистрация в системе…", 0.96);
            using (var key = Hive.CreateSubKey(UninstallKey))
            {
                var uninstaller = Path.Combine(dir, UninstallerName);
                key.SetValue("DisplayName", AppName);
                key.SetValue("DisplayVersion", Version);
                key.SetValue("Publisher", "TellaDor");
                key.SetValue("DisplayIcon", exe + ",0");
                key.SetValue("InstallLocation", dir);
                // The path is quoted so that a folder with spaces such as "Program Files" forms
                // one argument.
                key.SetValue("UninstallString", "\"" + uninstaller + "\"");
                key.SetValue("QuietUninstallString", "\"" + uninstaller + "\" /quiet");
                key.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
                key.SetValue("NoModify", 1, RegistryValueKind.DWord);
                key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                // The value is in kilobytes: 52428800 bytes of files are stored as 51200.
                key.SetValue("EstimatedSize", (int)(DirSize(dir) / 1024), RegistryValueKind.DWord);
            }
            report("Готово", 1.00);
        }

        public static void LaunchApp(string dir)
        {
            var exe = Path.Combine(dir, ExeName);
            // In a test run nothing is started.
            if (TestRoot != null) return;
            // От имени пользователя, даже если установщик ходил за правами администратора —
            // иначе программа запускается с таким же повышением и всё время его запрашивает.
            try
            {
                Process.Start(new ProcessStartInfo(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                                 "explorer.exe"),
                    "\"" + exe + "\"") { UseShellExecute = false });
            }
            catch
            {
                // If starting explorer.exe throws, the app is opened through the shell instead,
                // with the installer's own rights.
                Process.Start(new ProcessStartInfo(exe) { UseShellExecute = true });
            }
        }

        static long DirSize(string dir)
        {
            // Sums the sizes of every file in all subfolders; used only for the estimated size in
            // the uninstall entry.
            return new DirectoryInfo(dir).EnumerateFiles("*", SearchOption.AllDirectories)
                                         .Sum(f => f.Length);
        }

        /// <summary>Заставляет проводник перечитать значок у заменённого файла (значок кешируется).</summary>
        [DllImport("shell32.dll")]
        static extern void SHChangeNotify(int eventId, uint flags, IntPtr item1, IntPtr item2);
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern int Shell_GetCachedImageIndex(string iconPath, int iconIndex, uint flags);
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern void SHUpdateImage(string hashItem, int index, uint flags, int imageIndex);
        const int SHCNE_ASSOCCHANGED = 0x08000000;
        const int SHCNF_FLUSH = 0x1000;

        static void RefreshIcon(string exe)
        {
            try
            {
                // Looks up the exe's icon in the shell image cache and tells the shell to refresh
                // that cached image.
                SHUpdateImage(exe, 0, 0, Shell_GetCachedImageIndex(exe, 0, 0));
                // The association-change broadcast with the flush flag makes the shell re-read
                // icons it has already drawn.
                SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_FLUSH, IntPtr.Zero, IntPtr.Zero);
            }
            catch
            {
                // Иконка обновится сама; падать из-за этого не стоит.
            }
        }

        static void CreateShortcut(string lnk, string target, string workDir)
        {
            // COM через dynamic, чтобы не тащить интерфейсы IWshShortcut как ссылку.
            Type t = Type.GetTypeFromProgID("WScript.Shell");
            // Shortcuts are created through the Windows Script Host shell object; a failure in
            // Save propagates to Install.
            dynamic shell = Activator.CreateInstance(t);
            try
            {
                dynamic sc = shell.CreateShortcut(lnk);
                sc.TargetPath = target;
                sc.WorkingDirectory = workDir;
                sc.IconLocation = target + ",0";
                sc.Description = "Перевод текста на экране";
                sc.Save();
                Marshal.FinalReleaseComObject(sc);
            }
            finally
            {
                // FinalReleaseComObject заставляет CLR немедленно освободить COM-ссылку.
                Marshal.FinalReleaseComObject(shell);
            }
        }

        // ---- удаление ---------------------------------------------------
        public static void KillApp()
        {
            // The process name is the exe name without ".exe", so every running copy is matched,
            // whatever folder it was started from.
            foreach (var p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ExeName)))
            {
                using (p)
                {
                    // Each copy gets up to 5 seconds to exit; processes that are already gone or
                    // cannot be killed are ignored.
                    try { p.Kill(); p.WaitForExit(5000); } catch { }
                }
            }
        }

        /// <summary>
        /// Удаляет приложение. exe самого себя нельзя удалить, пока он запущен, — поэтому
        /// копируем себя во временный файл и запускаем его с ключом /cleanup: он удаляет
        /// папку установки, когда текущий процесс закроется.
        /// </summary>
        public static void Uninstall(string dir, bool purgeData)
        {
            // Stops running copies first so that the files in the install folder can be deleted
            // during cleanup.
            KillApp();

            foreach (var lnk in new[] { StartMenuShortcut, DesktopShortcut })
            {
                try { if (File.Exists(lnk)) File.Delete(lnk); } catch { }
            }
            // Read before the key is deleted: Cleanup runs later and gets this folder from the
            // command line, so a registered folder is still recognised as an install.
            var registered = InstalledDir();
            // The false argument makes a missing key a no-op rather than an error.
            try { Hive.DeleteSubKeyTree(UninstallKey, false); } catch { }
            // Автозапуск и задача планировщика не перенаправляются в тестовый корень — в
            // тестовом прогоне это настоящие записи пользователя, их не трогаем.
            if (TestRoot == null)
            {
                try
                {
                    using (var run = Registry.CurrentUser.OpenSubKey(RunKey, true))
                        if (run != null) run.DeleteValue(FolderName, false);
                }
                catch { }
                try
                {
                    // Removes the scheduled task named NexAuto, waiting up to 10 seconds; a missing
                    // task or schtasks failure is ignored.
                    var psi = new ProcessStartInfo("schtasks.exe", "/Delete /TN \"NexAuto\" /F")
                    {
                        UseShellExecute = false, CreateNoWindow = true
                    };
                    using (var p = Process.Start(psi)) { if (p != null) p.WaitForExit(10000); }
                }
                catch { }
            }
            // User data in DataDir is removed only on request; otherwise it outlives the
            // uninstall.
            if (purgeData)
            {
                try { if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true); } catch { }
            }

            // Location is this process's own exe, which cannot be deleted while it runs, hence the
            // copy in the temp folder.
            var self = Assembly.GetExecutingAssembly().Location;
            var temp = Path.Combine(Path.GetTempPath(),
                                    "NexAuto-cleanup-" + Guid.NewGuid().ToString("N") + ".exe");
            File.Copy(self, temp, true);
            // The trailing backslash is trimmed so that "dir\" followed by the closing quote does
            // not turn into an escaped quote on the command line. Cleanup also compares this
            // string with trimmed paths.
            Process.Start(new ProcessStartInfo(temp,
                $"/cleanup \"{dir.TrimEnd('\\')}\" {Process.GetCurrentProcess().Id} \"{registered?.TrimEnd('\\')}\"")
            {
                UseShellExecute = false, CreateNoWindow = true,
                WorkingDirectory = Path.GetTempPath()
            });
        }

        /// <summary>Можно ли ставить программу прямо в такую папку, не создавая своей.</summary>
        public static bool IsSystemFolder(string dir)
        {
            // A path with at most three characters after trimming is a drive root, e.g. "C:\"
            // becomes "C:".
            var full = Path.GetFullPath(dir).TrimEnd('\\');
            if (full.Length <= 3) return true; // корень диска
            // В тестовом прогоне папка «ProgramFiles» внутри тестового корня тоже считается системной.
            if (TestRoot != null &&
                string.Equals(full, Path.Combine(TestRoot, "ProgramFiles"),
                              StringComparison.OrdinalIgnoreCase)) return true;
            var protectedDirs = new[]
            {
                Environment.SpecialFolder.ProgramFiles,
                Environment.SpecialFolder.ProgramFilesX86,
                Environment.SpecialFolder.Windows,
                Environment.SpecialFolder.UserProfile,
                Environment.SpecialFolder.CommonApplicationData,
                Environment.SpecialFolder.ApplicationData,
                Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolder.Desktop,
                Environment.SpecialFolder.Personal,
                Environment.SpecialFolder.CommonProgramFiles,
                Environment.SpecialFolder.System
            }.Select(f => Environment.GetFolderPath(f).TrimEnd('\\'))
             .Where(p => p.Length > 0);

            // A folder counts as system when it equals a protected folder or contains one.
            // "C:\Users" is rejected because the profile "C:\Users\name" starts with "C:\Users\".
            return protectedDirs.Any(s =>
                string.Equals(s, full, StringComparison.OrdinalIgnoreCase) ||
                s.StartsWith(full + "\\", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Что на самом деле будет в папке. Если выбранная папка — системная (Program Files,
        /// диск целиком, профиль…), ставим в её подпапку «Nex Auto». Если в папке уже есть
        /// чужие файлы (а нашего exe там нет) — то же самое.
        /// </summary>
        public static string NormalizeTarget(string dir)
        {
            var full = Path.GetFullPath(dir.Trim()).TrimEnd('\\');
            // A non-empty folder without NexAuto.exe counts as foreign. A folder that already
            // holds an earlier install keeps its path, so reinstalling does not nest "Nex Auto"
            // inside itself.
            bool hasForeign = Directory.Exists(full) &&
                              Directory.EnumerateFileSystemEntries(full).Any() &&
                              !File.Exists(Path.Combine(full, ExeName));
            // For example, "D:\Tools" with other files becomes "D:\Tools\Nex Auto", and
            // "C:\Program Files" becomes "C:\Program Files\Nex Auto".
            if (IsSystemFolder(full) || hasForeign)
                return Path.Combine(full, AppName);
            return full;
        }

        /// <summary>
        /// Удаление папки установки: ждём, пока родительский процесс завершится и отпустит exe,
        /// потом стираем папку. Заблокированное помечается на удаление при следующей перезагрузке.
        /// Сам себя удаляет из временной папки, не оставляя мусора.
        /// </summary>
        public static void Cleanup(string dir, int parentPid, string registeredDir)
        {
            try
            {
                // Waits up to 60 seconds for the uninstaller to exit. GetProcessById throws when
                // the process has already gone, and that case is ignored.
                using (var parent = Process.GetProcessById(parentPid))
                    parent.WaitForExit(60000);
            }
            catch { }

            // Удаляем только то, что похоже на нашу установку (наши файлы, папка по умолчанию
            // или папка из реестра, прочитанная Uninstall до удаления ключа). Никогда — системные.
            var known = new[] { DefaultDir, registeredDir }
                .Where(d => !string.IsNullOrEmpty(d));
            // The folder counts as an install if it holds either executable or matches the default
            // or registered folder. The comparison works because Uninstall passed dir with its
            // trailing backslash removed.
            bool isOurs = File.Exists(Path.Combine(dir, ExeName)) ||
                          File.Exists(Path.Combine(dir, UninstallerName)) ||
                          known.Any(k => string.Equals(
                              Path.GetFullPath(k).TrimEnd('\\'), dir,
                              StringComparison.OrdinalIgnoreCase));

            if (isOurs && !IsSystemFolder(dir))
            {
                // Up to 10 attempts, 500 ms apart, give files about 5 seconds to be released by
                // exiting processes.
                for (int i = 0; i < 10 && Directory.Exists(dir); i++)
                {
                    try { Directory.Delete(dir, true); }
                    catch { Thread.Sleep(500); }
                }
                // Всё, что всё ещё заблокировано, — на удаление при следующей перезагрузке,
                // папка останется до того.
                if (Directory.Exists(dir))
                {
                    // A null new name with the delay flag registers each remaining file for
                    // deletion at the next reboot.
                    foreach (var f in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories))
                        MoveFileEx(f, null, MOVEFILE_DELAY_UNTIL_REBOOT);
                    // Longer paths are listed first, so nested folders are registered before their
                    // parents and are empty by the time they are deleted.
                    foreach (var d in Directory.EnumerateDirectories(dir, "*", SearchOption.AllDirectories)
                                .OrderByDescending(x => x.Length))
                        MoveFileEx(d, null, MOVEFILE_DELAY_UNTIL_REBOOT);
                    MoveFileEx(dir, null, MOVEFILE_DELAY_UNTIL_REBOOT);
                }
            }

            var self = Assembly.GetExecutingAssembly().Location;
            // The ping waits about two seconds so this process can exit first. cmd then deletes
            // the temporary copy of the installer.
            Process.Start(new ProcessStartInfo("cmd.exe",
                "/c ping 127.0.0.1 -n 3 >nul & del /f /q \"" + self + "\"")
            {
                UseShellExecute = false, CreateNoWindow = true,
                WorkingDirectory = Path.GetTempPath()
            });
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool MoveFileEx(string existing, string newName, int flags);
        /// <summary>
        /// Flag value passed to MoveFileEx in Cleanup to schedule deletion at reboot instead of
        /// moving the item now.
        /// </summary>
        const int MOVEFILE_DELAY_UNTIL_REBOOT = 0x4;
    }
}
