/*
 * Installs, moves or removes a per-user demo asset folder and downloads asset packs into it. The
 * constructor reads DemoAssets.ini to set InstallDemo and DemoPath. ProcessDemoAssets either
 * deletes the folder and rewrites the ini, or moves the folder, stores the new Path in the ini and
 * starts DownloadDemoModels. That method fetches a pack list. Its handler starts one ExtWebClient
 * for each pack that is not up to date, and each file completion extracts its zip into the Path
 * read back from the ini. _isDownloading stays true until the run ends, and DownloadFileCompleted
 * is raised at that point.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Prinotix.IO;
using Prinotix.Manager.Install.Helpers;
using Prinotix.Manager.Install.Localization;
using Prinotix.Manager.Settings;
using Prinotix.Settings;
using Microsoft.VisualBasic.FileIO;

namespace Prinotix.Manager.Install
{
    using Prinotix.Manager.Install.Localization;
    class DemoAssetsManager
    {
        /// <summary>
        /// Supplies plugin_id, max_version, request_type and language to every pack request.
        /// </summary>
        private readonly DownloadDemo.DownloadData _downloadData;
        /// <summary>
        /// Set in DemoAssetsLoadSettings only after the Settings folder is created. The fetch and
        /// file handlers read Path back from this ini, so the folder they use is the one
        /// ProcessDemoAssets last wrote.
        /// </summary>
        private string demoIniFile;
        private const string DEMO_ASSETS = "Demo-Assets";
        public bool InstallDemo { get; private set; }
        public string DemoPath { get; private set; }
        /// <summary>
        /// Becomes true in DownloadDemoModels. It returns to false on cancel, on error, on an empty
        /// list or a list with nothing to fetch, or when the last file client completes.
        /// </summary>
        public bool HasPendingDownloads => _isDownloading;
        public event EventHandler UrlsFetched;
        public event DownloadProgressChangedEventHandler DownloadProgressChanged;
        public event AsyncCompletedEventHandler DownloadFileCompleted;

        private const string DOWNLOADER_VERSION = "1";
        private readonly IWin32Window _owner;
        private List<ExtWebClient> _downloadClients;
        private ExtWebClient _fetchClient;
        private bool _isDownloading;
        /// <summary>
        /// Holds the AssetType names. IsLastVersionInstalled searches these subfolders for a pack's
        /// assets.xml.
        /// </summary>
        private static string[] DemoSubFolders;

        public DemoAssetsManager(DownloadDemo.DownloadData data, IWin32Window owner = null)
        {
            _downloadData = data;
            _owner = owner;
            // Reassigned on every construction, always to the same names.
            DemoSubFolders = Enum.GetNames(typeof(AssetType));
            DemoAssetsLoadSettings();
        }

        /// <summary>
        /// Defaults to installing into LocalAppData\Prinotix\Demo-Assets. An existing ini can
        /// override the flag and the path.
        /// </summary>
        private void DemoAssetsLoadSettings()
        {
            bool install = true;
            string settingsDir = Path.Combine(UserEnvironment.LocalAppData, @"Prinotix\");
            string iniDir = Path.Combine(settingsDir, @"Settings\");
            string savedPath = Path.Combine(settingsDir, DEMO_ASSETS + @"\");
            string installFolder = savedPath;

            try
            {
                if (!Directory.Exists(iniDir))
                    Directory.CreateDirectory(iniDir);

                demoIniFile = Path.Combine(iniDir, "DemoAssets.ini");
                if (File.Exists(demoIniFile))
                {
                    install = IniSettings.GetIniSettingType(demoIniFile, "InstallDemo", @"Install", true);
                    installFolder = IniSettings.GetIniSetting(demoIniFile, "InstallDemo", @"Path", installFolder);
                }

                // If the path stored in the ini fails validation, the default folder is used
                // instead.
                installFolder = NormalizeRootDirectory(installFolder) ?? NormalizeRootDirectory(savedPath);
            }
            catch (Exception)
            {
                // Any failure, for example while creating the Settings folder or reading the ini,
                // falls back to the default folder with install left true.
                installFolder = NormalizeRootDirectory(savedPath);
            }

            InstallDemo = install;
            DemoPath = installFolder;
        }

        /// <summary>
        /// Returns the validated full path, always ending in a Demo-Assets folder. If
        /// GetSafeFullPath rejects the input, it returns null. For example, a validated "C:\Data\"
        /// trims to "C:\Data", whose last segment is not Demo-Assets, so the result is
        /// "C:\Data\Demo-Assets". A validated "C:\Data\demo-assets\" is returned as
        /// "C:\Data\demo-assets", because the name check ignores case.
        /// </summary>
        internal static string NormalizeRootDirectory(string directory)
        {
            string safeDirectory = PathValidator.GetSafeFullPath(directory);
            if (safeDirectory == null)
                return null;

            // Trailing separators are removed so that GetFileName yields the last folder name
            // instead of an empty string.
            string trimmed = safeDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (string.Equals(Path.GetFileName(trimmed), DEMO_ASSETS, StringComparison.OrdinalIgnoreCase))
                return trimmed;

            return Path.Combine(safeDirectory, DEMO_ASSETS);
        }

        internal void ProcessDemoAssets(string targetDirectory, bool install)
        {
            void DeleteDirectory(string parentDir)
            {
                try
                {
                    Directory.Delete(parentDir, true);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed to delete directory " + parentDir + ": " + ex.Message);
                }
            }

            DemoProcessType processType = DemoProcessType.None;

            // Both paths are normalized so the comparison and move below work on matching forms.
            // An invalid target becomes null, which rules out a move.
            targetDirectory = NormalizeRootDirectory(targetDirectory);
            DemoPath = NormalizeRootDirectory(DemoPath);

            if (install == false)
            {
                //Uninstall sequenece
                if (!string.IsNullOrEmpty(DemoPath) && Directory.Exists(DemoPath))
                {
                    // A delete failure is only written to the console, and the ini is still
                    // rewritten as uninstalled.
                    processType = DemoProcessType.Uninstall;
                    DeleteDirectory(DemoPath);
                }

                // Deletes INI file if found.
                if (File.Exists(demoIniFile))
                    File.Delete(demoIniFile);
                // The ini is deleted first, so these three keys are the only settings left after
                // an uninstall.
                IniSettings.SetIniSetting(demoIniFile, "InstallDemo", "Uninstall", true, false);
                IniSettings.SetIniSetting(demoIniFile, "InstallDemo", "Install", false, false);
                IniSettings.SetIniSetting(demoIniFile, "InstallDemo", "Path", DemoPath ?? string.Empty, false);
                return;
            }

            // === INSTALL OR MOVE ===

            // Move sequence
            if (!string.IsNullOrEmpty(targetDirectory) && !AssetPath.IsPathEquals(DemoPath, targetDirectory) && !string.IsNullOrEmpty(DemoPath) && Directory.Exists(DemoPath))
            {
                processType = DemoProcessType.Move;
                try
                {
                    // The VisualBasic MoveDirectory merges into an existing target and overwrites
                    // files with the same name. A failure is logged and does not stop the steps
                    // below, so Path still points at the target.
                    FileSystem.MoveDirectory(DemoPath, targetDirectory, overwrite: true);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed move to directory " + targetDirectory + ": " + ex.Message);
                }
            }

            IniSettings.DelIniSetting(demoIniFile, "InstallDemo", "Uninstall");
            IniSettings.SetIniSetting(demoIniFile, "InstallDemo", "Install", true, false);
            // If DemoPath failed validation, no Path is written, and the handlers later read Path
            // as an empty string.
            if (DemoPath != null)
            {
                IniSettings.SetIniSetting(demoIniFile, "InstallDemo", "PreviousPath", DemoPath, false);
                // A null target keeps the current folder as Path.
                IniSettings.SetIniSetting(demoIniFile, "InstallDemo", "Path", targetDirectory ?? DemoPath, false);
            }
            IniSettings.SetIniSetting(demoIniFile, "InstallDemo", "Process", processType.ToString(), false);
            // Starts downloading only after Path is written, because both completion handlers
            // locate the asset folder through the ini.
            this.DownloadDemoModels();

        }

        /// <summary>
        /// Cancellation is reported through the completion handlers with e.Cancelled set. The fetch
        /// client is cancelled only if its handler has not already disposed it.
        /// </summary>
        internal void Cancel()
        {
            _fetchClient?.CancelAsync();

            if (_downloadClients != null)
            {
                foreach (ExtWebClient client in _downloadClients)
                {
                    client.CancelAsync();
                }
            }
        }

        /// <summary>
        /// Requests the pack list asynchronously. The answer arrives in
        /// DownLoadClient_DownloadDataCompleted. The timestamp is Unix seconds as text, sent as
        /// download_demo.
        /// </summary>
        private void DownloadDemoModels()
        {
            _fetchClient = new ExtWebClient();
            _fetchClient.Headers[HttpRequestHeader.UserAgent] = "PrinotixInstaller/" + DOWNLOADER_VERSION;

            _fetchClient.PostParam = new NameValueCollection();
            string downloadDemoTimestump = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            Uri uri = new Uri(WebInfo.PromotionBaseUrl);

            _fetchClient.DownloadDataCompleted += DownLoadClient_DownloadDataCompleted;

            NameValueCollection nameValues = new NameValueCollection
            {
                {"download_demo", downloadDemoTimestump},
                {"downloader_version",DOWNLOADER_VERSION}
            };

            _fetchClient.PostParam.Add(nameValues);
            _isDownloading = true;
            _fetchClient.DownloadDataAsync(uri);
        }

        /// <summary>
        /// Treats the response as UTF-8 text with one pack per line, in the form
        /// path;version;brand. It starts a file download for each pack whose local assets.xml is
        /// older, or missing. If the fetch is cancelled or fails, or the list is empty, or it
        /// yields no downloads, the run ends here and DownloadFileCompleted is raised. Otherwise
        /// UrlsFetched is raised and the file handler ends the run.
        /// </summary>
        private void DownLoadClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            // Looks for <Path>\<subfolder>\<directoryName>\assets.xml in each AssetType subfolder
            // and stops at the first that exists. If none exists, the last candidate is checked
            // again and the pack counts as not installed.
            bool IsLastVersionInstalled(int siteVersion, string directoryName)
            {
                string pathPackage = IniSettings.GetIniSetting(demoIniFile, "InstallDemo", "Path", "");
                string xmlPath = string.Empty;
                foreach (var sub in DemoSubFolders)
                {
                    xmlPath = Path.Combine(pathPackage, sub, directoryName, @"assets.xml");
                    if (File.Exists(xmlPath))
                        break;

                }
                if (!File.Exists(xmlPath))
                    return false;

                var localVersion = GetDemoAssetsVersion(xmlPath);

                // A local version 2 against a site version 3 returns false, so the pack is
                // downloaded again. A site version of 0 is satisfied by any existing assets.xml.
                return localVersion >= siteVersion;
            }
            // An assets.xml that is missing, unreadable or has no integer <Version> element gives
            // 0.
            int GetDemoAssetsVersion(string xmlPath)
            {
                if (!File.Exists(xmlPath))
                    return 0;

                try
                {
                    var doc = XDocument.Load(xmlPath);
                    var versionElement = doc.Root?.Element("Version");
                    if (versionElement != null && int.TryParse(versionElement.Value, out int version))
                        return version;
                }
                catch
                {
                    // File is invalid or locked
                }

                return 0;
            }
            // Disposed and cleared first, so a later Cancel reaches only the file clients.
            _fetchClient?.Dispose();
            _fetchClient = null;

            if (e.Cancelled)
            {
                _isDownloading = false;
                DownloadFileCompleted?.Invoke(sender, new AsyncCompletedEventArgs(null, cancelled: true, null));
                return;
            }

            if (e.Error != null)
            {
                _isDownloading = false;

                // The prompt is skipped only when Settings.Installed is true. A null Settings
                // still shows it.
                if (FormWizard.Settings?.Installed != true)
                {
                    string msg = string.Format(Strings.Demo_AccessSiteError, GetUserMessage(e.Error));
                    UserPrompt.Show(_owner,
                        msg,
                        Strings.Demo_InstallCaption,
                        MessageBoxButtons.OK, MessageBoxIcon.Error, DialogResult.OK, Logger.MessageType.Error);
                }

                DownloadFileCompleted?.Invoke(sender, new AsyncCompletedEventArgs(e.Error, cancelled: false, null));
                return;
            }

            // Success
            string result = null;
            if (e.Result != null)
            {
                result = Encoding.UTF8.GetString(e.Result).Trim();
            }
            if (string.IsNullOrWhiteSpace(result))
            {
                Logger.Write("DownloadString result is empty or null.", Logger.MessageType.Error);
                _isDownloading = false;
                DownloadFileCompleted?.Invoke(sender, new AsyncCompletedEventArgs(null, cancelled: false, null));
                return;
            }

            // Trim removes leading and trailing blank lines. A first line that is still blank
            // after the split means no usable list.
            string[] demoPaths = result.Split('\n');
            if (demoPaths.Length == 0 || string.IsNullOrWhiteSpace(demoPaths[0]))
            {
                Logger.Write("DownloadString result is empty or null.", Logger.MessageType.Error);
                _isDownloading = false;
                DownloadFileCompleted?.Invoke(sender, new AsyncCompletedEventArgs(null, cancelled: false, null));
                return;
            }
            _downloadClients = new List<ExtWebClient>();

            foreach (var rawLine in demoPaths)
            {
                if (string.IsNullOrWhiteSpace(rawLine)) continue;

                // For example, the line "packs/Models/Chairs/set;3;7" gives path
                // "packs/Models/Chairs/set", site version 3 and brand 7. The directory name is
                // "Chairs", and the temp file is "set.zip". A missing version field counts as 1. A
                // missing brand counts as 0. A field that does not parse becomes 0.
                var parts = rawLine.Split(';');

                string path = parts[0].Trim();
                int siteVersion;
                int.TryParse(parts.Length > 1 ? parts[1] : "1", out siteVersion);

                int brandId;
                int.TryParse(parts.Length > 2 ? parts[2] : "0", out brandId);

                string directoryName = Path.GetFileName(Path.GetDirectoryName(path));

                if (IsLastVersionInstalled(siteVersion, directoryName))
                {
                    Logger.Write(string.Format("Installed latest version of models: {0}", siteVersion), Logger.MessageType.Info);
                    continue;
                }
                string timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
                string category = "Library";
                string requestType = "Install Library";
                // The signature hashes "Library", the text "Install Library" and the request type
                // from _downloadData, together with the same timestamp sent below.
                string signature = GenerateSignature(Path.GetFileName(category), requestType, _downloadData.request_type, timestamp);
                ExtWebClient downloadClient = new ExtWebClient();
                downloadClient.Encoding = System.Text.Encoding.UTF8;
                downloadClient.PostParam = new NameValueCollection();
                downloadClient.PostParam.Add("brand_id", brandId.ToString());
                downloadClient.PostParam.Add("plugin_id", _downloadData.plugin_id.ToString());
                downloadClient.PostParam.Add("max_version", _downloadData.max_version.ToString());
                downloadClient.PostParam.Add("file", category);
                downloadClient.PostParam.Add("category", requestType.ToString());
                downloadClient.PostParam.Add("type", _downloadData.request_type.ToString());
                downloadClient.PostParam.Add("language", _downloadData.language.ToString());
                downloadClient.PostParam.Add("timestamp", timestamp.ToString());
                downloadClient.PostParam.Add("signature", signature.ToString());
                // The pack's own location goes in as redirect on WebInfo.Site, while the request
                // itself goes to PromotionBaseUrl.
                string redirect = WebInfo.Site + path;
                downloadClient.PostParam.Add("redirect", redirect);
                downloadClient.Headers[HttpRequestHeader.UserAgent] = "PrinotixInstaller/" + DOWNLOADER_VERSION;
                downloadClient.DownloadFileCompleted += DownLoadClient_DownloadFileCompleted;
                // Progress from every pack client is forwarded through one event. Subscribers
                // receive each client's own args and the client as sender.
                downloadClient.DownloadProgressChanged += (s, args) => DownloadProgressChanged?.Invoke(s, args);
                var uri = new Uri(WebInfo.PromotionBaseUrl);
                string tempPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(path) + ".zip");
                // The temp path is passed twice: as the file target and as the user state that the
                // file handler reads back as e.UserState.
                downloadClient.DownloadFileAsync(uri, tempPath, tempPath);

                _downloadClients.Add(downloadClient);
            }
            if (_downloadClients.Count == 0)
            {
                _isDownloading = false;
                DownloadFileCompleted?.Invoke(sender, new AsyncCompletedEventArgs(null, cancelled: false, null));
            }
            else
            {
                UrlsFetched?.Invoke(sender, e);
            }
            Logger.Write("DownloadString: " + result, Logger.MessageType.Info);
        }
        /// <summary>
        /// For an HTTP error response, it logs the status and URL and returns a fixed text for 400,
        /// 403 and 404. For example, 404 yields "Resource not found (404)." followed by "Try again
        /// later.". Any other status yields "HTTP Error: &lt;code&gt; &lt;description&gt;". For any
        /// other exception, it logs the full exception and returns its Message.
        /// </summary>
        private static string GetUserMessage(Exception exception)
        {
            var webEx = exception as WebException;
            var message = "";
            if (webEx != null)
            {
                var response = webEx.Response as HttpWebResponse;
                if (response != null)
                {
                    Logger.Write(string.Format("HTTP Status: {0} {1}", (int)response.StatusCode, response.StatusDescription), Logger.MessageType.Info);
                    Logger.Write(string.Format("URL: {0}", response.ResponseUri), Logger.MessageType.Error);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.BadRequest:
                            message += "The server rejected the request (400 Bad Request).";
                            message += "\n\nPossible reasons:\nTemporary server issue\n\n";
                            message += "Try disabling VPN/proxy and running the installer again\n";
                            break;
                        case HttpStatusCode.Forbidden:
                            message += "Access denied by server (403 Forbidden).";
                            message += "\n\nCheck your network settings, VPN, or firewall";
                            break;
                        case HttpStatusCode.NotFound:
                            message += "Resource not found (404).";
                            message += "\n\nTry again later.";
                            break;
                        default:
                            message += string.Format("HTTP Error: {0} {1}", (int)response.StatusCode, response.StatusDescription);
                            break;
                    }
                    return message;
                }
            }

            Logger.Write(exception.ToString(), Logger.MessageType.Error);
            message += exception.Message;

            return message;
        }
        /// <summary>
        /// Runs once for each pack client. It removes and disposes the client first, so the Count
        /// check marks whichever completion is the last one. The finally block ends the run on that
        /// last completion even if it was cancelled, failed or returned early. The args passed on
        /// are that client's own.
        /// </summary>
        private void DownLoadClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            var client = (ExtWebClient)sender;
            _downloadClients.Remove(client);
            client.Dispose();

            bool lastClient = _downloadClients.Count == 0;

            try
            {
                if (e.Cancelled)
                {
                    Logger.Write("Cancelled", Logger.MessageType.Error);
                    return;
                }

                if (e.Error != null)
                {
                    if (FormWizard.Settings?.Installed != true)
                    {
                        string msg = string.Format(Strings.Demo_DownloadError, GetUserMessage(e.Error));
                        UserPrompt.Show(_owner,
                            msg,
                        Strings.Demo_InstallCaption,
                        MessageBoxButtons.OK, MessageBoxIcon.Error, DialogResult.OK, Logger.MessageType.Error);
                    }
                    return;
                }
                // Validate UserState before using
                var tempZipPath = e.UserState as string;
                if (string.IsNullOrWhiteSpace(tempZipPath) || !System.IO.File.Exists(tempZipPath))
                {
                    Logger.Write("File not found after download: " + tempZipPath, Logger.MessageType.Error);
                    return;
                }

                // Read fresh from the ini on every completion. If Path is absent, the empty
                // default makes CreateDirectory throw, and this pack is logged and skipped.
                var pathPackage = IniSettings.GetIniSetting(demoIniFile, "InstallDemo", "Path", "");

                if (!Directory.Exists(pathPackage))
                    try
                    {
                        Directory.CreateDirectory(pathPackage);
                    }
                    catch (Exception ex)
                    {
                        Logger.Write("Failed to create demo directory: " + ex.Message, Logger.MessageType.Error);
                        return;
                    }

                try
                {
                    // A failed extraction, including an entry that resolves outside the folder,
                    // prompts the user and then moves on to the finally block.
                    ExtractZipWithOverwrite(tempZipPath, pathPackage);
                    Logger.Write("Demo assets installed to: " + pathPackage, Logger.MessageType.Info);
                }
                catch (Exception ex)
                {
                    UserPrompt.Show(_owner,
                        string.Format(Strings.Demo_UnzipError, ex.Message),
                        Strings.Demo_InstallCaption,
                    MessageBoxButtons.OK, MessageBoxIcon.Error, DialogResult.OK, Logger.MessageType.Error);
                    Logger.Write("Failed to unzip demo assets: " + ex.Message, Logger.MessageType.Error);
                }
            }
            finally
            {
                if (lastClient)
                {
                    _isDownloading = false;
                    DownloadFileCompleted?.Invoke(sender, e);
                }
            }
        }
        /// <summary>
        /// Appended as the last field of the text that GenerateSignature hashes.
        /// </summary>
        private static readonly string secretKey = "YOUR_SECRET_KEY";
        /// <summary>
        /// Each entry's combined path is resolved with GetFullPath and must start with the target
        /// folder. For example, an entry named "..\a.txt" extracted into "C:\D\Demo-Assets"
        /// resolves to "C:\D\a.txt" and throws an IOException, which stops the remaining entries.
        /// An existing file is deleted before extraction, because ExtractToFile without overwrite
        /// throws if the file exists.
        /// </summary>
        private static void ExtractZipWithOverwrite(string zipPath, string extractPath)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string destinationPath = Path.GetFullPath(Path.Combine(extractPath, entry.FullName));
                    if (!destinationPath.StartsWith(Path.GetFullPath(extractPath), StringComparison.OrdinalIgnoreCase))
                        throw new IOException("Entry is outside the target dir: " + entry.FullName);

                    string dir = Path.GetDirectoryName(destinationPath);
                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);

                    // Entries whose name ends in a separator have an empty Name. They only create
                    // their directory above.
                    if (!string.IsNullOrEmpty(entry.Name)) // skip folder entries
                    {
                        if (File.Exists(destinationPath))
                            File.Delete(destinationPath);

                        entry.ExtractToFile(destinationPath);
                    }
                }
            }
        }

        /// <summary>
        /// Joins the four values and secretKey with "|", hashes the UTF-8 bytes with SHA-256, and
        /// returns 64 lowercase hex characters without dashes.
        /// </summary>
        private static string GenerateSignature(string fileName, string category, int requestType, string timestamp)
        {
            string raw = $"{fileName}|{category}|{requestType}|{timestamp}|{secretKey}";
            using (var sha256 = SHA256.Create())
            {
                var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(raw));
                return BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
            }
        }
        /// <summary>
        /// Only the member names are used, as subfolder names in the search for assets.xml. The
        /// numeric values are not read.
        /// </summary>
        private enum AssetType
        {
            Models = 2,
            Materials = 4,
            Textures = 8,
            IES = 16,
        }
        /// <summary>
        /// The name of the chosen value is stored as the ini's Process key. In the install path it
        /// is None or Move.
        /// </summary>
        [Flags]
        private enum DemoProcessType
        {
            None = 0,
            Install = 1 << 0,
            Uninstall = 1 << 1,
            Move = 1 << 2
        }

        private enum RequestType
        {
            install,
            download,
            view_template,
            check_subscription,
            click
        }
    }
}
