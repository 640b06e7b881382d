using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Authentication;
using System.Text;
using System.Xml.Serialization;
using Prinotix.IO;
using static Prinotix.Manager.XmlUpdate;
using static Prinotix.Settings.IniSettings;
using static Prinotix.Manager.Settings.WebInfo;

namespace Prinotix.Manager
{
    /// <summary>
    /// 업데이트 부분 정리
    /// </summary>
    public sealed class UpdateCheck
    {
        //결과값
        private readonly UpdateInfo _updateInfo;

        /// <summary>
        /// UpdateInfo is a struct, so _updateInfo is a copy; the ref parameter is written only for
        /// FullVersion, and later changes to UpdateToFullVersion and BetaVersion stay in this copy.
        /// </summary>
        public UpdateCheck(ref UpdateInfo updateInfo)
        {
            _updateInfo = updateInfo;
            // These ServicePointManager settings are process-wide, so they affect every later web
            // request in this process, not just the update check.
            ServicePointManager.MaxServicePointIdleTime = 50000;
            ServicePointManager.Expect100Continue = true;

            // The licence library is loaded from the helper's own folder, so this must run before
            // any License call below.
            License.SetDllDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            // Writes the licence result both into the caller's struct and into the local copy so
            // both agree on FullVersion.
            _updateInfo.FullVersion = updateInfo.FullVersion = License.IsFullVersion((Product.Plugin)(int)_updateInfo.ProductId, false, _updateInfo.MaxVersion);

            // UpdateToFullVersion survives only when the licence is full; a requested full update
            // without a full licence is cleared.
            if (_updateInfo.UpdateToFullVersion)
            {
                _updateInfo.UpdateToFullVersion = _updateInfo.FullVersion;
            }

            // Beta updates are likewise offered only to full licences, whatever version.ini says.
            if (_updateInfo.BetaVersion)
            {
                _updateInfo.BetaVersion = _updateInfo.FullVersion;
            }
        }

        private UpdateVersion VersionInfo { get; set; }

        /// <summary>
        /// 업데이트 서버에서 버전 정보를 받아옴
        /// </summary>
        /// <returns></returns>
        public UpdateVersion GetUpdateVersion()
        {
            using (var webClient = new ExtWebClient())
            {
                webClient.PostParam = new NameValueCollection();
                webClient.Encoding = Encoding.UTF8;

                var plugin = (Product.Plugin)(int)_updateInfo.ProductId;
                var licensePluginName = plugin.ToString();
                // This product is reported to the server under its enum name with "Pro" appended,
                // so the name differs from the enum text.
                if (plugin == Product.Plugin.KeyShot3DMax)
                {
                    licensePluginName += "Pro";
                }
                webClient.PostParam.Add("product_name", licensePluginName);
                webClient.PostParam.Add("product", _updateInfo.ProductId.ToString());

                var md5 = License.GetLicenseMd5(plugin);
                // The licence hash is sent only when one exists; without it the server sees just
                // product, name and version.
                if (string.IsNullOrWhiteSpace(md5) == false)
                {
                    webClient.PostParam.Add("license_md5", md5);
                }
                
                webClient.PostParam.Add("version", _updateInfo.CurrentVersion);
                try
                {
                    var updatePath = CheckUpdateUrl;
                    var result = webClient.DownloadData(new Uri(updatePath));
                    // VersionInfo is returned only when the response was non-empty and
                    // deserialized; every other handled outcome falls through to null.
                    if (DeserializeData(result))
                    {
                        return VersionInfo;
                    }
                }
                catch (WebException)
                {
                }
                catch (AuthenticationException e)
                {
                    Console.WriteLine(e.Message);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    // Anything other than network or TLS errors, including XML parse errors, is
                    // rethrown to the caller.
                    throw;
                }

                return null;
            }
        }

        /// <summary>
        /// 다운로드받은 결과값을 Xml Deserialize 수행
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool DeserializeData(byte[] result)
        {
            if (result == null || result.Length == 0)
            {
                return false;
            }

            var isBeta = false;
            var isFullVersion = false;

            // Without a full licence both flags stay false, so the release version is the one
            // compared.
            if (_updateInfo.FullVersion)
            {
                IsBetaVersion(ref isBeta, ref isFullVersion);
            }

            using (var ms = new MemoryStream(result))
            {
                using (var sr = new StreamReader(ms, Encoding.UTF8))
                {
                    var xmls = new XmlSerializer(typeof(UpdateVersion));
                    VersionInfo = (UpdateVersion)xmls.Deserialize(sr);
                    // The flags are set after deserialization because the XML never carries them;
                    // they decide which version string VersionInteger uses.
                    VersionInfo.BetaVersion = isBeta;
                    VersionInfo.FullVersion = isFullVersion;
                    // The running version is stored for GetWhatNewInfo, which compares it with the
                    // server version.
                    VersionInfo.SetCurrentVersion(_updateInfo.CurrentVersion);
                }
            }

            return VersionInfo != null;
        }

