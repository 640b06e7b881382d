/*
 * A support dialog that collects diagnostics and uploads them as a zip. Send checks the name,
 * e-mail and description, then claims a locked working folder through SupportSession. CopyFiles
 * fills that folder and writes CopyFiles.log, GenerateSupport adds the encrypted summary, and
 * AddDatabases adds schema and table dumps. Zip then packs the folder with the user-listed files,
 * and UploadFile posts the archive with the form details in the URL query. The session folder is
 * removed as soon as the send handler returns, but the zip in the temp path lives on until the
 * completion handler deletes it or reveals it. While _webClient is busy, Send acts as Cancel and
 * closing only hides the form.
 */
namespace Prinotix.Manager.Forms
{
    using Prinotix;
    using Prinotix.Classes.Extensions;
    using Prinotix.Configuration;
    using Prinotix.DataBase;
    using Prinotix.Forms;
    using Prinotix.Forms.VisualStyles;
    using Prinotix.IO;
    using Prinotix.MaxLayers;
    using Prinotix.MaxOps;
    using Prinotix.Proxy;
    using Prinotix.Shared;
    using Prinotix.Manager.Forms.RequestSupport;
    using Microsoft.VisualBasic.FileIO;
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Serialization;

    using DriveType = System.IO.DriveType;
    using SearchOption = System.IO.SearchOption;
    using Logging = Prinotix.Proxy.Logging;
    using Plugin = Prinotix.Product.Plugin;
    using Resources = Prinotix.Manager.Localization.Properties.Resources;
    using TreeDataBase = Prinotix.Manager.Settings.TreeDataBase;
    using WebInfo = Prinotix.Manager.Settings.WebInfo;
    using Crypto = VelroRen.Core.Helpers.Crypto;

    public sealed partial class SupportRequest : MetroForm
    {
        /// <summary>
        /// Built from the numeric id given to the constructor. It names the support root, the zip,
        /// the summary file and the SQLite file. It also gates both database steps through
        /// SupportDataBase.
        /// </summary>
        private readonly Plugin _plugin;
        /// <summary>
        /// The folder of this file is searched for RenderSettings.xml and UserInterface.xml, and
        /// the folder two levels above it is copied whole into the report.
        /// </summary>
        private readonly string _configFile;
        /// <summary>
        /// Used in the zip name and the product_version URL parameter, and stored in the summary as
        /// Version.
        /// </summary>
        private readonly string _version;
        /// <summary>
        /// Every session folder and its lock file are created as siblings directly under this root,
        /// and the clean-up pass sweeps only this level.
        /// </summary>
        private readonly string _supportRoot;
        /// <summary>
        /// Set and cleared inside buttonSend_Click, so it points at a live session only while that
        /// handler and the helpers it calls are running.
        /// </summary>
        private SupportSession _session;
        /// <summary>
        /// With no active session this throws NullReferenceException, so only code reached from
        /// buttonSend_Click may read it.
        /// </summary>
        private string SupportDir => _session.DirectoryPath;
        /// <summary>
        /// BatchRelink uses BatchSettings. GetDatabasePath casts to Settings only after
        /// SupportDataBase passes.
        /// </summary>
        private void LoadSettings(string configFile)
        {
            if (_plugin == Plugin.BatchRelink)
            {
                _settings = BatchSettings.Load(configFile);
                return;
            }
            // Every other plugin loads the Settings type. The constructor and OnClosing cast
            // _settings to IPreferences, so both settings types must implement that interface or
            // those casts throw.
            _settings = Settings.Load(configFile);
        }

        #region Constructors
        /// <summary>
        /// Only WriteInfo uses this text, writing it directly before the encrypted summary.
        /// </summary>
        private const string START_STRING_VERSION_2_XML = "GgI2=";
        /// <summary>
        /// Holds one line per copy step, tagged [ok], [skip] or [fail]. CopyFiles clears it at the
        /// start of each send, the copy helpers append to it, and WriteCopyReport saves it as
        /// CopyFiles.log in the session root.
        /// </summary>
        private readonly StringBuilder _copyReport = new StringBuilder();

        public SupportRequest(int pluginId, string version, string configFile)
        {
            // The designer builds the controls with English texts first, and ApplyLocalization
            // then replaces those texts with the localized resources.
            InitializeComponent();
            ApplyLocalization();
            // _plugin must be assigned before LoadSettings, because that method picks the settings
            // type from it.
            _plugin = (Plugin)pluginId;
            LoadSettings(configFile);

            _configFile = configFile;
            _version = version;

            // The title is the localized format string filled with the product name for this
            // plugin.
            Text = string.Format(Resources.SupportRequest_TitleFormat, Product.GetName(_plugin));
            ShowIcon = false;

            linkLabelForum.LinkClicked += linkLabel_LinkClicked;

            // This root is shared by every dialog for the same plugin. The lock files in
            // SupportSession keep concurrent reports apart.
            _supportRoot = Path.Combine(Path.GetTempPath(), _plugin + ".support");
            this.buttonImageClipboard.Click += this.buttonImageClipboard_Click;
            // The name and e-mail saved by OnClosing on an earlier run are put back here. They may
            // come back null or empty on the first run.
            textBoxName.Text = ((IPreferences)_settings).Preferences.GetSetting<string>(PrefNames.SupportRequestName);
            textBoxEmail.Text = ((IPreferences)_settings).Preferences.GetSetting<string>(PrefNames.SupportRequestEmail);
            labelAdditionalInfo.Text = Resources.SupportRequest_AdditionalInfoDescription;

            // Theme colors are applied after every text is set, and the forum link then takes the
            // check-box hover color.
            ColorTheme.SetColor(this, false);
            linkLabelForum.LinkColor = ThemeColors.CheckBoxMouseOverColor;
        }

        private void ApplyLocalization()
        {
            // Each text set here replaces its designer string. labelAdditionalInfo and the form
            // title are filled later, in the constructor.
            groupBoxInfo.Text = Resources.SupportRequest_InfoGroup;
            linkLabelForum.Text = Resources.SupportRequest_LinkToForum;
            label1.Text = Resources.SupportRequest_ClickSendReportInstructions;
            buttonImageClipboard.Text = Resources.SupportRequest_GetImageFromClipboard;
            labelFiles.Text = Resources.SupportRequest_AttachFilesInstructions;
            labelDescription.Text = Resources.SupportRequest_DescriptionColon;
            label3.Text = Resources.SupportRequest_EmailRequired;
            label2.Text = Resources.SupportRequest_NameRequired;
            buttonSend.Text = Resources.SupportRequest_SendReport;
            buttonClose.Text = Resources.Common_Close;
        }

        protected override void OnLoad(EventArgs e)
        {
            // The base call runs first, so handlers of the Load event finish before the clipboard
            // button is moved to its measured place.
            base.OnLoad(e);
            FixClipboardButtonLayout();
        }

        private void FixClipboardButtonLayout()
        {
            // The designer anchors this button to the bottom. Anchoring it to the top keeps it
            // fixed under the files box when the group box grows just below.
            buttonImageClipboard.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // The button's right edge lines up with the inner right padding of the group box, and
            // its left edge is that edge minus its width.
            var right = groupBox1.ClientSize.Width - groupBox1.Padding.Right;
            var left = right - buttonImageClipboard.Width;
            // The button sits 6 px under the files box, aligned right, and never further left than
            // the left padding.
            buttonImageClipboard.Location = new Point(Math.Max(groupBox1.Padding.Left, left), textBoxFiles.Bottom + 6);

            // With the designer sizes, the files box ends at 342 + 76 = 418, so the button runs
            // from 424 to 452. Adding the 6 px padding needs 458, while the box is 454, so delta
            // is 4.
            var needed = buttonImageClipboard.Bottom + groupBox1.Padding.Bottom;
            // The group box and the form grow only when the button would overflow. They never
            // shrink.
            var delta = needed - groupBox1.Height;
            if (delta <= 0)
            {
                return;
            }

            groupBox1.Height = needed;
            // The form grows by the same delta, so the progress bar and the two buttons, which are
            // anchored to the bottom, move down and keep their gap.
            ClientSize = new Size(ClientSize.Width, ClientSize.Height + delta);
        }

