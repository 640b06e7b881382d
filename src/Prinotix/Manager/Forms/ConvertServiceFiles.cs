using System.Text.RegularExpressions;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// Convert Images가 출력 폴더에 남기는 프로그램 전용 보조 파일을 식별한다.
    /// ".tmp"는 흔한 확장자이므로 고유 접두사와 8자리 16진수로 정확히 일치하는 이름만 인정한다.
    /// </summary>
    public static class ConvertServiceFiles
    {
        internal const string Extension = ".tmp";
        internal const string TempPrefix = "kstmp.";
        internal const string BackupPrefix = "kstbak.";
        internal const string KeepPrefix = "kstkeep.";

        /// <summary>
        /// Anchored with \A and \z so the whole name must match; e.g. "kstmp.0a1b2c3d.tmp" matches
        /// but "x.kstmp.0a1b2c3d.tmp" does not.
        /// </summary>
        private static readonly Regex ServiceName = new Regex(
            @"\A(?:kstmp|kstbak|kstkeep)\.[0-9a-f]{8}\.tmp\z",
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        /// <summary>
        /// Matches temp names only, never backup or keep files, so cleanup cannot delete those.
        /// </summary>
        private static readonly Regex OwnTempName = new Regex(
            @"\Akstmp\.[0-9a-f]{8}\.tmp\z",
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        internal static bool IsOwnTempName(string fileName)
        {
            return !string.IsNullOrEmpty(fileName) && OwnTempName.IsMatch(fileName);
        }

        /// <summary>전체 경로 또는 파일 이름이 프로그램 전용 임시/백업 파일 이름과 정확히 일치하는지 판단한다.</summary>
        public static bool IsServiceFile(string path)
        {
            if (string.IsNullOrEmpty(path)) { return false; }

            string fileName;
            // Path.GetFileName can throw for illegal path characters on .NET Framework; such a
            // path is treated as not a service file.
            try { fileName = System.IO.Path.GetFileName(path); }
            catch (System.ArgumentException) { return false; }
            return ServiceName.IsMatch(fileName);
        }
    }
}
