/*
 * Drives the setup window: the constructor lays out the folder box, shortcut checkbox, progress
 * bar and status label, and the install button calls Start. Start normalizes the chosen folder,
 * asks before replacing a newer installed version, then runs the runtime check, Install and
 * LaunchApp on a background thread. Report and the completion and failure handlers reach the
 * controls only through BeginInvoke, because the worker thread may not touch them. SetBusy locks
 * the inputs for the whole run, and only Fail unlocks them again.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace NexAuto.Setup
{
    /// <summary>
    /// Окно установки: папка, ярлык на рабочем столе, ход установки. Сама работа идёт в Installer.
    /// </summary>
    class SetupForm : Form
    {
        readonly TextBox dirBox = new TextBox { Location = new Point(12, 58), Width = 372 };
        readonly Button browse = new Button { Text = "Обзор…", Location = new Point(392, 56), Width = 96 };
        readonly CheckBox desktop = new CheckBox
        {
            Text = "Ярлык на рабочем столе", Location = new Point(12, 90), AutoSize = true,
            Checked = Installer.HasDesktopShortcut
        };
        /// <summary>
        /// Maximum is 1000 so that a progress fraction maps to a fine-grained value, for example
        /// 0.6 becomes 600 in Report.
        /// </summary>
        readonly ProgressBar bar = new ProgressBar { Location = new Point(12, 124), Width = 476, Maximum = 1000 };
        readonly Label status = new Label { Location = new Point(12, 154), Width = 476 };
        readonly Button install = new Button { Text = "Установить", Location = new Point(388, 182), Width = 100 };

        public SetupForm()
        {
            Text = "Установка " + Installer.AppName + " " + Installer.Version;
            ClientSize = new Size(500, 218);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            var installed = Installer.InstalledVersion();
            if (installed != null)
                Controls.Add(new Label { Text = "Уже установлена версия " + installed, Location = new Point(12, 12), AutoSize = true });
            Controls.Add(new Label { Text = "Папка установки:", Location = new Point(12, 36), AutoSize = true });
            // An existing install folder is offered first, so a reinstall lands in the same place
            // by default.
            dirBox.Text = Installer.InstalledDir() ?? Installer.DefaultDir;
            Controls.AddRange(new Control[] { dirBox, browse, desktop, bar, status, install });
            AcceptButton = install;

            browse.Click += (s, e) =>
            {
                using (var dialog = new FolderBrowserDialog { SelectedPath = dirBox.Text })
                    if (dialog.ShowDialog(this) == DialogResult.OK) dirBox.Text = dialog.SelectedPath;
            };
            install.Click += (s, e) => Start();
        }

        void Start()
        {
            string dir;
            try
            {
                // NormalizeTarget can throw on a folder it rejects; the message is shown through
                // Fail and nothing starts.
                dir = Installer.NormalizeTarget(dirBox.Text);
            }
            catch (Exception ex)
            {
                Fail(ex);
                return;
            }
            // Writes the normalized path back, for example with the app folder name appended, so
            // the box shows where files will actually go.
            dirBox.Text = dir;
            var installed = Installer.InstalledVersion();
            // The prompt appears only when CompareVersions ranks this setup's version below the
            // installed one; declining leaves the form idle and editable.
            if (Installer.CompareVersions(Installer.Version, installed) < 0 &&
                MessageBox.Show(this, "Уже установлена более новая версия " + installed +
                                      ". Заменить её версией " + Installer.Version + "?",
                                Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                return;

            // Locks the inputs before the thread starts, so a second click cannot start a second
            // install while one is running.
            SetBusy(true);
            // The checkbox is read here on the window thread; the worker only uses the copied
            // value.
            bool desktopShortcut = desktop.Checked;
            // Не в потоке окна: InstallRuntime ждёт событие WebClient, а оно приходит через
            // контекст синхронизации вызвавшего потока — в потоке окна ожидание не кончилось бы.
            new Thread(() =>
            {
                try
                {
                    if (!Installer.RuntimeInstalled()) Installer.InstallRuntime(Report);
                    Installer.Install(dir, desktopShortcut, Report);
                    Installer.LaunchApp(dir);
                    // Close has to run on the window thread, so it is queued with BeginInvoke
                    // rather than called from the worker.
                    BeginInvoke((Action)Close);
                }
                catch (Exception ex)
                {
                    // Any failure in the runtime, install or launch steps ends up here, and later
                    // steps are skipped.
                    BeginInvoke((Action)(() => Fail(ex)));
                }
            }) { IsBackground = true }.Start();
        }

        void Report(string text, double fraction)
        {
            BeginInvoke((Action)(() =>
            {
                status.Text = text;
                // Expects fraction in the range 0 to 1, scaled to the bar's 0 to 1000.
                bar.Value = (int)(fraction * bar.Maximum);
            }));
        }

        void Fail(Exception ex)
        {
            MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            SetBusy(false);
        }

        void SetBusy(bool busy)
        {
            dirBox.Enabled = browse.Enabled = desktop.Enabled = install.Enabled = !busy;
        }
    }
}