        private void buttonImageClipboard_Click(object sender, EventArgs e)
        {
            // When the clipboard has no image, the click does nothing and shows no message.
            if (!Clipboard.ContainsImage())
            {
                return;
            }

            Image image = Clipboard.GetImage();
            if (image == null)
            {
                return;
            }

            try
            {
                // The image gets a random name in the temp folder and is then added as an
                // attachment line. This dialog does not delete it.
                var random = new Random(DateTime.Now.Millisecond);
                string path = Path.Combine(Path.GetTempPath(), random.Next().ToString() + ".jpg");
                // The image is always written as JPEG, whatever format it had on the clipboard.
                image.Save(path, ImageFormat.Jpeg);

                // The path becomes a new line of the files box. CopyFiles then copies it into
                // Advanced, and the send handler also hands it to the archive as a listed file.
                List<string> lines = this.textBoxFiles.Lines.ToList();
                lines.Add(path);
                textBoxFiles.Lines = lines.ToArray();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Resources.Common_Error);
            }
        }

        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                string theme = "support";
                    // The query carries the plugin's numeric id, formatted in invariant culture,
                    // and the fixed theme value.
                    Helpers.OpenUrl($"{WebInfo.ProductInfo}?forum={((int)_plugin).ToString(System.Globalization.CultureInfo.InvariantCulture)}&theme={theme}");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Resources.BatchRelink_OpenTheLinkCaption);
            }
        }

        private void buttonSend_Click(object sender, EventArgs e)
        {
            // The send button doubles as cancel while an upload is in flight. UploadFile switches
            // its text to Cancel.
            if (_webClient != null && _webClient.IsBusy)
            {
                // CancelAsync only asks the upload to stop. webClient_UploadFileCompleted later
                // reports the cancel and deletes the zip.
                _webClient.CancelAsync();
                return;
            }

            // The name needs only one character, and the e-mail needs only an "@".
            if (textBoxName.Text.Length < 1 || !textBoxEmail.Text.Contains("@"))
            {
                MessageBox.Show(this, Resources.SupportRequest_ValidEmailNameMessage,
                    Resources.SupportRequest_NotValidInfoCaption);
                return;
            }

            // The description must be at least 10 characters and not only whitespace.
            if (string.IsNullOrWhiteSpace(textBoxDescription.Text) || textBoxDescription.Text.Length < 10)
            {
                MessageBox.Show(this, Resources.SupportRequest_MoreInfoMessage,
                    Resources.SupportRequest_InformationCaption, MessageBoxButtons.OK,
                    MessageBoxIcon.Question);
                return;
            }

            // The local keeps the reference after _session is cleared in the finally block, and it
            // is the one that gets disposed.
            SupportSession session = null;
            try
            {
                // Leftovers from earlier runs are removed before a new session is made under the
                // same root.
                SupportSession.CleanupAbandoned(_supportRoot);
                // Create throws IOException after 20 failed attempts. The catch below logs that
                // error and shows it.
                session = SupportSession.Create(_supportRoot);
                _session = session;
                // CopyFiles fills temp\Debug from the plugin's debug folder. GenerateSupport
                // writes its summary into that same folder afterwards, so the copy cannot
                // overwrite the summary.
                CopyFiles();
                // The zip name includes _session.ReportId, so this must run after _session is
                // assigned.
                string zip = GetZipFileName();
                // An older zip with the same name is removed first so the new archive does not
                // build on it.
                if (File.Exists(zip))
                {
                    File.Delete(zip);
                }

                SupportInfo supportInfo = GenerateSupport(SupportDir);
                // CopyFiles deletes every file named like the SQLite database outside Advanced.
                // The SQLite schema dump made here carries that same name, so running this step
                // afterwards keeps the dump.
                AddDatabases(supportInfo);
                // Zip writes to the path built above with best compression. Its ReportProgress
                // events move the progress bar while it packs.
                var zipService = new global::Prinotix.IO.Zip(zip, false, null, global::Prinotix.IO.Zip.CompressionOption.BestCompression);
                zipService.ReportProgress += zip_CompressFiles;
                // The bar still shows GenerateSupport's last step, so it is reset before
                // compression reports its own percentages.
                this.progressBar1.Value = 0;
                // This gives one alternation such as \.pdf$|\.sql$|..., so a file that matches any
                // one pattern is left out.
                var fileExcludes = string.Join(@"|", ExcludePatterns);
                var files = this.textBoxFiles.Lines.ToList();
                // The net log is added to the archive list directly rather than copied into the
                // session folder.
                var supportLog = Maxscript.ExecuteStringMaxscriptQuery("try(logsystem.getNetLogFileName())catch(\"\")");
                if (!string.IsNullOrWhiteSpace(supportLog))
                {
                    files.Add(supportLog);
                }

                // The archive holds the session folder plus the user-listed files and the log,
                // minus the exclusions.
                zipService.CompressFolder(SupportDir, true, fileExcludes, files);
                // Only an OK result from the compressor starts the upload. Any other result ends
                // the send with no message and leaves the zip in the temp folder.
                if (zipService.Result == DialogResult.OK)
                {
                    // UploadFile starts an asynchronous upload and returns at once, so the finally
                    // block below runs while the upload is still going.
                    UploadFile(supportInfo, zip);
                }
            }
            catch (Exception ex)
            {
                // The error is logged first, and that logging cannot throw, so the message box is
                // still shown.
                SafeLoadError(ex);
                MessageBox.Show(this, ex.Message, Resources.Common_Error);
            }
            finally
            {
                // _session is cleared before Dispose so OnClosed does not dispose it again. The
                // upload reads the zip from the temp folder, not from the session directory, so
                // deleting the directory here does not affect the running asynchronous upload.
                _session = null;
                session?.Dispose();
            }
        }

        private string GetZipFileName()
        {
            // "hh" is the 12-hour clock, so morning and evening times look alike. The ReportId
            // still keeps names apart.
            var name = $"{textBoxEmail.Text}_{DateTime.Now:dd.MM.yyyy.hh.mm}-v.{_version}";
            // Only letters, digits, dots, underscores and commas survive. For example, the "@" of
            // the e-mail and the "-" before "v." are removed, while the dots of the date remain.
            name = Regex.Replace(name, @"[^a-z,0-9,\.,_]", "", RegexOptions.IgnoreCase);
            // The zip lands in the temp path itself, not under _supportRoot, so neither session
            // disposal nor CleanupAbandoned removes it.
            return Path.Combine(Path.GetTempPath(), _plugin + "_" + name + "_" + _session.ReportId + ".zip");
        }
        #endregion Constructors

        private SupportInfo GenerateSupport(string supportDir)
        {
            // Each SupportProgressUpdate call below takes the next value of this counter. Eleven
            // calls use 0 to 10, so the bar goes from 0 to 70.
            int progress = 0;
            var networkInterfaces = global::System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            SupportProgressUpdate(progress++);
            // Only drives of other types that are ready are kept. Detail properties of a drive
            // that is not ready throw, so filtering first keeps the DriveInfo wrappers below from
            // failing.
            var allDrives =
                System.IO.DriveInfo.GetDrives()
                    .Where(drive => drive.DriveType != DriveType.CDRom && drive.IsReady && drive.DriveType != DriveType.Network)
                    .ToArray();
            SupportProgressUpdate(progress++);

            global::RegistrationInfo.SetDllDirectory();
            // Both arrays are sized from the lists above and filled by index below, so slot i
            // holds drive i or network interface i.
            var supportDat = new SupportInfo
            {
                Plugin = _plugin.ToString(),
                Version = _version,
                NetworkInterfaces = new RegistrationInfo.NetworkInterfaceInfo[networkInterfaces.Length],
                DrivesInfo = new RegistrationInfo.DriveInfo[allDrives.Length]
            };
            var info = supportDat;

            for (int i = 0; i < allDrives.Length; i++)
            {
                if (allDrives[i].DriveType == DriveType.CDRom)
                {
                    continue;
                }

                info.DrivesInfo[i] = new RegistrationInfo.DriveInfo(allDrives[i], info.AdditionalSystemInfo.WindowsDirectory);
            }

            for (int i = 0; i < networkInterfaces.Length; i++)
            {
                info.NetworkInterfaces[i] = new RegistrationInfo.NetworkInterfaceInfo(networkInterfaces[i]);
            }

            SupportProgressUpdate(progress++);
            info.UserMail = textBoxEmail.Text;
            info.UserName = textBoxName.Text;
            info.UserMessage = textBoxDescription.Text;
            // This selects the whole listener text and returns it, so the summary carries the
            // current listener output.
            info.MaxScriptListener = Maxscript.ExecuteStringMaxscriptQuery(
                "setListenerSel #(0,-1);getListenerSelText();");
            info.Scripts = new SupportInfo.ScriptsInfo();
            info.Units = new SupportInfo.SystemUnits();
            info.MemoryInfo = new SupportInfo.SystemMemory();
            // A null script result becomes an empty array. The loops further down walk Nodes and
            // Classes and would throw on null.
            info.SceneMaps = MaxOps.MaxScript.OnExecuteMaxScript<SupportInfo.SceneMap[]>("GetSceneMaps()", _plugin) ?? Array.Empty<SupportInfo.SceneMap>();
            // Only the counts of configured session, map and xref paths are recorded, not the
            // paths themselves.
            info.SessionPathsMap = MaxOps.MaxScript.OnExecuteMaxScript<int>("sessionPaths.count #map", _plugin);
            info.SessionPathsXref = MaxOps.MaxScript.OnExecuteMaxScript<int>("sessionPaths.count #xref", _plugin);
            info.PathsMap = MaxOps.MaxScript.OnExecuteMaxScript<int>("mapPaths.count()", _plugin);
            info.PathsXref = MaxOps.MaxScript.OnExecuteMaxScript<int>("xRefPaths.count()", _plugin);
            SupportProgressUpdate(progress++);
            var pluginList = new List<SupportInfo.PluginInfo>();
            // This count drives the 1-based loop below, and each index is fetched with its own
            // script query.
            var countPlugins = Maxscript.ExecuteIntMaxscriptQuery(@"pluginPaths.count()");
            SupportProgressUpdate(progress++);
            // MaxScript collections are 1-based, so the loop runs from 1 to count inclusive.
            for (int i = 1; i < countPlugins + 1; i++)
            {
                var plugin = Maxscript.ExecuteStringMaxscriptQuery("pluginPaths.get " + i);
                // Only plugin paths that are legal and exist as directories are recorded.
                if (AssetPath.IsLegalPath(plugin) && Directory.Exists(plugin))
                {
                    var item = new SupportInfo.PluginInfo(plugin);
                    pluginList.Add(item);
                }
            }

            info.Plugins = pluginList.ToArray();
            // The classes fetched here are searched later for the retarget modifiers.
            info.Classes = MaxOps.MaxScript.OnExecuteMaxScript<SupportInfo.SuperClass[]>("GetClasses()", _plugin) ?? Array.Empty<SupportInfo.SuperClass>();
            SupportProgressUpdate(progress++);
            info.Nodes = MaxOps.MaxScript.OnExecuteMaxScript<SupportInfo.NodeInfo[]>("GetSceneNodes()", _plugin) ?? Array.Empty<SupportInfo.NodeInfo>();
            SupportProgressUpdate(progress++);
            info.Materials = MaxOps.MaxScript.OnExecuteMaxScript<SupportInfo.Material[]>("GetSceneMaterials()", _plugin) ?? Array.Empty<SupportInfo.Material>();
            SupportProgressUpdate(progress++);
            // Retarget nodes come back as handle numbers, which are matched against each
            // NodeInfo's HandleByAnim.
            var retargets = MaxOps.MaxScript.OnExecuteMaxScript<int[]>("GetRetargetNodes()", _plugin) ?? Array.Empty<int>();
            SupportProgressUpdate(progress++);
            var retargetsnodes = new List<SupportInfo.NodeInfo>();
            // Top-level nodes are tested here and their children recursively, so a retarget node
            // at any depth is found.
            foreach (var node in info.Nodes)
            {
                if (retargets.Contains(node.HandleByAnim))
                {
                    retargetsnodes.Add(node);
                }

                GetRetargetNodes(node.Childrens, retargets, ref retargetsnodes);
            }

            info.RetargetNodes = retargetsnodes.ToArray();
            SupportProgressUpdate(progress++);
            // The modifier names are compared with plain string equality against each subclass's
            // Class, which is case-sensitive, so names that differ only in case do not match.
            var retargetmodifiers = MaxOps.MaxScript.OnExecuteMaxScript<string[]>("GetRetargetModifiers()", _plugin) ?? Array.Empty<string>();
            var retargetmodifiersList = new List<SupportInfo.SubClass>();
            SupportProgressUpdate(progress++);
            foreach (var superClass in info.Classes)
            {
                // A null superclass or a superclass with no subclasses is skipped without error.
                if (superClass?.SubClasses != null)
                {
                    foreach (var subClass in superClass.SubClasses)
                    {
                        if (retargetmodifiers.Contains(subClass.Class))
                        {
                            retargetmodifiersList.Add(subClass);
                        }
                    }
                }
            }

            info.RetargetModifiers = retargetmodifiersList.ToArray();
            // For a plugin named BatchRelink this gives "temp\Debug\BatchRelink_Summary.info"
            // inside the session folder.
            var file = Path.Combine(supportDir, "temp\\Debug\\" + _plugin + @"_Summary.info");
            try
            {
                Directory.CreateDirectory(Path.Combine(supportDir, "temp\\Debug"));
                // WriteInfo returns false only when the file is missing afterwards. Then the
                // method falls through to return null and shows no message.
                if (WriteInfo(info, file))
                {
                    return info;
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                SafeLoadError(ex);
                // The message names the temp path, because the session folder and the zip both
                // live under it.
                var m1 = string.Format(Resources.SupportRequest_NoWriteRightsFormat, Path.GetTempPath());
                var m2 = Resources.SupportRequest_SystemNotSetupCaption;
                MessageBox.Show(this, m1, m2, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                SafeLoadError(ex);
                MessageBox.Show(this, ex.Message, Resources.SupportRequest_SupportRequestCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // Null means the summary was not written. Callers must allow a null SupportInfo.
            return null;
        }

        private void AddDatabases(RequestSupport.SupportInfo supportInfo)
        {
            // Plugins without database support add nothing here.
            if (!_plugin.SupportDataBase())
            {
                return;
            }

            // Only a database already opened in this process is dumped. When there is no context,
            // or its database is not available, the folder is not even created.
            TreeDataBase treeDataBase = PluginContext.GetExisting(_plugin)?.DataBase;
            if (treeDataBase == null || !treeDataBase.IsDatabaseAvalible)
            {
                return;
            }

            string folder = Path.Combine(SupportDir, @"Database");
            Directory.CreateDirectory(folder);

            // Every query below goes through this connector. Each helper gets it as a delegate, so
            // the helpers themselves stay static.
            var dbConnector = treeDataBase.GetDbService().DbConnector;
            if (treeDataBase.SQLType == SQLType.SQLite)
            {
                // The file gets a .db name, but it holds the schema as SQL text, not a database.
                var separatedFile = Path.Combine(folder, _plugin + ".db");
                WriteSchemaDump(q => dbConnector.GetTable(q), separatedFile, SQLType.SQLite);
                WriteTableStats(q => dbConnector.GetTable(q), Path.Combine(folder, "Table Stats.txt"), SQLType.SQLite);
            }
            // This is a separate if, not else-if. Only one branch can match, because SQLType holds
            // a single value.
            if (treeDataBase.SQLType == SQLType.MySQL)
            {
                var separatedFile = Path.Combine(folder, _plugin + ".mysql");
                WriteSchemaDump(q => dbConnector.GetTable(q), separatedFile, SQLType.MySQL);
                WriteTableStats(q => dbConnector.GetTable(q), Path.Combine(folder, "Table Stats.txt"), SQLType.MySQL);

                string dualDir = null;
                string slowLogFile = null;
                // SHOW VARIABLES returns name-value pairs. Every pair is written to MySQL
                // Variables.txt, and datadir and slow_query_log_file are kept for locating the
                // slow log.
                using (var table = dbConnector.GetTable("SHOW VARIABLES"))
                {
                    if (table != null && table.Rows.Count > 1)
                    {
                        using (var sw = new StreamWriter(Path.Combine(folder, "MySQL Variables.txt"), false, new UTF8Encoding(false)))
                        {
                            foreach (DataRow dr in table.Rows)
                            {
                                if (dr.ItemArray[0].Equals("datadir"))
                                {
                                    dualDir = dr.ItemArray[1]?.ToString();
                                }
                                if (dr.ItemArray[0].Equals("slow_query_log_file"))
                                {
                                    slowLogFile = dr.ItemArray[1]?.ToString();
                                }
                                // Each line holds the name, a tab, the text "value:" and the
                                // value.
                                sw.WriteLine(dr.ItemArray[0] + "\tvalue:" + dr.ItemArray[1]);
                            }
                        }
                    }
                }
                // The server version is stored in the summary object only after the summary file
                // was written. So it reaches the URL-free upload only through the database files,
                // not through the .info file.
                supportInfo.DatabaseMySQL = treeDataBase.GetDbService().GetDbVersion();
                // The slow log is copied only when both variables came back non-empty, and only
                // when the resolved file exists.
                if (!string.IsNullOrWhiteSpace(dualDir) && !string.IsNullOrWhiteSpace(slowLogFile))
                {
                    // The slow-log name is resolved against datadir. If the variable already holds
                    // a rooted path, Path.Combine returns that path unchanged.
                    string slowLogPath = Path.Combine(dualDir, slowLogFile);
                    // The destination must not exist yet, because File.Copy is called without
                    // overwrite.
                    string destinationPath = Path.Combine(folder, Path.GetFileName(slowLogFile));
                    
                    if (File.Exists(slowLogPath))
                    {
                        FileInfo logFile = new FileInfo(slowLogPath);
                        // The limit is 50 * 1024 * 1024 = 52,428,800 bytes. Larger slow-query logs
                        // are cut to their tail.
                        if (logFile.Length <= 50 * 1024 * 1024)
                        {
                            File.Copy(slowLogPath, destinationPath);
                        }
                        else
                        {
                            CopyTail(slowLogPath, destinationPath, 50 * 1024 * 1024);
                        }
                    }
                }
            }
        }

        private static void WriteTableStats(Func<string, DataTable> getTable, string filePath, SQLType type)
        {
            // Any failure is only logged, so missing stats never stop the report.
            try
            {
                var lines = new List<string>();
                long totalBytes = 0;

                // MySQL reads the catalog for the current database. Any other type is handled as
                // SQLite.
                if (type == SQLType.MySQL)
                {
                    // TABLE_ROWS is an estimate for InnoDB tables, hence the "est" in the header.
                    // The rows are listed largest first by data plus index size.
                    const string sql = "SELECT TABLE_NAME, TABLE_ROWS, AUTO_INCREMENT, DATA_LENGTH, INDEX_LENGTH, DATA_FREE, ENGINE, TABLE_COLLATION "
                        + "FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_TYPE = 'BASE TABLE' "
                        + "ORDER BY (DATA_LENGTH + INDEX_LENGTH) DESC";
                    lines.Add("TABLE\tROWS(est)\tAUTO_INCREMENT\tDATA_MB\tINDEX_MB\tTOTAL_MB\tDATA_FREE_MB\tENGINE\tCOLLATION");
                    using (var table = getTable(sql))
                    {
                        if (table == null)
                        {
                            // A null result returns at once, so no stats file is written at all.
                            return;
                        }

                        foreach (DataRow row in table.Rows)
                        {
                            long dataLength = ToLong(row["DATA_LENGTH"]);
                            long indexLength = ToLong(row["INDEX_LENGTH"]);
                            long dataFree = ToLong(row["DATA_FREE"]);
                            // For example, 3,145,728 data bytes plus 1,048,576 index bytes give
                            // 4,194,304, which ToMb prints as "4.0". The same total is added to
                            // the grand total.
                            long total = dataLength + indexLength;
                            totalBytes += total;
                            lines.Add(string.Join("\t",
                                row["TABLE_NAME"],
                                ToLong(row["TABLE_ROWS"]),
                                ToLong(row["AUTO_INCREMENT"]),
                                ToMb(dataLength),
                                ToMb(indexLength),
                                ToMb(total),
                                ToMb(dataFree),
                                row["ENGINE"],
                                row["TABLE_COLLATION"]));
                        }
                    }
                }
                else
                {
                    // The SQLite file size is page count times page size, taken as the total for
                    // the stats file.
                    using (var sizeTable = getTable("SELECT (SELECT * FROM pragma_page_count()) * (SELECT * FROM pragma_page_size()) AS SIZE"))
                    {
                        // The grand total stays 0 when the size query fails or returns no rows.
                        if (sizeTable != null && sizeTable.Rows.Count > 0)
                        {
                            totalBytes = ToLong(sizeTable.Rows[0][0]);
                        }
                    }

                    // Names are collected first and counted afterwards, so each count query runs
                    // after the names table has been disposed.
                    var names = new List<string>();
                    using (var names_table = getTable("SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%' ORDER BY name"))
                    {
                        if (names_table == null)
                        {
                            return;
                        }

                        foreach (object obj in names_table.Rows)
                        {
                            string name = ((DataRow)obj).ItemArray[0]?.ToString();
                            if (!string.IsNullOrWhiteSpace(name))
                            {
                                names.Add(name);
                            }
                        }
                    }

                    // SQLite stats have only two columns. The size is given once, as the grand
                    // total at the end.
                    lines.Add("TABLE\tROWS");
                    foreach (string table in names)
                    {
                        // Embedded double quotes are doubled, so any table name stays a single
                        // quoted identifier.
                        using (var countTable = getTable("SELECT COUNT(*) FROM \"" + table.Replace("\"", "\"\"") + "\""))
                        {
                            // -1 marks a table whose count query returned no table or no rows.
                            long rows = countTable != null && countTable.Rows.Count > 0 ? ToLong(countTable.Rows[0][0]) : -1;
                            lines.Add(table + "\t" + rows);
                        }
                    }
                }

                lines.Add(string.Empty);
                // The file ends with a blank line and then the total in megabytes.
                lines.Add("TOTAL_MB\t" + ToMb(totalBytes));
                File.WriteAllLines(filePath, lines, new UTF8Encoding(false));
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, nameof(WriteTableStats), null);
            }
        }

        /// <summary>
        /// Convert.ToInt64 accepts any numeric type the provider returns for these columns.
        /// </summary>
        private static long ToLong(object value)
        {
            // NULL and DBNull become 0, so a table with no AUTO_INCREMENT still produces a full
            // row.
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt64(value);
        }

        private static string ToMb(long bytes)
        {
            // Bytes are turned into megabytes with one decimal in invariant culture, so the
            // separator is always a dot. For example, 5,242,880 gives "5.0".
            return (bytes / (1024.0 * 1024.0)).ToString("F1", System.Globalization.CultureInfo.InvariantCulture);
        }

        private static void WriteSchemaDump(Func<string, DataTable> getTable, string filePath, SQLType type)
        {
            // Statements are collected in output order: SQLite in sorted type order, MySQL as
            // tables first and then triggers.
            var statements = new List<string>();
            if (type == SQLType.SQLite)
            {
                // The ordering puts tables first, then indexes, triggers and views, so the dump
                // can be replayed in dependency order.
                using (var table = getTable("SELECT sql FROM sqlite_master WHERE sql IS NOT NULL AND name NOT LIKE 'sqlite_%' " +
                    "ORDER BY CASE type WHEN 'table' THEN 1 WHEN 'index' THEN 2 WHEN 'trigger' THEN 3 WHEN 'view' THEN 4 ELSE 5 END"))
                {
                    if (table != null)
                    {
                        foreach (object obj in table.Rows)
                        {
                            string statement = ((DataRow)obj).ItemArray[0]?.ToString();
                            if (!string.IsNullOrWhiteSpace(statement))
                            {
                                // Statements are trimmed and given a closing semicolon, and the
                                // file joins them with a blank line between each.
                                statements.Add(statement.TrimEnd() + ";");
                            }
                        }
                    }
                }
            }
            else if (type == SQLType.MySQL)
            {
                // SHOW TABLES has one column holding the name, and rows with a blank name are
                // skipped.
                var names = new List<string>();
                using (var tables = getTable("SHOW TABLES"))
                {
                    if (tables != null)
                    {
                        foreach (object obj in tables.Rows)
                        {
                            string name = ((DataRow)obj).ItemArray[0]?.ToString();
                            if (!string.IsNullOrWhiteSpace(name))
                            {
                                names.Add(name);
                            }
                        }
                    }
                }

                // Each table gets its own SHOW CREATE TABLE query. A table whose query fails to
                // return a row is left out and the loop goes on.
                foreach (string name in names)
                {
                    // Embedded backticks are doubled for the quoted MySQL identifier.
                    using (var create = getTable("SHOW CREATE TABLE `" + name.Replace("`", "``") + "`"))
                    {
                        // Column 1 of SHOW CREATE TABLE holds the statement.
                        if (create != null && create.Rows.Count > 0 && create.Rows[0].ItemArray.Length > 1)
                        {
                            string statement = create.Rows[0].ItemArray[1]?.ToString();
                            if (!string.IsNullOrWhiteSpace(statement))
                            {
                                statements.Add(statement.TrimEnd() + ";");
                            }
                        }
                    }
                }

                // Triggers come after all tables in the dump, since each one refers to a table
                // created earlier.
                using (var triggers = getTable("SHOW TRIGGERS"))
                {
                    if (triggers != null)
                    {
                        foreach (DataRow row in triggers.Rows)
                        {
                            // "Trigger" is the column of SHOW TRIGGERS that holds the trigger
                            // name.
                            string triggerName = row["Trigger"]?.ToString();
                            if (string.IsNullOrWhiteSpace(triggerName))
                            {
                                continue;
                            }

                            using (var create = getTable("SHOW CREATE TRIGGER `" + triggerName.Replace("`", "``") + "`"))
                            {
                                // Column 2 of SHOW CREATE TRIGGER holds the statement text.
                                if (create != null && create.Rows.Count > 0 && create.Rows[0].ItemArray.Length > 2)
                                {
                                    string statement = create.Rows[0].ItemArray[2]?.ToString();
                                    if (!string.IsNullOrWhiteSpace(statement))
                                    {
                                        statements.Add(statement.TrimEnd() + ";");
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The file is written even when nothing was collected, which leaves it empty.
            File.WriteAllText(filePath, string.Join(Environment.NewLine + Environment.NewLine, statements), new UTF8Encoding(false));
        }

        private static void CopyTail(string source, string destination, long tailBytes)
        {
            // FileShare.ReadWrite lets the copy open a log that the database server still holds
            // open for writing.
            using (var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // This keeps only the last tailBytes. For example, an 80 MB file with a 50 MB
                // limit starts reading at byte 30 MB; a file shorter than the limit starts at 0.
                long start = Math.Max(0, input.Length - tailBytes);
                input.Seek(start, SeekOrigin.Begin);

                // FileMode.Create replaces any existing destination file.
                using (var output = new FileStream(destination, FileMode.Create, FileAccess.Write))
                {
                    // After a mid-file seek, the rest of the partial line is skipped up to the
                    // next '\n' (byte 10), so the copy starts on a whole line. No skip happens
                    // when the whole file is copied.
                    if (start > 0)
                    {
                        int by;
                        do { by = input.ReadByte(); } while (by != -1 && by != 10);
                    }
                    
                    // Everything from the current position to the end is copied, so the result is
                    // at most tailBytes long.
                    input.CopyTo(output);
                }
            }
        }

        private static void GetRetargetNodes(IEnumerable<SupportInfo.Node> nodes, int[] retargetNodes, ref List<SupportInfo.NodeInfo> retargetNodesList)
        {
            // Nodes with no children pass null here, which ends that branch of the recursion.
            if (nodes == null)
            {
                return;
            }

            // The same list is passed down every level, so matches are collected depth-first, each
            // parent before its own children.
            foreach (var node in nodes)
            {
                // Only NodeInfo children are examined and descended into.
                if (node is SupportInfo.NodeInfo nodeInfo)
                {
                    if (retargetNodes.Contains(nodeInfo.HandleByAnim))
                    {
                        retargetNodesList.Add(nodeInfo);
                    }

                    GetRetargetNodes(nodeInfo.Childrens, retargetNodes, ref retargetNodesList);
                }
            }
        }

        private static bool WriteInfo(SupportInfo regInfo, string fileName)
        {
            // Both the memory stream and the reader are disposed when this block ends.
            using (MemoryStream memory = SerializeToStream(regInfo))
            using (StreamReader reader = new StreamReader(memory))
            {
                // The serializer leaves the stream at its end, so it is rewound before reading.
                reader.BaseStream.Seek(0L, SeekOrigin.Begin);
                // The whole serialized XML is read into one string, which is then cleaned and
                // encrypted.
                string str = reader.ReadToEnd();
                // The literal text "0x1F" is removed before encryption.
                str = Regex.Replace(str, @"0x1F", string.Empty);
                // The Crypto helper encrypts the XML with the fixed key and IV arguments, and only
                // its text result is written.
                string XML = Crypto.Encrypt(str, @"<encryption-key>", @"<encryption-iv>");
                // UTF-8 without a byte-order mark, so the file starts exactly with the prefix.
                using (TextWriter writer = new StreamWriter(fileName, false, new UTF8Encoding(false)))
                {
                    // The constant prefix precedes the encrypted payload in the .info file.
                    writer.Write(START_STRING_VERSION_2_XML + XML);
                }
            }

            // Success is judged only by the file existing afterwards.
            return File.Exists(fileName);
        }

        private static MemoryStream SerializeToStream(object objectClass)
        {
            var stream = new MemoryStream();
            // The serializer is built for the runtime type, so a derived object is written with
            // its own members.
            var serializer = new XmlSerializer(objectClass.GetType());
            serializer.Serialize(stream, objectClass);
            // The stream is returned at its end position and unclosed. The caller must rewind it
            // and dispose it.
            return stream;
        }

        private void SafeLoadError(Exception ex)
        {
            try
            {
                // A failure inside logging is swallowed, so error paths that call this never throw
                // a second time.
                Logging.Instance.Error(ex);
            }
            catch
            {
            }
        }

        private void CopyFiles()
        {
            // Clearing first means each send writes a report for that send only.
            _copyReport.Clear();
            _copyReport.AppendLine(@"Support dir: " + SupportDir);
            var advanced = Path.Combine(SupportDir, @"Advanced");
            // Without Advanced nothing can be copied, so only the report so far is written and the
            // whole collection is skipped.
            if (!TryCreateDirectory(advanced))
            {
                WriteCopyReport();
                return;
            }

            // The user's lines come first. Later entries with the same file name overwrite them in
            // Advanced.
            var copyFiles = this.textBoxFiles.Lines.ToList();
            // Empty or illegal paths returned by these queries are dropped by the IsLegalPath
            // check below.
            copyFiles.Add(Maxscript.ExecuteStringMaxscriptQuery("GetMAXIniFile()"));
            copyFiles.Add(Maxscript.ExecuteStringMaxscriptQuery("GetDir #temp + \"\\maxLog.log\""));
            copyFiles.AddRange(GetUserScripts());
            copyFiles.AddRange(GetUserPresets());
            // An empty string comes back when there is no SQLite database. It is listed anyway and
            // dropped by the legality check.
            string dataBase = GetDatabasePath();
            copyFiles.Add(dataBase);
            foreach (string file in copyFiles)
            {
                try
                {
                    if (!AssetPath.IsLegalPath(file))
                    {
                        continue;
                    }

                    // Executables are never copied into the report.
                    if (file.EndsWith(@".exe", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    if (!AssetFile.Exists(file))
                    {
                        _copyReport.AppendLine("[skip] not found: " + file);
                        // Only files the user listed get a message box. Files that were added
                        // automatically are just noted in CopyFiles.log.
                        if (textBoxFiles.Lines.Contains(file))
                        {
                            MessageBox.Show(this, string.Format(Resources.SupportRequest_AttachedFileNotExistFormat, file), Resources.SupportRequest_CopyFileCaption);
                        }

                        continue;
                    }

                    // Files are copied flat by file name, so two sources with the same name
                    // overwrite each other and the last one wins.
                    string target = AssetPath.Combine(advanced, Path.GetFileName(file));
                    AssetFile.Copy(file, target, true);
                    _copyReport.AppendLine("[ok] " + file);
                }
                catch (Exception ex)
                {
                    _copyReport.AppendLine("[fail] " + file + " -> " + ex.Message);
                    SafeLoadError(ex);
                }
            }

            // The fixed install folder under Program Files is inventoried, and only its key and
            // license files are copied.
            string installDir = AssetPath.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Prinotix");
            string installTarget = AssetPath.Combine(SupportDir, Path.GetFileName(installDir));
            string settingsDir = AssetPath.GetDirectoryName(AssetPath.GetDirectoryName(_configFile));
            CollectInstallDir(installDir, installTarget);
            // The log directory is copied into a folder named after its last path segment.
            CopyDirectory(Logging.Instance.Directory, AssetPath.Combine(SupportDir, Path.GetFileName(Logging.Instance.Directory)));
            var pluginPaths = new PluginPaths(_plugin, MaxScript.MaxVersion);
            CopyDirectory(pluginPaths.Logs, AssetPath.Combine(SupportDir, @"logs", "Batch Render&Relink"));
            // The plugin's debug folder lands in temp\Debug, where GenerateSupport later writes
            // the summary file.
            CopyDirectory(pluginPaths.Debug, AssetPath.Combine(SupportDir, @"temp", "Debug"));

            string prinotixDataDir = AssetPath.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Prinotix");
            CopyDirectory(Path.Combine(prinotixDataDir, @"data", "assimp-guard"),
                Path.Combine(SupportDir, @"Prinotix", @"data", "assimp-guard"));

            CopyIniFiles(Path.Combine(prinotixDataDir, @"AI-Engines", "config"),
                Path.Combine(SupportDir, @"Prinotix", @"AI-Engines", "config"));
            // Only *.key files directly in the local data folder are taken. A missing folder gives
            // an empty list.
            string[] licenceFiles = Directory.Exists(prinotixDataDir)
                ? Directory.GetFiles(prinotixDataDir, "*.key", SearchOption.TopDirectoryOnly)
                : Array.Empty<string>();
            if (licenceFiles.Length == 0)
            {
                _copyReport.AppendLine("[skip] no *.key in: " + prinotixDataDir);
            }

            // Key files go to a LocalApplicationData subfolder under a folder named after the data
            // directory.
            string keyDir = AssetPath.Combine(SupportDir, Path.GetFileName(prinotixDataDir) + @"\LocalApplicationData\");
            // The result is not checked. If creation fails, each key copy below fails on its own
            // and is logged as [fail].
            TryCreateDirectory(keyDir);
            foreach (string key in licenceFiles)
            {
                try
                {
                    string keyTarget = AssetPath.Combine(keyDir, Path.GetFileName(key));
                    AssetFile.Copy(key, AssetPath.GetFullPath(keyTarget), true);
                    _copyReport.AppendLine("[ok] " + key);
                }
                catch (Exception ex)
                {
                    _copyReport.AppendLine("[fail] " + key + " -> " + ex.Message);
                    SafeLoadError(ex);
                }
            }

            // The settings folder two levels above the config file is copied straight into the
            // session root.
            CopyDirectory(settingsDir, SupportDir);
            // The duplicate clean-up runs only when the database file was found, since its file
            // name is the search pattern.
            if (AssetFile.Exists(dataBase))
            {
                var fileName = Path.GetFileName(dataBase);
                var keep = AssetPath.Combine(advanced, fileName);
                // The settings copy can bring in more copies of the database file. Only the copy
                // in Advanced is kept, so the archive holds the database once.
                foreach (string copied in Directory.GetFiles(SupportDir, fileName, SearchOption.AllDirectories))
                {
                    try
                    {
                        if (!AssetPath.IsPathEquals(copied, keep))
                        {
                            AssetFile.Delete(copied);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Help and cache are removed after the settings copy, which may have brought them in.
            DeleteDirectory(AssetPath.Combine(SupportDir, @"Help"));
            DeleteDirectory(AssetPath.Combine(SupportDir, @"cache"));
            // The report is written last, so it lists every step above, including the settings
            // copy.
            WriteCopyReport();
        }

        /// <summary>
        /// Callers get false instead of an exception, and the failure is already in the report.
        /// </summary>
        private bool TryCreateDirectory(string directory)
        {
            try
            {
                Directory.CreateDirectory(directory);
                return true;
            }
            catch (Exception ex)
            {
                _copyReport.AppendLine("[fail] create dir " + directory + " -> " + ex.Message);
                SafeLoadError(ex);
                return false;
            }
        }

        private void WriteCopyReport()
        {
            try
            {
                // The log sits in the session root, so it is packed into the zip with everything
                // else.
                File.WriteAllText(Path.Combine(SupportDir, "CopyFiles.log"), _copyReport.ToString(), new UTF8Encoding(false));
            }
            catch (Exception ex)
            {
                SafeLoadError(ex);
            }
        }

        private IEnumerable<string> GetUserPresets()
        {
            // RenderSettings.xml must sit in the same folder as the config file, or no presets are
            // collected.
            var settingsFile = Path.Combine(AssetPath.GetDirectoryName(_configFile), "RenderSettings.xml");
            if (!File.Exists(settingsFile))
            {
                return Array.Empty<string>();
            }

            RenderSettings settings = RenderSettings.Load(settingsFile);
            var presets = new List<string>();
            foreach (KeyValuePair<AssetCategory, RenderSettings.CategoryData> renderData in settings.CategoryRenderData)
            {
                if (renderData.Value.CustomStudio != null)
                {
                    // The custom studio path is added through AddUnique, and its second argument
                    // is passed as true.
                    presets.AddUnique(renderData.Value.CustomStudio, true);
                }

                if (renderData.Value.Presets != null)
                {
                    presets.AddRange(renderData.Value.Presets);
                }
            }

            // Paths that differ only in case count as one, and files that no longer exist are
            // removed, so only existing files are returned.
            presets = presets.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            presets.RemoveAll(file => !File.Exists(file));

            return presets;
        }

        private string GetDatabasePath()
        {
            // Without the config file or database support there is nothing to look up, and the
            // empty string tells CopyFiles to skip it.
            if (!File.Exists(_configFile) || !_plugin.SupportDataBase())
            {
                return string.Empty;
            }

            string dataFolder = ((Settings)_settings).DataBase.SQLiteDirectory;
            if (string.IsNullOrWhiteSpace(dataFolder))
            {
                return string.Empty;
            }

            // The variable now holds the file path: the SQLite directory plus the plugin name and
            // ".db".
            dataFolder = Path.Combine(dataFolder, _plugin + ".db");
            if (!File.Exists(dataFolder))
            {
                return string.Empty;
            }

            return dataFolder;
        }

        private IEnumerable<string> GetUserScripts()
        {
            var filesList = new List<string>();
            var scriptConfig = Path.Combine(AssetPath.GetDirectoryName(_configFile), "UserInterface.xml");
            if (!File.Exists(scriptConfig))
            {
                return filesList;
            }

            try
            {
                var xDoc = new XmlDocument();
                xDoc.Load(scriptConfig);

                // The XPath matches Path elements under InterfaceElement children of the root. A
                // missing root gives null and an empty list.
                var files = xDoc.DocumentElement?.SelectNodes("InterfaceElement/Path");
                if (files != null)
                {
                    foreach (XmlNode node in files)
                    {
                        // Only paths that exist as files are kept. A parse error still returns the
                        // files found before it.
                        if (File.Exists(node.InnerText))
                        {
                            filesList.Add(node.InnerText);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SafeLoadError(ex);
            }

            return filesList;
        }

        private void CollectInstallDir(string installDir, string targetDir)
        {
            if (!Directory.Exists(installDir))
            {
                _copyReport.AppendLine("[skip] no install dir: " + installDir);
                return;
            }

            if (!TryCreateDirectory(targetDir))
            {
                return;
            }

            // The inventory starts with the install path and a blank line. Then comes one
            // tab-separated line per file: relative path, size in bytes, last write time and file
            // version.
            var inventory = new StringBuilder();
            inventory.AppendLine(installDir);
            inventory.AppendLine();
            // The extension match ignores case, so ".KEY" and ".Lic" are copied too.
            string[] extract = { ".key", ".lic" };
            try
            {
                foreach (string file in Directory.GetFiles(installDir, "*", SearchOption.AllDirectories))
                {
                    // This is the path relative to the install directory. For example, "C:\Program
                    // Files\Prinotix\bin\a.key" becomes "bin\a.key".
                    string rel = file.Substring(installDir.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    try
                    {
                        var info = new FileInfo(file);
                        string version = GetFileVersion(file);
                        inventory.AppendLine($"{rel}\t{info.Length}\t{info.LastWriteTime:yyyy-MM-dd HH:mm}\t{version}");
                        // Only .key and .lic files are copied, keeping their subfolders. Every
                        // other file is only listed in the inventory.
                        if (!extract.Contains(info.Extension, StringComparer.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        string target = AssetPath.Combine(targetDir, rel);
                        // The target subfolder is created first so nested key and license files
                        // keep their relative layout.
                        TryCreateDirectory(AssetPath.GetDirectoryName(target));
                        AssetFile.Copy(file, target, true);
                        _copyReport.AppendLine("[ok] " + file);
                    }
                    catch (Exception ex)
                    {
                        // A per-file error is written into the inventory, and the scan goes on.
                        inventory.AppendLine(rel + "\t<error: " + ex.Message + ">");
                    }
                }

                // The inventory is written only after the full scan. An error in listing the
                // folder skips it and logs [fail].
                File.WriteAllText(AssetPath.Combine(targetDir, "install-inventory.txt"), inventory.ToString(), new UTF8Encoding(false));
                _copyReport.AppendLine("[ok] inventory " + installDir);
            }
            catch (Exception ex)
            {
                _copyReport.AppendLine("[fail] inventory " + installDir + " -> " + ex.Message);
                SafeLoadError(ex);
            }
        }

        private static string GetFileVersion(string file)
        {
            try
            {
                // Files with no version resource give an empty FileVersion, which is turned into
                // an empty column.
                var info = FileVersionInfo.GetVersionInfo(file);
                // An empty string is returned for files without version info or that cannot be
                // read, keeping the inventory columns aligned.
                return string.IsNullOrWhiteSpace(info.FileVersion) ? string.Empty : info.FileVersion;
            }
            catch
            {
                return string.Empty;
            }
        }

        private void CopyIniFiles(string source, string target)
        {
            try
            {
                if (!Directory.Exists(source))
                {
                    _copyReport.AppendLine("[skip] no source dir: " + source);
                    return;
                }

                // Only .ini files directly in the folder are copied, flat, into the target.
                string[] files = Directory.GetFiles(source, "*.ini", SearchOption.TopDirectoryOnly);
                if (files.Length == 0)
                {
                    _copyReport.AppendLine("[skip] no *.ini in: " + source);
                    return;
                }

                // An empty source folder gets no target folder, because this check runs after the
                // file count.
                if (!TryCreateDirectory(target))
                {
                    return;
                }

                foreach (string file in files)
                {
                    try
                    {
                        AssetFile.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
                        _copyReport.AppendLine("[ok] " + file);
                    }
                    catch (Exception ex)
                    {
                        _copyReport.AppendLine("[fail] " + file + " -> " + ex.Message);
                        SafeLoadError(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                _copyReport.AppendLine("[fail] dir " + source + " -> " + ex.Message);
                SafeLoadError(ex);
            }
        }

        private void CopyDirectory(string source, string target, bool overwrite = true)
        {
            try
            {
                if (!Directory.Exists(source))
                {
                    _copyReport.AppendLine("[skip] no source dir: " + source);
                    return;
                }

                // The directory copy merges into the target and creates it when needed. With
                // overwrite set, files of the same name are replaced.
                FileSystem.CopyDirectory(source, target, overwrite);
                _copyReport.AppendLine("[ok] dir " + source);
            }
            catch (Exception ex)
            {
                _copyReport.AppendLine("[fail] dir " + source + " -> " + ex.Message);
                SafeLoadError(ex);
            }
        }

        private void DeleteDirectory(string source)
        {
            try
            {
                if (Directory.Exists(source))
                {
                    // Missing folders are skipped, and any error is only logged.
                    FileSystem.DeleteDirectory(source, DeleteDirectoryOption.DeleteAllContents);
                }
            }
            catch (Exception ex)
            {
                SafeLoadError(ex);
            }
        }

        private void UploadFile(SupportInfo supportInfo, string zipFile)
        {
            // buttonSend_Click returns early while the client is busy, so this branch is not
            // reached from there.
            if (_webClient != null && _webClient.IsBusy)
            {
                _webClient.CancelAsync();
                // This waits on the UI thread in 100 ms steps until the cancelled upload has
                // really stopped, before _webClient is replaced.
                while (_webClient.IsBusy)
                {
                    Thread.Sleep(100);
                }
            }

            // A new client is made for each upload, and OnClosed disposes only the latest one.
            _webClient = new WebClient { Encoding = Encoding.UTF8 };
            _webClient.UploadFileCompleted += webClient_UploadFileCompleted;
            _webClient.UploadProgressChanged += webClient_UploadProgressChanged;
            buttonSend.Text = Resources.Common_Cancel;
            // Expect100Continue is a static setting, so it affects every HTTP request in the
            // process, not only this upload.
            ServicePointManager.Expect100Continue = true;
            var url = GetUrl(supportInfo);
            try
            {
                // Only the size and URL length are logged, not the URL, which carries the user's
                // name and e-mail.
                double megabytes = new FileInfo(zipFile).Length / 1024.0 / 1024.0;
                Logging.Instance.Info(string.Format("[SupportRequest] upload {0:F1} Mb, url length {1}", megabytes, url.AbsoluteUri.Length));
            }
            catch (Exception ex)
            {
                SafeLoadError(ex);
            }

            // The zip path is passed as the user token. The completion handler reads it back from
            // UserState to delete or reveal the file.
            _webClient.UploadFileAsync(url, "POST", zipFile, zipFile);
        }

        private void zip_CompressFiles(object sender, global::Prinotix.IO.Zip.ProgressEventArgs e)
        {
            // Values above Maximum would make the progress bar throw, so they are ignored.
            if (e.PercentComplete <= progressBar1.Maximum)
            {
                progressBar1.Value = e.PercentComplete;
            }
        }

        private void SupportProgressUpdate(int newVal)
        {
            // Each gathering step adds 7 percent. For example, step 11 gives 77. A value above
            // Maximum (default 100) falls back to 10, so step 15 (105) shows 10.
            var progressSupport = newVal * 7;
            if (progressSupport > progressBar1.Maximum)
            {
                progressSupport = 10;
            }

            progressBar1.Value = progressSupport;
        }

        private void webClient_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            if (e.TotalBytesToSend <= 0)
            {
                return;
            }

            // For example, 3 MB sent of 12 MB gives 25. A zero or unknown total is skipped to
            // avoid dividing by zero.
            int percent = (int)(e.BytesSent * 100 / e.TotalBytesToSend);
            // A value of 0 is not set, so early progress events do not reset the bar.
            if (percent > 0 && percent <= progressBar1.Maximum)
            {
                progressBar1.Value = percent;
            }
        }

        private Uri GetUrl(SupportInfo supportInfo)
        {
            var url = new StringBuilder();
            // The query holds bug_report=1, the numeric product id, a subject of the plugin name
            // plus "-Bug-report", the shortened description, the sender's mail and name, the
            // optional platform and the version. Each value is escaped.
            url.Append(WebInfo.Site + "prinotix-content/plugins/common/user_uploads.php?bug_report=1&product_id=");
            url.Append(((int)_plugin).ToString(System.Globalization.CultureInfo.InvariantCulture));
            url.AppendFormat("&subject={0}-{1}", Escape(_plugin.ToString()), "Bug-report");
            url.Append("&message=");
            // The description is cut to 1500 characters plus an ellipsis before escaping, to limit
            // URL length. The full text is in the summary file.
            url.Append(Escape(Truncate(textBoxDescription.Text, MAX_MESSAGE_IN_URL)));
            url.Append("&from_mail=" + Escape(textBoxEmail.Text));
            url.Append("&from_name=" + Escape(textBoxName.Text));
            // GenerateSupport returns null when the summary could not be written, and then the
            // platform field is left out.
            if (supportInfo != null)
            {
                url.Append("&platform=" + Escape(supportInfo.Max3dInfo.MaxVersionFull.ToString()));
            }

            url.Append("&product_version=" + Escape(_version));
            // The Uri constructor throws UriFormatException when WebInfo.Site does not form an
            // absolute URI.
            return new Uri(url.ToString());
        }

        /// <summary>
        /// Uri.EscapeDataString percent-encodes reserved characters, so "a b&amp;c" becomes
        /// "a%20b%26c" and cannot split the query.
        /// </summary>
        private static string Escape(string value)
        {
            // Null or empty input gives an empty parameter value instead of an exception.
            return string.IsNullOrEmpty(value) ? string.Empty : Uri.EscapeDataString(value);
        }

        /// <summary>
        /// This is the most description characters sent in the URL, not counting the added
        /// ellipsis.
        /// </summary>
        private const int MAX_MESSAGE_IN_URL = 1500;

        /// <summary>
        /// For example, a WebException with a protocol error and a 500 reply gives its message
        /// followed by " [ProtocolError] HTTP 500 InternalServerError", and each inner exception
        /// adds a line below.
        /// </summary>
        private static string GetDetailedMessage(Exception exception)
        {
            var sb = new StringBuilder();
            // This walks the inner-exception chain, one line per level, and adds the WebException
            // status and HTTP code when present.
            for (Exception ex = exception; ex != null; ex = ex.InnerException)
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }

                sb.Append(ex.Message);
                if (ex is WebException we)
                {
                    sb.Append(" [").Append(we.Status).Append(']');
                    if (we.Response is HttpWebResponse response)
                    {
                        sb.Append(" HTTP ").Append((int)response.StatusCode).Append(' ').Append(response.StatusCode);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// For example, a 1600-character text returns its first 1500 characters plus "…", which is
        /// 1501 characters. Null and empty values are returned unchanged.
        /// </summary>
        private static string Truncate(string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
            {
                return value;
            }

            return value.Substring(0, maxLength) + "…";
        }

        /// <summary>
        /// WebClient raises this on the context captured when the upload started, here the UI
        /// thread, so the form's controls can be used directly.
        /// </summary>
        private void webClient_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            string message = null;
            string caption = Resources.SupportRequest_SupportRequestCaption;
            MessageBoxIcon icon = MessageBoxIcon.None;
            // UserState carries the zip path that was passed as the last argument of
            // UploadFileAsync.
            string file = (e.UserState == null) ? "" : e.UserState.ToString();
            bool upload = false;
            try
            {
                // Reading e.Result after a cancel or an error throws, so only the success branch
                // reads it.
                if (e.Cancelled)
                {
                    message = Resources.SupportRequest_SendCanceled;
                }
                else if (e.Error != null)
                {
                    SafeLoadError(e.Error);
                    message = string.Format(Resources.SupportRequest_FailedToSendFormat, GetDetailedMessage(e.Error));
                    icon = MessageBoxIcon.Warning;
                }
                else
                {
                    message = Resources.SupportRequest_MessageSentSuccess;
                    // Success counts only when the server returned a result body. A completed
                    // upload with a null result still keeps the zip.
                    if (e.Result != null)
                    {
                        upload = true;
                        }

                    icon = MessageBoxIcon.Information;
                }

                MessageBox.Show(this, message, caption, MessageBoxButtons.OK, icon);
            }
            catch (Exception ex)
            {
                SafeLoadError(ex);
                // If showing the message failed after a successful upload, no second box is shown.
                if (!upload)
                {
                    message = message ?? ex.Message;
                    MessageBox.Show(this, message, caption);
                }
            }

            // File.Exists returns false for the empty string, so a missing UserState skips all
            // clean-up.
            if (File.Exists(file))
            {
                try
                {
                    // The zip is deleted after success or cancel. After an error it is kept and
                    // shown in Explorer so it can be sent by hand.
                    if (upload || e.Cancelled)
                    {
                        File.Delete(file);
                    }
                    else
                    {
                        message = string.Format(Resources.SupportRequest_SendManuallyFormat, @"support@vendor.example");
                        MessageBox.Show(this, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // Explorer is found in the parent of the system directory, which is the
                        // Windows folder.
                        var explorerPath = AssetPath.Combine(AssetPath.GetDirectoryName(Environment.SystemDirectory), "explorer.exe");
                        // /select opens Explorer with the zip already highlighted.
                        Process.Start(new ProcessStartInfo { FileName = explorerPath, Arguments = $"/e, /select, \"{e.UserState}\"" });
                    }
                }
                catch (Exception ex)
                {
                    // A failure to delete or open Explorer goes only to the trace output, with no
                    // message box.
                    Trace.WriteLine(ex.Message);
                }
            }

            // The button goes back from Cancel to Send, and the bar is cleared for a new attempt.
            buttonSend.Text = Resources.SupportRequest_SendReport;
            progressBar1.Value = 0;

            // The non-short-circuit | evaluates both sides. The form closes when it was hidden
            // during upload or when the upload returned a result.
            if (!Visible | upload)
            {
                Close();
            }
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            // Close runs OnClosing, which postpones the close while an upload is busy.
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The name is saved trimmed. The e-mail is saved only when it contains "@".
            if (textBoxName.Text.Length > 0)
            {
                ((IPreferences)_settings).Preferences.AddSetting<string>(PrefNames.SupportRequestName,
                    textBoxName.Text.TrimEnd().TrimStart());
            }

            if (textBoxEmail.Text.Contains(@"@"))
            {
                ((IPreferences)_settings).Preferences.AddSetting<string>(PrefNames.SupportRequestEmail, textBoxEmail.Text.Trim());
            }

            // While an upload runs, the form is only hidden and closing is cancelled. The
            // completion handler then closes it, because Visible is false there.
            if (_webClient != null && _webClient.IsBusy)
            {
                Visible = false;
                e.Cancel = true;
            }

            // Settings are saved even when closing is postponed for a running upload.
            _settings.Save();
            // The base call raises the Closing event with e.Cancel possibly already set.
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Any client still busy is cancelled before it is disposed.
            if (_webClient != null)
            {
                // The upload is cancelled when the form really closes.
                if (_webClient.IsBusy)
                {
                    _webClient.CancelAsync();
                }

                _webClient.Dispose();
            }

            try
            {
                // Normally this is already null because the send handler clears it. The finally
                // block ensures the field is cleared even if Dispose throws.
                _session?.Dispose();
            }
            finally
            {
                _session = null;
            }

            base.OnClosed(e);
        }

        /// <summary>
        /// One report's working folder and its lock. The open lock stream marks the folder live,
        /// and Dispose deletes the folder and then the lock. The static members create new sessions
        /// and sweep dead ones under a root.
        /// </summary>
        private sealed class SupportSession : IDisposable
        {
            /// <summary>
            /// The lock file's path, kept so Dispose can delete it after the stream is closed.
            /// </summary>
            private readonly string _lockFile;
            /// <summary>
            /// This stream is held open with FileShare.None for the session's lifetime. It is owned
            /// by the session and closed only in Dispose.
            /// </summary>
            private FileStream _lockStream;
            private bool _disposed;

            /// <summary>
            /// The constructor is private, so every session is made by Create after its lock and
            /// folder were checked.
            /// </summary>
            private SupportSession(string reportId, string directoryPath, string lockFile, FileStream lockStream)
            {
                ReportId = reportId;
                DirectoryPath = directoryPath;
                _lockFile = lockFile;
                _lockStream = lockStream;
            }

            public string ReportId { get; }
            public string DirectoryPath { get; }

            public static SupportSession Create(string root)
            {
                // When the root already exists this changes nothing.
                Directory.CreateDirectory(root);
                Exception lastException = null;
                // Each attempt makes a fresh 8-character id, so a name collision on one attempt
                // does not repeat on the next. A failed attempt removes its partial directory and
                // lock and waits 100 ms. After 20 failures an IOException is thrown that wraps the
                // last error.
                for (int attempt = 0; attempt < 20; attempt++)
                {
                    // The "N" format gives 32 hex digits with no dashes, and the first 8 become
                    // the report id used in the zip name.
                    string reportId = Guid.NewGuid().ToString("N").Substring(0, 8);
                    // The name is the local time as year-month-day, a dash, hour-minute-second,
                    // another dash and the report id. The lock file uses the same name with
                    // ".lock".
                    string name = DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + reportId;
                    string lockFile = Path.Combine(root, name + ".lock");
                    string directoryPath = Path.Combine(root, name);
                    FileStream lockStream = null;
                    try
                    {
                        // The lock file is created with CreateNew and FileShare.None, and it stays
                        // open for the life of the session. A second dialog, in this process or
                        // another, cannot take the same name. CleanupAbandoned cannot open a lock
                        // that a live session still holds.
                        lockStream = new FileStream(lockFile, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
                        Directory.CreateDirectory(directoryPath);
                        // A new directory that already has entries belongs to someone else.
                        // Throwing sends the loop on to a new id instead of mixing two reports.
                        if (Directory.EnumerateFileSystemEntries(directoryPath).Any())
                        {
                            throw new IOException("Support directory is not empty: " + directoryPath);
                        }

                        // Writing and deleting an empty probe file checks that the directory can
                        // be written to before the session is handed out.
                        string probe = Path.Combine(directoryPath, ".probe");
                        File.WriteAllText(probe, string.Empty);
                        File.Delete(probe);
                        // The open lock stream passes to the new session here. It is no longer
                        // disposed by this method.
                        return new SupportSession(reportId, directoryPath, lockFile, lockStream);
                    }
                    catch (Exception ex)
                    {
                        lastException = ex;
                        lockStream?.Dispose();
                        TryDelete(directoryPath, lockFile);
                        Thread.Sleep(100);
                    }
                }

                // The last error is kept as the inner exception, so the logged message shows the
                // real cause.
                throw new IOException("Cannot prepare support directory under '" + root + "'.", lastException);
            }

            public static void CleanupAbandoned(string root)
            {
                if (!Directory.Exists(root))
                {
                    return;
                }

                // Only lock files directly under the root are looked at, matching where Create
                // puts them.
                foreach (string lockFile in Directory.GetFiles(root, "*.lock"))
                {
                    try
                    {
                        // The directory path comes from the lock file name, relying on the naming
                        // pattern used by Create.
                        string name = Path.GetFileNameWithoutExtension(lockFile);
                        string directoryPath = Path.Combine(root, name);
                        // The open succeeds only when no session holds this lock. For a live
                        // session it throws IOException, and the catch below skips that directory.
                        using (new FileStream(lockFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                        {
                            if (Directory.Exists(directoryPath))
                            {
                                Directory.Delete(directoryPath, true);
                            }
                        }

                        // The lock is deleted after its own stream is closed, so no handle from
                        // this method blocks the delete.
                        File.Delete(lockFile);
                    }
                    catch (IOException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }

                // This pass relies on each lock file being named as its directory plus ".lock".
                // Any directory without a matching lock is treated as a leftover and removed.
                foreach (string directory in Directory.GetDirectories(root))
                {
                    // Directories whose lock was just removed in the pass above are caught here
                    // too, if their delete failed there.
                    if (!File.Exists(directory + ".lock"))
                    {
                        try
                        {
                            Directory.Delete(directory, true);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            /// <summary>
            /// Errors are swallowed at each step, so Dispose never throws and the later steps still
            /// run.
            /// </summary>
            public void Dispose()
            {
                if (_disposed)
                {
                    return;
                }

                // The flag is set before cleanup, so a second Dispose (from the send finally block
                // and again from OnClosed) does nothing.
                _disposed = true;
                try
                {
                    // The folder is deleted while the lock is still open, which keeps other sweeps
                    // away from it.
                    if (Directory.Exists(DirectoryPath))
                    {
                        Directory.Delete(DirectoryPath, true);
                    }
                }
                catch (Exception)
                {
                }

                // The lock is released only after the directory is gone. While it is held, no
                // cleanup pass elsewhere can claim the directory halfway through deletion.
                _lockStream?.Dispose();
                _lockStream = null;
                try
                {
                    // The stream is closed above, so only a handle held elsewhere can stop this
                    // delete.
                    if (File.Exists(_lockFile))
                    {
                        File.Delete(_lockFile);
                    }
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Each delete is tried on its own, so a failure to remove the folder still lets the
            /// lock file go.
            /// </summary>
            private static void TryDelete(string directoryPath, string lockFile)
            {
                try
                {
                    if (Directory.Exists(directoryPath))
                    {
                        Directory.Delete(directoryPath, true);
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    if (File.Exists(lockFile))
                    {
                        File.Delete(lockFile);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// These regexes are joined with "|" and passed to CompressFolder as exclusions. The DLL
        /// rule drops a .dll unless the text after a backslash contains Prinotix, License or winapi.
        /// </summary>
        private static readonly string[]  ExcludePatterns =
        {
            @"\.pdf$", @"\.sql$", @"\.chm$", @"\.zip$", @"\.db\-shm$", @"\.db\-wal$", @"\.exe$",
            @"\\(?!.*(Prinotix|License|winapi))[^\\]*\.dll$", @"\.dll\${1,}$", @"\.backup.*\.db$",
            @"embedding_mirror\.db$", @"defaultIcons\.db$", @"reference_sets\.db$", @"AssetSQLiteCache\.db$",
            @"\\unins[^\\]*\.(dat|msg)$"
        };

        /// <summary>
        /// Designer-built layout. All visible texts set here are replaced by ApplyLocalization, and
        /// groupBox1 and the form can then be made taller by FixClipboardButtonLayout.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBoxInfo = new Prinotix.Forms.GroupBox();
            this.linkLabelForum = new System.Windows.Forms.LinkLabel();
            this.labelAdditionalInfo = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxName = new Prinotix.Forms.TextBoxEx();
            this.groupBox1 = new Prinotix.Forms.GroupBox();
            this.buttonImageClipboard = new Prinotix.Forms.Button();
            this.textBoxFiles = new Prinotix.Forms.TextBoxEx();
            this.labelFiles = new System.Windows.Forms.Label();
            this.textBoxDescription = new Prinotix.Forms.TextBoxEx();
            this.labelDescription = new System.Windows.Forms.Label();
            this.textBoxEmail = new Prinotix.Forms.TextBoxEx();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.buttonSend = new Prinotix.Forms.Button();
            this.buttonClose = new Prinotix.Forms.Button();
            this.groupBoxInfo.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxInfo
            // 
            this.groupBoxInfo.Controls.Add(this.linkLabelForum);
            this.groupBoxInfo.Controls.Add(this.labelAdditionalInfo);
            this.groupBoxInfo.Controls.Add(this.label1);
            this.groupBoxInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxInfo.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBoxInfo.Location = new System.Drawing.Point(2, 2);
            this.groupBoxInfo.Name = "groupBoxInfo";
            this.groupBoxInfo.Size = new System.Drawing.Size(321, 125);
            this.groupBoxInfo.TabIndex = 0;
            this.groupBoxInfo.TabStop = false;
            this.groupBoxInfo.Text = "Information:";
            // 
            // linkLabelForum
            // 
            this.linkLabelForum.AutoSize = true;
            this.linkLabelForum.Location = new System.Drawing.Point(125, 102);
            this.linkLabelForum.Name = "linkLabelForum";
            this.linkLabelForum.Size = new System.Drawing.Size(71, 13);
            this.linkLabelForum.TabIndex = 2;
            this.linkLabelForum.TabStop = true;
            this.linkLabelForum.Text = "Link to Forum";
            // 
            // labelAdditionalInfo
            // 
            this.labelAdditionalInfo.AutoSize = true;
            this.labelAdditionalInfo.Location = new System.Drawing.Point(7, 57);
            this.labelAdditionalInfo.Name = "labelAdditionalInfo";
            this.labelAdditionalInfo.Size = new System.Drawing.Size(35, 13);
            this.labelAdditionalInfo.TabIndex = 1;
            this.labelAdditionalInfo.Text = "label2";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(273, 26);
            this.label1.TabIndex = 0;
            this.label1.Text = "Please click 'Send Report' to send the report\r\nto the developer and help improve" +
    " the quality of this tool.";
            // 
            // textBoxName
            // 
            this.textBoxName.Dock = System.Windows.Forms.DockStyle.Top;
            this.textBoxName.Location = new System.Drawing.Point(6, 32);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(309, 20);
            this.textBoxName.TabIndex = 1;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.buttonImageClipboard);
            this.groupBox1.Controls.Add(this.textBoxFiles);
            this.groupBox1.Controls.Add(this.labelFiles);
            this.groupBox1.Controls.Add(this.textBoxDescription);
            this.groupBox1.Controls.Add(this.labelDescription);
            this.groupBox1.Controls.Add(this.textBoxEmail);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.textBoxName);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBox1.Location = new System.Drawing.Point(2, 127);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox1.Size = new System.Drawing.Size(321, 454);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            // 
            // buttonImageClipboard
            // 
            this.buttonImageClipboard.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.buttonImageClipboard.Location = new System.Drawing.Point(152, 422);
            this.buttonImageClipboard.Name = "buttonImageClipboard";
            this.buttonImageClipboard.Size = new System.Drawing.Size(163, 28);
            this.buttonImageClipboard.TabIndex = 11;
            this.buttonImageClipboard.Text = "Get Image from Clipboard";
            this.buttonImageClipboard.UseVisualStyleBackColor = false;
            // 
            // textBoxFiles
            // 
            this.textBoxFiles.Dock = System.Windows.Forms.DockStyle.Top;
            this.textBoxFiles.Location = new System.Drawing.Point(6, 342);
            this.textBoxFiles.Multiline = true;
            this.textBoxFiles.Name = "textBoxFiles";
            this.textBoxFiles.Size = new System.Drawing.Size(309, 76);
            this.textBoxFiles.TabIndex = 10;
            // 
            // labelFiles
            // 
            this.labelFiles.AutoSize = true;
            this.labelFiles.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelFiles.Location = new System.Drawing.Point(6, 292);
            this.labelFiles.MinimumSize = new System.Drawing.Size(0, 50);
            this.labelFiles.Name = "labelFiles";
            this.labelFiles.Size = new System.Drawing.Size(150, 50);
            this.labelFiles.TabIndex = 9;
            this.labelFiles.Text = "Attach file(s).\r\nScreenshot, scene or another.\r\nType one file name per line.";
            this.labelFiles.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxDescription
            // 
            this.textBoxDescription.Dock = System.Windows.Forms.DockStyle.Top;
            this.textBoxDescription.Location = new System.Drawing.Point(6, 164);
            this.textBoxDescription.Multiline = true;
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.Size = new System.Drawing.Size(309, 160);
            this.textBoxDescription.TabIndex = 7;
            // 
            // labelDescription
            // 
            this.labelDescription.AutoSize = true;
            this.labelDescription.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelDescription.Location = new System.Drawing.Point(6, 140);
            this.labelDescription.MinimumSize = new System.Drawing.Size(0, 24);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(63, 24);
            this.labelDescription.TabIndex = 8;
            this.labelDescription.Text = "Description:";
            this.labelDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxEmail
            // 
            this.textBoxEmail.Dock = System.Windows.Forms.DockStyle.Top;
            this.textBoxEmail.Location = new System.Drawing.Point(6, 76);
            this.textBoxEmail.Name = "textBoxEmail";
            this.textBoxEmail.Size = new System.Drawing.Size(309, 20);
            this.textBoxEmail.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Dock = System.Windows.Forms.DockStyle.Top;
            this.label3.Location = new System.Drawing.Point(6, 52);
            this.label3.MinimumSize = new System.Drawing.Size(0, 24);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(120, 24);
            this.label3.TabIndex = 4;
            this.label3.Text = "Email Address (required)";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Dock = System.Windows.Forms.DockStyle.Top;
            this.label2.Location = new System.Drawing.Point(6, 19);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(82, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Name (required)";
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.progressBar1.Location = new System.Drawing.Point(2, 586);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(321, 18);
            this.progressBar1.TabIndex = 3;
            // 
            // buttonSend
            // 
            this.buttonSend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonSend.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonSend.Location = new System.Drawing.Point(2, 613);
            this.buttonSend.Name = "buttonSend";
            this.buttonSend.Size = new System.Drawing.Size(211, 28);
            this.buttonSend.TabIndex = 12;
            this.buttonSend.Text = "Send Report";
            this.buttonSend.UseVisualStyleBackColor = false;
            this.buttonSend.Click += new System.EventHandler(this.buttonSend_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(219, 613);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(104, 28);
            this.buttonClose.TabIndex = 13;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = false;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // SupportRequest
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(325, 646);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonSend);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBoxInfo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SupportRequest";
            this.Padding = new System.Windows.Forms.Padding(2);
            this.Text = "SupportRequest";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.groupBoxInfo.ResumeLayout(false);
            this.groupBoxInfo.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Only the designer container is disposed here. The web client and the session are
        /// released in OnClosed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Private members

        /// <summary>
        /// Null until the first upload. After that it is the latest client, whose IsBusy drives
        /// Send-as-Cancel and the hide-on-close behaviour.
        /// </summary>
        private System.Net.WebClient _webClient;

        #endregion Private members

        #region Private members

        /// <summary>
        /// Loaded once in the constructor. It is read for preferences and the SQLite folder, and
        /// saved in OnClosing.
        /// </summary>
        private SettingsBase _settings;

        #endregion Private members

        #region Controls;

        /// <summary>
        /// The designer container stays null unless the designer adds components, which Dispose
        /// checks for.
        /// </summary>
        private IContainer components = null;
        private Prinotix.Forms.GroupBox groupBoxInfo;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.LinkLabel linkLabelForum;
        private System.Windows.Forms.Label labelAdditionalInfo;
        private System.Windows.Forms.TextBox textBoxName;
        private Prinotix.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox textBoxEmail;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelFiles;
        private System.Windows.Forms.TextBox textBoxDescription;
        private System.Windows.Forms.Label labelDescription;
        private Prinotix.Forms.Button buttonImageClipboard;
        private System.Windows.Forms.TextBox textBoxFiles;
        private System.Windows.Forms.ProgressBar progressBar1;
        private Prinotix.Forms.Button buttonSend;
        private Prinotix.Forms.Button buttonClose;
        #endregion Controls;
    }
}
