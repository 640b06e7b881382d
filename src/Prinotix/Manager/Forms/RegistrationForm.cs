/*
 * Shows a license-activation dialog for one plugin and also runs, without the dialog, as a
 * command-line tool that writes an identification file. Used interactively, it offers three tabs
 * whose apply buttons each show a demo-version warning. It can also browse for a key file,
 * generate an identification file, and show the stored key when an online key file exists and the
 * license is full; otherwise it runs network diagnostics. Built with an args array, it handles
 * everything in Load and then closes. ApplyOflineActivationCode uploads the encrypted hardware
 * description, decodes the server reply and passes the license text to ApplyLicense, which writes
 * the key file and has License validate it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using Prinotix.Configuration;
using Prinotix.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.VisualStyles;
using Prinotix.IO;
using Prinotix.Manager.Forms.Registration;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Registration;
using Prinotix.Manager.Registration.LicenseDecoder;
using Prinotix.Manager.Settings;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using Prinotix.Settings;
using Prinotix.Shared;

using static Prinotix.Product;
using Crypto = VelroRen.Core.Helpers.Crypto;
using Directory = System.IO.Directory;
using Button = Prinotix.Forms.Button;
using Label = Prinotix.Forms.Label;

namespace Prinotix.Manager.Forms
{
    using Prinotix.Manager.Localization.Properties;
    public class RegistrationForm : MetroForm
    {
        /// <summary>
        /// The path to the root of the installed plugin
        /// </summary>
        private readonly string _rootPath;
        /// <summary>
        /// Read from version.ini under the plugin's assemblies root by GetVersion; sent to the
        /// server and stored in the registration info.
        /// </summary>
        private readonly string _version;
        /// <summary>
        /// Marker placed in front of the encrypted registration text by GetRegistrationString.
        /// </summary>
        private const string START_STRING_VERSION_4_XML = "GgI202503=";
        /// <summary>
        /// Sent to the registration server as the license_version form field.
        /// </summary>
        private const string REGISTRATION_VERSION = "4";
        /// <summary>
        /// Created on first use by SelectFile and then reused, so the dialog keeps its filter and
        /// settings between clicks.
        /// </summary>
        private OpenFileDialog _browser;
        /// <summary>
        /// True only when the args constructor ran; the license methods then write to the license
        /// log instead of showing message boxes.
        /// </summary>
        private readonly bool _silentMode;
        /// <summary>
        /// Parsed from an "openDirectory:" argument; bool.TryParse leaves it false when the
        /// argument is missing or is not "true"/"false".
        /// </summary>
        private readonly bool _openDirectory;

        /// <summary>
        /// Folder that receives the identification file and the per-plugin log in silent mode.
        /// </summary>
        private readonly string _targetIdFilesPath;
        private readonly string _licensesPath;
        private readonly string _activationKeysFile;
        /// <summary>
        /// Log file path passed to WriteLicenseLog whenever a silent-mode license step fails.
        /// </summary>
        private string licenseLog;

        /// <summary>
        /// Raised after a valid license has been applied, whatever the user answers to the download
        /// prompt.
        /// </summary>
        public static event EventHandler CloseManagers;
        /// <summary>
        /// Raised with a true argument only when the user agrees to download the full version after
        /// a successful activation.
        /// </summary>
        public static event EventHandler<CheckUpdatesEventArgs> CheckUpdates;

        /// <summary>
        /// Static, so other code can read which plugin the open form handles; set near the end of
        /// the main constructor and reset to NONE when the form closes.
        /// </summary>
        public static Plugin Plugin { get; private set; }

        /// <summary>
        /// Takes the first argument that starts with the name, removes every occurrence of the name
        /// from it and trims the rest, so "targetPath: C:\Ids " yields "C:\Ids". Returns an empty
        /// string when no argument matches; the StartsWith match is case-sensitive.
        /// </summary>
        private static string GetArgsData(IEnumerable<string> args, string name)
        {
            var data = args.FirstOrDefault(str => str.StartsWith(name))?.Replace(name, string.Empty);
            return data != null ? data.Trim() : string.Empty;
        }

        /// <summary>
        /// The int is cast straight to Plugin with no range check.
        /// </summary>
        public RegistrationForm(int plugin, int maxVersion) : this((Plugin)plugin, maxVersion) { }

        public RegistrationForm(int plugin, int maxVersion, string[] args) : this((Plugin)plugin, maxVersion, args) { }

        /// <summary>
        /// Runs the main constructor first so controls, _rootPath and the static Plugin exist
        /// before the silent-mode fields are filled from the arguments.
        /// </summary>
        private RegistrationForm(Plugin plugin, int maxVersion, string[] args) : this(plugin, maxVersion)
        {
            _silentMode = true;

            _licensesPath = GetArgsData(args, "LicensesKeysPath:");
            _activationKeysFile = GetArgsData(args, "ActivationKeysFile:");
            _targetIdFilesPath = GetArgsData(args, "targetPath:");
            bool.TryParse(GetArgsData(args, "openDirectory:"), out _openDirectory);

            // Load is hooked only on this path, so an interactive form never runs the silent work
            // by itself.
            Load += RegistrationForm_Load;
        }

        private void RegistrationForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Plugin = Plugin.NONE;
        }

        private void RegistrationForm_Load(object sender, EventArgs e)
        {
            // Points native DLL loading at the plugin's bin folder before any license call is
            // made.
            License.SetDllDirectory(Path.Combine(_rootPath, "bin"));
            // A non-blank licenses path or activation-keys file selects the apply branch; with
            // neither, an identification file is generated.
            if (!string.IsNullOrWhiteSpace(_licensesPath) ||
                !string.IsNullOrWhiteSpace(_activationKeysFile))
            {
                ApplyLicenseFiles();
            }
            else
            {
                GenerateIdentificationFiles();
            }
            // Closes in both branches, so a silent run never leaves the form on screen.
            Close();
        }

        private void ApplyLicenseFiles()
        {
            // Only shows the demo-install information message; the paths parsed from the arguments
            // are not read here.
            var caption = string.Format(Resources.OnlineOffline_ActivationCaption, GetName(Plugin));
            var message = Resources.OnlineOffline_DemoInstallFullMessage;
            MessageBox.Show(this, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Makes sure the target folder exists, builds and encrypts the registration info, then
        /// moves the resulting file into that folder. Each outcome appends a four-line block (date,
        /// machine name, result, separator) to "&lt;target&gt;\&lt;Plugin&gt;.log".
        /// </summary>
        private void GenerateIdentificationFiles()
        {
            if (!Directory.Exists(_targetIdFilesPath))
            {
                Directory.CreateDirectory(_targetIdFilesPath);
            }

            // Checks again after the create attempt so that a folder that still does not exist
            // ends with a message before any file is written there.
            if (!Directory.Exists(_targetIdFilesPath))
            {
                MessageBox.Show(Resources.OnlineOffline_SpecifyValidDirectory);
                return;
            }

            var log = Path.Combine(_targetIdFilesPath, $"{Plugin}.log");
            var regInfo = GetRegistrationInfo();
            if (regInfo == null)
            {
                // Append mode with UTF-8 without a BOM, so earlier runs stay in the same log.
                using (TextWriter tw = new StreamWriter(log, true, _utf8WithoutBom))
                {
                    tw.WriteLine(DateTime.Now.ToLongDateString());
                    tw.WriteLine(Environment.MachineName);
                    tw.WriteLine($"Error: Can't generate the Identification File");
                    tw.WriteLine("--------------------");
                }
                return;
            }
            var regString = GetRegistrationString(regInfo);
            if (!string.IsNullOrWhiteSpace(regString))
            {
                // WriteRegistrationInfo writes the file into a temp subfolder and returns its full
                // path, which is then moved into the target folder.
                WriteRegistrationInfo(regString, out var fileName);
                if (AssetFile.Exists(fileName))
                {
                    var newFileName = Path.Combine(_targetIdFilesPath, Path.GetFileName(fileName));
                    // An older file with the same name is deleted first, so the move places the
                    // new file under that name.
                    if (AssetFile.Exists(newFileName))
                    {
                        AssetFile.Delete(newFileName);
                    }
                    AssetFile.Move(fileName, newFileName);

                    //Log info
                    using (TextWriter tw = new StreamWriter(log, true, _utf8WithoutBom))
                    {
                        tw.WriteLine(DateTime.Now.ToLongDateString());
                        tw.WriteLine(Environment.MachineName);
                        tw.WriteLine("Succes: Identification File is Generated");
                        tw.WriteLine("--------------------");
                    }

                    // Opens Explorer with the moved file selected only when "openDirectory:true"
                    // was passed.
                    if (_openDirectory) ExploreFile(newFileName);
                }
                else
                {
                    //Log error
                    using (TextWriter tw = new StreamWriter(log, true, _utf8WithoutBom))
                    {
                        tw.WriteLine(DateTime.Now.ToLongDateString());
                        tw.WriteLine(Environment.MachineName);
                        tw.WriteLine("Error: Can't write the Identification File");
                        tw.WriteLine("--------------------");
                    }
                }
            }
            else
            {
                //Log error
                using (TextWriter tw = new StreamWriter(log, true, _utf8WithoutBom))
                {
                    tw.WriteLine(DateTime.Now.ToLongDateString());
                    tw.WriteLine(Environment.MachineName);
                    tw.WriteLine("Error: Can't generate the Identification File");
                    tw.WriteLine("--------------------");
                }
            }
        }

        /// <summary>
        /// Shared by every writer in this form so that the key, id and log files carry no
        /// byte-order mark.
        /// </summary>
        private readonly UTF8Encoding _utf8WithoutBom = new UTF8Encoding(false);

        private RegistrationForm(Plugin plugin, int maxVersion)
        {
            {
                // Controls must exist before the link label and the status label below are
                // configured.
                InitializeComponent();
                _rootPath = PluginPaths.GetAssembliesRoot(plugin, maxVersion);

                //Links on labels
                var part1 = Resources.OnlineOffline_DashboardPrefix + Resources.OnlineOffline_GenerateIdFile + Resources.OnlineOffline_DashboardSuffix;
                // The dashboard text is built from four resource parts; the clickable range must
                // line up with part2 inside the combined text.
                var part2 = Resources.OnlineOffline_DashboardLinkWord;
                linkLabelDashboard.Text = part1 + part2 + Resources.OnlineOffline_DashboardTail;

                // The link starts right after part1 and spans exactly part2: with a part1 of 60
                // characters and a part2 of 9, characters 60 to 68 are clickable.
                int anchorStart = part1.Length;
                // For MaxScript.MaxVersion of 2026 or later, the start moves two characters left
                // while the length stays the same, so the same example gives characters 58 to 66.
                if (MaxScript.MaxVersion >= 2026)
                {
                    anchorStart -= 2;
                }
                // The URL is stored as LinkData, and the click handler below reads it back from
                // there.
                var dashBoardLink = new LinkLabel.Link(anchorStart, part2.Length, Settings.WebInfo.LoginPage + "/#products");
                linkLabelDashboard.Links.Add(dashBoardLink);
                // A failure to open the browser is written to the console and the log and is never
                // shown to the user.
                linkLabelDashboard.LinkClicked += (sender, e) =>
                {
                    try
                    {
                        Prinotix.Helpers.OpenUrl(dashBoardLink.LinkData.ToString());
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        Logging.Instance.Error(ex);
                    }
                };
                linkLabelSwitchOnlineLicense.LinkClicked += (sender, e) =>
                {
                    try
                    {
                        Prinotix.Helpers.OpenUrl(Settings.WebInfo.LoginPage + "/#products");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        Logging.Instance.Error(ex);
                    }
                };
            }

            labelLicenseIsActive.Text = "";
            // %LOCALAPPDATA%\Prinotix\<Plugin>-online.key. This is the same folder GetLicenseDir
            // returns.
            var licOnlinePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prinotix"), plugin.ToString() + "-online.key");
            // The online key file sits at %LOCALAPPDATA%\Prinotix\<Plugin>-online.key; when it is
            // absent the status label simply stays empty.
            if (File.Exists(licOnlinePath))
            {
                if (License.IsFullVersion(plugin, false, MaxScript.MaxVersion))
                {
                    // The third line of the file (index 2), trimmed, is shown as the key; a file
                    // with fewer than three lines leaves the text box empty.
                    var text = File.ReadAllLines(licOnlinePath);
                    if (text.Length > 2)
                    {
                        licenseTextBoxKey.Text = text[2].Trim();
                    }
                    labelLicenseIsActive.Text = Resources.OnlineOffline_LicenseIsActive;
                }
                else
                {
                    // When the online key exists but the license is not full, the diagnostics run,
                    // and a message box appears only if they report a block.
                    string message = null;
                    if (CheckSiteBlock(ref message))
                    {
                        var caption = string.Format(Resources.OnlineOffline_ActivationCaption, GetName(Plugin));
                        DisplayMessage(message, caption);
                    }
                }
            }

            Plugin = plugin;
            _version = GetVersion(plugin, maxVersion);
            ColorTheme.SetColor(this, false);
            FormClosing += RegistrationForm_FormClosing;

            // Replaces the designer's English texts, so it has to run after InitializeComponent.
            ApplyLocalization();
        }

        /// <summary>
        /// Sets every visible caption from resources; the close button text is upper-cased to match
        /// the designer style.
        /// </summary>
        private void ApplyLocalization()
        {
            Text = Resources.OnlineOffline_Title;
            buttonClose.Text = Resources.Common_Close.ToUpper();
            tabPageOnlineActivation.Text = Resources.OnlineOffline_TabOnlineActivation;
            groupBox1.Text = Resources.OnlineOffline_ActivationKeyGroup;
            linkLabelSwitchOnlineLicense.Text = Resources.OnlineOffline_SwitchOnlineLicense;
            buttonApplyActivation.Text = Resources.OnlineOffline_Apply;
            licenseTextBoxKey.Placeholder = Resources.OnlineOffline_EnterActivationKey;
            label1.Text = Resources.OnlineOffline_ActivationDescription;
            tabPageOffline.Text = Resources.OnlineOffline_TabOffline;
            groupBox2.Text = Resources.OnlineOffline_LicenseFileGroup;
            buttonGenerateOfflineID.Text = Resources.OnlineOffline_GenerateIdFile;
            label2.Text = Resources.OnlineOffline_OfflineDescription;
            offlineLicenseFileTextBox.Placeholder = Resources.OnlineOffline_SpecifyLicenseFile;
            buttonApplyOfflineLicenseFile.Text = Resources.OnlineOffline_Apply;
            tabPageMoveLicense.Text = Resources.OnlineOffline_TabMoveLicense;
            groupBox3.Text = Resources.OnlineOffline_MoveLicenseGroup;
            label4.Text = Resources.OnlineOffline_MoveLicenseDescription;
            buttonMoveLicense.Text = Resources.OnlineOffline_MoveLicenseButton;
            label3.Text = Resources.OnlineOffline_ChooseHowText;
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Collects every network interface and every ready local drive except CD-ROM and network
        /// drives. The arrays are sized from those lists and filled by index, so entry i of each
        /// array matches item i of its source.
        /// </summary>
        private RegistrationInfo GetRegistrationInfo()
        {
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            var drives = DriveInfo.GetDrives().Where(drive => drive.DriveType != DriveType.CDRom &&
                                                              drive.IsReady &&
                                                              drive.DriveType != DriveType.Network).ToArray();

            // Must run before RegistrationInfo is constructed and before its AdditionalSystemInfo
            // is read in the drive loop below.
            RegistrationInfo.SetDllDirectory();

            var regInfo = new RegistrationInfo
            {
                Plugin = Plugin.ToString(),
                Version = _version,
                SupportedLicense = RegistrationInfo.GetSupportedLicense(Plugin),
                NetworkInterfaces = new RegistrationInfo.NetworkInterfaceInfo[networkInterfaces.Length],
                DrivesInfo = new RegistrationInfo.DriveInfo[drives.Length],
            };

            for (var i = 0; i < drives.Length; i++)
            {
                if (drives[i].DriveType == DriveType.CDRom)
                {
                    continue;
                }

                // Each drive entry also receives the Windows directory from AdditionalSystemInfo.
                regInfo.DrivesInfo[i] = new RegistrationInfo.DriveInfo(drives[i], regInfo.AdditionalSystemInfo.WindowsDirectory);
            }
            for (var j = 0; j < networkInterfaces.Length; j++)
            {
                regInfo.NetworkInterfaces[j] = new RegistrationInfo.NetworkInterfaceInfo(networkInterfaces[j]);
            }
            return regInfo;
        }

        /// <summary>
        /// Serializes the info to XML, removes every occurrence of the literal four-character text
        /// "0x1F", encrypts the result with Crypto.Encrypt using the fixed key and IV strings, and
        /// puts the version marker in front.
        /// </summary>
        private static string GetRegistrationString(RegistrationInfo regInfo)
        {
            var prefObj = new StreamReader(SerializeToStream(regInfo));
            // XmlSerializer leaves the stream positioned at its end; without rewinding, ReadToEnd
            // would return an empty string.
            prefObj.BaseStream.Seek(0, SeekOrigin.Begin);
            var registrationData = prefObj.ReadToEnd();
            registrationData = Regex.Replace(registrationData, "0x1F", "");
            return START_STRING_VERSION_4_XML + Crypto.Encrypt(registrationData, "ENCRYPTION_KEY_PLACEHOLDER", "ENCRYPTION_IV_PLACEHOLDER");
        }

        /// <summary>
        /// Serializes with the object's runtime type; the caller receives the stream positioned at
        /// its end and must rewind it before reading.
        /// </summary>
        private static MemoryStream SerializeToStream(object objectClass)
        {
            var stream = new MemoryStream();
            var serializer = new XmlSerializer(objectClass.GetType());
            serializer.Serialize(stream, objectClass);
            return stream;
        }

        private void buttonApplyActivationKey_Click(object sender, EventArgs e)
        {
            LicenseApplyFromDemo();
        }

        /// <summary>
        /// Writes an identification file, uploads it with the temporary license code to the
        /// registration endpoint, decodes the reply and applies the license it contains. Returns
        /// true only when ApplyLicense succeeds. The temp id file is always deleted in finally.
        /// </summary>
        private bool ApplyOflineActivationCode(string licenseCode)
        {
            // Starts empty so finally can tell whether an id file was actually written.
            var registrationFileName = string.Empty;
            var caption = string.Format(Resources.OnlineOffline_ActivationCaption, GetName(Plugin));

            try
            {
                var registrationInfo = GetRegistrationInfo();
                if (registrationInfo == null)
                {
                    return false;
                }

                var registrationString = GetRegistrationString(registrationInfo);
                if (!string.IsNullOrWhiteSpace(registrationString))
                {
                    WriteRegistrationInfo(registrationString, out registrationFileName);

                    // Form fields sent with the upload; return_license asks for the license in the
                    // response body.
                    var parameters = new NameValueCollection
                    {
                        { "product", ((int)Plugin).ToString() },
                        { "name", GetName(Plugin) },
                        { "version", _version },
                        { "temp_license", licenseCode },
                        { "license_version", REGISTRATION_VERSION },
                        { "return_license", "1" }
                    };

                    var response = Registration.Upload.UploadFiles(WebInfo.Registration, parameters, new[] { registrationFileName });
                    // A null or empty response becomes an empty string, which skips decoding and
                    // is then treated as no reply.
                    var license = response == null || response.Length == 0 ? string.Empty : Encoding.UTF8.GetString(response);

                    LicenseResponse licenseDecoded = null;
                    if (!string.IsNullOrWhiteSpace(license))
                    {
                        // Any decode failure is swallowed and leaves licenseDecoded null, so it
                        // ends in the same "try again" path as an empty reply.
                        try
                        {
                            licenseDecoded = LicenseDecoder.Decode(license);
                        }
                        catch
                        {
                        }
                    }

                    if (licenseDecoded == null)
                    {
                        var message = Resources.OnlineOffline_TryAgainDashboardMessage;
                        if (_silentMode)
                        {
                            WriteLicenseLog(licenseLog, message);
                        }
                        else
                        {
                            // The diagnostics may replace the generic message with a specific
                            // cause; their return value is ignored, so the generic text stays when
                            // nothing is found.
                            CheckSiteBlock(ref message);
                            DisplayMessage(message, caption);
                        }
                        return false;
                    }

                    // A reply with no license text means the server refused the code; its reason
                    // goes to the debug log, and its reason_message is shown with a help link.
                    if (string.IsNullOrWhiteSpace(licenseDecoded.data.license))
                    {
                        Logging.Instance.Debug(licenseDecoded.data.reason + " " + licenseDecoded.data.reason_message);
                        var help = WebInfo.ProductInfo + "?help=license_key";
                        if (_silentMode)
                        {
                            WriteLicenseLog(licenseLog, licenseDecoded.data.reason_message);
                        }
                        else
                        {
                            DisplayMessage(licenseDecoded.data.reason_message, caption, help);
                        }
                        return false;
                    }

                    // checkOnline is false, so validation by License.ApplyOfflineLicense runs
                    // without its online check.
                    var resultApplyLicense = ApplyLicense(licenseDecoded.data.license, false, out var message2);
                    if (!_silentMode)
                    {
                        ShowLicenseResult(message2, resultApplyLicense);
                    }
                    return resultApplyLicense;
                }
            }
            catch (Exception ex)
            {
                DisplayMessage(ex.Message, caption);
            }
            finally
            {
                // Removes the temp id file on every exit path, including after an exception.
                if (!string.IsNullOrWhiteSpace(registrationFileName))
                {
                    if (File.Exists(registrationFileName))
                    {
                        File.Delete(registrationFileName);
                    }
                }

                Cursor.Current = Cursors.Default;
            }

            // Reached after a caught exception or when the registration string came out blank.
            return false;
        }

        // Returns true when site is detected as blocked
        private bool CheckSiteBlock(ref string message)
        {
            var processPath = Prinotix.Helpers.GetCurrentProcessPath();
            var isBlockedByFirewall = Prinotix.Helpers.IsBlockedByWindowsFirewall(processPath);
            var productName = GetName(Plugin);
            if (isBlockedByFirewall)
            {
                message = string.Format(Resources.OnlineOffline_FirewallBlockedMessage, productName);
                return true;
            }

            // Detects an entry in the hosts file that redirects the license domain.
            var (blocked, line) = Prinotix.Helpers.IsDomainBlockedInHosts("vendor.example");
            if (blocked)
            {
                message = string.Format(Resources.OnlineOffline_HostsBlockedMessage, "vendor.example");
                return true;
            }

            // Classified reachability check against the License API ping endpoint.
            var echoUrl = WebInfo.Site + "prinotix-content/plugins/license/online/echo-test.php";
            // A single probe against the echo endpoint with a 5000 ms timeout; its flags drive the
            // next four checks.
            var site = Prinotix.Helpers.TestSiteAvailability(echoUrl, 5000);
            if (!site.DnsOk)
            {
                message = string.Format(Resources.OnlineOffline_DnsFailedMessage, "vendor.example");
                return true;
            }
            if (!site.TcpOk)
            {
                // The status code is shown when the probe has one; otherwise the fixed text
                // "443/80" is shown.
                message = string.Format(
                    Resources.OnlineOffline_TcpFailedMessage,
                    "vendor.example",
                    site.StatusCode != null ? site.StatusCode.ToString() : "443/80");
                return true;
            }
            if (site.BlockKind != SiteBlockKind.None)
            {
                Logging.Instance.Info(string.Format(
                    "[License][Site] blocked: kind={0} status={1} {2} mitigated='{3}' url={4}",
                    site.BlockKind,
                    (int?)site.StatusCode,
                    site.StatusCode,
                    site.MitigationInfo,
                    site.Url));
                // Combines the numeric and named status, so a 403 becomes "403 Forbidden"; with no
                // status code, the probe's error text is used.
                var statusNumber = site.StatusCode != null ? ((int)site.StatusCode).ToString() + " " + site.StatusCode : site.Error;
                switch (site.BlockKind)
                {
                    case SiteBlockKind.EchoUnreachable:
                        message = string.Format(Resources.OnlineOffline_EchoUnreachableMessage, "vendor.example", "HTTP " + statusNumber);
                        break;
                    case SiteBlockKind.RateLimited:
                        message = string.Format(Resources.OnlineOffline_RateLimitedMessage, "vendor.example");
                        break;
                    case SiteBlockKind.HttpError:
                        message = string.Format(Resources.OnlineOffline_HttpErrorMessage, "vendor.example", statusNumber);
                        break;
                    // Every block kind not listed above is reported as access denied.
                    default:
                        message = string.Format(Resources.OnlineOffline_AccessDeniedMessage, "vendor.example", statusNumber);
                        break;
                }
                return true;
            }
            if (!site.HttpOk)
            {
                message = string.Format(Resources.OnlineOffline_HttpErrorMessage, "vendor.example", site.StatusCode != null ? ((int)site.StatusCode).ToString() + " " + site.StatusCode : site.Error);
                return true;
            }

            // Ping runs only after HTTP has succeeded, with a 3000 ms timeout.
            var (pingOk, _) = Prinotix.Helpers.PingHost("vendor.example", 3000);
            if (!pingOk)
            {
                message = string.Format(Resources.OnlineOffline_PingFailedMessage, "vendor.example");
                return true;
            }

            string[] readableCAs = { "Let's Encrypt", "Cloudflare", "Sectigo", "ZeroSSL", "DigiCert" };
            var cert = Prinotix.Helpers.CheckServerCertificate("vendor.example", 443, readableCAs, 5000);
            if (!cert.TlsOk)
            {
                message = string.Format(Resources.OnlineOffline_TlsFailedPrefix, "vendor.example") + (string.IsNullOrEmpty(cert.Error) ? Resources.OnlineOffline_TlsFailedFallback : cert.Error);
                return true;
            }

            // Checked after a successful TLS handshake; the issuer is logged and shown to the
            // user.
            if (cert.LooksIntercepted)
            {
                Logging.Instance.Info(string.Format("[License][Cert] intercepted chain: issuer='{0}' subject='{1}' policyErrors={2}",
                    cert.Issuer, cert.Subject, cert.PolicyErrors));
                message = string.Format(Resources.OnlineOffline_HttpsInterceptedMessage, "vendor.example", cert.Issuer);
                return true;
            }

            // A missing certificate or a name mismatch always counts as untrusted.
            var certNotTrusted = (cert.PolicyErrors & (System.Net.Security.SslPolicyErrors.RemoteCertificateNotAvailable |
                                                       System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch)) != 0;
            // Chain errors block only when FatalChainStatusFlags is not NoError; a chain error
            // without fatal flags falls through to the non-blocking log below.
            var certChainErrors = (cert.PolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0
                                  && (cert.FatalChainStatusFlags != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError);
            if (certNotTrusted || certChainErrors)
            {
                Logging.Instance.Info(string.Format("[License][Cert] policy errors: {0} chainStatus={1} fatal={2} issuer='{3}' subject='{4}'",
                    cert.PolicyErrors, cert.ChainStatusFlags, cert.FatalChainStatusFlags, cert.Issuer, cert.Subject));
                // The code shown to the user is the fatal chain flags when the chain failed;
                // otherwise it is the policy error flags.
                var code = certChainErrors ? cert.FatalChainStatusFlags.ToString() : cert.PolicyErrors.ToString();
                message = string.Format(Resources.OnlineOffline_CertificateNotTrustedMessage, "vendor.example", cert.Issuer, code);
                return true;
            }

            if (cert.PolicyErrors != System.Net.Security.SslPolicyErrors.None || cert.ChainStatusFlags != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError)
            {
                // Log for diagnostics only.
                Logging.Instance.Info(string.Format("[License][Cert] non-blocking: policyErrors={0} chainStatus={1} issuer='{2}'",
                    cert.PolicyErrors, cert.ChainStatusFlags, cert.Issuer));
            }

            var echoVerify = Prinotix.Helpers.VerifyEchoRequest(echoUrl, 5000, null);
            if (!echoVerify.Ok)
            {
                // A body hash mismatch gets its own message; every other echo failure is reported
                // as unreachable.
                if (echoVerify.Kind == Prinotix.Helpers.EchoFailureKind.BodyHashMismatch)
                {
                    message = Resources.OnlineOffline_ModifiedInTransitMessage;
                }
                else
                {
                    // Picks the most specific detail available: "HTTP 502" when there is a status,
                    // else the error text, else the failure kind's name.
                    var detail = echoVerify.StatusCode > 0
                        ? string.Format("HTTP {0}", echoVerify.StatusCode)
                        : (string.IsNullOrWhiteSpace(echoVerify.Error) ? echoVerify.Kind.ToString() : echoVerify.Error);
                    message = string.Format(Resources.OnlineOffline_EchoUnreachableMessage, "vendor.example", detail);
                }
                return true;
            }

            return false;
        }

        private void buttonApplyOfflineLicenseFile_Click(object sender, EventArgs e)
        {
            LicenseApplyFromDemo();
        }

        private void buttonMoveLicense_Click(object sender, EventArgs e)
        {
            LicenseApplyFromDemo();
        }

        /// <summary>
        /// Ensures the license folder exists, writes the license text to a key file there, and then
        /// asks License.ApplyOfflineLicense to validate it. A folder or write error formats the
        /// message template with the exception text, reports it (box or log), and returns false
        /// without calling License.
        /// </summary>
        private bool ApplyLicense(string license, bool checkOnline, out string applyLicenseResult, string inputLicenseFilename = null)
        {
            License.SetDllDirectory(Path.Combine(_rootPath, "bin"));
            applyLicenseResult = string.Empty;
            // Besides returning the folder, this call deletes any old key file under Program
            // Files.
            var licenseDir = GetLicenseDir();
            var caption = string.Format(Resources.OnlineOffline_ActivationCaption, GetName(Plugin));
            // The template takes the exception message as {0} when one of the steps below fails.
            var message = Resources.OnlineOffline_KeyNotAppliedMessage;
            try
            {
                if (!Directory.Exists(licenseDir))
                {
                    Directory.CreateDirectory(licenseDir);
                }
            }
            catch (Exception ex)
            {
                message = string.Format(message, ex.Message);
                if (!_silentMode)
                {
                    MessageBox.Show(this, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    WriteLicenseLog(licenseLog, message);
                }
                return false;
            }
            var outLicenseFile = Path.Combine(licenseDir, Plugin + ".key");

            // Used for project-manager plugins only. When the selected file's name contains this
            // plugin's name and ends with the name of an enum member whose value is greater than
            // this plugin's, the key is written as "<member>.key" instead. The first such member
            // in enum order wins.
            void UpdateOutLicensePath(string inputLicenseFile)
            {
                if (string.IsNullOrWhiteSpace(inputLicenseFile))
                    return;
                if (! Prinotix.Product.IsProjectManager(Plugin))
                    return;
                var pluginName = Prinotix.Product.GetName(Plugin);
                var inputLicenseFileNameWithoutExtension = Path.GetFileNameWithoutExtension(inputLicenseFile);
                if (! inputLicenseFileNameWithoutExtension.Contains(pluginName))
                    return;
                foreach (var _plugin in Enum.GetValues(typeof(Prinotix.Product.Plugin)))
                {
                    if ((int)_plugin <= (int)Plugin)
                        continue;
                    if (! inputLicenseFileNameWithoutExtension.EndsWith(_plugin.ToString()))
                        continue;
                    outLicenseFile = Path.Combine(licenseDir, _plugin.ToString() + ".key");
                    break;
                }
            }

            try
            {
                // The default "<Plugin>.key" is deleted before any redirection; a redirected file
                // is replaced by the non-appending writer below.
                if (File.Exists(outLicenseFile))
                {
                    File.Delete(outLicenseFile);
                }
                UpdateOutLicensePath(inputLicenseFilename);

                using (var writer = new StreamWriter(outLicenseFile, false, _utf8WithoutBom))
                {
                    writer.Write(license);
                }
            }
            catch (Exception ex)
            {
                message = string.Format(message, ex.Message);
                if (!_silentMode)
                {
                    MessageBox.Show(this, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    WriteLicenseLog(licenseLog, message);
                }
                return false;
            }

            // Validation, and the text describing its result, come from License; the key file
            // stays on disk even when validation fails.
            return License.ApplyOfflineLicense(Plugin, checkOnline, out applyLicenseResult);
        }

        /// <summary>
        /// Shows the apply result, falling back to a stock success or failure text when the message
        /// is blank; the help link is attached only on failure. On success it offers the
        /// full-version download and then raises CloseManagers.
        /// </summary>
        private void ShowLicenseResult(string message, bool isValidLicense)
        {
            var caption = String.Format(Resources.OnlineOffline_ActivationCaption, GetName(Plugin));
            var icon = MessageBoxIcon.None;
            var help = $"{WebInfo.ProductInfo}?help=license_key";

            if (string.IsNullOrWhiteSpace(message))
            {
                message = isValidLicense ? Resources.OnlineOffline_LicenseAppliedMessage : Resources.OnlineOffline_LicenseNotAppliedMessage;
            }
            if (isValidLicense) help = null;
            DisplayMessage(message, caption, help, icon);

            //Check for update
            if (isValidLicense)
            {
                try
                {
                    caption = Resources.OnlineOffline_DownloadFullVersionCaption;
                    var args = new CheckUpdatesEventArgs(false);

                    args = new CheckUpdatesEventArgs(true);

                    message = string.Format(Resources.OnlineOffline_DownloadFullVersionMessage, GetName(Plugin));
                    // CheckUpdates is raised only when the user answers Yes; CloseManagers below
                    // is raised either way.
                    if (MessageBox.Show(this, message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        CheckUpdates?.Invoke(this, args);
                    }

                    CloseManagers?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Logging.Instance.Error(ex);
                }
            }
        }

        /// <summary>
        /// Side effect: deletes %ProgramFiles%\Prinotix\&lt;Plugin&gt;.key and ignores any error. It
        /// always returns %LOCALAPPDATA%\Prinotix.
        /// </summary>
        private string GetLicenseDir()
        {
            Environment.SpecialFolder specialFolder;

            //Delete ProgramFiles license file
            specialFolder = Environment.SpecialFolder.ProgramFiles;
            try
            {
                var path = Path.Combine(Path.Combine(Environment.GetFolderPath(specialFolder), "Prinotix"), Plugin + ".key");

                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {
                // Ignore any exceptions
            }

            specialFolder = Environment.SpecialFolder.LocalApplicationData;
            return Path.Combine(Environment.GetFolderPath(specialFolder), "Prinotix");
        }

        /// <summary>
        /// Returns the chosen path only when the dialog ends with OK and the file still exists; any
        /// other outcome returns an empty string.
        /// </summary>
        private string SelectFile()
        {
            if (_browser == null)
            {
                _browser = new OpenFileDialog
                {
                    Filter = Resources.OnlineOffline_KeyFileFilter + @" (*.key)|*.key| " + Resources.OnlineOffline_AllFilesFilter + @" (*.*)|*.*;",
                    RestoreDirectory = true,
                    Multiselect = false
                };
            }

            _browser.Title = Resources.OnlineOffline_SelectFileTitle;
            if (_browser.ShowDialog(this) == DialogResult.OK && File.Exists(_browser.FileName))
            {
                return _browser.FileName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Writes the encrypted text to
        /// %TEMP%\&lt;Plugin&gt;\&lt;machine&gt;-&lt;day&gt;-&lt;month&gt;-&lt;year&gt;_&lt;Plugin&gt;.id
        /// and returns that path. Day and month are not zero-padded, and a second run on the same
        /// day overwrites the same file.
        /// </summary>
        private void WriteRegistrationInfo(string regString, out string fileName)
        {
            var date = DateTime.Now;
            fileName = $"{Environment.MachineName}-{date.Day}-{date.Month}-{date.Year}_{Plugin}.id";
            var dir = Path.Combine(Path.GetTempPath(), Plugin.ToString());
            fileName = Path.Combine(dir, fileName);
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

            using (TextWriter textWriter = new StreamWriter(fileName, false, _utf8WithoutBom))
            {
                textWriter.Write(regString);
            }
        }

        /// <summary>
        /// Turns literal backslash-n sequences from resources into real line breaks. With a help
        /// value, it uses the MessageBox overload that adds a Help button, passing help as the help
        /// file path and "Help" as the keyword.
        /// </summary>
        private void DisplayMessage(string message, string caption, string help = null, MessageBoxIcon icon = MessageBoxIcon.None)
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                message = message.Replace(@"\n", Environment.NewLine);
            }

            if (string.IsNullOrWhiteSpace(help))
            {
                MessageBox.Show(this, message, caption, MessageBoxButtons.OK, icon);
                return;
            }

            MessageBox.Show(this, message, caption, MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1, 0, help, "Help");
        }

        /// <summary>
        /// Appends the same four-line block used by the identification log: date, machine name,
        /// message and separator.
        /// </summary>
        private void WriteLicenseLog(string licenseLog, string outputMessageLog)
        {
            using (TextWriter tw = new StreamWriter(licenseLog, true, _utf8WithoutBom))
            {
                tw.WriteLine(DateTime.Now.ToLongDateString());
                tw.WriteLine(Environment.MachineName);
                tw.WriteLine(outputMessageLog);
                tw.WriteLine("--------------------");
            }
        }

        /// <summary>
        /// All three apply buttons lead here and show only a warning naming the product; no license
        /// is read or written.
        /// </summary>
        private void LicenseApplyFromDemo()
        {
            MessageBox.Show(
                this,
                string.Format(Resources.OnlineOffline_DemoActivateMessage, GetName(Plugin)),
                Resources.OnlineOffline_ApplyLicenseCaption,
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Finds explorer.exe in the parent of the system directory, for example C:\Windows for
        /// C:\Windows\System32, and asks it to open the folder with the file selected. Failures are
        /// shown in a message box.
        /// </summary>
        private void ExploreFile(string fileName)
        {
            try
            {
                var explorer = Path.Combine(AssetPath.GetDirectoryName(Environment.SystemDirectory), "explorer.exe");
                var arg = $"/e, /select, \"{fileName}\"";
                var processInfo = new System.Diagnostics.ProcessStartInfo { FileName = explorer, Arguments = arg, UseShellExecute = false };
                System.Diagnostics.Process.Start(processInfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Resources.OnlineOffline_ErrorCaption);
            }
        }

        private void buttonLicenseFile_Click(object sender, EventArgs e)
        {
            var file = SelectFile();
            // A cancelled dialog clears the text box, because SelectFile returns an empty string.
            offlineLicenseFileTextBox.Text = file;
        }

        /// <summary>
        /// Writes the id file to the temp folder and offers to open the dashboard. The file is then
        /// revealed in Explorer and left in place so it can be uploaded. A blank registration
        /// string shows an error message instead.
        /// </summary>
        private void buttonGenerateID_Click(object sender, EventArgs e)
        {
            var regInfo = GetRegistrationInfo();
            if (regInfo == null)
            {
                return;
            }

            var caption = string.Format(Resources.OnlineOffline_ActivationCaption, GetName(Plugin));
            var regString = GetRegistrationString(regInfo);
            if (!string.IsNullOrWhiteSpace(regString))
            {
                WriteRegistrationInfo(regString, out var file);

                try
                {
                    var prompt = string.Format(Resources.OnlineOffline_SendIdFileMessage, Path.GetFileName(file));

                    // Open dashboard login page
                    if (MessageBox.Show(this, prompt, Resources.OnlineOffline_OpenLinkCaption, MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        Prinotix.Helpers.OpenUrl(WebInfo.LoginPage + "/#products");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, Resources.OnlineOffline_OpenLinkCaption);
                }

                ExploreFile(file);
                return;
            }

            var message = string.Format(Resources.OnlineOffline_GenerateIdErrorMessage, "support@vendor.example");
            MessageBox.Show(this, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Reads Version from the [Main] section of version.ini in the assemblies root; it falls
        /// back to an empty string.
        /// </summary>
        private static string GetVersion(Plugin plugin, int maxVersion)
        {
            return IniSettings.GetIniSetting(Path.Combine(new PluginPaths(plugin, maxVersion).AssembliesRoot, "version.ini"), "Main", "Version", "");
        }

        private IContainer components = null;
        private Button buttonClose;
        private FlatTabControl flatTabControl1;
        private TabPage tabPageOnlineActivation;
        private TabPage tabPageOffline;
        private TabPage tabPageMoveLicense;
        private Prinotix.Forms.GroupBox groupBox1;
        private Button buttonApplyActivation;
        private Label label1;
        private TextBoxEx licenseTextBoxKey;
        private Prinotix.Forms.GroupBox groupBox2;
        private LinkLabel linkLabelDashboard;
        private Button buttonGenerateOfflineID;
        private Label label2;
        private Panel panel1;
        private TextBoxEx offlineLicenseFileTextBox;
        private Button buttonOfflineLicenseFile;
        private Button buttonApplyOfflineLicenseFile;
        private Prinotix.Forms.GroupBox groupBox3;
        private Label label4;
        private Button buttonMoveLicense;
        private Label label3;
        private Panel panel2;
        private LinkLabel linkLabelSwitchOnlineLicense;
        private Label labelLicenseIsActive;

        /// <summary>
        /// Disposes designer components only when called from Dispose, not from the finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a docked tab control with online, offline and move-license tabs, each
        /// holding a group box. Texts set here are replaced afterwards by ApplyLocalization. The
        /// SetChildIndex calls fix the docking order of the header, description label, close button
        /// and tab control.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(RegistrationForm));
            buttonClose = new Button();
            flatTabControl1 = new FlatTabControl();
            tabPageOnlineActivation = new TabPage();
            groupBox1 = new Prinotix.Forms.GroupBox();
            labelLicenseIsActive = new Label();
            linkLabelSwitchOnlineLicense = new LinkLabel();
            panel2 = new Panel();
            buttonApplyActivation = new Button();
            licenseTextBoxKey = new TextBoxEx();
            label1 = new Label();
            tabPageOffline = new TabPage();
            groupBox2 = new Prinotix.Forms.GroupBox();
            linkLabelDashboard = new LinkLabel();
            buttonGenerateOfflineID = new Button();
            label2 = new Label();
            panel1 = new Panel();
            offlineLicenseFileTextBox = new TextBoxEx();
            buttonOfflineLicenseFile = new Button();
            buttonApplyOfflineLicenseFile = new Button();
            tabPageMoveLicense = new TabPage();
            groupBox3 = new Prinotix.Forms.GroupBox();
            label4 = new Label();
            buttonMoveLicense = new Button();
            label3 = new Label();
            flatTabControl1.SuspendLayout();
            tabPageOnlineActivation.SuspendLayout();
            groupBox1.SuspendLayout();
            panel2.SuspendLayout();
            tabPageOffline.SuspendLayout();
            groupBox2.SuspendLayout();
            panel1.SuspendLayout();
            tabPageMoveLicense.SuspendLayout();
            groupBox3.SuspendLayout();
            SuspendLayout();
            // 
            // HeaderPanel
            // 
            HeaderPanel.Location = new Point(8, 8);
            HeaderPanel.Size = new Size(492, 0);
            // 
            // buttonClose
            // 
            buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonClose.DialogResult = DialogResult.Cancel;
            buttonClose.FlatAppearance.BorderColor = Color.Gray;
            buttonClose.FlatStyle = FlatStyle.Flat;
            buttonClose.Location = new Point(401, 348);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new Size(95, 34);
            buttonClose.TabIndex = 8;
            buttonClose.Text = "CLOSE";
            buttonClose.UseVisualStyleBackColor = true;
            buttonClose.Click += buttonClose_Click;
            // 
            // flatTabControl1
            // 
            flatTabControl1.BackGroundColor = Color.Empty;
            flatTabControl1.BorderColor = Color.Empty;
            flatTabControl1.Controls.Add(tabPageOnlineActivation);
            flatTabControl1.Controls.Add(tabPageOffline);
            flatTabControl1.Controls.Add(tabPageMoveLicense);
            flatTabControl1.Dock = DockStyle.Top;
            flatTabControl1.DrawMode = TabDrawMode.Normal;
            flatTabControl1.ItemSize = new Size(159, 27);
            flatTabControl1.Location = new Point(8, 94);
            flatTabControl1.Name = "flatTabControl1";
            flatTabControl1.SelectedIndex = 0;
            flatTabControl1.Size = new Size(492, 240);
            flatTabControl1.TabIndex = 17;
            // 
            // tabPageOnlineActivation
            // 
            tabPageOnlineActivation.Controls.Add(groupBox1);
            tabPageOnlineActivation.Cursor = Cursors.Default;
            tabPageOnlineActivation.Dock = DockStyle.Fill;
            tabPageOnlineActivation.Location = new Point(0, 27);
            tabPageOnlineActivation.Name = "tabPageOnlineActivation";
            tabPageOnlineActivation.Padding = new Padding(3, 6, 3, 3);
            tabPageOnlineActivation.Size = new Size(492, 213);
            tabPageOnlineActivation.TabIndex = 0;
            tabPageOnlineActivation.Text = "Online Activation";
            tabPageOnlineActivation.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(labelLicenseIsActive);
            groupBox1.Controls.Add(linkLabelSwitchOnlineLicense);
            groupBox1.Controls.Add(panel2);
            groupBox1.Controls.Add(label1);
            groupBox1.Dock = DockStyle.Fill;
            groupBox1.Location = new Point(3, 6);
            groupBox1.Name = "groupBox1";
            groupBox1.Padding = new Padding(6, 10, 6, 6);
            groupBox1.Size = new Size(486, 204);
            groupBox1.TabIndex = 15;
            groupBox1.TabStop = false;
            groupBox1.Text = "Activation Key:";
            // 
            // labelLicenseIsActive
            // 
            labelLicenseIsActive.AutoSize = true;
            labelLicenseIsActive.Location = new Point(11, 122);
            labelLicenseIsActive.Name = "labelLicenseIsActive";
            labelLicenseIsActive.Size = new Size(104, 13);
            labelLicenseIsActive.TabIndex = 0;
            labelLicenseIsActive.Text = "labelLicenseIsActive";
            // 
            // linkLabelSwitchOnlineLicense
            // 
            linkLabelSwitchOnlineLicense.AutoSize = true;
            linkLabelSwitchOnlineLicense.Location = new Point(11, 65);
            linkLabelSwitchOnlineLicense.Name = "linkLabelSwitchOnlineLicense";
            linkLabelSwitchOnlineLicense.Size = new Size(179, 13);
            linkLabelSwitchOnlineLicense.TabIndex = 16;
            linkLabelSwitchOnlineLicense.TabStop = true;
            linkLabelSwitchOnlineLicense.Text = "Switch to/Manage Online License(s)";
            // 
            // panel2
            // 
            panel2.Controls.Add(buttonApplyActivation);
            panel2.Controls.Add(licenseTextBoxKey);
            panel2.Location = new Point(10, 85);
            panel2.Name = "panel2";
            panel2.Size = new Size(459, 28);
            panel2.TabIndex = 11;
            // 
            // buttonApplyActivation
            // 
            buttonApplyActivation.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonApplyActivation.FlatAppearance.BorderColor = Color.Gray;
            buttonApplyActivation.FlatStyle = FlatStyle.Flat;
            buttonApplyActivation.Location = new Point(364, 3);
            buttonApplyActivation.Name = "buttonApplyActivation";
            buttonApplyActivation.Size = new Size(95, 22);
            buttonApplyActivation.TabIndex = 10;
            buttonApplyActivation.Text = "APPLY";
            buttonApplyActivation.UseVisualStyleBackColor = true;
            buttonApplyActivation.Click += buttonApplyActivationKey_Click;
            // 
            // licenseTextBoxKey
            // 
            licenseTextBoxKey.Location = new Point(3, 4);
            licenseTextBoxKey.Name = "licenseTextBoxKey";
            licenseTextBoxKey.Placeholder = "Enter the Activation Key";
            licenseTextBoxKey.Size = new Size(355, 20);
            licenseTextBoxKey.TabIndex = 6;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(9, 35);
            label1.Name = "label1";
            label1.Size = new Size(243, 26);
            label1.TabIndex = 7;
            label1.Text = "Activates this computer using your activation key. \r\nRequires internet for validation.";
            // 
            // tabPageOffline
            // 
            tabPageOffline.Controls.Add(groupBox2);
            tabPageOffline.Cursor = Cursors.Default;
            tabPageOffline.Dock = DockStyle.Fill;
            tabPageOffline.Location = new Point(4, 31);
            tabPageOffline.Name = "tabPageOffline";
            tabPageOffline.Padding = new Padding(3, 6, 3, 3);
            tabPageOffline.Size = new Size(484, 211);
            tabPageOffline.TabIndex = 1;
            tabPageOffline.Text = "Offline License File";
            tabPageOffline.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(linkLabelDashboard);
            groupBox2.Controls.Add(buttonGenerateOfflineID);
            groupBox2.Controls.Add(label2);
            groupBox2.Controls.Add(panel1);
            groupBox2.Dock = DockStyle.Fill;
            groupBox2.Location = new Point(3, 6);
            groupBox2.Name = "groupBox2";
            groupBox2.Padding = new Padding(6, 10, 6, 6);
            groupBox2.Size = new Size(478, 202);
            groupBox2.TabIndex = 16;
            groupBox2.TabStop = false;
            groupBox2.Text = "License File:";
            // 
            // linkLabelDashboard
            // 
            linkLabelDashboard.AutoSize = true;
            linkLabelDashboard.LinkColor = Color.Blue;
            linkLabelDashboard.Location = new Point(100, 104);
            linkLabelDashboard.Name = "linkLabelDashboard";
            linkLabelDashboard.Size = new Size(267, 39);
            linkLabelDashboard.TabIndex = 16;
            linkLabelDashboard.TabStop = true;
            linkLabelDashboard.Text = "If you don’t have a license file yet, \r\nclick \"Generate Identification File\"\r\nand upload it using the Dashboard to get a license key.";
            linkLabelDashboard.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // buttonGenerateOfflineID
            // 
            buttonGenerateOfflineID.AutoSize = true;
            buttonGenerateOfflineID.FlatAppearance.BorderColor = Color.Gray;
            buttonGenerateOfflineID.FlatStyle = FlatStyle.Flat;
            buttonGenerateOfflineID.Location = new Point(105, 155);
            buttonGenerateOfflineID.Name = "buttonGenerateOfflineID";
            buttonGenerateOfflineID.Size = new Size(269, 27);
            buttonGenerateOfflineID.TabIndex = 14;
            buttonGenerateOfflineID.Text = "Generate Identification File";
            buttonGenerateOfflineID.UseVisualStyleBackColor = true;
            buttonGenerateOfflineID.Click += buttonGenerateID_Click;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(9, 23);
            label2.Name = "label2";
            label2.Size = new Size(103, 26);
            label2.TabIndex = 12;
            label2.Text = "Apply a license file. \r\nNo internet required.";
            // 
            // panel1
            // 
            panel1.Controls.Add(offlineLicenseFileTextBox);
            panel1.Controls.Add(buttonOfflineLicenseFile);
            panel1.Controls.Add(buttonApplyOfflineLicenseFile);
            panel1.Location = new Point(6, 62);
            panel1.Margin = new Padding(3, 2, 3, 4);
            panel1.Name = "panel1";
            panel1.Size = new Size(466, 24);
            panel1.TabIndex = 11;
            // 
            // offlineLicenseFileTextBox
            // 
            offlineLicenseFileTextBox.Location = new Point(0, 2);
            offlineLicenseFileTextBox.Name = "offlineLicenseFileTextBox";
            offlineLicenseFileTextBox.Placeholder = "Specify License File";
            offlineLicenseFileTextBox.Size = new Size(323, 20);
            offlineLicenseFileTextBox.TabIndex = 1;
            // 
            // buttonOfflineLicenseFile
            // 
            buttonOfflineLicenseFile.FlatAppearance.BorderColor = Color.Gray;
            buttonOfflineLicenseFile.FlatStyle = FlatStyle.Flat;
            buttonOfflineLicenseFile.Location = new Point(329, 1);
            buttonOfflineLicenseFile.Name = "buttonOfflineLicenseFile";
            buttonOfflineLicenseFile.Size = new Size(65, 22);
            buttonOfflineLicenseFile.TabIndex = 3;
            buttonOfflineLicenseFile.Text = "...";
            buttonOfflineLicenseFile.UseVisualStyleBackColor = true;
            buttonOfflineLicenseFile.Click += buttonLicenseFile_Click;
            // 
            // buttonApplyOfflineLicenseFile
            // 
            buttonApplyOfflineLicenseFile.FlatAppearance.BorderColor = Color.Gray;
            buttonApplyOfflineLicenseFile.FlatStyle = FlatStyle.Flat;
            buttonApplyOfflineLicenseFile.Location = new Point(400, 0);
            buttonApplyOfflineLicenseFile.Name = "buttonApplyOfflineLicenseFile";
            buttonApplyOfflineLicenseFile.Size = new Size(65, 22);
            buttonApplyOfflineLicenseFile.TabIndex = 13;
            buttonApplyOfflineLicenseFile.Text = "APPLY";
            buttonApplyOfflineLicenseFile.UseVisualStyleBackColor = true;
            buttonApplyOfflineLicenseFile.Click += buttonApplyOfflineLicenseFile_Click;
            // 
            // tabPageMoveLicense
            // 
            tabPageMoveLicense.Controls.Add(groupBox3);
            tabPageMoveLicense.Cursor = Cursors.Default;
            tabPageMoveLicense.Dock = DockStyle.Fill;
            tabPageMoveLicense.Location = new Point(4, 31);
            tabPageMoveLicense.Name = "tabPageMoveLicense";
            tabPageMoveLicense.Padding = new Padding(3, 6, 3, 3);
            tabPageMoveLicense.Size = new Size(484, 211);
            tabPageMoveLicense.TabIndex = 2;
            tabPageMoveLicense.Text = "Move License";
            tabPageMoveLicense.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(label4);
            groupBox3.Controls.Add(buttonMoveLicense);
            groupBox3.Dock = DockStyle.Fill;
            groupBox3.Location = new Point(3, 6);
            groupBox3.Name = "groupBox3";
            groupBox3.Padding = new Padding(6, 10, 6, 6);
            groupBox3.Size = new Size(478, 202);
            groupBox3.TabIndex = 17;
            groupBox3.TabStop = false;
            groupBox3.Text = "Move License:";
            // 
            // label4
            // 
            label4.Location = new Point(9, 31);
            label4.Name = "label4";
            label4.Size = new Size(480, 49);
            label4.TabIndex = 12;
            label4.Text = "Transfer your license to this computer by using a previously activated license key. \r\nThe key will be sent to the server to identify and replace the old device automatically. \r\nRequires internet.";
            // 
            // buttonMoveLicense
            // 
            buttonMoveLicense.AutoSize = true;
            buttonMoveLicense.FlatAppearance.BorderColor = Color.Gray;
            buttonMoveLicense.FlatStyle = FlatStyle.Flat;
            buttonMoveLicense.Location = new Point(11, 91);
            buttonMoveLicense.Name = "buttonMoveLicense";
            buttonMoveLicense.Size = new Size(457, 30);
            buttonMoveLicense.TabIndex = 12;
            buttonMoveLicense.Text = "Move License (Transfer to this computer)";
            buttonMoveLicense.Click += buttonMoveLicense_Click;
            // 
            // label3
            // 
            label3.Dock = DockStyle.Top;
            label3.Location = new Point(8, 8);
            label3.Name = "label3";
            label3.Size = new Size(492, 86);
            label3.TabIndex = 18;
            label3.Text = resources.GetString("label3.Text");
            // 
            // RegistrationForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonClose;
            ClientSize = new Size(508, 387);
            Controls.Add(flatTabControl1);
            Controls.Add(buttonClose);
            Controls.Add(label3);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "RegistrationForm";
            Padding = new Padding(8);
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Activate License";
            Controls.SetChildIndex(HeaderPanel, 0);
            Controls.SetChildIndex(label3, 0);
            Controls.SetChildIndex(buttonClose, 0);
            Controls.SetChildIndex(flatTabControl1, 0);
            flatTabControl1.ResumeLayout(false);
            tabPageOnlineActivation.ResumeLayout(false);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            tabPageOffline.ResumeLayout(false);
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            tabPageMoveLicense.ResumeLayout(false);
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            ResumeLayout(false);
        }
    }
}
