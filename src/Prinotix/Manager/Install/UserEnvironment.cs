using Prinotix.Manager.Install.Helpers;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;

namespace Prinotix.Manager.Install
{
    /// <summary>
    /// Resolves the user profile the installer is meant to configure.
    ///
    /// The installer normally runs inside an elevated setup process, so every
    /// APPDATA path it derives from Environment.SpecialFolder would resolve to the
    /// profile of whoever launched it — producing settings the application never
    /// reads. Instead we locate the user session that owns the interactive desktop
    /// and ask Windows for that user's profile.
    ///
    /// Resolution order: explicit /USER, then the current (non Admin) account, then
    /// the explorer.exe process of the interactive session.
    /// </summary>
    internal static class UserEnvironment
    {
        #region Configuration

        private static string _explicitUser;
        private static bool _allowAdminProfile;
        private static bool _strict;

        #endregion Configuration

        #region Resolved state

        private static bool _resolved;
        private static bool _resolving;
        private static string _localAppData;
        private static string _sid;
        private static ProfileSource _source;
        private static string _failure;

        internal enum ProfileSource
        {
            Own = 0,
            ExplicitUser = 1,
            Explorer = 2
        }

        #endregion Resolved state

        #region Win32 Interop

        private const uint TOKEN_QUERY = 0x0008;
        private const uint PROCESS_QUERY_INFORMATION = 0x0400;
        private const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;

        [StructLayout(LayoutKind.Sequential)]
        private struct SID_AND_ATTRIBUTES
        {
            public IntPtr Sid;
            public uint Attributes;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct TOKEN_USER
        {
            public SID_AND_ATTRIBUTES User;
        }

        private enum TOKEN_INFORMATION_CLASS
        {
            TokenUser = 1
        }

