/*
 * Holds the update server's XML reply, as deserialized by `XmlSerializer` into `UpdateVersion`,
 * with `whatnew` entries as `XmlVersion` items. After deserialization, `UpdateCheck` sets
 * `BetaVersion`, `FullVersion` and the current version. `VersionInteger` and `VersionString` then
 * pick the beta, full or release version in that order of priority. `GetWhatNewInfo` uses that
 * choice to filter release notes, so `SetCurrentVersion` should be called before it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Prinotix.Manager
{
    /// <summary>
    /// 업데이트 서버에서 받은 Xml 데이터 구조
    /// </summary>
    public sealed class XmlUpdate
    {
        public class UpdateVersion
        {
            #region Variables

            /// <summary>
            /// Private, so `XmlSerializer` ignores it; it is filled only by `SetCurrentVersion`.
            /// </summary>
            private string CurrentVersion;

            #endregion

            #region XmlData

            /// <summary>
            /// 버전 정보
            /// </summary>
            public string productName;
            /// <summary>
            /// Public fields map to XML elements of the same name. `VersionInteger`,
            /// `VersionString` and `GetWhatNewInfo` treat the reply as empty unless all three are
            /// non-blank.
            /// </summary>
            public string versionbeta;
            public string versionrelease;
            public string fullversion;

            /// <summary>
            /// 업데이트 내역
            /// </summary>
            [XmlElement("whatnew")]
            public XmlVersion[] whatnew;

            [XmlElement("SweepProfileShapes")]
            public XmlVersion[] SweepProfileShapes;

            /// <summary>
            /// 링크
            /// </summary>
            public string WhatnewUrl;
            public string url;

            #endregion

            #region Options

            /// <summary>
            /// Being public, these also map to XML elements. `UpdateCheck.DeserializeData`
            /// overwrites `BetaVersion` and `FullVersion` right after deserializing, so the
            /// server's values for those two are replaced.
            /// </summary>
            public bool BetaVersion;
            public bool FullVersion;
            public bool SkipVersion;

            #endregion

            #region Method

            /// <summary>
            /// Keeps only the digits and parses them, so "2.3.0" gives 230 and "v23-0" also gives
            /// 230. Text with no digits, or too many digits for an int, gives 0.
            /// </summary>
            public static int GetVersion(string inputVersion)
            {
                if (string.IsNullOrWhiteSpace(inputVersion))
                {
                    return 0;
                }

                int.TryParse(Regex.Replace(inputVersion, "[^0-9]", ""), out var returnValue);

                return returnValue;
            }

            /// <summary>
            /// 베타 버전, 풀 버전, 릴리즈 버전 순으로 정수 버전을 반환
            /// </summary>
            public int VersionInteger
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(versionrelease) || string.IsNullOrWhiteSpace(fullversion) || string.IsNullOrWhiteSpace(versionbeta))
                    {
                        return 0;
                    }

                    // Beta wins over full, which wins over release; with both flags false the
                    // release version is used.
                    if (BetaVersion)
                    {
                        return GetVersion(versionbeta);
                    }

                    if (FullVersion)
                    {
                        return GetVersion(fullversion);
                    }

                    return GetVersion(versionrelease);

                }
            }

            /// <summary>
            /// 베타 버전, 풀 버전, 릴리즈 버전 순으로 버전 문자열을 반환
            /// </summary>
            public string VersionString
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(versionrelease) || string.IsNullOrWhiteSpace(fullversion) || string.IsNullOrWhiteSpace(versionbeta))
                    {
                        return string.Empty;
                    }

                    if (BetaVersion)
                    {
                        return versionbeta;
                    }

                    if (FullVersion)
                    {
                        return fullversion;
                    }

                    return versionrelease;
                }
            }

            /// <summary>
            /// 기존 버전 정보를 별도로 저장해 둠
            /// </summary>
            public void SetCurrentVersion(string currentVersion)
            {
                CurrentVersion = currentVersion;
            }

            /// <summary>
            /// 최대 버전을 체크하여 리턴 값을 해줌
            /// </summary>
            public XmlVersion[] GetWhatNewInfo(int maxVersion)
            {
                if (string.IsNullOrWhiteSpace(versionrelease) || string.IsNullOrWhiteSpace(fullversion) || string.IsNullOrWhiteSpace(versionbeta))
                {
                    return Array.Empty<XmlVersion>();
                }

                var whatNew = new List<XmlVersion>();

                // If `SetCurrentVersion` was never called, this is `GetVersion(null)`, which is 0.
                var currentVersion = GetVersion(CurrentVersion);

                foreach (var item in this.whatnew ?? Array.Empty<XmlVersion>())
                {
                    // An entry passes when no limit was given (`maxVersion` ≤ 0), when it has no
                    // limit (missing attribute reads as 0), or when its limit fits. For example,
                    // `maxVersion` 2300 rejects an entry with `maxMinVersion` 2400.
                    if (maxVersion <= 0 || item.maxMinVersion <= 0 || item.maxMinVersion <= maxVersion)
                    {
                        var version = GetVersion(item.Version);
                        // Entries whose version attribute has no digits are dropped.
                        if (version > 0)
                        {
                            // Keeps notes up to the selected server version, and keeps every entry
                            // once the current version has reached it. For example, with a
                            // selected version of 230 and current 220, an entry for 240 is
                            // dropped; with current 230, it is kept.
                            if (version <= VersionInteger || currentVersion >= VersionInteger)
                            {
                                whatNew.Add(item);
                            }
                        }
                    }
                }

                return whatNew.ToArray();
            }

            #endregion
        }

        /// <summary>
        /// 버전 정보
        /// </summary>
        public class XmlVersion
        {
            [XmlAttribute("version")]
            public string Version { get; set; }

            /// <summary>
            /// If the attribute is absent the value stays 0, which `GetWhatNewInfo` treats as no
            /// limit.
            /// </summary>
            [XmlAttribute("maxMinVersion")]
            public int maxMinVersion { get; set; }

            /// <summary>
            /// 버전에 대한 설명
            /// </summary>
            [XmlText]
            public string Description { get; set; }
        }
    }
}