        /// <summary>
        /// BetaVersion
        /// FullVersion
        /// UpdateToFullVersion
        /// 3개의 옵션을 활용
        /// </summary>
        /// <param name="getBeta"></param>
        /// <param name="getFullVersion"></param>
        private void IsBetaVersion(ref bool getBeta, ref bool getFullVersion)
        {
            getFullVersion = false;
            getBeta = false;
            // Same guard as the caller; repeated so the method gives false/false on its own
            // without a full licence.
            if (_updateInfo.FullVersion == false)
            {
                return;
            }

            if (_updateInfo.UpdateToFullVersion)
            {
                getFullVersion = true;
            }
            else
            {
                // FullVersion is already true here, so getFullVersion ends up true on both
                // branches.
                getFullVersion = _updateInfo.FullVersion;
            }

            getBeta = _updateInfo.BetaVersion && _updateInfo.FullVersion;
        }

        /// <summary>
        /// 업데이트 정보
        /// </summary>
        public struct UpdateInfo
        {
            /// <summary>
            /// 초기화 생성자
            /// </summary>
            /// <param name="productId">Keyshot Plugin Unique ID</param>
            /// <param name="maxVersion"></param>
            /// <param name="currentVersion">현재 실행 중인 버전</param>
            /// <param name="skipVersions">건너뛰기 하려는 버전 0000,0001,0002 식으로 Comma SendKeys</param>
            /// <param name="autoUpdate">자동 업데이트 여부</param>
            /// <param name="manualCheck">수동 체크 여부</param>
            /// <param name="updateToFull">프로그램 내부에서 Full 버전으로 업데이트</param>
            /// <param name="outputFile">파일을 다운로드시 파일의 위치 경로</param>
            public UpdateInfo(IntPtr productId, int maxVersion, string currentVersion, List<string> skipVersions, bool autoUpdate, bool manualCheck, bool updateToFull, string outputFile) : this()
            {
                ProductId = productId;
                MaxVersion = maxVersion;
                CurrentVersion = currentVersion;
                SkipVersions = skipVersions;
                AutoUpdate = autoUpdate;
                ManualCheck = manualCheck;
                UpdateToFullVersion = updateToFull;
                // Beta is taken from version.ini, not from the argument list, and is later cleared
                // when the licence is not full.
                BetaVersion = IsBeta();
                OutputFile = outputFile;
            }

            /// <summary>
            /// 파일 다운로드를 하는 경우 파일의 전체 경로
            /// </summary>
            public string OutputFile { get; private set; }

            /// <summary>
            /// Keyshot Plugin Unique ID
            /// </summary>
            public IntPtr ProductId { get; private set; }

            /// <summary>
            /// 채용 버전
            /// </summary>
            public int MaxVersion { get; private set; }

            /// <summary>
            /// 현재 실행 중인 버전
            /// </summary>
            public string CurrentVersion { get; private set; }

            /// <summary>
            /// 건너뛰기 하려는 버전
            /// </summary>
            public List<string> SkipVersions { get; private set; }

            /// <summary>
            /// 풀버전 활성화 여부
            /// </summary>
            public bool FullVersion { get; set; }

            /// <summary>
            /// 자동 업데이트
            /// </summary>
            public bool AutoUpdate { get; private set; }

            /// <summary>
            /// 수동 체크
            /// </summary>
            public bool ManualCheck { get; private set; }

            /// <summary>
            /// 프로그램 내부에서 Full 버전으로 업데이트
            /// </summary>
            public bool UpdateToFullVersion { get; set; }

            /// <summary>
            /// 베타버전 체크
            /// </summary>
            public bool BetaVersion { get; set; }

            /// <summary>
            /// 버전 정보를 받아오며 버전 정보 파일은 지금 플러그인이 실행되는 폴더의 상위 폴더에 위치함
            /// </summary>
            private string GetVersion()
            {
                // TrimEnd makes GetDirectoryName return the parent of the assembly folder rather
                // than the folder itself.
                return GetIniSetting(AssetPath.Combine(Path.GetDirectoryName(AssemblyDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)), "version.ini"), "Main", $"Version", "");
            }

            /// <summary>
            /// 베타 여부를 받아오며 버전 정보 파일은 지금 플러그인이 실행되는 폴더의 상위 폴더에 위치함
            /// </summary>
            private bool IsBeta()
            {
                return GetIniSettingType(AssetPath.Combine(Path.GetDirectoryName(AssemblyDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)), "version.ini"), "Main", $"IsBeta", false);
            }

            /// <summary>
            /// 현재 실행 중인 어셈블리의 폴더 경로
            /// </summary>
            private static string AssemblyDirectory
            {
                get
                {
                    var codeBase = Assembly.GetExecutingAssembly().Location;

                    return Path.GetDirectoryName(codeBase);
                }
            }
        }
    }
}
