using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace NexAuto.Setup
{
    /// <summary>
    /// Точка входа: установка (окно), удаление (/uninstall, а также Uninstall.exe без payload.zip)
    /// и /cleanup — проход временной копии, которую запускает Installer.Uninstall.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // /cleanup <dir> <pid> <registered dir> — the form in which Installer.Uninstall starts
            // the temporary copy; the registered folder is empty when there was no uninstall entry.
            if (args.Length >= 3 && args[0] == "/cleanup")
            {
                Installer.Cleanup(args[1], int.Parse(args[2]), args.Length > 3 ? args[3] : null);
                return;
            }
            bool quiet = args.Contains("/quiet");
            if (args.Contains("/uninstall") || !Installer.HasPayload)
            {
                var dir = Installer.InstalledDir() ??
                          Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                bool purgeData = false;
                if (!quiet)
                {
                    if (Ask("Удалить " + Installer.AppName + " с компьютера?") != DialogResult.Yes) return;
                    purgeData = Ask("Удалить также настройки и данные пользователя?") == DialogResult.Yes;
                }
                Installer.Uninstall(dir, purgeData);
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new SetupForm());
        }

        static DialogResult Ask(string question)
        {
            return MessageBox.Show(question, Installer.AppName, MessageBoxButtons.YesNo,
                                   MessageBoxIcon.Question);
        }
    }
}
