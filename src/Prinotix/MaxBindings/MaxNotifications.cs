/*
 * Groups the host's raw notification codes into nine groups and raises one public .NET event per
 * group, through a single shared instance. The constructor builds one listener per raw code, but
 * none is subscribed until StartCallBack or StartCallBacks attaches NotificationRaised to it. When
 * a listener fires, NotificationRaised finds the group that owns its raw code and raises that
 * group's event. Pause records the active groups and detaches everything, and Resume reattaches
 * what was recorded. Dispose detaches and disposes every listener and clears the shared instance,
 * so the next Instance access builds a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Prinotix.Classes.Extensions;
using Prinotix.MaxOps;
using ManagedServices;
using NotificationCodes = Prinotix.MaxOps.NotificationCodes;

namespace Prinotix.MaxBindings
{
    public sealed class MaxNotifications : IDisposable
    {
        private static readonly object _lockObject = new object();
        /// <summary>
        /// The shared instance; Dispose sets it back to null so that Instance creates a fresh one.
        /// </summary>
        private static MaxNotifications _instance;
        /// <summary>
        /// Static, so it tracks the current shared instance rather than each object; Instance
        /// resets it whenever it creates a replacement.
        /// </summary>
        private static bool _disposed;

        /// <summary>
        /// Maps each group to its listeners, one per raw code; several raw codes can feed one
        /// group, e.g. FilePreOpen fires for a new scene, a reset or a file open.
        /// </summary>
        private readonly Dictionary<NotificationCode, List<MaxNotificationListener>> _notificationsDictionary;
        /// <summary>
        /// Groups switched on by StartCallBack and switched off by StopCallBack or Pause; IsActive
        /// reports whether this list is non-empty.
        /// </summary>
        private readonly List<NotificationCode> _activeNotifications;
        /// <summary>
        /// Snapshot taken by Pause and consumed by Resume; it is null outside a pause, and then
        /// Resume starts every group.
        /// </summary>
        private List<NotificationCode> _beforePauseCodes;

        /// <summary>
        /// Raised from Dispose with the shared instance as sender, before the listeners are
        /// detached and disposed.
        /// </summary>
        public event EventHandler Disposing;

        /// <summary>
        /// This and the following group events are raised from NotificationRaised with a null
        /// sender and EventArgs.Empty, so handlers never learn which raw code triggered them.
        /// </summary>
        public event EventHandler ShutDownCallback;

        public event EventHandler SelectionChanged;

        public event EventHandler FilePreOpen;

        public event EventHandler XrefPostMerge;

        public event EventHandler FilePostSave;

        public event EventHandler FilePostOpen;

        public event EventHandler RendererChanged;

        public event EventHandler SceneMaterialsChanged;

        public event EventHandler SceneNodeChanged;

        private MaxNotifications()
        {
            // Listeners are created here but not subscribed, so no event fires until StartCallBack
            // or StartCallBacks attaches them.
            _notificationsDictionary = new Dictionary<NotificationCode, List<MaxNotificationListener>>
                                           {
                                               {
                                                   NotificationCode.
                                                       ShutDownCallback,
                                                   GetMaxNotificationListener(
                                                       NotificationCodes.NOTIFY_SYSTEM_SHUTDOWN)
                                               },
                                               {
                                                   NotificationCode.
                                                       SelectionChanged,
                                                   GetMaxNotificationListener(
                                                       NotificationCodes.
                                                           NOTIFY_SELECTIONSET_CHANGED)
                                               },
                                               {
                                                   NotificationCode.
                                                       FilePreOpen,
                                                   GetMaxNotificationListener(
                                                       NotificationCodes.
                                                           NOTIFY_SYSTEM_PRE_NEW,
                                                       NotificationCodes.
                                                           NOTIFY_SYSTEM_PRE_RESET,
                                                       NotificationCodes.
                                                           NOTIFY_FILE_PRE_OPEN_PROCESS)
                                               },
                                               {
                                                   NotificationCode.
                                                       FilePostSave,
                                                   GetMaxNotificationListener(
                                                       NotificationCodes.
                                                           NOTIFY_FILE_POST_SAVE)
                                               },
                                               {
                                                   NotificationCode.
                                                       FilePostOpen,
                                                   GetMaxNotificationListener(
                                                       NotificationCodes.
                                                           NOTIFY_FILE_POST_OPEN_PROCESS_FINALIZED,
                                                       NotificationCodes.
                                                           NOTIFY_SYSTEM_POST_NEW,
                                                       NotificationCodes.
                                                           NOTIFY_SYSTEM_POST_RESET)
                                               },
                                               {
                                                   NotificationCode.
                                                       XrefPostMerge,
                                                   GetMaxNotificationListener(
                                                       NotificationCodes.
                                                           NOTIFY_OBJECT_XREF_POST_MERGE,
                                                       NotificationCodes.
                                                           NOTIFY_SCENE_XREF_POST_MERGE)
                                               },
                                               {
                                                   NotificationCode.
                                                       RendererChanged,
                                                   GetMaxNotificationListener(
                                                       NotificationCodes.
                                                           NOTIFY_POST_RENDERER_CHANGE)
                                               },
                                               {
                                                   NotificationCode.
                                                       SceneMaterialsChanged,
                                                   GetMaxNotificationListener(
                                                       NotificationCodes.
                                                           NOTIFY_FILE_POST_MERGE,
                                                       NotificationCodes.
                                                           NOTIFY_POST_IMPORT,
                                                       NotificationCodes.
                                                           NOTIFY_NODE_POST_MTL)
                                               },
                                               {
                                                   NotificationCode.
                                                       SceneNodeChanged,
                                                   GetMaxNotificationListener(
                                                       NotificationCodes.
                                                           NOTIFY_SCENE_ADDED_NODE,
                                                       NotificationCodes.
                                                           NOTIFY_SCENE_POST_DELETED_NODE,
                                                       NotificationCodes.
                                                           NOTIFY_POST_MODIFIER_ADDED,
                                                       NotificationCodes.
                                                           NOTIFY_POST_MODIFIER_DELETED)
                                               }
                                           };
            _activeNotifications = new List<NotificationCode>();
        }

        public static MaxNotifications Instance
        {
            get
            {
                // Lazy creation; CompareExchange installs the new object only if _instance is
                // still null, and the return reads _instance, so callers get whichever object was
                // installed.
                if (_instance == null)
                {
                    var instance = new MaxNotifications();
                    Interlocked.CompareExchange(ref _instance, instance, null);

                    // Resetting both flags lets an instance built after a Dispose be disposed
                    // again, since Dispose returns early while _disposed is true.
                    _disposed = false;
                    IsDisposed = false;
                }

                return _instance;
            }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<NotificationCode> ActiveNotificationCodes
        {
            // AsReadOnly wraps the live list, so the returned collection reflects later starts,
            // stops and pauses.
            get { return _activeNotifications.AsReadOnly(); }
        }

        public bool IsActive
        {
            get { return _activeNotifications.Count > 0; }
        }

        public void Pause()
        {
            // Pausing while nothing is active leaves _beforePauseCodes unchanged, which is null
            // after any Resume, so the following Resume starts every group.
            if (IsActive == false)
                return;

            _beforePauseCodes = _activeNotifications.ToList();

            if (_beforePauseCodes.Count > 0)
            {
                _activeNotifications.Clear();

                // All groups are detached, whether or not they were in the active list.
                foreach (var dictionaryItem in _notificationsDictionary)
                {
                    Stop(dictionaryItem.Value);
                }
            }
        }

        public void Resume()
        {
            // Without a Pause snapshot every enum value is started; StartCallBack skips Empty, and
            // a value with no dictionary entry is only recorded as active.
            _beforePauseCodes = _beforePauseCodes ??
                                Enum.GetValues(typeof(NotificationCode)).Cast<NotificationCode>().ToList();

            foreach (var notificationCode in _beforePauseCodes)
            {
                StartCallBack(notificationCode);
            }

            // Clearing the snapshot means a second Resume with no new Pause falls back to starting
            // every group.
            _beforePauseCodes = null;
        }

        public void StartCallBacks()
        {
            foreach (var notificationCode in Enum.GetValues(typeof(NotificationCode)).Cast<NotificationCode>().ToList())
            {
                StartCallBack(notificationCode);
            }
        }

        /// <summary>
        /// Records the group as active and attaches NotificationRaised to each of its listeners;
        /// Empty is ignored.
        /// </summary>
        public void StartCallBack(NotificationCode notifyCode)
        {
            if (notifyCode == NotificationCode.Empty)
                return;

            _activeNotifications.AddUnique(notifyCode);

            // Linear scan that stops at the first matching key; a code with no entry stays in the
            // active list but attaches nothing.
            foreach (var item in _notificationsDictionary)
            {
                var key = item.Key;

                if (key == notifyCode)
                {
                    Start(item.Value);
                    return;
                }
            }
        }

        /// <summary>
        /// Counterpart of StartCallBack: removes the group from the active list and detaches its
        /// listeners.
        /// </summary>
        public void StopCallBack(NotificationCode notifyCode)
        {
            if (notifyCode == NotificationCode.Empty)
                return;

            _activeNotifications.Remove(notifyCode);

            foreach (var item in _notificationsDictionary)
            {
                var key = item.Key;

                if (key == notifyCode)
                {
                    Stop(item.Value);
                    return;
                }
            }
        }

        private void Stop(List<MaxNotificationListener> notificationList)
        {
            foreach (var notificationListener in notificationList)
            {
                if (notificationListener != null)
                {
                    notificationListener.NotificationRaised -= NotificationRaised;
                }
            }
        }

        private void Start(List<MaxNotificationListener> notificationList)
        {
            foreach (var notificationListener in notificationList)
            {
                if (notificationListener != null)
                {
                    // Removing before adding keeps repeated starts of the same group from stacking
                    // a second subscription of the handler.
                    notificationListener.NotificationRaised -= NotificationRaised;
                    notificationListener.NotificationRaised += NotificationRaised;
                }
            }
        }

        /// <summary>
        /// Maps the raw code in e back to a group by scanning every listener of every group; the
        /// scan does not stop, so the last matching group decides which event is raised.
        /// </summary>
        private void NotificationRaised(object sender, MaxNotificationEventArgs e)
        {
            EventHandler eventHandler = null;

            foreach (var item in _notificationsDictionary)
            {
                foreach (var maxNotificationListener in item.Value)
                {
                    if (maxNotificationListener.GetNotificationCode() == e.NotificationCode)
                    {
                        switch (item.Key)
                        {
                            case NotificationCode.ShutDownCallback:
                                eventHandler = ShutDownCallback;
                                break;
                            case NotificationCode.SelectionChanged:
                                eventHandler = SelectionChanged;
                                break;
                            case NotificationCode.FilePostOpen:
                                eventHandler = FilePostOpen;
                                break;
                            case NotificationCode.XrefPostMerge:
                                eventHandler = XrefPostMerge;
                                break;
                            case NotificationCode.RendererChanged:
                                eventHandler = RendererChanged;
                                break;
                            case NotificationCode.SceneMaterialsChanged:
                                eventHandler = SceneMaterialsChanged;
                                break;
                            case NotificationCode.FilePreOpen:
                                eventHandler = FilePreOpen;
                                break;
                            case NotificationCode.FilePostSave:
                                eventHandler = FilePostSave;
                                break;
                            case NotificationCode.SceneNodeChanged:
                                eventHandler = SceneNodeChanged;
                                break;
                            // Every key the constructor adds has a case above, so this throws only
                            // if a group is added to the dictionary without a matching case.
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
            }

            // A raw code that matches no listener leaves eventHandler null, and nothing is raised.
            eventHandler?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Wraps each raw code in a new listener using its integer value; the list keeps the order
        /// of the arguments.
        /// </summary>
        private List<MaxNotificationListener> GetMaxNotificationListener(params NotificationCodes[] codes)
        {
            var notificationList = new List<MaxNotificationListener>();

            foreach (var code in codes)
            {
                notificationList.Add(new MaxNotificationListener((int) code));
            }

            return notificationList;
        }

        /// <summary>
        /// Static like _disposed, so it reports on the shared instance: true after Dispose until
        /// Instance builds a replacement.
        /// </summary>
        public static bool IsDisposed { get; private set; }

        /// <summary>
        /// Guarded by the static _disposed flag, so the cleanup runs at most once until Instance
        /// builds a replacement; the same path runs from Dispose() and from the finalizer.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            _disposed = true;

            Disposing?.Invoke(_instance, EventArgs.Empty);

            foreach (var dictionaryItem in _notificationsDictionary)
            {
                foreach (var notificationListener in dictionaryItem.Value)
                {
                    if (notificationListener != null)
                    {
                        notificationListener.NotificationRaised -= NotificationRaised;
                        notificationListener.Dispose();
                    }
                }
            }

            // Clearing the shared reference makes the next Instance access construct a new object
            // with fresh listeners.
            _instance = null;
            IsDisposed = true;
        }

        ~MaxNotifications()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The cleanup has already run, so the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }
    }

}
