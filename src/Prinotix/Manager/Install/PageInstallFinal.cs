/*
 * Final wizard step: it collects the AI engine, translation-language and demo-asset options, runs
 * the installation when Setup is pressed, and drives the related downloads. The constructor loads
 * saved choices into the check boxes, ShowPage checks the AI path each time the page is shown, and
 * InitializePage wires the downloaders and handlers once. Setup starts the AI model download
 * (translation languages then follow one at a time with a pause between them), starts demo assets,
 * and runs the installation synchronously. CompleteInstall runs once, when _installationDone is
 * set and AnyPendingDownloads is false, whichever comes last. It then writes the startup setting,
 * sets tray autostart, and reports the result as exit codes (silent or beta) or dialogs.
 */
using Prinotix.Manager.Install.Helpers;
using Prinotix.Manager.Install.Localization;
using Prinotix.IO;
using Prinotix.Settings;
using static Prinotix.Shared.AssetAI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Manager.Install
{
    using Prinotix.Manager.Install.Localization;
    public partial class PageInstallFinal : UserControl, WizardPage
    {
        /// <summary>
        /// Builds the designer controls, then copies AI settings into the check boxes and hooks
        /// handlers that write every change back to FormWizard.Settings, so the settings object
        /// always holds the page's current choices.
        /// </summary>
        public PageInstallFinal()
        {
            InitializeComponent();
            DarkScrollBar.Apply(flowLayoutPanelLanguages, true);

            // Everything below runs only when DesignMode reports false.
            if (DesignMode) return;

            // A Transparent back colour shows the parent's background, so making the picture box
            // the parent lets the image show behind the caption instead of the panel colour.
            linkLabelImage.Parent = pictureBox1;
            linkLabelImage.BackColor = System.Drawing.Color.Transparent;

            toolTipAdvanced1.SetToolTip(checkBoxInstallDemoAssets, Strings.Final_InstallDemoTip);
            toolTipAdvanced1.SetToolTip(buttonDemoSetPath, Strings.Final_DemoPathTip);

            // Set before the CheckedChanged handler below is attached, so loading the saved value
            // never triggers the uninstall prompt.
            checkBoxInstallAIClassifier.Checked = FormWizard.Settings.AIEnable;
            // Reads the Startup key from Settings.ini in the config folder, defaulting to true
            // when it is absent; the value goes into both the check box and Settings.AIStartup, so
            // the setting is right even if the user never touches the box.
            var start = IniSettings.GetIniSettingType<bool>(Path.Combine(Constants.ConfigPath, "Settings.ini"), "Settings", "Startup", true);
            checkBoxAIClassifierStartup.Checked = FormWizard.Settings.AIStartup = start;
            checkBoxAIClassifierStartup.CheckedChanged += (s, e) => FormWizard.Settings.AIStartup = checkBoxAIClassifierStartup.Checked;
            textBoxInstallPath.Text = FormWizard.Settings.AIPath;
            textBoxInstallPath.TextChanged += TextBoxInstallPath_TextChanged;

            // Mirrors the box into AIEnable and enables or disables the path and language controls
            // together.
            checkBoxInstallAIClassifier.CheckedChanged += (s, e) =>
            {
                FormWizard.Settings.AIEnable = checkBoxInstallAIClassifier.Checked;
                textBoxInstallPath.Enabled = buttonInstallPath.Enabled = checkBoxInstallAIClassifier.Checked;
                labelTranslateLanguages.Enabled = panelTranslateLanguages.Enabled = checkBoxInstallAIClassifier.Checked;

                // Unchecking while the AI folder exists asks for confirmation; any answer but Yes
                // sets Checked back to true, which re-enters this handler, restores AIEnable and
                // the enabled state, and skips the prompt because AIEnable is now true.
                if (FormWizard.Settings.AIEnable == false && Directory.Exists(FormWizard.Settings.AIPath))
                {
                    var message = Strings.Final_UninstallAIConfirm;
                    if (MessageBox.Show(this, message, Strings.Final_UninstallAICaption, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
                        checkBoxInstallAIClassifier.Checked = true;
                }
            };

            // Runs after the handler is attached, and syncs the enabled state itself because the
            // handler has not fired yet.
            InitTranslateLanguageCheckboxes();
        }

        /// <summary>
        /// Creates one check box per installable translation model and records it under its
        /// ShortCode; the "multi" entry gets a localized caption, all others show their native
        /// name.
        /// </summary>
        private void InitTranslateLanguageCheckboxes()
        {
            foreach (var language in TranslateModels.Installable)
            {
                bool isMulti = language.ShortCode == "multi";
                var checkbox = new Prinotix.Forms.CheckBox
                {
                    AutoSize = true,
                    Text = isMulti ? Strings.Final_TranslateLangMulti : language.NativeName,
                    Margin = new Padding(0, 2, 0, 2),
                    UseVisualStyleBackColor = true
                };
                // The case-insensitive dictionary is the only route from a language code to its
                // check box, used by the default selection, ApplyLocalization and
                // StartTranslateLanguageDownloads.
                _languageCheckboxes[language.ShortCode] = checkbox;
                flowLayoutPanelLanguages.Controls.Add(checkbox);
            }

            labelTranslateLanguages.Enabled = panelTranslateLanguages.Enabled = checkBoxInstallAIClassifier.Checked;
            ApplyDefaultTranslateLanguageSelection();
        }

        /// <summary>
        /// Picks the initial ticks in priority order: an explicit SearchLanguages list, then
        /// languages already on disk, then the language matching the current UI culture, otherwise
        /// nothing.
        /// </summary>
        private void ApplyDefaultTranslateLanguageSelection()
        {
            if (FormWizard.Settings.SearchLanguages != null)
            {
                var selected = FormWizard.Settings.SearchLanguages;
                // Matching ignores case, so a list holding "DE" ticks the box stored under "de"; a
                // non-null empty list clears every box and stops here without probing the disk.
                foreach (var pair in _languageCheckboxes)
                    pair.Value.Checked = selected.Contains(pair.Key, StringComparer.OrdinalIgnoreCase);
                return;
            }

            // A relative AI path leaves all boxes unticked and skips both the disk probe and the
            // culture fallback.
            if (!Helpers.PathValidator.IsFullyQualified(FormWizard.Settings.AIPath))
                return;

            // A language counts as installed when encoder_model.onnx exists in its folder, e.g.
            // AIPath "D:\E" with a Folder value "de" probes
            // "D:\E\config\translate\de\encoder_model.onnx".
            string translateRoot = Path.Combine(FormWizard.Settings.AIPath, @"config\translate");
            var installed = new List<string>();
            foreach (var language in TranslateModels.Installable)
            {
                if (File.Exists(Path.Combine(translateRoot, language.Folder, "encoder_model.onnx")))
                    installed.Add(language.ShortCode);
            }

            // If any model is found, exactly those languages are ticked and the culture fallback
            // is skipped.
            if (installed.Count > 0)
            {
                foreach (var code in installed)
                {
                    if (_languageCheckboxes.TryGetValue(code, out var checkbox))
                        checkbox.Checked = true;
                }
                return;
            }


            // Current may be null; string.Equals then never matches a non-null Culture and entries
            // with a null Culture are skipped, so nothing is ticked. Array.Find takes the first
            // match.
            var currentCulture = Localization.LocalizationManager.Current?.Name;
            var defaultLanguage = Array.Find(TranslateModels.Installable,
                l => l.Culture != null && string.Equals(l.Culture, currentCulture, StringComparison.OrdinalIgnoreCase));

            if (defaultLanguage != null && _languageCheckboxes.TryGetValue(defaultLanguage.ShortCode, out var defaultCheckbox))
                defaultCheckbox.Checked = true;
        }

        /// <summary>
        /// Keeps the tooltip equal to the full path so a path longer than the box can still be
        /// read.
        /// </summary>
        void TextBoxInstallPath_TextChanged(object sender, EventArgs e)
        {
            toolTipAdvanced1.SetToolTip(textBoxInstallPath, textBoxInstallPath.Text);
        }

        /// <summary>
        /// Lets the user pick the AI engine folder; the choice is kept only if ValidatePath accepts
        /// it.
        /// </summary>
        void ButtonInstallPath_Click(object sender, EventArgs e)
        {
            var fd = new FolderBrowserDialogEx
            {
                SelectedPath = textBoxInstallPath.Text,
                ShowNewFolderButton = true,
                ShowCheckBox = false,
                ShowEditbox = true,
                Title = Strings.Final_SetAIPathTitle,
            };

            if (fd.ShowDialog(this) == DialogResult.OK)
            {
                // Appending a separator makes the chosen folder end with one before validation,
                // e.g. "D:\Tools" becomes "D:\Tools\".
                var path = Path.GetFullPath(fd.SelectedPath + "\\");
                // ValidatePath shows its own warning on failure and on success replaces path with
                // the normalized engine folder.
                if (!ValidatePath(ref path)) return;

                textBoxInstallPath.Text = FormWizard.Settings.AIPath = path;
                // The downloader keeps the folder it was created with, so it is created again for the new path.
                if (FormWizard.Settings.AIEnable) AIModelDownloaderInit();
            }
        }

        /// <summary>
        /// Checks in order: fully qualified, not on a network, writable. The first failure shows a
        /// warning and returns false with folder unchanged; only success rewrites folder through
        /// NormalizeRootDirectory.
        /// </summary>
        bool ValidatePath(ref string folder)
        {
            // A UNC prefix or a Network drive type counts as network; any exception from
            // GetPathRoot or DriveInfo is treated as local, leaving the access probe to decide.
            bool IsNetworkPath(string path)
            {
                if (path.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase)) return true;

                try
                {
                    var root = Path.GetPathRoot(path);
                    var drive = new DriveInfo(root);
                    return drive.DriveType == DriveType.Network;
                }
                catch
                {
                    return false;
                }
            }
            // The target folder may not exist yet, so this walks up to the nearest existing
            // ancestor and tests writing there, e.g. "D:\Tools\New\Sub\" with only "D:\Tools"
            // present probes "D:\Tools\".
            bool IsAccessible(string path)
            {
                try
                {
                    string check = path;
                    while (!Directory.Exists(check))
                    {
                        check = Path.GetDirectoryName(check.TrimEnd('\\'));
                        // When even the drive root is missing, GetDirectoryName returns null or
                        // empty and the path is reported as not accessible.
                        if (string.IsNullOrEmpty(check)) return false;
                    }
                    path = check + "\\";

                    // Creating and deleting a uniquely named temporary file proves write
                    // permission; every exception in the probe maps to false.
                    string test = Path.Combine(path, "tmp_" + Guid.NewGuid().ToString() + ".txt");
                    using (var sw = new StreamWriter(test)) { }
                    File.Delete(test);

                    return true;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
                catch (DirectoryNotFoundException)
                {
                    return false;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            string NormalizeRootDirectory(string directory)
            {
                var suffix = @"Prinotix\AI-Engines";
                // Both separator kinds are trimmed and the suffix test ignores case, so a
                // lower-case spelling of the engine folder is kept as it is.
                var trimmed = directory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                if (trimmed.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                    return trimmed;

                if (trimmed.EndsWith("Prinotix", StringComparison.OrdinalIgnoreCase))
                    return Path.Combine(trimmed, "AI-Engines");

                return Path.Combine(trimmed, @"Prinotix\AI-Engines\");
            }

            // Paths that PathValidator does not treat as fully qualified are rejected before any
            // drive or file access.
            if (!Helpers.PathValidator.IsFullyQualified(folder))
            {
                var msg = Strings.Final_AccessDenied;
                UserPrompt.Show(this, msg, Strings.Final_InvalidPathCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning, DialogResult.OK, Logger.MessageType.Error);
                return false;
            }

            // Network locations are refused even if reachable.
            if (IsNetworkPath(folder))
            {
                var msg = Strings.Final_InvalidPathNetwork;
                UserPrompt.Show(this, msg, Strings.Final_InvalidPathCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning, DialogResult.OK, Logger.MessageType.Error);
                return false;
            }

            // Fails when no existing ancestor is writable or the drive does not exist.
            if (!IsAccessible(folder))
            {
                var msg = Strings.Final_AccessDenied;
                UserPrompt.Show(this, msg, Strings.Final_AccessDeniedCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning, DialogResult.OK, Logger.MessageType.Error);
                return false;
            }

            // NormalizeRootDirectory always appends Prinotix\AI-Engines. Examples: "D:\Tools\"
            // becomes "D:\Tools\Prinotix\AI-Engines\", "D:\Prinotix" becomes
            // "D:\Prinotix\AI-Engines", and "D:\Prinotix\AI-Engines\" is kept without its trailing
            // slash.
            folder = NormalizeRootDirectory(folder);
            return true;
        }

        /// <summary>
        /// Enables the demo path controls with the box; unchecking while the demo folder exists
        /// asks first, and any answer but Yes re-checks it, which re-runs this handler without a
        /// prompt. A null demoManager makes Directory.Exists false, so no prompt appears.
        /// </summary>
        void CheckBoxInstallDemoAssets_CheckedChanged(object sender, EventArgs e)
        {
            buttonDemoSetPath.Enabled = checkBoxInstallDemoAssets.Checked;
            textBoxExInstallDemoAssets.Enabled = checkBoxInstallDemoAssets.Checked;
            if (checkBoxInstallDemoAssets.Checked == false && Directory.Exists(demoManager?.DemoPath))
            {
                var message = Strings.Final_UninstallDemoConfirm;
                if (MessageBox.Show(this, message, Strings.Final_UninstallDemoCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
                    checkBoxInstallDemoAssets.Checked = true;
            }
        }

        /// <summary>
        /// Lets the user choose the demo folder; only the text box changes here, and the path
        /// reaches demoManager when Setup calls ProcessDemoAssets.
        /// </summary>
        void OnButtonDemoSetPathOnClick(object s, EventArgs e)
        {
            var fd = new FolderBrowserDialogEx();
            // Captured before the dialog, so the change-path question depends on whether the
            // current demo folder existed when the button was pressed.
            var isExists = Directory.Exists(demoManager?.DemoPath);

            fd.SelectedPath = textBoxExInstallDemoAssets.Text;
            fd.ShowNewFolderButton = true;
            fd.ShowCheckBox = false;
            fd.ShowEditbox = true;
            fd.Title = Strings.Final_SelectFolderTitle;

            if (fd.ShowDialog(this) == DialogResult.OK)
            {
                var newPath = fd.SelectedPath;
                // DemoAssetsManager decides the final folder layout; an empty result means the
                // choice is rejected with an error.
                newPath = DemoAssetsManager.NormalizeRootDirectory(newPath);

                if (string.IsNullOrEmpty(newPath))
                {
                    MessageBox.Show(this, Strings.Final_InvalidDemoPath, Strings.Common_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                if (isExists)
                {
                    // Moving away from an existing demo folder needs confirmation; No keeps the
                    // old text, and choosing the same folder again asks nothing.
                    var isNewPathEquals = AssetPath.IsPathEquals(demoManager.DemoPath, newPath);
                    if (isNewPathEquals == false)
                    {
                        var message = Strings.Final_ChangePathConfirm;
                        if (MessageBox.Show(this, message, Strings.Final_ChangePathCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                            return;
                    }
                }

                textBoxExInstallDemoAssets.Text = newPath;
            }
        }

        /// <summary>
        /// Validates the stored AI path on every page show. Because the normalized value is written
        /// back, it becomes stable: "D:\Tools\" first becomes the engine folder with a trailing
        /// separator, and a second pass keeps it minus that separator.
        /// </summary>
        bool ValidatePaths()
        {
            var aiPath = FormWizard.Settings.AIPath;
            if (ValidatePath(ref aiPath) == false)
            {
                // In interactive mode the page stays usable so the path can be changed, and the
                // path is checked again the next time the page is shown.
                if (!FormWizard.Settings.SilentMode) return false;
                // In silent mode the wizard is aborted with code 3 when no AiPath option was
                // given, otherwise 1, together with a message naming the rejected path.
                var wizard = FindForm() as FormWizard;
                if (wizard != null)
                    wizard.AbortSilent(string.IsNullOrWhiteSpace(FormWizard.Options.AiPath) ? 3 : 1, "AI engine path is not usable: " + aiPath);
                return false;
            }

            // Both the setting and the text box receive the normalized path, so later steps and
            // the user see the same folder.
            FormWizard.Settings.AIPath = aiPath;
            textBoxInstallPath.Text = FormWizard.Settings.AIPath;
            return true;
        }

        /// <summary>
        /// Creates the demo asset manager and wires its events to the shared footer progress panel;
        /// MaxVersions must be non-empty here, as Last() throws on an empty array.
        /// </summary>
        private void DemoAssetsLoadSettings()
        {
            var gMax_ID = 0;
            DownloadDemo.DownloadData downloadData = new DownloadDemo.DownloadData(
                gMax_ID,
                (int)FormWizard.Settings.Plugin,
                FormWizard.Settings.MaxVersions.Last(), "", "", "", 0);

            demoManager = new DemoAssetsManager(downloadData, this);
            demoManager.UrlsFetched += (sender, args) =>
            {
                progressBar1.Value = 0;
                ShowDownloadPanel(true);
                labelDownloadInfo.Text = Strings.Final_DownloadDemoModels;
            };

            demoManager.DownloadProgressChanged += (sender, args) =>
            {
                if (IsDisposed || !panelDownloadProgress.Visible) return;
                // Values above Maximum are dropped instead of being assigned to the bar.
                if (args.ProgressPercentage <= progressBar1.Maximum)
                    progressBar1.Value = args.ProgressPercentage;
            };
            demoManager.DownloadFileCompleted += (sender, args) =>
            {
                // The last download to finish completes the install if Setup has already run;
                // CompleteInstall may close the form, which is why ShowDownloadPanel checks
                // IsDisposed.
                if (_installationDone && !AnyPendingDownloads) CompleteInstall();
                if (!AnyPendingDownloads) ShowDownloadPanel(false);
            };

            // Set before InitializePage attaches the CheckedChanged handler, so the manager's
            // initial value never triggers the uninstall prompt.
            checkBoxInstallDemoAssets.Checked = demoManager.InstallDemo;
            textBoxExInstallDemoAssets.Text = demoManager.DemoPath;
            buttonDemoSetPath.Enabled = textBoxExInstallDemoAssets.Enabled = checkBoxInstallDemoAssets.Checked;
        }

        /// <summary>
        /// Creates a downloader for the current AI path; when the model is already installed the
        /// field is left null, so AnyPendingDownloads ignores it and Setup goes straight to
        /// translation downloads.
        /// </summary>
        private void AIModelDownloaderInit()
        {
            aiModelDownloader = new AIModelDownloader(FormWizard.Settings.AIPath, this);

            if (aiModelDownloader.IsModelInstalled)
            {
                aiModelDownloader = null;
                return;
            }

            aiModelDownloader.DownloadStarted += (sender, args) =>
            {
                progressBar1.Value = 0;
                ShowDownloadPanel(true);
                // The label wording is chosen once when the download starts, depending on whether
                // the text encoder part is being fetched.
                var progressStringKey = aiModelDownloader.IsDownloadingTextEncoder
                    ? Strings.Final_DownloadAITextProgress
                    : Strings.Final_DownloadAIProgress;
                labelDownloadInfo.Text = progressStringKey;
            };

            aiModelDownloader.DownloadProgressChanged += (sender, args) =>
            {
                if (IsDisposed || !panelDownloadProgress.Visible) return;
                if (args.ProgressPercentage <= progressBar1.Maximum)
                    progressBar1.Value = args.ProgressPercentage;
            };

            aiModelDownloader.RetryScheduled += OnDownloadRetryScheduled;

            aiModelDownloader.DownloadCompleted += (sender, args) =>
            {
                // Only cancellation stops the chain; a download that ended with an error still
                // starts the translation languages.
                if (!args.Cancelled) StartTranslateLanguageDownloads();

                if (_installationDone && !AnyPendingDownloads) CompleteInstall();
                if (!AnyPendingDownloads) ShowDownloadPanel(false);
            };
        }

        /// <summary>
        /// Shared by the model and translation downloaders: shows the footer, resets the bar and
        /// shows the retry delay in seconds.
        /// </summary>
        private void OnDownloadRetryScheduled(object sender, DownloadRetryEventArgs args)
        {
            if (IsDisposed) return;

            ShowDownloadPanel(true);
            progressBar1.Value = 0;
            labelDownloadInfo.Text = string.Format(Strings.Final_DownloadRetrying, args.DelaySeconds);
        }

        /// <summary>
        /// Collects ticked codes in dictionary order, deletes installed models that are no longer
        /// ticked, then resets the queue state and starts the first download.
        /// </summary>
        private void StartTranslateLanguageDownloads()
        {
            var selected = new List<string>();
            foreach (var pair in _languageCheckboxes)
            {
                if (pair.Value.Checked)
                    selected.Add(pair.Key);
            }

            DeleteUncheckedTranslateLanguages(selected);

            _translateDownloadQueue = new Queue<string>(selected);
            _translateDownloadTotal = selected.Count;
            _translateDownloadIndex = 0;
            // Stays true until the queue drains, so AnyPendingDownloads holds through the pauses
            // between downloads when no downloader has work; with nothing ticked it is false and
            // DownloadNextTranslateLanguage completes right away.
            _translateQueuePending = selected.Count > 0;
            // Cleared so the final report lists only failures from this run.
            _failedTranslateDownloads.Clear();
            DownloadNextTranslateLanguage();
        }

        /// <summary>
        /// Spaces translation downloads TranslateDownloadPacingMs apart; when the queue is already
        /// empty it calls the finishing branch at once without waiting.
        /// </summary>
        private void ScheduleNextTranslateLanguage()
        {
            if (_translateDownloadQueue == null || _translateDownloadQueue.Count == 0)
            {
                DownloadNextTranslateLanguage();
                return;
            }

            // The Windows Forms timer ticks on the UI thread, so the tick handler may touch
            // controls; it stops and disposes itself on the first tick, making it one-shot.
            var timer = new Timer { Interval = TranslateDownloadPacingMs };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                timer.Dispose();

                // Cancelling during the pause clears the queue, so no next download starts and
                // the finishing step runs instead.
                if (IsDisposed) return;
                DownloadNextTranslateLanguage();
            };
            timer.Start();
        }

        /// <summary>
        /// Removes the folders of installable languages that are not in checkedCodes; a
        /// non-absolute AI path skips all deletion, and a folder that cannot be deleted is logged
        /// while the rest continue.
        /// </summary>
        private void DeleteUncheckedTranslateLanguages(List<string> checkedCodes)
        {
            if (!PathValidator.IsFullyQualified(FormWizard.Settings.AIPath))
            {
                Logger.Write("Skipped removing translation models, AI path is not absolute: " + FormWizard.Settings.AIPath,
                    Logger.MessageType.Error);
                return;
            }

            string translateRoot = Path.Combine(FormWizard.Settings.AIPath, @"config\translate");

            foreach (var language in TranslateModels.Installable)
            {
                if (checkedCodes.Contains(language.ShortCode))
                    continue;

                string folder = Path.Combine(translateRoot, language.Folder);
                if (!Directory.Exists(folder))
                    continue;

                try
                {
                    Directory.Delete(folder, true);
                    Logger.Write("Translation model removed (not in the requested set): " + language.ShortCode,
                        Logger.MessageType.Info);
                }
                catch (Exception ex)
                {
                    Logger.Write("Unable to delete language '" + language.ShortCode + "': " + ex.Message,
                        Logger.MessageType.Error);
                }
            }
        }

        /// <summary>
        /// Takes the next code from the queue; an empty queue clears the current download and
        /// pending flag and runs the completion check.
        /// </summary>
        private void DownloadNextTranslateLanguage()
        {
            if (_translateDownloadQueue == null || _translateDownloadQueue.Count == 0)
            {
                _currentTranslateDownload = null;
                _translateQueuePending = false;
                if (_installationDone && !AnyPendingDownloads) CompleteInstall();
                if (!AnyPendingDownloads) ShowDownloadPanel(false);
                return;
            }

            var language = _translateDownloadQueue.Dequeue();
            // Counts skipped languages too: with [a, b, c] where b is installed, b is skipped
            // without a pause and c is shown as 3 of 3.
            _translateDownloadIndex++;

            var downloader = new TranslateModelDownloader(FormWizard.Settings.AIPath, language, this);
            _currentTranslateDownload = downloader;

            // An installed model is skipped by recursing straight to the next code, with no pause.
            if (downloader.IsModelInstalled)
            {
                DownloadNextTranslateLanguage();
                return;
            }

            downloader.DownloadStarted += (sender, args) =>
            {
                progressBar1.Value = 0;
                ShowDownloadPanel(true);
                labelDownloadInfo.Text = string.Format(Strings.Final_DownloadTranslateProgress,
                    downloader.NativeName, _translateDownloadIndex, _translateDownloadTotal);
            };

            downloader.DownloadProgressChanged += (sender, args) =>
            {
                if (IsDisposed || !panelDownloadProgress.Visible) return;
                if (args.ProgressPercentage <= progressBar1.Maximum)
                    progressBar1.Value = args.ProgressPercentage;
            };

            downloader.RetryScheduled += OnDownloadRetryScheduled;

            downloader.DownloadCompleted += (sender, args) =>
            {
                // Cancellation empties the queue so no later language starts, then runs the same
                // completion check as an empty queue.
                if (args.Cancelled)
                {
                    _translateDownloadQueue?.Clear();
                    _currentTranslateDownload = null;
                    _translateQueuePending = false;

                    if (_installationDone && !AnyPendingDownloads) CompleteInstall();
                    if (!AnyPendingDownloads) ShowDownloadPanel(false);
                    return;
                }

                // Errors are collected for the final report and the queue moves on after the
                // pause.
                if (args.Error != null)
                    _failedTranslateDownloads.Add(downloader);

                ScheduleNextTranslateLanguage();
            };

            downloader.DownloadIfNeeded();
        }

        /// <summary>
        /// Runs every time the page is shown: relocalizes, refreshes labels, and validates the AI
        /// path; the one-time setup happens only on the first call, and beta or silent runs press
        /// Setup themselves when the path is valid.
        /// </summary>
        public void ShowPage()
        {
            ApplyLocalization();

            if (FormWizard.Settings.MaxVersions != null && FormWizard.Settings.MaxVersions.Length > 0)
            {
                // The versions are joined with ", ", so 2023 and 2024 produce "2023, 2024" after
                // the fixed prefix.
                labelInfo.Text = $"3ds Max: {string.Join(", ", FormWizard.Settings.MaxVersions.Select(y => y.ToString()))}";
            }

            FormWizard.UpdateBackgroundImage(this.pictureBox1, this.linkLabelImage);

            linkLabelEmail.Tag = $"mailto:support@vendor.example?subject={FormWizard.Settings.PluginName}";
            linkLabelEmail.Tag = $"mailto:support@vendor.example?subject={FormWizard.Settings.PluginName}";

            var pathsValid = ValidatePaths();
            // A silent run whose path failed has already been aborted, so nothing more is set up.
            if (pathsValid == false && FormWizard.Settings.SilentMode) return;

            if (_isInitialized) return;
            _isInitialized = true;

            InitializePage();

            if (pathsValid && (FormWizard.Settings.IsBeta || FormWizard.Settings.SilentMode))
            {
                // Lets pending window messages run so the page is drawn before the synchronous
                // setup blocks the UI thread.
                Application.DoEvents();
                buttonSetup_Click(buttonSetup, EventArgs.Empty);

            }
        }

        /// <summary>
        /// Called once because of _isInitialized; the handlers attached here would otherwise be
        /// added again on each show.
        /// </summary>
        void InitializePage()
        {
            switch (FormWizard.Settings.Plugin)
            {
                case Product.Plugin.ProjectManager_3:
                case Product.Plugin.ProjectManager_4:
                    // Only the listed project and models plugins support demo assets;
                    // MaterialsManager_2 and any unlisted plugin leave the flag false and hide the
                    // demo panel.
                    _supportDemoAssets = true;
                    break;
                case Product.Plugin.ModelsManager_2:
                    _supportDemoAssets = true;
                    break;
                case Product.Plugin.MaterialsManager_2:
                    break;
            }

            panelDemoAssets.Visible = _supportDemoAssets;
            if (_supportDemoAssets) DemoAssetsLoadSettings();
            
            if (FormWizard.Settings.AIEnable) AIModelDownloaderInit();

            buttonDemoSetPath.Click += OnButtonDemoSetPathOnClick;
            checkBoxInstallDemoAssets.CheckedChanged += CheckBoxInstallDemoAssets_CheckedChanged;

            textBoxInstallPath.Text = FormWizard.Settings.AIPath;
            buttonInstallPath.Click += ButtonInstallPath_Click;
            buttonCancelDownload.Click += OnButtonCancelDownloadOnClick;
        }

        /// <summary>
        /// Reloads every caption from Strings each time the page is shown; language check boxes
        /// keep their native names, and only the "multi" box is retexted.
        /// </summary>
        void ApplyLocalization()
        {
            labelInstalling.Text = string.Format(Strings.Plugin_Installing, FormWizard.Settings.PluginName);

            groupBox1.Text = Strings.Final_AIGroup;
            checkBoxAIClassifierStartup.Text = Strings.Final_AIStart;
            checkBoxInstallAIClassifier.Text = Strings.Final_InstallAI;
            labelTranslateLanguages.Text = Strings.Final_TranslateLanguagesLabel;
            if (_languageCheckboxes.TryGetValue("multi", out var multiCheckbox))
                multiCheckbox.Text = Strings.Final_TranslateLangMulti;

            groupBoxDemoAssets.Text = Strings.Final_DemoGroup;
            checkBoxInstallDemoAssets.Text = Strings.Final_InstallDemo;

            toolTipAdvanced1.SetToolTip(checkBoxInstallDemoAssets, Strings.Final_InstallDemoTip);
            toolTipAdvanced1.SetToolTip(buttonDemoSetPath, Strings.Final_DemoPathTip);

            buttonSetup.Text = Strings.Common_Setup;
            buttonCancel.Text = Strings.Common_Cancel;
            buttonBack.Text = Strings.Common_Back;
            buttonCancelDownload.Text = Strings.Common_Cancel;
            labelDownloadInfo.Text = Strings.Final_DownloadAI;
        }

        /// <summary>
        /// Swaps the footer between the standard row and the progress row; both fill the same
        /// panel, and repeated calls in the same direction return early.
        /// </summary>
        void ShowDownloadPanel(bool show)
        {
            // Download callbacks call this, so it returns once the control is disposed.
            if (IsDisposed) return;

            if (show)
            {
                if (panelDownloadProgress.Visible) return;

                panelStandart.Visible = false;
                // Both panels fill the same space, so bringing one to the front keeps it on top of
                // the other.
                panelDownloadProgress.BringToFront();
                panelDownloadProgress.Visible = true;
                panelDownloadProgress.Refresh();
            }
            else
            {
                if (panelStandart.Visible == true) return;

                panelDownloadProgress.Visible = false;
                panelStandart.BringToFront();
                panelStandart.Visible = true;
                panelStandart.Refresh();
            }

        }

        /// <summary>
        /// Stops every running download after confirmation; the button does nothing while the
        /// progress row is hidden.
        /// </summary>
        void OnButtonCancelDownloadOnClick(object s, EventArgs args)
        {
            if (panelDownloadProgress.Visible == false) return;

            var message = Strings.Final_CancelDownloadConfirm;
            if (MessageBox.Show(this, message, Strings.Final_CancelDownloadCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
                return;

            // The queue is emptied before the downloaders are cancelled, so their completion
            // handlers find nothing left to start.
            _translateDownloadQueue?.Clear();
            _translateQueuePending = false;
            demoManager?.Cancel();
            aiModelDownloader?.Cancel();
            _currentTranslateDownload?.Cancel();
            progressBar1.Value = 0;
            ShowDownloadPanel(false);
            buttonCancel.Text = Strings.Common_Close;
        }

        // Setup Button
        private void buttonSetup_Click(object sender, EventArgs e)
        {
            // Interactive runs refuse to install while a matching host process runs; silent runs
            // skip this check.
            if (!FormWizard.Settings.SilentMode && IsMaxRunning())
            {
                var msg = string.Format(Strings.Final_MaxRunningMessage, FormWizard.Settings.PluginName);
                MessageBox.Show(this, msg,
                    Strings.Final_MaxRunningCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Only the demo path's drive root must exist, e.g. "Q:\Demo" fails when drive Q is
            // absent, while missing subfolders are accepted.
            if (!FormWizard.Settings.SilentMode && _supportDemoAssets &&
                this.checkBoxInstallDemoAssets.Checked && !Directory.Exists(Path.GetPathRoot(this.textBoxExInstallDemoAssets.Text)))
            {
                this.textBoxExInstallDemoAssets.SelectAll();
                MessageBox.Show(this, Strings.Final_InvalidDemoPath, Strings.Common_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.textBoxExInstallDemoAssets.Focus();
                return;
            }

            //disable buttons
            buttonSetup.Enabled = false;
            buttonBack.Enabled = false;
            buttonCancel.Text = Strings.Common_Wait;

            // An ID is generated only for non-demo runs that have no license key file.
            FormWizard.Settings.GenerateID = FormWizard.Settings.Demo == false && File.Exists(FormWizard.Settings.LicenseKey) == false;

            panelDemoAssets.Enabled = panelInstallPath.Enabled = false;

            if (!FormWizard.Settings.SilentMode && _supportDemoAssets)
                demoManager?.ProcessDemoAssets(textBoxExInstallDemoAssets.Text, checkBoxInstallDemoAssets.Checked);

            // If the AI downloader is null or starts nothing, translations start now; otherwise
            // the model's DownloadCompleted handler starts them.
            if (FormWizard.Settings.AIEnable)
            {
                var downloading = aiModelDownloader?.DownloadIfNeeded() == true;
                if (!downloading) StartTranslateLanguageDownloads();
            }

            //do installation
            try
            {
                // Runs synchronously with the owner window handle; any exception is logged, sets
                // exit code 3 and keeps its message for the final dialog instead of stopping the
                // page.
                Installation.RunInstallation(FindForm().Handle, FormWizard.Settings.Version);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Logger.Write("Installation failed: " + ex, Logger.MessageType.Error);
                SetExitCode(3);
                _installError = ex.Message;
            }

            // Runs even after a failed install; ActivateLicense itself skips when the exit code is
            // 3.
            ActivateLicense();

            buttonCancel.Text = Strings.Common_Close;
            Application.DoEvents();

            // Set only after installation, so downloads that finished earlier merely hid the
            // footer; if none are pending now, completion happens here, otherwise the last
            // download triggers it.
            _installationDone = true;
            if (!AnyPendingDownloads) CompleteInstall();
        }

        /// <summary>
        /// The first non-zero code wins: after a failed install sets 3, a later 4 or 5 is ignored;
        /// nothing is set if the form is not a FormWizard.
        /// </summary>
        private void SetExitCode(int exitCode)
        {
            var wizard = FindForm() as FormWizard;
            if (wizard == null) return;

            if (wizard.ExitCode != 0) return;

            wizard.ExitCode = exitCode;
        }

        /// <summary>
        /// Skips demo runs and blank codes; Activated and DeferredForeignProfile count as success,
        /// and any other result sets exit code 4.
        /// </summary>
        private void ActivateLicense()
        {
            var code = FormWizard.Settings.LicenseCode;
            if (string.IsNullOrWhiteSpace(code) || FormWizard.Settings.Demo) return;

            var wizard = FindForm() as FormWizard;
            if (wizard != null && wizard.ExitCode == 3)
            {
                Logger.Write("License activation skipped: installation failed.", Logger.MessageType.Error);
                return;
            }

            switch (LicenseActivator.Apply(FormWizard.Settings.Plugin, FormWizard.Settings.MaxVersions, code))
            {
                case LicenseActivator.Result.Activated:
                case LicenseActivator.Result.DeferredForeignProfile:
                    return;
                default:
                    SetExitCode(4);
                    return;
            }
        }

        string _installError;
        bool _supportDemoAssets;
        /// <summary>
        /// Set once Setup has run, whether or not installation threw.
        /// </summary>
        bool _installationDone;

        DemoAssetsManager demoManager;
        AIModelDownloader aiModelDownloader;

        /// <summary>
        /// Translation model currently being downloaded.
        /// </summary>
        TranslateModelDownloader _currentTranslateDownload;
        Queue<string> _translateDownloadQueue;
        /// <summary>
        /// True from the start of the translation queue until it drains or is cancelled, covering
        /// the pauses between downloads.
        /// </summary>
        bool _translateQueuePending;

        /// <summary>
        /// Keys ignore case, so lookups by ShortCode succeed regardless of spelling.
        /// </summary>
        readonly Dictionary<string, Prinotix.Forms.CheckBox> _languageCheckboxes
            = new Dictionary<string, Prinotix.Forms.CheckBox>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Translation downloads that ended with an error; each one gets a warning dialog or, in
        /// silent runs, a log entry and exit code 5.
        /// </summary>
        readonly List<TranslateModelDownloader> _failedTranslateDownloads = new List<TranslateModelDownloader>();
        int _translateDownloadTotal;
        /// <summary>
        /// One-based position of the language being downloaded, shown against
        /// _translateDownloadTotal.
        /// </summary>
        int _translateDownloadIndex;
        const int TranslateDownloadPacingMs = 2000;
        /// <summary>
        /// Guards the one-time InitializePage call in ShowPage.
        /// </summary>
        bool _isInitialized;

        /// <summary>
        /// A null downloader counts as idle because only an explicit true from HasPendingDownloads
        /// makes this true.
        /// </summary>
        private bool AnyPendingDownloads =>
            demoManager?.HasPendingDownloads == true ||
            aiModelDownloader?.HasPendingDownloads == true ||
            _currentTranslateDownload?.HasPendingDownloads == true ||
            _translateQueuePending;

        /// <summary>
        /// The Installed flag makes this run at most once, even when several completion paths reach
        /// it; it also needs a live window handle for its dialogs.
        /// </summary>
        void CompleteInstall()
        {
            if (FormWizard.Settings.Installed) return;
            if (IsDisposed || !IsHandleCreated) return;

            FormWizard.Settings.Installed = true;


            string filePath_AIConfig = Path.Combine(Constants.ConfigPath, "Settings.ini");
            var aiTray = FormWizard.Settings.AIStartup;

            if (!Directory.Exists(Constants.ConfigPath)) Directory.CreateDirectory(Constants.ConfigPath);
            // The startup choice is saved even when AI is disabled or the model is missing.
            IniSettings.SetIniSetting(filePath_AIConfig, "Settings", "Startup", FormWizard.Settings.AIStartup, false);

            // Used only to probe what is on disk; when AI is disabled both readiness flags are
            // true, so no model warnings appear.
            var modelDownloader = new AIModelDownloader(FormWizard.Settings.AIPath, null);
            var aiModelReady = !FormWizard.Settings.AIEnable || modelDownloader.IsVisualModelInstalled;
            var aiTextModelReady = !FormWizard.Settings.AIEnable || modelDownloader.IsTextEncoderInstalled;
            // Reading the flag deletes it, so the failure is reported once.
            var aiMoveFailed = ConsumeAiMoveFailedFlag();

            if (aiMoveFailed)
                Logger.Write("AI-Engines were not moved to the user profile — AssetAI will not run.", Logger.MessageType.Error);

            // Autostart needs all four conditions: the user's choice, AI enabled, the visual model
            // present and the engine move not failed.
            var startAI = aiTray && FormWizard.Settings.AIEnable && aiModelReady && !aiMoveFailed;

            // For a foreign profile the shortcut carries autostart; otherwise the registry does,
            // the shortcut is removed, and the tray starts now only if the C++ runtime is ready.
            if (UserEnvironment.IsForeignProfile)
            {
                if (!Installation.SetTrayStartupShortcut(startAI))
                    Logger.Write("Unable to update the AI Tray autostart for the target user.", Logger.MessageType.Error);
            }
            else
            {
                Constants.AIClassifierStartupRegistry(startAI);
                if (!Installation.SetTrayStartupShortcut(false))
                    Logger.Write("Unable to remove the obsolete AI Tray autostart shortcut.", Logger.MessageType.Error);

                if (startAI && Installation.VCRuntimeReady)
                    Installation.LaunchAssetAITray();
            }

            // Beta and silent runs report through logs and exit codes and close without any
            // dialog.
            if (FormWizard.Settings.IsBeta || FormWizard.Settings.SilentMode)
            {
                ReportSilentResult(aiModelReady, aiTextModelReady, aiMoveFailed);
                FindForm()?.Close();
                return;
            }

            if (_installError != null)
            {
                var userDate = UserEnvironment.LocalAppData;
                var logFile = Path.Combine(userDate, @"Prinotix\data\logs\prinotix.log");
                var msg = string.Format(Strings.Final_InstallFailedMessage,
                    FormWizard.Settings.PluginName, _installError, logFile);
                MessageBox.Show(this, msg, Strings.Common_Error, MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }

            var userName = UserEnvironment.TargetUserName;
            var userNote = string.IsNullOrWhiteSpace(userName)
                ? string.Empty
                : Environment.NewLine + Environment.NewLine
                    + string.Format(Strings.Final_InstalledForUser, userName);

            // Missing runtime DLLs take the place of the success dialog; the form then stays open,
            // as it closes at the end only when none are missing.
            var missingLibs = DependencyManager.GetMissingLibs(new string[] { "MSVCP100.dll", "MSVCR100.dll" });
            if (missingLibs.Count > 0)
            {
                var msg = DependencyManager.GenerateUserReport(missingLibs);

                if (_installError == null)
                    msg += userNote;

                // FirstOrDefault yields a default pair with a null Key when no entry has an x64
                // link, hence the null-conditional check below.
                var firstAvailable = missingLibs
                    .FirstOrDefault(lib => string.IsNullOrWhiteSpace(lib.Key.DownloadUrlX64) == false);

                var caption = Strings.Final_VCRuntimeMissingCaption;
                if (string.IsNullOrWhiteSpace(firstAvailable.Key?.DownloadUrlX64))
                {
                    MessageBox.Show(this, msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    MessageBox.Show(this, msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1, 0,
                        firstAvailable.Key.DownloadUrlX64, Strings.Common_Help);
                }

                var dlX64 = missingLibs
                    .Where(lib => string.IsNullOrWhiteSpace(lib.Key.DownloadUrlX64) == false)
                    .Select(lib => lib.Key.DownloadUrlX64)
                    .Distinct()
                    .ToList();

                var dlX86 = missingLibs
                    .Where(lib => string.IsNullOrWhiteSpace(lib.Key.DownloadUrlX86) == false)
                    .Select(lib => lib.Key.DownloadUrlX86)
                    .Distinct()
                    .ToList();

                // x64 links come first, then x86, without repeats: x64 [u1, u2] and x86 [u1, u3]
                // give u1, u2, u3 on the clipboard.
                var links = dlX64.Concat(dlX86).Distinct().ToList();

                if (links.Any())
                    Clipboard.SetText(string.Join(Environment.NewLine, links));
            }
            else if (_installError == null)
            {
                var msg = string.Format(Strings.Final_InstallSuccess, FormWizard.Settings.PluginName) + userNote;
                MessageBox.Show(this, msg, Strings.Final_InstallCompleteCaption, MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }

            if (!Installation.VCRuntimeReady)
            {
                var vcMsg = string.Format(Strings.Final_VCRuntimeOutdatedMessage, "https://aka.ms/vc14/vc_redist.x64.exe");
                if (MessageBox.Show(this, vcMsg, Strings.Final_VCRuntimeMissingCaption, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning) == DialogResult.Yes)
                    Settings.Start("https://aka.ms/vc14/vc_redist.x64.exe");
            }

            // The visual model warning takes precedence; the text encoder warning appears only
            // when the visual model is present.
            if (FormWizard.Settings.AIEnable && !aiModelReady)
            {
                var msg = string.Format(Strings.Final_AIModelMissingMessage, modelDownloader.TargetDirectory);
                if (MessageBox.Show(this, msg, Strings.Final_AIModelMissingCaption, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning) == DialogResult.Yes)
                    Settings.Start("https://vendor.example/content/product-info.php?onnx");
            }
            else if (FormWizard.Settings.AIEnable && !aiTextModelReady)
            {
                var msg = string.Format(Strings.Final_AITextModelMissingMessage, modelDownloader.TextEncoderDirectory);
                if (MessageBox.Show(this, msg, Strings.Final_AITextModelMissingCaption, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning) == DialogResult.Yes)
                    Settings.Start("https://vendor.example/content/product-info.php?onnx-text_encoder");
            }


            // One dialog per failed language, each able to open that language's download link.
            foreach (var failed in _failedTranslateDownloads)
            {
                var msg = string.Format(Strings.Final_TranslateModelMissingMessage,
                    failed.NativeName, failed.TargetDirectory);
                if (MessageBox.Show(this, msg, Strings.Final_TranslateModelMissingCaption, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning) == DialogResult.Yes)
                    Settings.Start(failed.DownloadUrl);
            }

            PromptRebootIfRequired();
            if (missingLibs.Count == 0) FindForm()?.Close();
        }

        /// <summary>
        /// Call order matters because the first non-zero exit code wins: a failed engine move sets
        /// 6, so a later 5 or 3010 is ignored.
        /// </summary>
        private void ReportSilentResult(bool aiModelReady, bool aiTextModelReady, bool aiMoveFailed)
        {
            if (aiMoveFailed) SetExitCode(6);

            if (!Installation.VCRuntimeReady)
            {
                Logger.Write("Visual C++ Redistributable (x64) 14.50+"
                    + " is not installed — AI classifier and material preview upscaling will not work. Install it manually: https://aka.ms/vc14/vc_redist.x64.exe",
                    Logger.MessageType.Error);
                SetExitCode(6);
            }

            if (!aiModelReady)
            {
                Logger.Write("AI visual model is missing after installation — AI classification and image search will not work.", Logger.MessageType.Error);
                SetExitCode(5);
            }
            else if (!aiTextModelReady)
            {
                Logger.Write("AI text encoder is missing after installation — text search will not work.", Logger.MessageType.Error);
                SetExitCode(5);
            }

            foreach (var failed in _failedTranslateDownloads)
            {
                Logger.Write("Translation model '" + failed.NativeName + "' was not installed (expected in " + failed.TargetDirectory + ").", Logger.MessageType.Error);
                SetExitCode(5);
            }

            // Consumes the reboot flag itself, as this path never reaches PromptRebootIfRequired.
            if (ConsumeRebootFlag())
            {
                Logger.Write("Restart required to finish the installation.", Logger.MessageType.Info);
                SetExitCode(3010);
            }

            Logger.Write("Silent installation finished.", Logger.MessageType.Info);
        }

        private static bool ConsumeRebootFlag()
        {
            return ConsumeFlag("reboot_required.flag");
        }

        private static bool ConsumeAiMoveFailedFlag()
        {
            return ConsumeFlag("ai_engines_move_failed.flag");
        }

        /// <summary>
        /// Looks for the file in the common application data folder; if it exists it is deleted (a
        /// failed delete is ignored) and true is returned, and any other exception gives false.
        /// </summary>
        private static bool ConsumeFlag(string fileName)
        {
            try
            {
                var flag = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Prinotix", fileName);
                if (!File.Exists(flag)) return false;

                try { File.Delete(flag); } catch { }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// With /NORESTART the restart is only recorded as exit code 3010; otherwise the user is
        /// asked with No as default, and Yes runs shutdown with a five-second restart delay.
        /// </summary>
        void PromptRebootIfRequired()
        {
            if (!ConsumeRebootFlag()) return;

            if (FormWizard.Settings.NoRestart)
            {
                Logger.Write("Restart required, but /NORESTART was requested.", Logger.MessageType.Info);
                SetExitCode(3010);
                return;
            }

            var message = Strings.Final_RestartRequiredMessage;
            var answer = MessageBox.Show(this, message, Strings.Final_RestartRequiredCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

            if (answer != DialogResult.Yes) return;

            try
            {
                var info = new System.Diagnostics.ProcessStartInfo("shutdown.exe", "/r /t 5")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                };
                System.Diagnostics.Process.Start(info);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, string.Format(Strings.Final_RestartFailedMessage, ex.Message), Strings.Final_RestartFailedCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        #region WizardPage

        /// <summary>
        /// Raised for Back and Cancel so the hosting wizard can navigate.
        /// </summary>
        public event Action<ActionType> ButtonPress;

        private void label_LinkClicked(object sender, EventArgs e)
        {
            // Opens whatever the clicked control's Tag holds; ShowPage sets the mail link's Tag.
            Settings.Start(((Control)sender).Tag.ToString());
        }

        private void buttonBack_Click(object sender, EventArgs e)
        {
            ButtonPress?.Invoke(ActionType.Back);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            ButtonPress?.Invoke(ActionType.Cancel);
        }

        /// <summary>
        /// A process matches when its executable path contains any target version number, e.g.
        /// "C:\Apps\2024\host.exe" for version 2024; processes whose main module cannot be read
        /// throw and are counted as not matching.
        /// </summary>
        private bool IsMaxRunning()
        {
            var processes = System.Diagnostics.Process.GetProcessesByName("3dsmax");
            if (processes.Length == 0) return false;

            //Проверяем, запущена ли необходимая нам версия 3dsMax
            foreach (var process in processes)
            {
                try
                {
                    var path = process.MainModule?.FileName ?? string.Empty;
                    foreach (var y in FormWizard.Settings.MaxVersions)
                    {
                        if (path.IndexOf(y.ToString(), StringComparison.OrdinalIgnoreCase) < 0) continue;
                        return true;
                    }
                }
                catch
                {
                    // ignored
                }
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Exposes Setup as the button the wizard treats as default for this page.
        /// </summary>
        public Prinotix.Forms.Button DefaultButton => buttonSetup;
    }
}
