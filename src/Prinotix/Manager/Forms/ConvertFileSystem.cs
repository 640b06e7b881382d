using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Prinotix.Manager.Forms
{
    /// <summary>윈도우 파일 시스템 보조</summary>
    internal static class ConvertFileSystem
    {
        /// <summary>.NET MAX_PATH 한계 (UTF-16 코드 유닛)</summary>
        internal const int MAX_FILE_PATH = 259;
        /// <summary>임시 출력 파일 확장자</summary>
        internal const string TEMP_EXTENSION = ".tmp";
        /// <summary>출력 대상 볼륨의 최소 필요 잔여 공간 (16 MB)</summary>
        private const long MIN_FREE_SPACE = 16 * 1024 * 1024;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetVolumePathName(string fileName, StringBuilder volumePathName, uint bufferLength);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetDiskFreeSpaceEx(string directoryName, out ulong freeBytesAvailable,
                                                      out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes);

        /// <summary>
        /// 공유 위반(ERROR_SHARING_VIOLATION 32 / LOCK_VIOLATION 33) 시 선형 백오프로 재시도(최대 5회).
        /// </summary>
        internal static void RetryOnSharingViolation(System.Action action)
        {
            // Attempts 1 to 5 that hit a sharing violation sleep 150, 300, 450, 600 and 750 ms;
            // the sixth attempt, or any other error, propagates.
            for (int attempt = 1; ; attempt++)
            {
                try { action(); return; }
                catch (System.IO.IOException ex) when (attempt < 6
                    && IsSharingViolation(ex)) { System.Threading.Thread.Sleep(150 * attempt); }
            }
        }

        internal static bool IsDiskFull(System.IO.IOException ex)
        {
            // The low 16 bits of the HResult hold the Win32 error code.
            int code = ex.HResult & 0xFFFF;
            return code == 39 /*ERROR_HANDLE_DISK_FULL*/ || code == 112 /*ERROR_DISK_FULL*/;
        }

        private static bool IsSharingViolation(System.IO.IOException ex)
        {
            int code = ex.HResult & 0xFFFF;
            return code == 32 /*ERROR_SHARING_VIOLATION*/ || code == 33 /*ERROR_LOCK_VIOLATION*/;
        }

        /// <summary>MAX_PATH 초과 여부</summary>
        internal static bool IsPathTooLong(string path)
        {
            return !string.IsNullOrEmpty(path) && path.Length > MAX_FILE_PATH;
        }

        /// <summary>경로가 속한 볼륨 루트 (예 "C:\")</summary>
        internal static string GetVolumeRoot(string path)
        {
            // The buffer length passed matches its capacity, so the call cannot write beyond it.
            StringBuilder sb = new StringBuilder(1024);
            if (!GetVolumePathName(System.IO.Path.GetFullPath(path), sb, (uint)sb.Capacity))
            {
                // Must be read right after the P/Invoke call, before another call can overwrite
                // the last error.
                throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
            }
            return sb.ToString();
        }

        /// <summary>
        /// 경로가 속한 볼륨의 잔여 공간이 16 MB 미만이면 볼륨 루트("C:\")를 반환,
        /// 충분하거나 확인할 수 없으면 null.
        /// </summary>
        internal static string GetLowSpaceDrive(string path)
        {
            try
            {
                string existing = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
                // Walks up to the nearest existing ancestor, because the output folder may not
                // exist yet.
                while (!string.IsNullOrEmpty(existing) && !System.IO.Directory.Exists(existing))
                {
                    existing = System.IO.Path.GetDirectoryName(existing);
                }
                if (string.IsNullOrEmpty(existing)) { return null; }

                // Uses the space available to the calling user, which can be less than the total
                // free space under quotas.
                if (!GetDiskFreeSpaceEx(existing, out ulong free, out _, out _)) { return null; }
                return free < (ulong)MIN_FREE_SPACE ? GetVolumeRoot(existing) : null;
            }
            catch (System.Exception) { return null; }
        }

        /// <summary>
        /// ReadOnly 특성만 제거하고 그 외 특성(Hidden·System·Archive)은 그대로 유지한다.
        /// 해제가 필요했으면 true.
        /// </summary>
        internal static bool ClearReadOnly(string path)
        {
            try
            {
                System.IO.FileAttributes attr = System.IO.File.GetAttributes(path);
                if ((attr & System.IO.FileAttributes.ReadOnly) == 0) { return false; }
                // Other attribute bits are masked back in unchanged, so only ReadOnly is cleared.
                System.IO.File.SetAttributes(path, attr & ~System.IO.FileAttributes.ReadOnly);
                return true;
            }
            catch (System.Exception) { return false; }
        }

        /// <summary>
        /// 이전 실행의 충돌 등으로 잔존한 임시 파일 청소 — `*.tmp`는 흔한 이름이라
        /// 이 프로그램 전용 임시 파일 이름과 일치하고 maxAge보다 오래된 파일만 제거한다.
        /// </summary>
        internal static void CleanupStaleTempFiles(string tempDirectory, System.TimeSpan maxAge)
        {
            try
            {
                if (!System.IO.Directory.Exists(tempDirectory)) { return; }
                System.DateTime cutoff = System.DateTime.UtcNow - maxAge;
                // The wildcard pattern is broad; the regex below keeps only exact own-temp names.
                foreach (string file in System.IO.Directory.EnumerateFiles(tempDirectory, "kstmp.*.tmp"))
                {
                    if (!ConvertServiceFiles.IsOwnTempName(System.IO.Path.GetFileName(file))) { continue; }
                    try
                    {
                        // Files not older than maxAge are kept in case a running instance still
                        // owns them.
                        if (System.IO.File.GetLastWriteTimeUtc(file) < cutoff) { System.IO.File.Delete(file); }
                    }
                    catch (System.Exception) { /* 다른 프로세스가 사용 중이거나 잠긴 파일 — 다음 실행에 재시도 */ }
                }
            }
            catch (System.Exception) { /* 임시 폴더 청소 실패는 무시; 다음 실행에서 재시도 */ }
        }
    }
}
