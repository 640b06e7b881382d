using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using static Prinotix.Manager.XmlUpdate;

namespace Prinotix.Manager
{
    /// <summary>
    /// The update helper's window (its Program runs it). It runs <see cref="UpdateCheck"/> for the
    /// product it was started for, shows the version the server offers with its release notes, and
    /// lets the user download it or skip it. An automatic check (no manual check asked for) shows
    /// nothing when there is no newer version, when the server gives no answer, or when the offered
    /// version is one the caller skips.
    /// </summary>
    public class UpdateInfoForm : Form
    {
        private UpdateCheck.UpdateInfo _updateInfo;
        private UpdateVersion _version;

        private readonly Label labelVersion = new Label { Dock = DockStyle.Top, Height = 48, Padding = new Padding(0, 0, 0, 8) };
        private readonly TextBox textBoxWhatNew = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, TabStop = false, ScrollBars = ScrollBars.Vertical };
        private readonly ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Bottom, Height = 16 };
        private readonly Button buttonDownload = new Button { Text = "Download", Width = 100, Visible = false };
        private readonly Button buttonSkip = new Button { Text = "Skip", Width = 100 };

        /// <summary>
        /// The parent handle is the caller's window; a foreign window can't own this one, so it
        /// opens centred on the screen.
        /// </summary>
        public UpdateInfoForm(IntPtr parentHandle, UpdateCheck.UpdateInfo updateInfo)
        {
            _updateInfo = updateInfo;

            Text = Product.GetName((Product.Plugin)(int)updateInfo.ProductId) + " - Update";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(460, 300);
            Padding = new Padding(12);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(0, 6, 0, 0) };
            buttons.Controls.Add(buttonSkip);
            buttons.Controls.Add(buttonDownload);
            Controls.Add(textBoxWhatNew);
            Controls.Add(labelVersion);
            Controls.Add(progressBar);
            Controls.Add(buttons);

            buttonDownload.Click += (sender, e) => Download();
            buttonSkip.Click += (sender, e) => Close();
            AcceptButton = buttonDownload;
            CancelButton = buttonSkip;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            _version = new UpdateCheck(ref _updateInfo).GetUpdateVersion();
            var currentVersion = UpdateVersion.GetVersion(_updateInfo.CurrentVersion);

            if (_version == null || _version.VersionInteger == 0)
            {
                ShowResult("The update server gave no version information.");
                return;
            }

            _version.SkipVersion = _updateInfo.SkipVersions.Any(item => UpdateVersion.GetVersion(item) == _version.VersionInteger);
            if (_version.VersionInteger <= currentVersion)
            {
                ShowResult($"You have the newest version: {_updateInfo.CurrentVersion}.");
                return;
            }

            if (_version.SkipVersion && _updateInfo.ManualCheck == false)
            {
                BeginInvoke((Action)Close);
                return;
            }

            labelVersion.Text = $"{_version.productName} {_version.VersionString} is available. Installed version: {_updateInfo.CurrentVersion}.";
            textBoxWhatNew.Lines = _version.GetWhatNewInfo(_updateInfo.MaxVersion)
                .Select(item => $"{item.Version}: {item.Description?.Trim()}")
                .ToArray();
            buttonDownload.Visible = true;

            if (_updateInfo.AutoUpdate)
            {
                Download();
            }
        }

        /// <summary>
        /// Only a manual check shows that there is nothing to offer; an automatic one just ends.
        /// </summary>
        private void ShowResult(string message)
        {
            if (_updateInfo.ManualCheck == false)
            {
                BeginInvoke((Action)Close);
                return;
            }

            labelVersion.Text = message;
            buttonSkip.Text = "Close";
        }

        /// <summary>
        /// Downloads the offered setup into the output file the caller named, or into the temp
        /// folder, from where it is opened; the window closes when the file is written.
        /// </summary>
        private void Download()
        {
            buttonDownload.Enabled = false;
            var uri = new Uri(_version.url);
            var target = string.IsNullOrWhiteSpace(_updateInfo.OutputFile)
                ? Path.Combine(Path.GetTempPath(), Path.GetFileName(uri.LocalPath))
                : _updateInfo.OutputFile;

            var client = new WebClient();
            client.DownloadProgressChanged += (sender, e) => BeginInvoke((Action)(() => progressBar.Value = e.ProgressPercentage));
            client.DownloadFileCompleted += (sender, e) => BeginInvoke((Action)(() =>
            {
                client.Dispose();
                if (e.Error != null)
                {
                    labelVersion.Text = "The download failed: " + (e.Error.InnerException ?? e.Error).Message;
                    buttonDownload.Enabled = true;
                    return;
                }

                if (string.IsNullOrWhiteSpace(_updateInfo.OutputFile))
                {
                    Helpers.OpenFile(target);
                }
                Close();
            }));
            // Started from a worker thread, the client raises its events there, and they are handed
            // to this window's thread above.
            Task.Run(() => client.DownloadFileAsync(uri, target));
        }
    }
}
