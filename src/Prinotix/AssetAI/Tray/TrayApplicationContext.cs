/*
 * Runs a tray companion that starts the classifier executable from its own folder, watches it and
 * controls it over a named pipe. A 10-second watchdog timer restarts a vanished classifier unless
 * Windows is shutting down, the classifier signals pause, or five restarts within ten minutes left
 * the quarantine file's count of excluded entries unchanged. A 750 ms animation timer reads the
 * named Classifying and Paused events to animate the icon and to switch sleep prevention through
 * SetThreadExecutionState. The menu opens settings, shows or hides the console through
 * ConsoleHostForm, pauses for a set time or indefinitely, and exits. All of this shares the fields
 * below, which the UI thread's timers, menu handlers and async continuations read and write.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Settings;
using Prinotix.Shared;
using static Prinotix.Shared.AssetAI;
using IniSettings = Prinotix.Settings.IniSettings;
using TrayResources = Prinotix.AssetAI.Tray.Properties.Resources;

namespace Prinotix.AssetAI.Tray
{
    using Prinotix.Manager.Localization.Properties;
    public class TrayApplicationContext : ApplicationContext
    {
        /// <summary>
        /// Invisible 1x1 borderless form that a left click uses as the owner of the context menu;
        /// it is hidden again when the menu collapses.
        /// </summary>
        private readonly Form _menuAnchor = new Form { Size = new Size(1, 1), ShowInTaskbar = false, FormBorderStyle = FormBorderStyle.None, Opacity = 0, StartPosition = FormStartPosition.Manual };

        private NotifyIcon trayIcon;
        /// <summary>
        /// Classifier process, either started by RunClassifier or adopted by IsMainRunning; the old
        /// object is disposed whenever it is replaced.
        /// </summary>
        private Process? mainProcess;
        /// <summary>
        /// Console window of the current mainProcess, looked up lazily; it is reset to zero
        /// whenever the process changes so a stale handle is not reused.
        /// </summary>
        private IntPtr consoleWindowHandle = IntPtr.Zero;
        /// <summary>
        /// The tray's own view of the pause state; SyncPausedStateFromMain realigns it with the
        /// classifier's Paused event when the menu opens.
        /// </summary>
        private bool isPaused;
        private MenuItem toggleConsoleMenuItem = null!;
        private MenuItem pauseMenuItem = null!;
        private System.Windows.Forms.Timer? pauseTimer;
        /// <summary>
        /// Local end time of a timed pause; null while running or while paused indefinitely.
        /// </summary>
        private DateTime? pauseUntil;
        private ConsoleHostForm? consoleHostForm;
        /// <summary>
        /// Watchdog timer that drives OnTimerTick.
        /// </summary>
        private System.Windows.Forms.Timer timer = null!;
        /// <summary>
        /// Animation icons; frame 0 doubles as the idle icon.
        /// </summary>
        private Icon[] _animFrames = null!;
        private int _animFrame = 0;
        private System.Windows.Forms.Timer _animTimer = null!;
        /// <summary>
        /// Named events opened lazily; each stays null until the classifier has created it, and
        /// both are dropped when the process is gone.
        /// </summary>
        private EventWaitHandle? _classifyingEvent;
        private EventWaitHandle? _pausedEvent;
        /// <summary>
        /// True while RestartForMissingConsole is stopping and restarting the classifier; the
        /// watchdog and the console toggle hold back meanwhile.
        /// </summary>
        private bool _restartInProgress = false;
        /// <summary>
        /// Set first thing in OnExit so that later timer ticks and async continuations stop
        /// starting or reattaching anything.
        /// </summary>
        private bool _isExiting = false;
        private FormSettings? settingsDialog;

        /// <summary>
        /// Access right passed to OpenProcess; it is enough for QueryFullProcessImageName when
        /// reading MainModule fails.
        /// </summary>
        private const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x00001000;

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// Callback for EnumWindows; returning false stops the enumeration.
        /// </summary>
        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Posted to the menu anchor right after the menu is shown.
        /// </summary>
        private const uint WM_NULL = 0x0000;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool QueryFullProcessImageName(IntPtr hProcess, uint dwFlags, StringBuilder lpExeName, ref int lpdwSize);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int index);

        /// <summary>
        /// Index for GetSystemMetrics; a nonzero result means the session is ending.
        /// </summary>
        private const int SM_SHUTTINGDOWN = 0x2000;

        /// <summary>
        /// With ES_CONTINUOUS the requirement stays in force for the calling thread until changed;
        /// ES_CONTINUOUS alone clears it.
        /// </summary>
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;

        private MenuItem preventSleepMenuItem = null!;
        /// <summary>
        /// User setting from Settings.ini; it can block sleep only while the other conditions in
        /// UpdateSleepBlock allow it.
        /// </summary>
        private bool _preventSleep = true;
        /// <summary>
        /// What was last sent to SetThreadExecutionState, so the call and its log line happen only
        /// on a change.
        /// </summary>
        private bool _sleepBlocked = false;
        /// <summary>
        /// Last shutdown state seen, so that only transitions are logged.
        /// </summary>
        private bool _shutdownSuppressionLogged = false;
        /// <summary>
        /// Starts at construction, so the first hour counts as active even before any classifying
        /// is seen.
        /// </summary>
        private DateTime _lastClassifyingUtc = DateTime.UtcNow;

        private static readonly TimeSpan SleepIdleLimit = TimeSpan.FromHours(1);

        private static string SettingsIniPath => Path.Combine(Constants.ConfigPath, "Settings.ini");

        /// <summary>
        /// Restart guard: timestamps of automatic restarts inside a sliding 10-minute window, at
        /// most five.
        /// </summary>
        private const int MaxRestartsInWindow = 5;
        private static readonly TimeSpan RestartWindow = TimeSpan.FromMinutes(10);
        private readonly Queue<DateTime> _restartMoments = new();

        /// <summary>
        /// Set when the guard trips; only ResetRestartGuard, after a confirmed manual start, clears
        /// it.
        /// </summary>
        private bool _autoRestartDisabled = false;
        /// <summary>
        /// Makes a disappearance get logged once, not on every 10-second tick.
        /// </summary>
        private bool _classifierGoneLogged = false;

        /// <summary>
        /// Quarantine excluded count when the current classifier run began; -1 means unknown.
        /// </summary>
        private int _quarantineAtStart = -1;

        /// <summary>
        /// InitializeContext builds the menu and timers and may start the classifier; afterwards
        /// the placeholder application icon is replaced by the first animation frame.
        /// </summary>
        public TrayApplicationContext()
        {
            InitializeContext();
            trayIcon.Icon = _animFrames[0];
        }

        /// <summary>
        /// Polls with a zero timeout so the UI thread never blocks; a handle disposed by another
        /// handler reads as not signaled.
        /// </summary>
        private static bool IsSignaled(EventWaitHandle? handle)
        {
            if (handle == null)
            {
                return false;
            }
            try
            {
                return handle.WaitOne(0);
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Any exception while reading HasExited counts as exited, so callers treat the process as
        /// gone.
        /// </summary>
        private static bool SafeHasExited(Process process)
        {
            try
            {
                return process.HasExited;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// -1 never equals a real session ID, so a process whose session can't be read is rejected.
        /// </summary>
        private static int SafeSessionId(Process process)
        {
            try
            {
                return process.SessionId;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns null when the process can't be opened or the query fails; the handle is closed
        /// in every case. size goes in as the 1024-char capacity and comes back as the path length.
        /// </summary>
        private static string? TryGetProcessImagePath(int processId)
        {
            IntPtr handle = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, processId);
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                StringBuilder buffer = new StringBuilder(1024);
                int size = buffer.Capacity;
                return QueryFullProcessImageName(handle, 0, buffer, ref size)
                    ? buffer.ToString()
                    : null;
            }
            finally
            {
                CloseHandle(handle);
            }
        }

        /// <summary>
        /// Tries MainModule first and falls back to the native query when it throws or yields
        /// nothing. The comparison ignores case, so "C:\App\X.exe" and "c:\app\x.exe" match.
        /// </summary>
        private static bool IsSameExecutable(Process process, string exePath)
        {
            string? imagePath = null;
            try
            {
                imagePath = process.MainModule?.FileName;
            }
            catch
            {
            }

            if (string.IsNullOrEmpty(imagePath))
            {
                imagePath = TryGetProcessImagePath(process.Id);
            }

            return !string.IsNullOrEmpty(imagePath)
                && string.Equals(imagePath, exePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Finds a classifier started outside this tray: the process must be alive, in the tray's
        /// own session and running the exact expected file. The first match is kept, every other
        /// candidate is disposed, and the caller owns the returned object.
        /// </summary>
        private Process? FindRunningMainProcess()
        {
            string exePath = GetExecutablePath();
            string processName = Path.GetFileNameWithoutExtension(exePath);
            int sessionId;
            using (Process tray = Process.GetCurrentProcess())
            {
                sessionId = tray.SessionId;
            }

            Process? found = null;
            foreach (Process candidate in Process.GetProcessesByName(processName))
            {
                if (found == null
                    && !SafeHasExited(candidate)
                    && SafeSessionId(candidate) == sessionId
                    && IsSameExecutable(candidate, exePath))
                {
                    found = candidate;
                }
                else
                {
                    candidate.Dispose();
                }
            }
            return found;
        }

        /// <summary>
        /// Fast path checks the tracked process. Otherwise a matching running process is adopted;
        /// when its ID differs from the tracked one, the cached console handle is cleared because
        /// it belonged to the old process.
        /// </summary>
        private bool IsMainRunning()
        {
            if (mainProcess != null && !SafeHasExited(mainProcess))
            {
                return true;
            }

            Process? found = FindRunningMainProcess();
            if (found == null)
            {
                return false;
            }

            if (mainProcess == null || mainProcess.Id != found.Id)
            {
                consoleWindowHandle = IntPtr.Zero;
            }
            mainProcess?.Dispose();
            mainProcess = found;
            return true;
        }

        /// <summary>
        /// Logs only when the shutdown state flips, not on every poll.
        /// </summary>
        private bool IsWindowsShuttingDown()
        {
            bool shuttingDown = GetSystemMetrics(SM_SHUTTINGDOWN) != 0;
            if (shuttingDown != _shutdownSuppressionLogged)
            {
                _shutdownSuppressionLogged = shuttingDown;
                TrayLog(shuttingDown
                    ? "Windows session is shutting down - classifier start/recovery suspended"
                    : "Windows shutdown cancelled - classifier start/recovery resumed");
            }
            return shuttingDown;
        }

        /// <summary>
        /// Watchdog tick. While the classifier reports pause it returns before stopping the timer,
        /// so ticks keep coming and recovery resumes once the pause ends. Otherwise the timer is
        /// stopped during the work and started again at the end.
        /// </summary>
        private void OnTimerTick(object? sender, EventArgs e)
        {
            if (_isExiting || IsWindowsShuttingDown())
            {
                return;
            }

            // TryOpenExisting leaves the field null when the classifier has not created the event
            // yet; the next tick tries again.
            if (_pausedEvent == null)
            {
                EventWaitHandle.TryOpenExisting("PrinotixAssetAI_Paused", out _pausedEvent);
            }

            if (IsSignaled(_pausedEvent))
            {
                return;
            }

            timer.Stop();

            // RestartForMissingConsole owns the restart; the watchdog just keeps ticking.
            if (_restartInProgress)
            {
                timer.Start();
                return;
            }

            if (!IsMainRunning())
            {
                if (!_classifierGoneLogged)
                {
                    LogClassifierGone(mainProcess);
                    _classifierGoneLogged = true;
                }

                if (!_autoRestartDisabled)
                {
                    // Progress is checked first: if the last run excluded new files, the restart
                    // neither uses nor needs a guard slot. Example: five restarts in ten minutes
                    // with an unchanged count; on the sixth tick RegisterRestartAttempt returns
                    // false and automatic restarts stop.
                    if (RestartMadeProgress() || RegisterRestartAttempt())
                    {
                        TrayLog("Restarting the classifier");
                        RunClassifier(showMessage: false);
                    }
                    else
                    {
                        _autoRestartDisabled = true;
                        TrayLog($"{MaxRestartsInWindow} crashes within {RestartWindow.TotalMinutes:F0} minutes without excluding "
                                + "a single new file - automatic restart is off until the classifier is started by hand");
                    }
                }
            }
            else
            {
                // Process is back, so the next disappearance gets logged again.
                _classifierGoneLogged = false;
            }

            timer.Start();
        }

        /// <summary>
        /// Animation tick every 750 ms. It also drives sleep prevention. When the process is gone
        /// the events are dropped, so that a new classifier's events are opened fresh;
        /// IsMainRunning may also adopt an externally started process here.
        /// </summary>
        private void OnAnimationTick(object? sender, EventArgs e)
        {
            bool running = IsMainRunning();
            if (!running)
            {
                _classifyingEvent?.Dispose();
                _classifyingEvent = null;
                _pausedEvent?.Dispose();
                _pausedEvent = null;
            }
            else
            {
                if (_classifyingEvent == null)
                {
                    EventWaitHandle.TryOpenExisting("PrinotixAssetAI_Classifying", out _classifyingEvent);
                }
                if (_pausedEvent == null)
                {
                    EventWaitHandle.TryOpenExisting("PrinotixAssetAI_Paused", out _pausedEvent);
                }
            }

            EventWaitHandle? classEvent = _classifyingEvent;
            EventWaitHandle? pausedEvent = _pausedEvent;

            bool isClassifying = IsSignaled(classEvent);
            bool isPausedNow = IsSignaled(pausedEvent);

            if (isClassifying && !isPausedNow)
            {
                // With three frames the index runs 0, 1, 2, 0, and so on, while classifying and
                // not paused.
                _animFrame = (_animFrame + 1) % _animFrames.Length;
                trayIcon.Icon = _animFrames[_animFrame];
            }
            else if (_animFrame != 0)
            {
                _animFrame = 0;
                trayIcon.Icon = _animFrames[0];
            }

            UpdateSleepBlock(running, isClassifying, isPausedNow);
        }

        /// <summary>
        /// Nechá Windows usnout jen když klasifikátor opravdu nic nedělá.
        /// </summary>
        private void UpdateSleepBlock(bool processRunning, bool isClassifying, bool isPausedNow)
        {
            // A timed pause keeps sleep blocked; an indefinite one does not. Example: last
            // classifying at 10:00 UTC, now 11:01 UTC, so idleTooLong is true and sleep is allowed
            // even though the process runs.
            DateTime now = DateTime.UtcNow;
            if (isClassifying && !isPausedNow)
            {
                _lastClassifyingUtc = now;
            }

            // Pauza na hodinu klasifikace nebrání, pauza bez konce ano - ta je v praxi zapomenutá.
            bool pausedIndefinitely = isPausedNow && pauseUntil == null;
            bool idleTooLong = (now - _lastClassifyingUtc) > SleepIdleLimit;

            // On battery power sleep is never blocked. Mono's X11 driver has no power status: a
            // machine that cannot tell counts as on mains.
            bool onBattery;
            try { onBattery = SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Offline; }
            catch (NotImplementedException) { onBattery = false; }

            bool shouldBlock = _preventSleep
                               && processRunning
                               && !_isExiting
                               && !pausedIndefinitely
                               && !idleTooLong
                               && !onBattery;

            // Nothing changed, so no API call and no log line.
            if (shouldBlock == _sleepBlocked)
            {
                return;
            }

            // The execution state belongs to the calling thread; the animation timer and OnExit
            // both run on the UI thread, so setting and clearing hit the same thread.
            SetThreadExecutionState(shouldBlock
                ? ES_CONTINUOUS | ES_SYSTEM_REQUIRED
                : ES_CONTINUOUS);
            _sleepBlocked = shouldBlock;
            TrayLog(shouldBlock
                ? "Sleep prevention on"
                : $"Sleep prevention off (enabled={_preventSleep}, running={processRunning}, "
                  + $"pausedIndefinitely={pausedIndefinitely}, idleOverHour={idleTooLong}, onBattery={onBattery})");
        }

        /// <summary>
        /// Menu check and in-memory value change even when the ini write fails; the sleep state
        /// itself follows at the next animation tick.
        /// </summary>
        private void SetPreventSleep(bool value)
        {
            _preventSleep = value;
            if (preventSleepMenuItem != null)
            {
                preventSleepMenuItem.Checked = value;
            }
            if (!IniSettings.SetIniSetting(SettingsIniPath, "Settings", "PreventSleep", value))
            {
                TrayLog("PreventSleep not saved to Settings.ini - the change applies until restart only");
            }
        }

        /// <summary>
        /// RunClassifier is called last because it uses the watchdog timer and the pause menu item,
        /// which must already exist.
        /// </summary>
        private void InitializeContext()
        {
            ContextMenu trayMenu = new ContextMenu();
            trayMenu.MenuItems.Add(Resources.Common_Settings, OnSettings);

            toggleConsoleMenuItem = new MenuItem(Resources.Tray_ShowConsole, OnToggleConsole);
            trayMenu.MenuItems.Add(toggleConsoleMenuItem);

            pauseMenuItem = new MenuItem(Resources.Tray_Pause);
            BuildPauseSubMenuItems();
            trayMenu.MenuItems.Add(pauseMenuItem);

            try
            {
                // A missing key yields true; a read error is caught and also yields true.
                _preventSleep = IniSettings.GetIniSettingType<bool>(SettingsIniPath, "Settings", "PreventSleep", true);
            }
            catch (Exception ex)
            {
                _preventSleep = true;
                TrayLog("PreventSleep not read, using default: " + ex.Message);
            }

            preventSleepMenuItem = new MenuItem(Resources.Tray_PreventSleep, (s, e) => SetPreventSleep(!_preventSleep)) { Checked = _preventSleep };
            trayMenu.MenuItems.Add(preventSleepMenuItem);

            trayMenu.MenuItems.Add("-");
            trayMenu.MenuItems.Add(Resources.ExplorerMenu_Exit, OnExit);

            trayIcon = new NotifyIcon
            {
                Icon = SystemIcons.Application,
                ContextMenu = trayMenu,
                Text = Resources.Tray_TooltipText,
                Visible = true
            };

            // Whoever paused the classifier, the tray menu must follow
            trayMenu.Popup += (s, e) => SyncPausedStateFromMain();

            // The anchor form is shown only while the menu is open.
            trayMenu.Collapse += (s, e) => _menuAnchor.Hide();

            // Left click shows the same menu at the cursor. The anchor is made foreground first so
            // the menu closes when the user clicks elsewhere, and WM_NULL is posted after Show
            // returns.
            trayIcon.MouseClick += (s, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    Point screenPoint = Control.MousePosition;
                    _menuAnchor.Location = screenPoint;
                    _menuAnchor.Show();
                    SetForegroundWindow(_menuAnchor.Handle);
                    trayMenu.Show(_menuAnchor, new Point(0, 0));
                    PostMessage(_menuAnchor.Handle, WM_NULL, IntPtr.Zero, IntPtr.Zero);
                }
            };

            timer = new System.Windows.Forms.Timer();
            // 10-second watchdog interval.
            timer.Interval = 10000;
            timer.Tick += OnTimerTick;
            timer.Start();

            _animFrames = new Icon[] { TrayResources.logo_back_dark_animated_frame_1, TrayResources.logo_back_dark_animated_frame_2, TrayResources.logo_back_dark_animated_frame_3 };
            // 750 ms per frame, so a full three-frame cycle takes 2.25 s.
            _animTimer = new System.Windows.Forms.Timer { Interval = 750 };
            _animTimer.Tick += OnAnimationTick;
            _animTimer.Start();

            // Starts or adopts the classifier without asking the user.
            RunClassifier(showMessage: false);
        }

        /// <summary>
        /// Reads current values (defaults Startup true, Device -2, Priority 2) and the
        /// excluded-folders text, then shows the modal dialog. After OK only changed values are
        /// written, and the classifier is told through the pipe. Failures are logged in full and
        /// shown to the user.
        /// </summary>
        private void OnSettings(object? sender, EventArgs e)
        {
            try
            {
                string iniPath = Path.Combine(Constants.ConfigPath, "Settings.ini");
                bool isStartupEnabled = IniSettings.GetIniSettingType(iniPath, "Settings", "Startup", true);
                int selectedPort = IniSettings.GetIniSettingType(iniPath, "Settings", "Device", -2);
                Priority selectedPriority = (Priority)IniSettings.GetIniSettingType(iniPath, "Settings", "Priority", 2);

                string excludedFoldersPath = Path.Combine(Constants.ConfigPath, "ExcludedDirectories.ini");
                string excludedContent = File.Exists(excludedFoldersPath) ? File.ReadAllText(excludedFoldersPath) : "";

                // Only one dialog instance is kept in settingsDialog; a leftover one is closed and
                // disposed first.
                if (settingsDialog != null && !settingsDialog.IsDisposed)
                {
                    settingsDialog.Close();
                    settingsDialog.Dispose();
                }

                settingsDialog = new FormSettings(selectedPort, isStartupEnabled, selectedPriority, excludedContent, _preventSleep);
                // Modal; the timers keep ticking because the modal loop still pumps messages.
                settingsDialog.ShowDialog();

                if (settingsDialog.DialogResult != DialogResult.OK)
                {
                    return;
                }

                bool newStartup = settingsDialog.Startup;
                int newDevice = settingsDialog.SelectedDevice;
                Priority newPriority = settingsDialog.SelectedPriority;
                bool newPreventSleep = settingsDialog.PreventSleep;
                string newExcluded = settingsDialog.ExcludedDirectories;

                if (newStartup != isStartupEnabled)
                {
                    newStartup = settingsDialog.Startup;
                    IniSettings.SetIniSetting(iniPath, "Settings", "Startup", newStartup);
                }

                // Applied on every OK, whether or not the Startup value changed.
                Constants.AIClassifierStartupRegistry(newStartup);

                if (newPreventSleep != _preventSleep)
                {
                    // Goes through SetPreventSleep so the menu check mark and Settings.ini stay in
                    // step.
                    SetPreventSleep(newPreventSleep);
                }

                // Device and priority are written together when either changes, and the classifier
                // is sent one Export action.
                if (newDevice != selectedPort || newPriority != selectedPriority)
                {
                    selectedPort = settingsDialog.SelectedDevice;
                    IniSettings.SetIniSetting(iniPath, "Settings", "Device", selectedPort);

                    selectedPriority = settingsDialog.SelectedPriority;
                    IniSettings.SetIniSetting(iniPath, "Settings", "Priority", ((int)selectedPriority));

                    SendCommand(Arguments.Settings, Actions.Export);
                }

                // The file is rewritten only when the text differs, followed by the Excluded
                // action.
                if (newExcluded != excludedContent)
                {
                    File.WriteAllText(excludedFoldersPath, newExcluded);
                    SendCommand(Arguments.Settings, Actions.Excluded);
                }
            }
            catch (Exception ex)
            {
                TrayLog($"Settings failed to open: {ex}");
                MessageBox.Show(ex.Message, Resources.Common_Settings, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Toggle order: classifier not running leads to the start prompt, a visible host is
        /// hidden, and a missing console window leads to the restart prompt. Only after these is
        /// the console shown.
        /// </summary>
        private void OnToggleConsole(object? sender, EventArgs e)
        {
            if (_restartInProgress) return;

            if (!IsMainRunning())
            {
                RunClassifier(showMessage: true);
                return;
            }

            if (consoleHostForm?.Visible ?? false)
            {
                consoleHostForm.HideWithConsole();
                return;
            }

            if (consoleWindowHandle == IntPtr.Zero)
            {
                // Refresh discards cached process data before the window lookup.
                mainProcess!.Refresh();
                consoleWindowHandle = FindConsoleWindow(mainProcess.Id);
                if (consoleWindowHandle == IntPtr.Zero)
                {
                    RestartForMissingConsole();
                    return;
                }
            }

            ShowConsoleWindow();
        }

        /// <summary>
        /// The form's Tag records which console handle it was attached to; when the current handle
        /// differs, the form is re-pointed rather than rebuilt.
        /// </summary>
        private void ShowConsoleWindow()
        {
            if (consoleHostForm == null || consoleHostForm.IsDisposed)
            {
                consoleHostForm = new ConsoleHostForm(consoleWindowHandle);
                consoleHostForm.Tag = consoleWindowHandle;
                consoleHostForm.VisibleChanged += OnConsoleVisibleChanged;
            }
            else
            {
                IntPtr? cachedHandle = consoleHostForm.Tag as IntPtr?;
                if (!cachedHandle.HasValue || cachedHandle.Value != consoleWindowHandle)
                {
                    consoleHostForm.UpdateConsoleHandle(consoleWindowHandle);
                    consoleHostForm.Tag = consoleWindowHandle;
                }
            }

            consoleHostForm.ShowWithConsole();
        }

        /// <summary>
        /// Runs on the UI thread. It asks the user, sends Close, and waits on a pool thread so the
        /// UI stays responsive: up to 60 s, then Kill, then 5 s more. It then starts a new
        /// classifier and polls up to 20 × 250 ms = 5 s for its console window.
        /// </summary>
        private async void RestartForMissingConsole()
        {
            if (_restartInProgress) return;

            DialogResult result = MessageBox.Show(
                Resources.Tray_ConsoleWindowNotFoundMsg,
                Resources.Tray_StartApplicationTitle,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);

            if (result != DialogResult.Yes) return;

            // Set before the first await so the watchdog, the console toggle and
            // ReattachConsoleAfterRestart stand aside; the finally block clears it on every path.
            _restartInProgress = true;
            try
            {
                // Captured before the await, since mainProcess may be replaced while waiting.
                Process? oldProcess = mainProcess;

                // A failed Close is not turned into a start prompt by SendCommand.
                SendCommand(Arguments.Settings, Actions.Close);

                // Errors while waiting or killing are swallowed and the restart goes on.
                await Task.Run(() =>
                {
                    try
                    {
                        if (!oldProcess!.WaitForExit(60000))
                        {
                            oldProcess.Kill();
                        }
                        oldProcess.WaitForExit(5000);
                    }
                    catch { }
                });

                // The user may have chosen Exit while the wait ran.
                if (_isExiting)
                {
                    return;
                }

                consoleHostForm?.RestoreConsoleChrome();
                consoleWindowHandle = IntPtr.Zero;
                mainProcess?.Dispose();
                mainProcess = null;

                // Inside RunClassifier, ReattachConsoleAfterRestart sees _restartInProgress and
                // returns at once, so the polling below does that job here.
                RunClassifier(showMessage: false);

                const int maxAttempts = 20;
                for (int attempt = 0; attempt < maxAttempts && consoleWindowHandle == IntPtr.Zero; attempt++)
                {
                    await Task.Delay(250);
                    if (_isExiting || !IsMainRunning())
                    {
                        return;
                    }
                    mainProcess!.Refresh();
                    consoleWindowHandle = FindConsoleWindow(mainProcess.Id);
                }

                if (consoleWindowHandle != IntPtr.Zero)
                {
                    ShowConsoleWindow();
                }
            }
            finally
            {
                _restartInProgress = false;
            }
        }

        /// <summary>
        /// The menu label follows the host form's visibility, whichever side changed it.
        /// </summary>
        private void OnConsoleVisibleChanged(object? sender, EventArgs e)
        {
            toggleConsoleMenuItem.Text = consoleHostForm!.Visible ? Resources.Tray_HideConsole : Resources.Tray_ShowConsole;
        }

        /// <summary>
        /// Runs when the menu opens. If the classifier's Paused event disagrees with isPaused, the
        /// tray adopts the classifier's state. A pause started elsewhere becomes indefinite because
        /// its end is unknown, and the watchdog stops; a resume clears the pause and restarts the
        /// watchdog. If the event can't be opened, nothing changes.
        /// </summary>
        private void SyncPausedStateFromMain()
        {
            EventWaitHandle? pausedEvent = _pausedEvent;
            if (pausedEvent == null)
            {
                EventWaitHandle.TryOpenExisting("PrinotixAssetAI_Paused", out _pausedEvent);
            }

            pausedEvent = _pausedEvent;
            if (pausedEvent == null)
            {
                return;
            }

            bool mainPaused = IsSignaled(pausedEvent);
            if (mainPaused == isPaused)
            {
                return;
            }

            if (mainPaused)
            {
                isPaused = true;
                pauseUntil = null;
                if (pauseTimer != null)
                {
                    pauseTimer.Stop();
                    pauseTimer.Dispose();
                    pauseTimer = null;
                }
                timer.Stop();
            }
            else
            {
                isPaused = false;
                pauseUntil = null;
                if (pauseTimer != null)
                {
                    pauseTimer.Stop();
                    pauseTimer.Dispose();
                    pauseTimer = null;
                }
                timer.Start();
            }

            BuildPauseSubMenuItems();
        }

        /// <summary>
        /// Rebuilds the submenu from isPaused and pauseUntil. Example: paused until 14:30 gives a
        /// Continue item whose label is formatted with "14:30", followed by a separator and the
        /// duration items.
        /// </summary>
        private void BuildPauseSubMenuItems()
        {
            pauseMenuItem.MenuItems.Clear();

            if (isPaused)
            {
                string labelText = pauseUntil != null
                    ? string.Format(Resources.Tray_ContinuePausedUntilFormat, pauseUntil.Value.ToString("HH:mm"))
                    : Resources.Common_Continue;

                MenuItem continueItem = new MenuItem(labelText, (s, e) => Resume());
                pauseMenuItem.MenuItems.Add(continueItem);
                pauseMenuItem.MenuItems.Add(new MenuItem("-"));
            }

            pauseMenuItem.MenuItems.Add(new MenuItem(Resources.Tray_For1Hour, (s, e) => PauseFor(TimeSpan.FromHours(1))));
            pauseMenuItem.MenuItems.Add(new MenuItem(Resources.Tray_For2Hours, (s, e) => PauseFor(TimeSpan.FromHours(2))));
            pauseMenuItem.MenuItems.Add(new MenuItem(Resources.Tray_For5Hours, (s, e) => PauseFor(TimeSpan.FromHours(5))));
            pauseMenuItem.MenuItems.Add(new MenuItem("-"));
            pauseMenuItem.MenuItems.Add(new MenuItem(Resources.Tray_Indefinitely, (s, e) => PauseFor(null)));
        }

        /// <summary>
        /// Resume sends the same Pause action, so it is sent here only when going from running to
        /// paused, not when a paused classifier just gets a new duration. Example: PauseFor(2h) at
        /// 13:10 sets pauseUntil to 15:10 and a one-shot timer of 7,200,000 ms.
        /// </summary>
        private void PauseFor(TimeSpan? duration)
        {
            bool wasPaused = isPaused;
            isPaused = true;
            pauseUntil = duration.HasValue ? DateTime.Now.Add(duration.Value) : null;

            if (!wasPaused)
            {
                SendCommand(Arguments.Settings, Actions.Pause);
            }

            // The watchdog stays stopped during the pause; Resume starts it again.
            timer.Stop();

            // Any earlier pause timer is dropped so that only the newest duration ends the pause.
            if (pauseTimer != null)
            {
                pauseTimer.Stop();
                pauseTimer.Dispose();
                pauseTimer = null;
            }

            if (duration.HasValue)
            {
                // Interval is an int in milliseconds; the longest choice, 5 h, is 18,000,000 ms.
                pauseTimer = new System.Windows.Forms.Timer { Interval = (int)duration.Value.TotalMilliseconds };
                // One-shot: the timer disposes itself and then resumes.
                pauseTimer.Tick += (s, e) =>
                {
                    pauseTimer!.Stop();
                    pauseTimer.Dispose();
                    pauseTimer = null;
                    Resume();
                };
                pauseTimer.Start();
            }

            BuildPauseSubMenuItems();
        }

        /// <summary>
        /// Clears the pause, sends the Pause action again and restarts the watchdog.
        /// </summary>
        private void Resume()
        {
            isPaused = false;
            pauseUntil = null;

            if (pauseTimer != null)
            {
                pauseTimer.Stop();
                pauseTimer.Dispose();
                pauseTimer = null;
            }

            SendCommand(Arguments.Settings, Actions.Pause);
            timer.Start();

            BuildPauseSubMenuItems();
        }

        /// <summary>
        /// Exit order: the flag first so no tick or continuation starts anything, then timers stop,
        /// the sleep block is released and the events are closed. After that it sends Close, waits
        /// up to 60 s on the UI thread, kills the classifier if it is still running, and ends the
        /// message loop.
        /// </summary>
        private void OnExit(object? sender, EventArgs e)
        {
            _isExiting = true;

            if (pauseTimer != null)
            {
                pauseTimer.Stop();
                pauseTimer.Dispose();
                pauseTimer = null;
            }

            _animTimer.Stop();
            _animTimer.Dispose();
            // Sleep blocking is released before the process ends.
            if (_sleepBlocked)
            {
                SetThreadExecutionState(ES_CONTINUOUS);
                _sleepBlocked = false;
            }
            _classifyingEvent?.Dispose();
            _classifyingEvent = null;
            _pausedEvent?.Dispose();
            _pausedEvent = null;

            timer.Stop();
            // Close failures do not trigger a start prompt.
            SendCommand(Arguments.Settings, Actions.Close);

            // IsMainRunning may adopt an externally started classifier, which then gets the same
            // wait and kill.
            if (IsMainRunning())
            {
                mainProcess!.WaitForExit(60000);
                if (!SafeHasExited(mainProcess!))
                {
                    mainProcess!.Kill();
                }
            }

            // Restored before Dispose, as everywhere else the host lets go of a console.
            consoleHostForm?.RestoreConsoleChrome();
            consoleHostForm?.Dispose();
            _menuAnchor.Dispose();

            // Hidden explicitly so the icon does not stay in the notification area.
            trayIcon.Visible = false;
            Application.Exit();

            try
            {
                if (settingsDialog != null && !settingsDialog.IsDisposed)
                {
                    settingsDialog?.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Enumerates top-level windows and returns the first whose owning process ID matches and
        /// whose class is the console class, or zero if none. The callback runs synchronously
        /// inside EnumWindows, so foundWindow is set before the return.
        /// </summary>
        private IntPtr FindConsoleWindow(int processId)
        {
            IntPtr foundWindow = IntPtr.Zero;
            EnumWindows(delegate (IntPtr hWnd, IntPtr lParam)
            {
                uint windowPid;
                GetWindowThreadProcessId(hWnd, out windowPid);

                if (windowPid == processId)
                {
                    StringBuilder className = new StringBuilder(256);
                    GetClassName(hWnd, className, className.Capacity);

                    if (className.ToString().Equals("ConsoleWindowClass", StringComparison.OrdinalIgnoreCase))
                    {
                        foundWindow = hWnd;
                        return false;
                    }
                }
                return true;
            }, IntPtr.Zero);

            return foundWindow;
        }

        /// <summary>
        /// Writes a single message, "--" plus the argument's string form, a newline, then the
        /// action's string form, with no trailing newline. Connect times out after 2 s. Any
        /// failure, except for Close, is taken to mean the classifier is not reachable and leads to
        /// the start prompt.
        /// </summary>
        private void SendCommand(Arguments commandName, Actions command)
        {
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", Constants.PipeName, PipeDirection.Out))
                {
                    pipe.Connect(2000);
                    using (StreamWriter writer = new StreamWriter(pipe, Encoding.UTF8))
                    {
                        writer.Write($"--{commandName}\n{command}");
                        writer.Flush();
                    }
                }
            }
            catch (Exception)
            {
                if (command != Actions.Close)
                {
                    RunClassifier(showMessage: true);
                }
            }
        }

        /// <summary>
        /// When the classifier already runs, it only makes sure the watchdog runs and re-reads the
        /// quarantine baseline. Otherwise it optionally asks first (a confirmed manual start resets
        /// the restart guard), then starts the executable hidden. It also resets per-run state: the
        /// console handle, the Classifying event, the tray pause and the pause menu.
        /// </summary>
        private void RunClassifier(bool showMessage)
        {
            if (_isExiting || IsWindowsShuttingDown())
            {
                return;
            }

            if (IsMainRunning())
            {
                if (!timer.Enabled)
                {
                    timer.Start();
                }
                RememberQuarantineBaseline();
                return;
            }

            if (showMessage)
            {
                DialogResult result = MessageBox.Show(Resources.Tray_ProgramNotRunningMsg, Resources.Tray_StartApplicationTitle, MessageBoxButtons.YesNo);
                if (result != DialogResult.Yes)
                {
                    return;
                }

                ResetRestartGuard();
            }

            string executable = GetExecutablePath();
            ProcessStartInfo mainProcessSetting = new ProcessStartInfo
            {
                FileName = executable,
                WorkingDirectory = Path.GetDirectoryName(executable)!,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true
            };

            // Checked again right before starting, because the message box may have been open for
            // a while.
            if (_isExiting || IsWindowsShuttingDown())
            {
                return;
            }

            mainProcess?.Dispose();
            mainProcess = Process.Start(mainProcessSetting)!;
            _classifierGoneLogged = false;
            consoleWindowHandle = IntPtr.Zero;
            // The Classifying event belongs to the old process and is reopened from the new one.
            _classifyingEvent?.Dispose();
            _classifyingEvent = null;

            consoleHostForm?.RestoreConsoleChrome();

            if (pauseTimer != null)
            {
                pauseTimer.Stop();
                pauseTimer.Dispose();
                pauseTimer = null;
            }

            isPaused = false;
            pauseUntil = null;
            BuildPauseSubMenuItems();

            // Stop then Start restarts the full 10-second interval from now.
            timer.Stop();
            timer.Start();

            RememberQuarantineBaseline();
            ReattachConsoleAfterRestart();
        }

        /// <summary>
        /// The classifier executable is expected next to this assembly.
        /// </summary>
        private string GetExecutablePath()
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location!)!, "Prinotix.AssetAI.exe");
        }

        /// <summary>
        /// Po 5 pádech za 10 minut bez jediného nového vyloučeného souboru automatické spouštění končí.
        /// </summary>
        private bool RegisterRestartAttempt()
        {
            // Sliding window: entries older than ten minutes are dropped, then a fifth entry
            // inside the window blocks the attempt. Example: restarts at minutes 0, 2, 4, 6 and 8
            // block one at minute 9; at minute 10.5 the minute-0 entry has expired and a restart
            // is allowed.
            DateTime now = DateTime.UtcNow;
            while (_restartMoments.Count > 0 && now - _restartMoments.Peek() > RestartWindow)
            {
                _restartMoments.Dequeue();
            }

            if (_restartMoments.Count >= MaxRestartsInWindow)
            {
                return false;
            }

            _restartMoments.Enqueue(now);
            return true;
        }

        private bool RestartMadeProgress()
        {
            // A readable count becomes the new baseline whether or not it grew; an unreadable one
            // (-1) leaves the old baseline in place and returns false.
            int count = ReadQuarantineCount();
            int atStart = _quarantineAtStart;
            if (count >= 0)
            {
                _quarantineAtStart = count;
            }

            // Example: baseline 3 and count 5 log "2 more file(s)", clear the restart history and
            // allow the restart.
            if (atStart < 0 || count <= atStart)
            {
                return false;
            }

            TrayLog($"Previous run excluded {count - atStart} more file(s) from 3D import - this is progress, not a loop");
            _restartMoments.Clear();
            return true;
        }

        private void RememberQuarantineBaseline()
        {
            // Called at each start or adoption, so progress is measured per run.
            _quarantineAtStart = ReadQuarantineCount();
        }

        private static int ReadQuarantineCount()
        {
            // -1 when the quarantine file can't be read; a missing file counts as 0.
            if (!ReadQuarantineState(out var excluded, out _))
            {
                return -1;
            }
            return excluded.Count;
        }

        /// <summary>
        /// Each non-blank line is "item" or "item|owner". Without an owner, or with an owner that
        /// is no longer alive, the item is excluded; with a live owner it is busy. Example:
        /// "path|1234:5678" is busy while process 1234 exists with StartTime.Ticks 5678. An item
        /// listed both ways counts only as excluded. A line beginning with '|' is taken whole as
        /// the item.
        /// </summary>
        private static bool ReadQuarantineState(out HashSet<string> excluded, out HashSet<string> busy)
        {
            excluded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            busy = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                string path = QuarantineListPath();
                if (!File.Exists(path))
                {
                    return true;
                }
                foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                {
                    string? value = line?.Trim();
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        continue;
                    }
                    int separator = value.IndexOf('|');
                    string item = separator > 0 ? value.Substring(0, separator) : value;
                    string? owner = separator > 0 ? value.Substring(separator + 1) : null;
                    if (string.IsNullOrEmpty(owner) || !IsOwnerAlive(owner))
                    {
                        excluded.Add(item);
                    }
                    else
                    {
                        busy.Add(item);
                    }
                }
                busy.ExceptWith(excluded);
                return true;
            }
            catch
            {
                // Any read error is reported as failure, with both sets left as collected so far.
                return false;
            }
        }

        /// <summary>
        /// The owner is "pid:startTicks". Both must match a live process, so a reused process ID
        /// with a different start time does not count. Malformed or short owners count as dead,
        /// which marks their item as excluded.
        /// </summary>
        private static bool IsOwnerAlive(string owner)
        {
            string[] parts = owner.Split(new[] { ':', '|' });
            if (parts.Length < 2 || !int.TryParse(parts[0], out int processId) || !long.TryParse(parts[1], out long startTicks))
            {
                return false;
            }
            try
            {
                using Process process = Process.GetProcessById(processId);
                return process.StartTime.Ticks == startTicks;
            }
            catch
            {
                return false;
            }
        }

        private static string QuarantineListPath()
        {
            return Path.Combine(PluginPaths.AppDataFolder, "data", "assimp-guard", "assimp-quarantine.txt");
        }

        /// <summary>
        /// Ruční spuštění je novou nadějí, i kdyby pokračovat měl ten samý soubor jako předtím.
        /// </summary>
        private void ResetRestartGuard()
        {
            // A confirmed manual start clears the window history even if the guard had not
            // tripped.
            _restartMoments.Clear();
            if (_autoRestartDisabled)
            {
                _autoRestartDisabled = false;
                TrayLog("Started by hand - automatic restart is enabled again");
            }
        }

        /// <summary>
        /// Any failure reading the exit code (including a null process) is logged as unavailable. A
        /// nonzero code is described and followed by the quarantine counts.
        /// </summary>
        private static void LogClassifierGone(Process? process)
        {
            int? exitCode;
            try
            {
                exitCode = process?.ExitCode;
            }
            catch
            {
                exitCode = null;
            }

            if (exitCode == null)
            {
                TrayLog("Classifier is gone, exit code unavailable");
            }
            else if (exitCode == 0)
            {
                TrayLog("Classifier exited normally (code 0)");
            }
            else
            {
                TrayLog("Classifier died: " + DescribeExitCode(exitCode.Value));
                LogQuarantinedFiles();
            }
        }

        private static string DescribeExitCode(int exitCode)
        {
            // Cast to uint so negative ints match the hex cases. Example: -1073741819 becomes
            // 0xC0000005. Unknown codes log as, say, "exit code 0x00000001 (1)".
            uint raw = (uint)exitCode;
            return raw switch
            {
                0xC00000FD => "exit code 0xC00000FD (STACK_OVERFLOW)",
                0xC0000005 => "exit code 0xC0000005 (ACCESS_VIOLATION)",
                0xC000001D => "exit code 0xC000001D (ILLEGAL_INSTRUCTION, CPU: " + CpuFeatures.Describe() + ")",
                0xC0000374 => "exit code 0xC0000374 (HEAP_CORRUPTION)",
                0xC000012D => "exit code 0xC000012D (out of memory)",
                0xC0000409 => "exit code 0xC0000409 (STACK_BUFFER_OVERRUN)",
                0xC000013A => "exit code 0xC000013A (terminated by Ctrl+C or logoff)",
                0x40010004 => "exit code 0x40010004 (terminated by a debugger)",
                _ => $"exit code 0x{raw:X8} ({exitCode})"
            };
        }

        /// <summary>
        /// Logs only the counts of excluded and busy items, and nothing when both are zero.
        /// </summary>
        private static void LogQuarantinedFiles()
        {
            if (!ReadQuarantineState(out var excluded, out var busy))
            {
                TrayLog("Cannot read the quarantine list");
                return;
            }

            if (excluded.Count > 0)
            {
                TrayLog($"Files excluded from 3D import ({excluded.Count}):");
            }
            if (busy.Count > 0)
            {
                TrayLog($"({busy.Count} more file(s) were being read at that moment - not excluded)");
            }
        }

        /// <summary>
        /// Restart vznikne s novým PID a starou konzoli ztratí; `ConsoleHostForm` se musí připojit znovu.
        /// </summary>
        private async void ReattachConsoleAfterRestart()
        {
            // RestartForMissingConsole polls on its own, so this one stands aside during it.
            if (_restartInProgress)
            {
                return;
            }

            // Reattaches only when the console was on screen when the restart happened.
            if (consoleHostForm == null || consoleHostForm.IsDisposed || !consoleHostForm.Visible)
            {
                return;
            }

            const int maxAttempts = 20;
            // Polls up to 20 × 250 ms = 5 s. It stops early if the tray is exiting or the
            // classifier is gone again.
            for (int attempt = 0; attempt < maxAttempts && consoleWindowHandle == IntPtr.Zero; attempt++)
            {
                await Task.Delay(250);
                if (_isExiting || !IsMainRunning())
                {
                    return;
                }

                try
                {
                    mainProcess!.Refresh();
                    consoleWindowHandle = FindConsoleWindow(mainProcess.Id);
                }
                catch (Exception ex)
                {
                    TrayLog("Cannot find the console window: " + ex.Message);
                    return;
                }
            }

            if (consoleWindowHandle == IntPtr.Zero)
            {
                TrayLog("Console window of the restarted classifier not found");
                return;
            }

            try
            {
                ShowConsoleWindow();
                TrayLog("Console re-attached to the restarted classifier");
            }
            catch (Exception ex)
            {
                TrayLog("Cannot re-attach the console: " + ex.Message);
            }
        }

        /// <summary>
        /// Appends one local-time line, "yyyy-MM-dd HH:mm:ss.fff|message", creating the log folder
        /// when needed. Every failure is swallowed, so logging never throws into the caller.
        /// </summary>
        internal static void TrayLog(string message)
        {
            try
            {
                string logDir = Path.Combine(PluginPaths.AppDataFolder, "data", "logs");
                Directory.CreateDirectory(logDir);
                File.AppendAllText(
                    Path.Combine(logDir, "prinotix.assetai.tray.log"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}|{message}{Environment.NewLine}",
                    Encoding.UTF8);
            }
            catch { }
        }
    }
}
