/*
 * Runs a single-instance background analyzer process. A second launch forwards its arguments over
 * a named pipe to the running instance and exits, while three one-shot console modes skip that
 * check to exercise text query, name translation and captioning directly. In the main instance,
 * one thread reads forwarded argument sets from the command pipe and queues them for a worker that
 * parses them in ProcessArguments; exit commands skip the queue and close it. A second pipe serves
 * image analysis, text search, name translation and caption requests, with each client on its own
 * thread. Commands can arrive before the analyzer exists or while it is paused, so the pause
 * intent and deferred file-list and directory-cleanup requests sit in shared static state that
 * ProcessPendingDeferred replays later. Main blocks on a shutdown event until an exit action sets
 * it, then shuts the analyzer down and releases the mutex.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using VelroRen.Core.Types;
using Prinotix.Proxy;
using System.Collections.Concurrent;
using System.IO.Pipes;
using Prinotix.Configuration;
using Prinotix.Settings;
using AnalyzeMode = Prinotix.Shared.AssetAI.AnalyzeMode;


namespace Prinotix.AssetAI
{
    static class Program
    {
        // IPC transport: one queue + worker per command source (client pipe, native
        // callback) so a slow analysis/dispatch in one can't stall another.
        private static readonly BlockingCollection<string[]> _commandQueue = new BlockingCollection<string[]>();

        // _commandsClosed means "ignore commands". Once Exit is dispatched every queued
        // command is dropped. Sticky (never reset) so a late pipe message can't re-enqueue.
        private static volatile bool _commandsClosed = false;

        // How long the interactive hold on indexing lingers after a pipe request, so a
        // subsequent request doesn't have to wait again.
        private static readonly TimeSpan IndexingHoldLinger = TimeSpan.FromSeconds(3);

        // Single-instance guard: a redundant instance forwards its arguments (exit
        // included) to the running one and exits.
        private static readonly object _mutexLock = new object();
        /// <summary>
        /// Created in Main with initial ownership requested. ReleaseAndDisposeMutex disposes it and
        /// sets it to null under _mutexLock.
        /// </summary>
        private static Mutex appMutex;
        /// <summary>
        /// True only when this process created the mutex, because requested initial ownership is
        /// granted only then. ReleaseAndDisposeMutex clears it after releasing, so a second call
        /// does not release again.
        /// </summary>
        private static bool appMutexOwned;

        /// <summary>
        /// Cleared by Exit, Close and Exit2. Both pipe accept loops test it at the top of each
        /// iteration, and the image-request init wait tests it while polling. Main also checks it
        /// right after constructing the analyzer, so an exit that arrived during init skips the
        /// rest of startup.
        /// </summary>
        private static volatile bool isRunning = true;
        /// <summary>
        /// Set only by Exit2. Main's finally passes it to Shutdown, and a later Exit or Close
        /// returns early when it is set, so the skip-sync shutdown is not followed by a normal one.
        /// </summary>
        private static volatile bool isExitSkipSync = false;
        /// <summary>
        /// Main waits on this after startup. Setting it from an exit action lets Main leave its
        /// wait and reach its finally block.
        /// </summary>
        private static readonly ManualResetEventSlim _shutdownEvent = new ManualResetEventSlim(false);
        /// <summary>
        /// Stays null until the constructor call in Main returns, and pipe commands can arrive
        /// before that. For this reason every reader here either checks for null or uses the
        /// null-conditional operator.
        /// </summary>
        private static AnalizeFiles analizer;
        // Action: Pause requests can arrive before AnalizeFiles is constructed. When a
        // pause request can't be honoured yet we keep just the latest intent here; it is
        // applied once analizer exists. Each request toggles it; default is UNPAUSED.
        private static volatile bool _pauseRequestedDuringInit = false;

        /// <summary>
        /// Holds filelist requests put off while paused, keyed by list file path compared without
        /// case. Each value is a rebuilt argument array that ProcessArguments can replay unchanged.
        /// A second request for a path that is still pending is dropped, so the first request's
        /// options win.
        /// </summary>
        private static readonly Dictionary<string, string[]> _pendingFileListRequests = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds cleanup-list file paths put off while paused, kept unique ignoring case. They are
        /// replayed before the deferred file lists.
        /// </summary>
        private static readonly List<string> _pendingCleanupDirsPaths = new List<string>();
        /// <summary>
        /// Guards both pending collections. They are filled from whichever thread runs
        /// ProcessArguments and emptied by ProcessPendingDeferred.
        /// </summary>
        private static readonly object _pendingLock = new object();


        // Maximum number of server instances of the image query pipe.
        private const int MaxConcurrentQueryClients = 4;



        /// <summary>
        /// Accept loop for the query pipe. It creates a fresh server instance for each connection
        /// and hands it straight to its own thread, so up to MaxConcurrentQueryClients clients can
        /// be connected at once. HandleQueryPipeClient owns and disposes each instance.
        /// </summary>
        private static void StartImageQueryServer()
        {
            new Thread(() =>
            {
                while (isRunning)
                {
                    try
                    {
                        // The third argument caps how many instances of this pipe name may exist
                        // at once. Each loop iteration creates one more, and the client thread's
                        // using block frees it.
                        var pipeServer = new NamedPipeServerStream(Prinotix.Shared.AssetAIQuery.QueryPipeName, PipeDirection.InOut, MaxConcurrentQueryClients);
                        // Blocks until a client connects. isRunning is rechecked only after a
                        // connection, so this background thread can stay parked here after
                        // shutdown begins.
                        pipeServer.WaitForConnection();

                        // DO NOT block this loop with client handling!
                        // Move it to a background thread so we return to .WaitForConnection() immediately.
                        new Thread(() => HandleQueryPipeClient(pipeServer))
                        {
                            IsBackground = true,
                            Priority = ThreadPriority.AboveNormal
                        }.Start();
                    }
                    catch (Exception pipeErr)
                    {
                        // Errors from creating or accepting an instance are logged, and the loop
                        // goes round again while isRunning holds.
                        Logging.Instance.Error(pipeErr, "[ImageQuery] accept loop error");
                    }
                }
            })
            { IsBackground = true, Priority = ThreadPriority.BelowNormal }.Start();
        }

        /// <summary>
        /// Reads a single header line and routes the rest of the stream to the matching handler, so
        /// each connection carries exactly one request. The text, translate and caption handlers
        /// write their own responses, and the images request is handled inline below.
        /// </summary>
        private static void HandleQueryPipeClient(NamedPipeServerStream pipeServer)
        {
            using (pipeServer)
            {
                try
                {
                    var reader = new StreamReader(pipeServer, Encoding.UTF8);
                    // AutoFlush: stream clients read response lines as they arrive.
                    var writer = new StreamWriter(pipeServer, new UTF8Encoding(false)) { AutoFlush = true };

                    // ReadLine returns null when the client closes without sending anything. Null
                    // matches none of the headers and ends at the early return below.
                    var requestType = reader.ReadLine();
                    if (string.Equals(requestType, Prinotix.Shared.AssetAIQuery.TextSearchRequestHeader, StringComparison.Ordinal))
                    {
                        HandleTextSearchRequest(reader, writer);
                        // DrainPipe is called after every response and before the using block
                        // disposes the stream.
                        Prinotix.Shared.AssetAIQuery.DrainPipe(pipeServer);
                        return;
                    }

                    if (string.Equals(requestType, Prinotix.Shared.AssetAIQuery.TranslateNamesRequestHeader, StringComparison.Ordinal))
                    {
                        HandleTranslateRequest(reader, writer);
                        Prinotix.Shared.AssetAIQuery.DrainPipe(pipeServer);
                        return;
                    }

                    if (string.Equals(requestType, Prinotix.Shared.AssetAIQuery.FlorenceCaptionRequestHeader, StringComparison.Ordinal))
                    {
                        HandleFlorenceRequest(reader, writer);
                        Prinotix.Shared.AssetAIQuery.DrainPipe(pipeServer);
                        return;
                    }

                    // An unknown header gets no response: the method returns and the using block
                    // closes the pipe.
                    if (!string.Equals(requestType, Prinotix.Shared.AssetAIQuery.ImagesRequestHeader, StringComparison.Ordinal))
                        return;

                    // A missing or empty path list also returns without writing anything.
                    var paths = Prinotix.Shared.AssetAIQuery.ReadRequestBody(reader);
                    if (paths == null || paths.Count == 0)
                        return;

                    Logging.Instance.Info($"[ImageQuery] Analyze request for {paths.Count} external image(s)");

                    // A client can ask before init finishes — wait briefly instead of
                    // failing every path, bounded so a stuck init can't pin a client thread.
                    var initDeadline = DateTime.UtcNow.AddSeconds(30);
                    // Polls every 200 ms for up to 30 s, which is about 150 checks, and stops
                    // early once shutdown starts.
                    while (analizer == null && isRunning && DateTime.UtcNow < initDeadline)
                        System.Threading.Thread.Sleep(200);
                    // If init still hasn't finished, every requested path gets an entry with
                    // Success false, so the client receives one result per path either way. This
                    // request type runs without HoldIndexing, unlike translate and caption
                    // requests.
                    var results = analizer == null
                        ? paths.Select(p => new Prinotix.Shared.AssetAIQuery.ExternalImageAnalysis
                        {
                            Path = p,
                            Success = false
                        }).ToList()
                        : analizer.AnalyzeExternalImages(paths);
                    Prinotix.Shared.AssetAIQuery.WriteResponse(writer, results);
                    Prinotix.Shared.AssetAIQuery.DrainPipe(pipeServer);
                    // Example: three paths of which two were analyzed logs "Done: 2/3 succeeded".
                    Logging.Instance.Info($"[ImageQuery] Done: {results.Count(r => r.Success)}/{results.Count} succeeded");
                }
                catch (Exception pipeErr)
                {
                    Logging.Instance.Error(pipeErr, "[ImageQuery] client handling error");
                }
            }
        }

        /// <summary>
        /// Starts two threads. A worker runs ProcessArguments on each queued argument set in
        /// arrival order, and a pipe listener turns each client's whole message into an argument
        /// array and passes it to DispatchCommand. Because all queued commands go through one
        /// worker, a long ProcessArguments call, such as one showing the paused prompt, delays the
        /// commands queued behind it.
        /// </summary>
        private static void StartCommandServer()
        {
            new Thread(() =>
            {
                // GetConsumingEnumerable blocks while the queue is empty, so the worker sleeps
                // between commands instead of polling.
                foreach (var args in _commandQueue.GetConsumingEnumerable())
                {
                    // DispatchCommand sets this flag on an exit. Anything queued before the exit
                    // arrived is logged and skipped here.
                    if (_commandsClosed)
                    {
                        Logging.Instance.Warn("Command dropped, shutdown in progress: " + string.Join(" ", args));
                        continue;
                    }

                    // Exceptions are caught per command, including the one Enum.Parse throws for
                    // an unrecognized action name, so one bad command does not end the worker.
                    try
                    {
                        ProcessArguments(args);
                    }
                    catch (Exception procErr)
                    {
                        Logging.Instance.Error(procErr, "ProcessArguments failed");
                    }
                }
            })
            {
                IsBackground = true,
                Priority = ThreadPriority.Lowest,
                Name = "AssetAI.CommandWorker"
            }.Start();

            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                Thread.CurrentThread.Priority = ThreadPriority.Lowest;

                while (isRunning)
                {
                    try
                    {
                        // PipeDirection.In with the default single instance: senders connect one
                        // at a time, and each connection is closed after its message is read.
                        using (var pipeServer = new NamedPipeServerStream(Prinotix.Shared.AssetAI.Constants.PipeName,
                                                                          PipeDirection.In))
                        {
                            Logging.Instance.Info("Waiting for client connection...");

                            pipeServer.WaitForConnection();

                            using (var reader = new StreamReader(pipeServer, Encoding.UTF8))
                            {
                                // ReadToEnd returns only when the sender closes its end.
                                // SendArgumentsToRunningInstance does that by disposing its writer
                                // and client after the write.
                                var read                 = reader.ReadToEnd();
                                // Splits on the newline the sender used to join the arguments and
                                // drops empty pieces. Example: "--filelist\nC:\l.txt" becomes
                                // ["--filelist", "C:\l.txt"]. A launch with no arguments sends an
                                // empty string, which yields no pieces, so nothing is dispatched.
                                var receivedArgumentsArr = read.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                                Logging.Instance.Info($"Received arguments from another instance: {read}");
                                if (receivedArgumentsArr.Length > 0)
                                    DispatchCommand(receivedArgumentsArr);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Only the message is logged, and the loop opens a new instance while
                        // isRunning holds.
                        Logging.Instance.Error("Command server error: " + ex.Message);
                    }
                }
            })
            {
                IsBackground = true,
                Priority = ThreadPriority.Lowest
            }.Start();
        }

        // Dispatches a command received over the pipe. An exit (--action Exit/Exit2)
        // shuts down immediately — it must not sit in the queue the worker will never
        // reach once ProcessArguments(--action Exit) starts the analyzer shutdown.
        // Everything else is queued for the worker thread so the pipe drains fast.
        private static void DispatchCommand(string[] args)
        {
            if (TryGetExitCommand(args, out string[] exitArgs))
            {
                // Set before the exit runs, so the worker drops anything still queued and later
                // messages are rejected below.
                _commandsClosed = true;
                // The exit runs on a thread-pool task rather than on the pipe thread, so the
                // listener can go back to accepting while the analyzer shuts down.
                Task.Run(() =>
                {
                    try
                    {
                        ProcessArguments(exitArgs);
                    }
                    catch (Exception procErr)
                    {
                        Logging.Instance.Error(procErr, "ProcessArguments (exit) failed");
                    }
                });
                return;
            }

            if (_commandsClosed)
            {
                Logging.Instance.Warn("Command rejected, shutdown in progress: " + string.Join(" ", args));
                return;
            }

            try { _commandQueue.Add(args); }
            catch (InvalidOperationException) { /* queue was completed concurrently */ }
        }

        /// <summary>
        /// Scans for an action key followed by Exit or Exit2, ignoring case and leading dashes, and
        /// returns only that pair. Only the action key is checked, so a Close sent as "--Settings
        /// Close" goes through the queue like any other command. Example:
        /// ["--filelist","x.txt","--action","exit2"] yields exitArgs ["--action","exit2"], so the
        /// file list in that message is not processed.
        /// </summary>
        private static bool TryGetExitCommand(string[] args, out string[] exitArgs)
        {
            exitArgs = null;
            // The bound i + 1 < Length stops one short, so an action key at the very end, with no
            // value after it, is never matched.
            for (var i = 0; i + 1 < args.Length; i++)
            {
                if (!string.Equals(args[i].TrimStart('-'), Prinotix.Shared.AssetAI.Arguments.action.ToString(), StringComparison.OrdinalIgnoreCase))
                    continue;

                var action = args[i + 1];
                if (string.Equals(action, Prinotix.Shared.AssetAI.Actions.Exit.ToString(),  StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(action, Prinotix.Shared.AssetAI.Actions.Exit2.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    exitArgs = new[] { args[i], action };
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Client side of the command pipe: joins the arguments with newlines and writes them as
        /// one UTF-8 message. Connect waits up to 5000 ms for the listener. A timeout or any other
        /// failure is printed and logged, and this process then exits without processing its
        /// arguments.
        /// </summary>
        private static void SendArgumentsToRunningInstance(string[] args)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", Prinotix.Shared.AssetAI.Constants.PipeName, PipeDirection.Out))
                {
                    client.Connect(5000);
                    using (var writer = new StreamWriter(client, Encoding.UTF8))
                    {
                        // The receiver splits on newline and drops empty entries, so an empty
                        // argument or one containing a newline does not arrive unchanged.
                        var sendStr = string.Join("\n", args);
                        writer.Write(sendStr);
                        writer.Flush();
                    }
                }

                Console.WriteLine("Arguments sent to running instance.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error sending arguments: " + ex.Message);
                Logging.Instance.Error($"Error sending arguments: " + ex.Message);
            }
        }

        /// <summary>
        /// Parses one argument set and acts on it in two stages. The loop reads options and handles
        /// immediate actions, some of which end the call on the spot. The code after the loop then
        /// runs the cleanup list and file list, defers them while paused, or starts a background
        /// verify pass when neither was given. This method is called from the command worker, from
        /// a thread-pool task for exits, from the main thread for launch arguments, and from
        /// ProcessPendingDeferred for replays.
        /// </summary>
        private static void ProcessArguments(string[] args)
        {
            var startTime        = System.DateTime.Now;
            var filelist         = (string)null;
            var maxVersion       = (int?)null;
            var cleanupDirsPath  = (string)null;
            // These defaults apply when the options are absent. For assetType they also apply when
            // the value can't be parsed.
            var assetType        = DbCategory.Models;
            var analyzeMode      = AnalyzeMode.Verify;
            // Set by `--action ByCustomer`; forwarded with the file list.
            var byCustomer       = false;

            // Simple argument parsing
            for (int i = 0; i < args.Length; i++)
            {
                // Keys are matched with leading dashes removed and without case, so "--FileList",
                // "-filelist" and "filelist" all match. Tokens that are not keys are skipped,
                // which also skips the value of a key that was not recognized.
                if (!(Enum.TryParse(args[i].ToLowerInvariant().TrimStart("--".ToCharArray()), true, out Prinotix.Shared.AssetAI.Arguments argumentCase)))
                    continue;

                switch (argumentCase)
                {
                    case Prinotix.Shared.AssetAI.Arguments.filelist:
                        // Each value-taking key consumes the next token only if one exists, so a
                        // key at the end of the array is ignored.
                        if (i + 1 < args.Length)
                            filelist = args[++i];
                        break;

                    case Prinotix.Shared.AssetAI.Arguments.maxVersion:
                        if (i + 1 < args.Length)
                            if (int.TryParse(args[++i], out var maxVersionTmp))
                                maxVersion = maxVersionTmp;

                        break;

                    case Prinotix.Shared.AssetAI.Arguments.cleanupDirs:
                        if (i + 1 < args.Length)
                            cleanupDirsPath = args[++i];
                        break;

                    case Prinotix.Shared.AssetAI.Arguments.assetType:
                        if (i + 1 < args.Length)
                        {
                            // An unrecognized asset type keeps the previous value, but its token
                            // is still consumed.
                            if (Enum.TryParse(args[i + 1], true, out DbCategory assetTypeTmp))
                                assetType = assetTypeTmp;
                            i++;
                        }
                        break;

                    case Prinotix.Shared.AssetAI.Arguments.analyzeMode:
                        if (i + 1 < args.Length)
                        {
                            // On failure TryParse leaves its out variable at the enum's default,
                            // hence the explicit reset to Verify.
                            if (!Enum.TryParse(args[i + 1], true, out analyzeMode))
                                analyzeMode = AnalyzeMode.Verify;
                            i++;
                        }
                        break;

                    case Prinotix.Shared.AssetAI.Arguments.initdb:
                        // Before init this does nothing, and parsing carries on.
                        analizer?.UpdateSQLType();
                        break;

                    // The tray sends its commands as "--Settings Export|Excluded|Pause|Close": the same
                    // actions under its names.
                    case Prinotix.Shared.AssetAI.Arguments.Settings:
                    case Prinotix.Shared.AssetAI.Arguments.action:
                        if (i + 1 < args.Length)
                        {
                            // Enum.Parse throws on an unknown action name, which ends this call
                            // and is logged by the caller's catch.
                            var action = (Prinotix.Shared.AssetAI.Actions)Enum.Parse(typeof(Prinotix.Shared.AssetAI.Actions), args[++i], true);
                            // Actions that return here end the whole call and drop any later
                            // arguments. Actions that use continue resume the option loop, so the
                            // stage after the loop still runs after them.
                            switch (action)
                            {
                                case Prinotix.Shared.AssetAI.Actions.Pause:
                                    if (analizer == null)
                                    {
                                        // The analyzer doesn't exist yet: keep the latest
                                        // intent (each Pause toggles it) and apply it once
                                        // init completes (see _pauseRequestedDuringInit).
                                        _pauseRequestedDuringInit = !_pauseRequestedDuringInit;
                                        // There is no instance to call TogglePause on yet, so the
                                        // static AnalizeFiles._pausedEvent is set or reset to
                                        // match the pending intent.
                                        if (_pauseRequestedDuringInit)
                                            AnalizeFiles._pausedEvent.Set();
                                        else
                                            AnalizeFiles._pausedEvent.Reset();
                                        Logging.Instance.Info(_pauseRequestedDuringInit
                                            ? "Action: Pause (pending init)"
                                            : "Action: Continue (pending init)");
                                        return;
                                    }
                                    // With an analyzer, each Pause flips its state. On resume, the
                                    // deferred work is drained right away.
                                    analizer.TogglePause();
                                    if (analizer.IsPaused)
                                        Logging.Instance.Info("Action: Pause");
                                    else
                                    {
                                        Logging.Instance.Info("Action: Continue");
                                        ProcessPendingDeferred();
                                    }
                                    return;
                                case Prinotix.Shared.AssetAI.Actions.Exit:
                                case Prinotix.Shared.AssetAI.Actions.Close:
                                    // Once Exit2 has run, a later Exit or Close is ignored.
                                    if (isExitSkipSync)
                                        return;
                                    Logging.Instance.Info("Action: Exit triggered");
                                    // Order matters here. isRunning is cleared first so the pipe
                                    // loops and the image init wait stop, then the analyzer shuts
                                    // down, and only then is Main woken. Main's finally calls
                                    // Shutdown again with isExitSkipSync.
                                    isRunning = false;
                                    try { analizer?.Shutdown(); } catch (Exception exUpdate) { Logging.Instance.Warn("Shutdown failed: " + exUpdate.Message); }
                                    _shutdownEvent.Set();
                                    return;
                                case Prinotix.Shared.AssetAI.Actions.Exit2:
                                    Logging.Instance.Info("Action: Exit (skip sync, install) triggered");
                                    isRunning = false;
                                    // Set before Shutdown and before the event, so Main's finally
                                    // also passes skipSync true.
                                    isExitSkipSync = true;
                                    try { analizer?.Shutdown(skipSync: true); } catch (Exception exUpdate) { Logging.Instance.Warn("Shutdown failed: " + exUpdate.Message); }
                                    _shutdownEvent.Set();
                                    return;
                                case Prinotix.Shared.AssetAI.Actions.ReloadCfg:
                                case Prinotix.Shared.AssetAI.Actions.Export:
                                    // Because this case continues the loop, a lone "--action
                                    // ReloadCfg" also reaches the stage after the loop. With no
                                    // list and no pause, that stage starts a background verify
                                    // pass.
                                    analizer?.ReconfigureDevice();
                                    continue;
                                case Prinotix.Shared.AssetAI.Actions.ReloadExcludedDirectories:
                                case Prinotix.Shared.AssetAI.Actions.Excluded:
                                    analizer?.ReloadExcludedDirectories();
                                    continue;
                                case Prinotix.Shared.AssetAI.Actions.ResetScanCache:
                                    Logging.Instance.Info("Action: ResetScanCache");
                                    // Before init this is skipped by the null check. The reason
                                    // string is passed as given.
                                    analizer?.ResetScanCache("ReclassifyAI request");
                                    continue;
                                case Prinotix.Shared.AssetAI.Actions.ByCustomer:
                                    Logging.Instance.Info("Action: ByCustomer");
                                    // Only sets a flag. It triggers the paused prompt below and is
                                    // forwarded with a deferred file list.
                                    byCustomer = true;
                                    continue;
                                default:
                                    // An action that parses but has no case here breaks out of the
                                    // inner switch and reaches the return below.
                                    Logging.Instance.Warn("Action: Unknown");
                                    break;
                            }
                        }
                        // Reached from the default case or when the key has no value after it.
                        // Either way the call ends without running the stage after the loop.
                        return;
                }
            }
            // Logged only when the loop finishes without returning, that is, after every option
            // was read.
            var argsMsg = $"ProcessArguments: assetType={assetType}, analyzeMode={analyzeMode}, args=[{string.Join(", ", args)}]";
            Logging.Instance.Info(argsMsg);
            Console.WriteLine(argsMsg);

            // byCustomer ask + (optional) resume, hoisted ABOVE the deferral checks: it can
            // flip IsPaused false, which the cleanupDirs/filelist branches below read to pick
            // between "run now" and "queue for the deferred pass" (ProcessPendingDeferred) —
            // evaluating isPaused earlier would defer a cleanupDirs/filelist the user just
            // chose to resume instead.
            var isPaused = analizer?.IsPaused ?? _pauseRequestedDuringInit;

            if (isPaused && byCustomer)
            {
                // The prompt is modal on this thread, so the command worker, or the main thread
                // for launch arguments, waits here until the user answers. DefaultDesktopOnly lets
                // the box show without an owning window.
                if (MessageBox.Show(
                        Prinotix.Manager.Localization.Properties.Resources.CommandServer_PausedPromptMsg,
                        Prinotix.Manager.Localization.Properties.Resources.CommandServer_PausedTitle,
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button1,
                        MessageBoxOptions.DefaultDesktopOnly) == DialogResult.Yes)
                {
                    var resumedMsg = "";
                    // IsPaused is read again because the state may have changed while the prompt
                    // was open.
                    if (analizer != null && analizer.IsPaused)
                    {
                        analizer.TogglePause();
                        resumedMsg = "Action: Continue (via analyze files prompt)";
                        isPaused = false;
                        // Drain cleanupDirs/fileLists deferred while paused — without this
                        // an already-paused/finished worker would leave them waiting for a
                        // manual Continue.
                        ProcessPendingDeferred();
                    }
                    else if (_pauseRequestedDuringInit)
                    {
                        // Pre-init paused: the analyzer doesn't exist yet, so clear the
                        // pending-init intent instead.
                        _pauseRequestedDuringInit = false;
                        // Clearing the intent also resets the static event. isPaused stays true,
                        // though, so this call's lists are still deferred.
                        AnalizeFiles._pausedEvent.Reset();
                        resumedMsg = "Pending init-pause cleared (via analyze files prompt) — current filelist/cleanupDirs will defer until init completes";
                    }
                    if (!string.IsNullOrWhiteSpace(resumedMsg))
                    {
                        Logging.Instance.Info(resumedMsg);
                        Console.WriteLine(resumedMsg);
                    }
                }
                else
                {
                    Logging.Instance.Info("User chose to stay paused — deferring cleanupDirs/filelist");
                }
            }

            if (!string.IsNullOrEmpty(cleanupDirsPath))
            {
                if (isPaused)
                {
                    lock (_pendingLock)
                    {
                        // The same path queued twice, in any letter case, is kept once.
                        if (!_pendingCleanupDirsPaths.Contains(cleanupDirsPath, StringComparer.OrdinalIgnoreCase))
                            _pendingCleanupDirsPaths.Add(cleanupDirsPath);
                    }
                    Logging.Instance.Info("cleanupDirs deferred while paused: " + cleanupDirsPath);
                }
                else
                {
                    try
                    {
                        if (File.Exists(cleanupDirsPath))
                        {
                            var lines = File.ReadAllLines(cleanupDirsPath, Encoding.UTF8)
                                            .Where(line => !string.IsNullOrWhiteSpace(line))
                                            .ToList();
                            // The list file is deleted right after reading and before the cache is
                            // cleared, so each list is consumed once.
                            File.Delete(cleanupDirsPath);
                            // Blank lines were already removed, so an all-blank file is deleted
                            // without clearing anything.
                            if (lines.Count > 0)
                            {
                                Logging.Instance.Info($"Clearing scan cache for {lines.Count} directories");
                                analizer?.ClearScanCacheForDirectories(lines);
                            }
                        }
                        else
                        {
                            Logging.Instance.Error("cleanupDirs file not found: " + cleanupDirsPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Read, delete and clear failures are all logged here, with only the
                        // message.
                        Logging.Instance.Error("Error processing cleanupDirs: " + ex.Message);
                    }
                }
            }

            if (!string.IsNullOrEmpty(filelist))
            {
                if (isPaused)
                {
                    // Remember the request; ProcessPendingDeferred runs it once work continues.
                    if (!File.Exists(filelist))
                    {
                        // Unlike the cleanup list, a missing file list is rejected now instead of
                        // deferred.
                        Logging.Instance.Error("File list not found (cannot defer): " + filelist);
                        return;
                    }
                    lock (_pendingLock)
                    {
                        // Keyed by path: a repeat request for a pending list is ignored even if
                        // its assetType or other options differ.
                        if (!_pendingFileListRequests.ContainsKey(filelist))
                        {
                            // The deferred request is rebuilt as canonical argument tokens so
                            // ProcessPendingDeferred can feed it back through this method.
                            // Example: list C:\l.txt with Models, Verify, maxVersion 3 and
                            // byCustomer gives
                            // ["--filelist","C:\l.txt","--assetType","Models","--analyzeMode","Verify","--maxVersion","3","--action","ByCustomer"].
                            // On replay, the ByCustomer case continues the loop, so the list is
                            // still read.
                            var deferredArgs = new List<string>
                            {
                                "--filelist", filelist,
                                "--assetType", assetType.ToString(),
                                "--analyzeMode", analyzeMode.ToString()
                            };
                            if (maxVersion.HasValue)
                            {
                                deferredArgs.Add("--maxVersion");
                                deferredArgs.Add(maxVersion.Value.ToString());
                            }
                            if (byCustomer)
                            {
                                deferredArgs.Add("--action");
                                deferredArgs.Add(Prinotix.Shared.AssetAI.Actions.ByCustomer.ToString());
                            }
                            _pendingFileListRequests.Add(filelist, deferredArgs.ToArray());
                        }
                    }
                    Logging.Instance.Info("filelist deferred while paused: " + filelist);
                    // Returning here also skips the background start at the end.
                    return;
                }

                if (!File.Exists(filelist))
                {
                    Logging.Instance.Error("File list not found: " + filelist);
                    Console.WriteLine($"Error: File list not found: {filelist}");
                    return;
                }

                try
                {
                    var files = File.ReadAllLines(filelist, Encoding.UTF8)
                                    .Where(line => !string.IsNullOrWhiteSpace(line))
                                    .ToList();
                    // Deleted only after a successful read. If ReadAllLines throws, the catch
                    // below runs and the file stays in place.
                    File.Delete(filelist);

                    if (files.Count > 0)
                    {
                        try
                        {
                            // The user model extensions are refreshed before each non-empty list.
                            // A failure there is logged and the list is still processed.
                            if (Formats.RefreshUserModelExtensions())
                                Logging.Instance.Info("User models extensions: " + string.Join(", ", Formats.UserModelExtensions));
                        }
                        catch (Exception ex)
                        {
                            Logging.Instance.Error(ex, "Failed to refresh user models extensions");
                        }

                        Logging.Instance.Info($"Processing {files.Count} files from list with type: {assetType} (byCustomer={byCustomer})");
                        // maxVersion picks the route. Without it the files go to Start; with it
                        // they go to QueueDatabaseClassification together with that version.
                        if (maxVersion == null)
                            analizer?.Start(files, assetType, analyzeMode, byCustomer: byCustomer);
                        else
                            analizer?.QueueDatabaseClassification(files, assetType, analyzeMode, byCustomer, maxVersion.Value);
                        Console.WriteLine($"=== Completed in {(System.DateTime.Now - startTime).TotalMinutes:F2} minutes ===");
                    }
                    else
                    {
                        Logging.Instance.Warn("File list is empty: " + filelist);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error($"Error reading file list: " + ex.Message);
                    Console.WriteLine($"Error reading file list: " + ex.Message);
                }
            }
            else if (string.IsNullOrEmpty(cleanupDirsPath) && !isPaused)
                analizer?.StartInBackground(DbCategory.Models, AnalyzeMode.Verify);
        }

        /// <summary>
        /// Every path writes exactly one response: NOT_READY when the body can't be read or an
        /// exception occurs, the pipeline's error string when Process fails, or a success result.
        /// The category log starts only after the response is written, so it does not delay the
        /// client.
        /// </summary>
        private static void HandleTextSearchRequest(TextReader reader, TextWriter writer)
        {
            var result = new Prinotix.Shared.AssetAIQuery.TextQueryResult();
            try
            {
                // A false return from the body reader is answered with NOT_READY, the same code
                // used for exceptions below.
                if (!Prinotix.Shared.AssetAIQuery.ReadTextRequestBody(reader, out var language, out var hint, out var query, out var overlapThreshold))
                {
                    result.Error = "NOT_READY";
                    Prinotix.Shared.AssetAIQuery.WriteTextResponse(writer, result);
                    return;
                }

                Logging.Instance.Info("[TextQuery] Request: lang=" + language + " hint=" + hint + " query=" + query);

                var pipeline = TextSearch.TextQueryPipeline.Instance;
                var error = pipeline.Process(query, language, hint,
                                             out var translatedText,
                                             out var usedLanguage,
                                             out var embedding,
                                             out var missingLanguage,
                                             out var overlap,
                                             overlapThreshold);
                // Process returns null on success and an error code otherwise. The code is sent to
                // the client unchanged.
                if (error != null)
                {
                    result.Error = error;
                    Prinotix.Shared.AssetAIQuery.WriteTextResponse(writer, result);
                    return;
                }

                result.Success        = true;
                result.TranslatedText = translatedText;
                result.UsedLanguage   = usedLanguage;
                result.Embedding      = embedding;
                result.Overlap        = overlap;

                try
                {
                    // A failed baseline embedding is logged, and the response still reports
                    // success without a baseline.
                    result.BaselineEmbedding = pipeline.GetBaselineEmbedding();
                }
                catch (Exception baselineErr)
                {
                    Logging.Instance.Warn("[TextQuery] baseline embedding failed: " + baselineErr.Message);
                }

                // The query still succeeds. The client is also told which language the pipeline
                // reported as missing.
                if (!string.IsNullOrWhiteSpace(missingLanguage))
                {
                    result.Warning         = "LANGUAGE_NOT_INSTALLED";
                    result.WarningLanguage = missingLanguage;
                }

                Prinotix.Shared.AssetAIQuery.WriteTextResponse(writer, result);
                Logging.Instance.Info("[TextQuery] Done: [" + result.UsedLanguage + "] -> " + result.TranslatedText);

                LogCategoriesAsync(embedding, query, result.UsedLanguage, result.TranslatedText);
            }
            catch (Exception requestErr)
            {
                Logging.Instance.Error(requestErr, "[TextQuery] request failed");
                // The failure reply is best-effort, since the write itself can throw.
                try
                {
                    result.Success = false;
                    result.Error   = "NOT_READY";
                    Prinotix.Shared.AssetAIQuery.WriteTextResponse(writer, result);
                }
                catch
                {
                    // client already gone
                }
            }
        }

        // Diagnostic only: logs the categories matching a text query off the request thread.
        private static void LogCategoriesAsync(float[] embedding, string query, string usedLang, string translated)
        {
            // Runs on the thread pool. Before init there is no analyzer, so nothing is logged.
            // Categories print sorted by descending score, such as "a=0.9; b=0.4", or as "none"
            // for a null or empty result.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    if (analizer == null)
                        return;

                    var categories = analizer.GetCategoriesForEmbedding(embedding, query);
                    var categoriesText = categories != null && categories.Length > 0
                        ? string.Join("; ", categories.OrderByDescending(c => c.Score)
                                                      .Select(c => $"{c.Name}={c.Score}"))
                        : "none";

                    Logging.Instance.Info("[TextQuery] Categories (diagnostic, [" + usedLang + "] -> " + translated + "): " + categoriesText);
                }
                catch (Exception logErr)
                {
                    Logging.Instance.Warn("[TextQuery] background category log failed: " + logErr.Message);
                }
            });
        }

        /// <summary>
        /// Console mode "-textquery &lt;query&gt; [language]". Main guarantees args[1], and the
        /// language defaults to "auto". Runs the text pipeline once and prints timing, the vector's
        /// norm and its first eight values, then scores categories with a separately constructed
        /// analyzer.
        /// </summary>
        private static void RunTextQueryCli(string[] args)
        {
            var query    = args[1];
            var language = args.Length > 2 ? args[2] : "auto";
            Console.WriteLine("[textquery] query: " + query);
            Console.WriteLine("[textquery] lang:  " + language);

            var pipeline = TextSearch.TextQueryPipeline.Instance;
            Console.WriteLine($"[textquery] models present: {pipeline.ModelsPresent}");

            var stopwatch = Stopwatch.StartNew();
            // This call passes a null hint and uses the overload with no overlap threshold.
            var error = pipeline.Process(query, language, null, out var translatedText, out var usedLanguage, out var embedding);
            stopwatch.Stop();
            if (error != null)
            {
                Console.WriteLine("[textquery] ERROR: " + error);
                return;
            }

            Console.WriteLine("[textquery] used lang:  " + usedLanguage);
            Console.WriteLine("[textquery] translated: " + translatedText);
            Console.WriteLine($"[textquery] time: {stopwatch.ElapsedMilliseconds} ms");

            // L2 norm: the square root of the sum of squares, computed in double. Example: [0.6,
            // 0.8] gives 1.0000.
            var sumSquares = 0d;
            foreach (var value in embedding)
                sumSquares += (double)value * value;
            Console.WriteLine($"[textquery] embedding[{embedding.Length}], L2-norm = {Math.Sqrt(sumSquares):F4}");
            Console.WriteLine("[textquery] head: " + string.Join(", ", embedding.Take(8).Select(v => v.ToString("F4"))));

            try
            {
                // A fresh AnalizeFiles is built only to score categories. If construction or
                // scoring throws, the categories are skipped and the message is printed.
                var categoryAnalizer = new AnalizeFiles(Prinotix.Shared.AssetAI.Constants.ConfigPath, DbCategory.Models);
                var categories = categoryAnalizer.GetCategoriesForEmbedding(embedding, query);
                Console.WriteLine($"[textquery] categories ({categories.Length}):");
                foreach (var category in categories.OrderByDescending(c => c.Score))
                    Console.WriteLine($"    {category.Score,6}  {category.Name}  (ID {category.ID})");
            }
            catch (Exception ex)
            {
                Console.WriteLine("[textquery] categories skipped: " + ex.Message);
            }
        }

        /// <summary>
        /// Console mode "-translatenames &lt;source&gt; &lt;target&gt; &lt;name&gt;...". Main
        /// requires at least four arguments, so at least one name is given. Example:
        /// "-translatenames de en Haus Tisch" translates ["Haus","Tisch"] from "de" to "en".
        /// </summary>
        private static void RunTranslateNamesCli(string[] args)
        {
            var names  = args.Skip(3).ToList();
            var result = TextSearch.TextQueryPipeline.Instance.TranslateNames(names, args[1], args[2]);
            Console.WriteLine($"[translatenames] {args[1]} -> {args[2]}: success={result.Success} error={result.Error} engine={result.Engine} warning={result.Warning}");
            // The loop stops at the shorter of names and Translations, and a null Translations
            // prints only the summary line. An empty translation prints as "(unchanged)".
            for (var i = 0; i < names.Count && result.Translations != null && i < result.Translations.Length; i++)
                Console.WriteLine("    " + names[i] + "  ->  " + (string.IsNullOrEmpty(result.Translations[i]) ? "(unchanged)" : result.Translations[i]));
        }

        /// <summary>
        /// Pipe handler for name translation, run through HandlePipeRequest so it holds indexing.
        /// An unreadable body returns a normal BAD_REQUEST result that is written to the client;
        /// only exceptions become NOT_READY.
        /// </summary>
        private static void HandleTranslateRequest(TextReader reader, TextWriter writer)
        {
            HandlePipeRequest("TranslateNames", writer, () =>
            {
                if (!Prinotix.Shared.AssetAIQuery.ReadTranslateRequestBody(reader, out var sourceLanguage, out var targetLanguage, out var phrases))
                    return new Prinotix.Shared.AssetAIQuery.NameTranslationResult { Error = "BAD_REQUEST" };

                Logging.Instance.Info($"[TranslateNames] Request: {sourceLanguage} -> {targetLanguage}, {phrases.Count} phrase(s)");
                var stopwatch = Stopwatch.StartNew();
                var result = TextSearch.TextQueryPipeline.Instance.TranslateNames(phrases, sourceLanguage, targetLanguage);
                Logging.Instance.Info($"[TranslateNames] Done: success={result.Success}, error={result.Error}, engine={result.Engine}, {stopwatch.ElapsedMilliseconds} ms");
                return result;
            },
            Prinotix.Shared.AssetAIQuery.WriteTranslateResponse,
            error => new Prinotix.Shared.AssetAIQuery.NameTranslationResult { Error = error });
        }

        /// <summary>
        /// Console mode "-florence &lt;image&gt;...". Loads the native image analyzer from the
        /// executable's directory before captioning. Only FileNotFoundException is caught here.
        /// Captions are printed by index against the input list, and an empty caption shows as
        /// "(failed)".
        /// </summary>
        private static void RunFlorenceCli(string[] args)
        {
            var images = args.Skip(1).ToList();
            Native.LoadImageAnalyzer(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            var stopwatch = Stopwatch.StartNew();
            string[] captions;
            try
            {
                captions = Florence.FlorenceService.Instance.Caption(images);
            }
            catch (FileNotFoundException ex)
            {
                Console.WriteLine("[florence] " + ex.Message);
                return;
            }

            for (var i = 0; i < images.Count; i++)
                Console.WriteLine("    " + Path.GetFileName(images[i]) + "  ->  " + (string.IsNullOrEmpty(captions[i]) ? "(failed)" : captions[i]));
            Console.WriteLine($"[florence] {images.Count} image(s) in {stopwatch.ElapsedMilliseconds} ms");
        }

        /// <summary>
        /// Pipe handler for captions, run through HandlePipeRequest. The checks run in order: an
        /// unreadable body gives BAD_REQUEST, a missing installation gives NO_MODEL, and a preload
        /// request loads the service and returns success with no captions.
        /// </summary>
        private static void HandleFlorenceRequest(TextReader reader, TextWriter writer)
        {
            HandlePipeRequest("Florence", writer, () =>
            {
                if (!Prinotix.Shared.AssetAIQuery.ReadFlorenceRequestBody(reader, out var images, out var preload))
                    return new Prinotix.Shared.AssetAIQuery.FlorenceCaptionResult { Error = "BAD_REQUEST" };

                if (!Prinotix.Shared.AssetAIQuery.FlorenceModel.IsInstalled())
                    return new Prinotix.Shared.AssetAIQuery.FlorenceCaptionResult { Error = "NO_MODEL" };

                if (preload)
                {
                    Florence.FlorenceService.Instance.Preload();
                    return new Prinotix.Shared.AssetAIQuery.FlorenceCaptionResult { Success = true };
                }

                Logging.Instance.Debug($"[Florence] Request: {images.Count} image(s)");
                var stopwatch = Stopwatch.StartNew();
                var captions = Florence.FlorenceService.Instance.Caption(images);
                // Math.Max keeps the per-image figure defined for an empty list. Example: 900 ms
                // for 3 images logs 300 ms/image, and 0 images divides by 1.
                Logging.Instance.Info($"[Florence] {images.Count} image(s) in {stopwatch.ElapsedMilliseconds} ms ({stopwatch.ElapsedMilliseconds / Math.Max(1, images.Count)} ms/image)");
                return new Prinotix.Shared.AssetAIQuery.FlorenceCaptionResult { Success = true, Captions = captions };
            },
            Prinotix.Shared.AssetAIQuery.WriteFlorenceResponse,
            error => new Prinotix.Shared.AssetAIQuery.FlorenceCaptionResult { Error = error });
        }

        /// <summary>
        /// Runs a pipe request while holding indexing, writing either its result or a
        /// "NOT_READY" failure result.
        /// </summary>
        private static void HandlePipeRequest<TResult>(string tag, TextWriter writer, Func<TResult> process, Action<TextWriter, TResult> write, Func<string, TResult> failed)
        {
            try
            {
                // The hold spans both process() and the write. It is released before the catch
                // runs, so a NOT_READY reply is written without it.
                using (HoldIndexing())
                {
                    write(writer, process());
                }
            }
            catch (Exception requestErr)
            {
                Logging.Instance.Error(requestErr, "[" + tag + "] request failed");
                try
                {
                    // failed builds the failure result for this request type. This write can
                    // itself throw if the client has gone, and that is swallowed.
                    write(writer, failed("NOT_READY"));
                }
                catch
                {
                    // client already gone
                }
            }
        }

        /// <summary>
        /// Startup order matters. The console modes run before the single-instance check, so they
        /// work while another instance is running and never forward. The main instance starts both
        /// pipe servers before constructing the analyzer, so commands can arrive during init, which
        /// is why the pending pause and deferred requests exist. It then processes launch arguments
        /// or runs a foreground verify pass, and blocks until an exit action sets the shutdown
        /// event.
        /// </summary>
        static void Main(string[] args)
        {
            // The handler only logs. It does not keep the process alive when IsTerminating is
            // true.
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                try
                {
                    var ex = e.ExceptionObject as Exception;
                    Logging.Instance.Error(ex, $"[FATAL] Unhandled exception (IsTerminating={e.IsTerminating})");
                }
                catch
                {
                    // Best-effort: crash handler must not rethrow while terminating.
                }
            };

            // Run the main thread at lowest priority to keep the system responsive
            Thread.CurrentThread.IsBackground = true;
            Thread.CurrentThread.Priority     = ThreadPriority.Lowest;
            // Applied before any localized text, such as the paused prompt, can be shown.
            ApplyLanguageFromSettings();
            Console.OutputEncoding = Encoding.UTF8;
            Console.InputEncoding = Encoding.UTF8;
            Environment.SetEnvironmentVariable("SVGA_NO_LOGGING", "1");

            // Minimum lengths: textquery needs a query, translatenames needs a source, a target
            // and at least one name, and florence needs one image. Shorter forms fall through to
            // normal startup.
            if (args.Length >= 2 && args[0].Equals("-textquery", StringComparison.OrdinalIgnoreCase))
            {
                RunTextQueryCli(args);
                return;
            }
            if (args.Length >= 4 && args[0].Equals("-translatenames", StringComparison.OrdinalIgnoreCase))
            {
                RunTranslateNamesCli(args);
                return;
            }
            if (args.Length >= 2 && args[0].Equals("-florence", StringComparison.OrdinalIgnoreCase))
            {
                RunFlorenceCli(args);
                return;
            }

            // Cross-process single-instance guarantee. Try to take the mutex without
            // blocking: if someone already holds it, we forward our arguments to that
            // instance and exit instead of running two indexing passes.
            appMutex = new Mutex(true, "PrinotixAssetAI_SingleInstance", out bool createdNew);
            // With initiallyOwned true, the caller owns the mutex only when it was newly created,
            // so createdNew doubles as the ownership flag.
            appMutexOwned = createdNew;
            if (!createdNew)
            {
                Logging.Instance.Info("Another instance is running. Sending arguments...");

                // The arguments are forwarded as given, even an empty set. The running instance
                // ignores an empty message.
                SendArgumentsToRunningInstance(args);
                // Ownership is false here, so nothing is released, but the handle is still
                // disposed.
                ReleaseAndDisposeMutex();
                return;
            }

            Logging.Instance.SetLogFileName("prinotix.assetai");
            Logging.Instance.Info("=== Application starting ===");
            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            Logging.Instance.Info("Version: " + version);
            Logging.Instance.Info("CPU: " + Prinotix.Shared.AssetAI.CpuFeatures.Describe());

            try
            {
                // Both servers start before the analyzer exists, so Pause, filelist and
                // cleanupDirs commands may run against a null analizer and are handled through the
                // pending state.
                StartCommandServer();

                // External image-query pipe server on a background thread.
                StartImageQueryServer();

                // Commands keep arriving while this constructor runs. An exit received meanwhile
                // clears isRunning, so the check below skips the rest of startup, while the
                // finally still shuts down and releases the mutex.
                analizer = new AnalizeFiles(Prinotix.Shared.AssetAI.Constants.ConfigPath, DbCategory.Models);
                if (!isRunning)
                    return;

                // Detached warm-up of the text query pipeline, so an early request doesn't
                // have to wait for a cold init.
                TextSearch.TextQueryPipeline.Instance.WarmUpAsync();

                // Apply any pause intent that arrived before AnalizeFiles existed.
                if (_pauseRequestedDuringInit)
                {
                    // From here on, the pause state lives in the analyzer and isPaused reads
                    // analizer.IsPaused. Deferred work waits for a Continue instead of being
                    // drained at startup.
                    _pauseRequestedDuringInit = false;
                    analizer.TogglePause();
                    Logging.Instance.Info("Pending pause applied after init");
                }
                else
                {
                    // Otherwise drain cleanupDirs/file lists queued before init.
                    ProcessPendingDeferred();
                }

                if (args.Length > 0)
                {
                    // Launch arguments run here on the main thread, not through the command queue,
                    // so they can overlap with commands forwarded in the meantime.
                    ProcessArguments(args);
                }
                else
                {
                    var start = DateTime.Now;
                    // With no arguments, the verify pass runs in the foreground. The minutes
                    // printed afterwards cover the time Start took to return.
                    analizer.Start(DbCategory.Models, AnalyzeMode.Verify);
                    Console.WriteLine($"=== Minutes: {(System.DateTime.Now - start).TotalMinutes:F2} ===");
                }

                // Blocks until Exit, Close or Exit2 sets the event. Forwarded commands keep being
                // handled on their own threads while Main waits.
                _shutdownEvent.Wait();
            }
            catch (Exception ex)
            {
                Logging.Instance.Error("Unhandled exception: " + ex.Message);
                // For native faults that surface as SEHException, the HRESULT is logged as eight
                // hex digits together with the CPU description and the stack trace.
                var seh = ex as SEHException;
                if (seh != null)
                    Logging.Instance.Error($"Native crash (HRESULT 0x{seh.ErrorCode:X8}), CPU: {Prinotix.Shared.AssetAI.CpuFeatures.Describe()}" + Environment.NewLine + seh.StackTrace);
                Environment.ExitCode = 1;
            }
            finally
            {
                // runs on any exit path — wait-return or exception
                try { analizer?.Shutdown(skipSync: isExitSkipSync); } catch (Exception ex) { Logging.Instance.Warn("Shutdown failed: " + ex.Message); }
                // Both calls to ReleaseAndDisposeMutex are on the main thread, which took the
                // mutex. This matters because a Mutex can only be released by the thread that owns
                // it.
                ReleaseAndDisposeMutex();
            }
        }

        /// <summary>
        /// Releases the single-instance mutex (if owned by this process) and disposes it
        /// exactly once. Idempotent, so it is safe to call from every exit path.
        /// </summary>
        private static void ReleaseAndDisposeMutex()
        {
            // The lock and null check make repeat calls return at once.
            lock (_mutexLock)
            {
                if (appMutex == null)
                    return;

                try
                {
                    if (appMutexOwned)
                    {
                        // ReleaseMutex throws if the calling thread does not own the mutex. That
                        // is logged, and the handle is still disposed below.
                        appMutex.ReleaseMutex();
                        appMutexOwned = false;
                    }
                }
                catch (Exception ex)
                {
                    Logging.Instance.Warn("ReleaseMutex failed: " + ex.Message);
                }

                try { appMutex.Dispose(); } catch { /* already disposed */ }
                // Setting the field to null is what makes a later call return at the null check.
                appMutex = null;
            }
        }

        /// <summary>
        /// Applies the UI language saved in Settings.ini [Settings].Language under the
        /// configuration path to the localization Culture, overriding the OS default.
        /// Any input that isn't a valid culture name leaves Culture untouched.
        /// </summary>
        private static void ApplyLanguageFromSettings()
        {
            try
            {
                var iniPath  = Path.Combine(Prinotix.Shared.AssetAI.Constants.ConfigPath, "Settings.ini");
                var language = IniSettings.GetIniSetting(iniPath, "Settings", "Language", "");
                // Example: Language=de-DE switches the resources to that culture, while an empty
                // or whitespace value skips the assignment.
                if (!string.IsNullOrWhiteSpace(language))
                    Prinotix.Manager.Localization.Properties.Resources.Culture = new System.Globalization.CultureInfo(language);
            }
            catch
            {
                // leave the OS-default culture in place
            }
        }

        /// <summary>
        /// No-op <see cref="IDisposable"/> handed out by <see cref="HoldIndexing"/> when
        /// there is no analyzer to hold.
        /// </summary>
        private sealed class NoHold : IDisposable
        {
            /// <summary>
            /// One shared instance is enough because Dispose does nothing and the class holds no
            /// state.
            /// </summary>
            public static readonly NoHold Instance = new NoHold();

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Installs an interactive hold on the index, released after a short linger —
        /// see <see cref="AnalizeFiles.HoldForInteractiveWork"/>.
        /// </summary>
        private static IDisposable HoldIndexing()
        {
            // Before init there is no analyzer, so requests run without a hold.
            return analizer?.HoldForInteractiveWork(IndexingHoldLinger) ?? NoHold.Instance;
        }

        /// <summary>
        /// Drains anything queued for "while paused" (cleanupDirs + filelist requests).
        /// Called from both the manual Action:Continue handler and the analyze-files
        /// prompt's "Yes" path, so picking Yes actually wakes the worker up *and*
        /// processes what's waiting — without this drain, the filelist sits in
        /// _pendingFileListRequests forever after a Pause/Yes round-trip.
        /// </summary>
        private static void ProcessPendingDeferred()
        {
            string[][] fileListRequests;
            string[] cleanupDirsPaths;
            // Pending work is copied and cleared under the lock, then replayed outside it. The
            // lock is not held during analysis, and anything deferred again during the replay
            // lands in the emptied collections.
            lock (_pendingLock)
            {
                if (_pendingFileListRequests.Count == 0 && _pendingCleanupDirsPaths.Count == 0)
                    return;

                cleanupDirsPaths = _pendingCleanupDirsPaths.ToArray();
                fileListRequests = new List<string[]>(_pendingFileListRequests.Values).ToArray();
                _pendingCleanupDirsPaths.Clear();
                _pendingFileListRequests.Clear();
            }

            Logging.Instance.Info($"Draining deferred: cleanupDirs={cleanupDirsPaths.Length}, fileLists={fileListRequests.Length}");

            // Cleanup lists replay first, each as "--cleanupDirs path" alone. With no filelist in
            // those arguments, the stage after the loop does not start a background pass. If the
            // analyzer is paused again before an entry replays, ProcessArguments defers it again.
            foreach (var cleanupDirsPath in cleanupDirsPaths)
                ProcessArguments(new[] { "--cleanupDirs", cleanupDirsPath });

            // File lists replay with their rebuilt argument arrays, so assetType, analyzeMode,
            // maxVersion and ByCustomer come back as originally parsed.
            foreach (var fileListArgs in fileListRequests)
                ProcessArguments(fileListArgs);
        }
    }
}