        [DllImport("kernel32", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint dwAccess, bool bInheritHandle, int dwProcessId);

        [DllImport("advapi32", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr hProcess, uint dwAccess, out IntPtr phToken);

        [DllImport("advapi32", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr hToken,
                                                       TOKEN_INFORMATION_CLASS tokenInformationClass,
                                                       IntPtr tokenInformation,
                                                       int tokenInformationLength,
                                                       ref int returnLength);

        [DllImport("userenv", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool GetUserProfileDirectory(IntPtr hToken, System.Text.StringBuilder lpProfileDir, ref int lpcchSize);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        #endregion Win32 Interop

        #region Public surface

        /// <summary>Local application data folder of the target user (...\AppData\Local).</summary>
        public static string LocalAppData
        {
            get
            {
                // While Resolve runs, the getters must not re-enter it; the current account's
                // folder is returned so code that logs or reads paths during resolution gets a
                // usable value instead of recursing.
                if (_resolving) {
                    return OwnLocalAppData;
                }

                Resolve();
                return _localAppData;
            }
        }

        /// <summary>Roaming application data folder of the target user (...\AppData\Roaming).</summary>
        public static string RoamingAppData
        {
            get
            {
                var localAppData = LocalAppData;
                if (string.IsNullOrEmpty(localAppData)) {
                    return null;
                }

                // Trimming first makes GetDirectoryName drop "Local" rather than an empty segment,
                // so "C:\Users\x\AppData\Local\" yields "C:\Users\x\AppData" and then
                // "...\AppData\Roaming".
                var profileRoot = Path.GetDirectoryName(localAppData.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                return string.IsNullOrEmpty(profileRoot)
                           ? null
                           : Path.Combine(profileRoot, "Roaming");
            }
        }

        /// <summary>SID of the target user, or null when it could not be determined.</summary>
        public static string TargetSid
        {
            get
            {
                // Null during resolution keeps Resolve from being re-entered through logging or
                // other callers that read the SID.
                if (_resolving) {
                    return null;
                }

                Resolve();
                return _sid;
            }
        }

        /// <summary>
        /// Name of the target user for display — the same account that <see cref="LocalAppData"/> and
        /// <see cref="TargetSid"/> point at (the user whose profile the Installer writes to), e.g.
        /// "PC-<user>\<user>". Falls back to the profile folder name when the SID cannot be
        /// translated into an account name.
        /// </summary>
        public static string TargetUserName
        {
            get
            {
                if (_resolving) {
                    return null;
                }

                Resolve();

                // An unmapped or deleted account makes Translate throw; the profile folder name
                // from the path is used instead.
                if (!string.IsNullOrEmpty(_sid)) {
                    try {
                        return new SecurityIdentifier(_sid).Translate(typeof(NTAccount)).Value;
                    } catch (Exception ex) {
                        Logger.Write("Unable to translate sid " + _sid + " to account name: " + ex.Message, Logger.MessageType.Error);
                    }
                }

                return GetProfileFolderName(_localAppData);
            }
        }

        private static string GetProfileFolderName(string localAppData)
        {
            if (string.IsNullOrEmpty(localAppData)) {
                return null;
            }

            try {
                // localAppData is <profileRoot>\AppData\Local — the profile folder is two levels up.
                var appDataFolder = Path.GetDirectoryName(localAppData.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                var profileFolder = string.IsNullOrEmpty(appDataFolder) ? null : Path.GetDirectoryName(appDataFolder);
                return string.IsNullOrEmpty(profileFolder) ? null : Path.GetFileName(profileFolder);
            } catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// True when LocalAppData does not point at the profile of the account the installer is running
        /// as, i.e. the resolution had to pick another user's profile.
        /// </summary>
        public static bool IsForeignProfile
        {
            get
            {
                if (_resolving) {
                    return false;
                }

                Resolve();
                // Case-insensitive because Windows paths are; a profile picked by explicit user or
                // explorer compares unequal unless it is the running account's own.
                return !string.Equals(_localAppData, OwnLocalAppData, StringComparison.OrdinalIgnoreCase);
            }
        }

        private static string OwnLocalAppData => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        /// <summary>Must be called once, before the first use.</summary>
        public static void Configure(string explicitUser, bool allowAdminProfile, bool strict)
        {
            // Whitespace-only input counts as no explicit user; clearing the resolved state lets a
            // later Configure call trigger a fresh resolution.
            _explicitUser = string.IsNullOrWhiteSpace(explicitUser) ? null : explicitUser.Trim();
            _allowAdminProfile = allowAdminProfile;
            _strict = strict;
            _resolved = false;
            _localAppData = null;
            _sid = null;
            _failure = null;
        }

        /// <summary>
        /// Resolves the target profile and reports whether that resolution was reliable.
        /// Call this early so the Installer can fail instead of silently writing settings
        /// into the elevated administrator profile.
        /// </summary>
        public static bool TryResolve(out string error)
        {
            Resolve();
            error = _failure;
            return _failure == null;
        }

        #endregion Public surface

        #region Resolution

        private static void Resolve()
        {
            if (_resolved) {
                return;
            }

            // Set before the work so a failed resolution is not retried on every property read;
            // Configure is the only way to reset it.
            _resolved = true;
            _resolving = true;

            try {
                var explicitRequest = _explicitUser != null;

                // With an explicit user, failure of that lookup never falls through to the own
                // account or explorer; without one, the own account wins when not elevated, then
                // explorer.
                if ((explicitRequest && ResolveExplicitUser()) ||
                    (!explicitRequest && (ResolveOwn() || ResolveFromExplorer()))) {

                    _failure = null;
                    Logger.Write(string.Format("Target user profile: {0} (source: {1}, sid: {2})", _localAppData, _source, _sid ?? "-"),
                                 Logger.MessageType.Info);
                    return;
                }

                // An elevated Administrator account left to its own devices would write into
                // its own, orphaned profile — which the application never reads. Require a decision
                // unless the admin profile was explicitly accepted.
                if (!_allowAdminProfile && !(!_strict && !explicitRequest)) {
                    _localAppData = OwnLocalAppData;
                    _sid = OwnSid();
                    _source = ProfileSource.Own;
                    // Keep a more specific message already set by the explicit lookup or explorer
                    // scan, and only add the generic one when none exists.
                    if (_failure == null) {
                        _failure = "Unable to determine the target user profile.";
                    }
                    // The hint about /USER is added only when no explicit user was given, since
                    // that user already produced its own message.
                    if (!explicitRequest) {
                        _failure += " Specify /USER=DOMAIN\\user, run the installation while that user is logged on, or pass /ALLOWADMINPROFILE to install into the profile of the current account.";
                    }
                    Logger.Write(_failure, Logger.MessageType.Error);
                    return;
                }

                // Admin profile accepted, or a non-strict installation without an explicit /USER:
                // fall back to the current account rather than hard-failing.
                Fallback();
            }
            finally {
                // Cleared in finally so an exception during resolution does not leave every getter
                // permanently short-circuited.
                _resolving = false;
            }
        }

        private static void Fallback()
        {
            _localAppData = OwnLocalAppData;
            _sid = OwnSid();
            _source = ProfileSource.Own;
            _failure = null;
            Logger.Write("Target user profile could not be determined — falling back to the current account: " + _localAppData,
                         Logger.MessageType.Info);
        }

        private static bool ResolveExplicitUser()
        {
            if (_explicitUser == null) {
                return false;
            }

            string sid;
            try {
                // Throws for names that do not map to an account; the message is kept as the
                // failure text rather than propagated.
                sid = new NTAccount(_explicitUser).Translate(typeof(SecurityIdentifier)).Value;
            } catch (Exception ex) {
                _failure = "Unknown account in /USER='" + _explicitUser + "': " + ex.Message + ".";
                return false;
            }

            // The profile comes from the registry, not the environment, so it belongs to the named
            // account even though the process runs as another.
            var profilePath = GetProfileDirectoryFromRegistry(sid);
            if (profilePath == null) {
                _failure = "Account '" + _explicitUser + "' (sid " + sid
                           + ") has no user profile on this machine. Have the user sign in once, or pass /ALLOWADMINPROFILE to install for the current account.";
                return false;
            }

            _localAppData = Path.Combine(profilePath, "AppData", "Local");
            _sid = sid;
            _source = ProfileSource.ExplicitUser;
            return true;
        }

        private static bool ResolveOwn()
        {
            // As a non-elevated account the OS folders already are the target user's folders.
            if (IsElevated()) {
                return false;
            }

            _localAppData = OwnLocalAppData;
            _sid = OwnSid();
            _source = ProfileSource.Own;
            return true;
        }

        private static bool ResolveFromExplorer()
        {
            var owners = GetExplorerProfiles();
            if (owners.Count == 0) {
                _failure = "No interactive session found (explorer.exe is not running).";
                return false;
            }

            var distinctUsers = owners.Select(o => o.Sid)
                                      .Distinct(StringComparer.OrdinalIgnoreCase)
                                      .Count();

            // Several logged-on users only fail in strict mode without /ALLOWADMINPROFILE;
            // otherwise the first explorer by process id is taken.
            if (distinctUsers > 1 && _strict && !_allowAdminProfile) {
                _failure = string.Format("{0} different users are logged on — the target profile is ambiguous.", distinctUsers);
                return false;
            }

            // owners is ordered by process id, so the choice is deterministic for a given set of
            // processes.
            var owner = owners[0];
            _localAppData = owner.LocalAppData;
            _sid = owner.Sid;
            _source = ProfileSource.Explorer;
            return true;
        }

        /// <summary>
        /// Finds one explorer.exe process per logged-on interactive session
        /// (Session 0 services are never explorer.exe).
        /// </summary>
        private static List<ExplorerOwner> GetExplorerProfiles()
        {
            var owners = new List<ExplorerOwner>();

            var processes = Process.GetProcessesByName("explorer");
            foreach (var process in processes.OrderBy(p => p.Id)) {
                // Limited query access is tried first because it is granted on more processes;
                // full query access is the fallback.
                var handle = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, process.Id);
                if (handle == IntPtr.Zero) {
                    handle = OpenProcess(PROCESS_QUERY_INFORMATION, false, process.Id);
                }
                if (handle == IntPtr.Zero) {
                    continue;
                }

                try {
                    if (!OpenProcessToken(handle, TOKEN_QUERY, out var token)) {
                        continue;
                    }

                    try {
                        var profilePath = GetUserProfileDirectory(token);
                        var sid = GetTokenSid(token);
                        if (profilePath == null || sid == null) {
                            continue;
                        }

                        owners.Add(new ExplorerOwner {
                            Sid = sid,
                            LocalAppData = Path.Combine(profilePath, "AppData", "Local")
                        });
                    } finally {
                        // The token handle is closed even when the profile or SID lookup fails and
                        // the loop continues.
                        CloseHandle(token);
                    }
                } finally {
                    CloseHandle(handle);
                }
            }

            // Process objects hold native handles, so all of them are disposed, including ones
            // skipped by continue.
            foreach (var process in processes) {
                process.Dispose();
            }

            return owners;
        }

        private static string GetUserProfileDirectory(IntPtr token)
        {
            var path = new System.Text.StringBuilder(260);
            var size = path.Capacity;

            // The first call reports the needed size in characters when 260 is too small; the
            // buffer is then regrown and the call repeated.
            if (!GetUserProfileDirectory(token, path, ref size) && size > 260) {
                path = new System.Text.StringBuilder(size);
            }

            if (!GetUserProfileDirectory(token, path, ref size)) {
                return null;
            }

            return path.ToString();
        }

        private static string GetTokenSid(IntPtr token)
        {
            var length = 0;
            // This sizing call is expected to fail and only fill in length; zero means the token
            // could not be queried.
            GetTokenInformation(token, TOKEN_INFORMATION_CLASS.TokenUser, IntPtr.Zero, 0, ref length);
            if (length == 0) {
                return null;
            }

            var buffer = Marshal.AllocHGlobal(length);
            try {
                if (!GetTokenInformation(token, TOKEN_INFORMATION_CLASS.TokenUser, buffer, length, ref length)) {
                    return null;
                }

                var tokenUser = (TOKEN_USER)Marshal.PtrToStructure(buffer, typeof(TOKEN_USER));
                // The SID pointer points into buffer, so it is converted to a string before the
                // buffer is freed.
                return new SecurityIdentifier(tokenUser.User.Sid).Value;
            } catch (Exception) {
                return null;
            } finally {
                Marshal.FreeHGlobal(buffer);
            }
        }

        private sealed class ExplorerOwner
        {
            public string Sid;
            public string LocalAppData;
        }

        #endregion Resolution

        #region Helpers

        /// <summary>
        /// Resolves the %USERPROFILE% of an account from its SID, using the ProfileList
        /// registry hive. Unlike USERPROFILE/HOME this identifies the account's *own*
        /// profile rather than the elevated process's environment.
        /// </summary>
        private static string GetProfileDirectoryFromRegistry(string sid)
        {
            try {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + sid)) {
                    var path = key?.GetValue("ProfileImagePath") as string;
                    if (string.IsNullOrWhiteSpace(path)) {
                        return null;
                    }

                    path = Environment.ExpandEnvironmentVariables(path);
                    // A profile listed in the registry but missing on disk is treated as no
                    // profile.
                    return Directory.Exists(path) ? path : null;
                }
            } catch (Exception ex) {
                Logger.Write("ProfileList lookup failed for " + sid + ": " + ex.Message, Logger.MessageType.Error);
                return null;
            }
        }

        private static string OwnSid()
        {
            try {
                using (var identity = WindowsIdentity.GetCurrent()) {
                    return identity.User?.Value;
                }
            } catch (Exception) {
                return null;
            }
        }

        private static bool IsElevated()
        {
            using (var identity = WindowsIdentity.GetCurrent()) {
                // Membership in the Administrators role is the test used; a filtered token without
                // that role reads as not elevated.
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        #endregion Helpers
    }
}
