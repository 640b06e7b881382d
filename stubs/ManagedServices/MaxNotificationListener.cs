// Stand-in for 3ds Max's ManagedServices assembly: the listener for the host's notifications.
// No host sends them here: Notify(code) is the stand-in's way for the host example (or a test)
// to send one, and it reaches every live listener of that code, and those of all events.
using System;
using System.Collections.Generic;

namespace ManagedServices
{
    public enum ListenerType
    {
        NotificationEvents,
    }

    public class MaxNotificationEventArgs : EventArgs
    {
        public MaxNotificationEventArgs(int notificationCode)
        {
            NotificationCode = notificationCode;
        }

        public int NotificationCode { get; }
    }

    public class MaxNotificationListener : IDisposable
    {
        private static readonly List<MaxNotificationListener> Live = new List<MaxNotificationListener>();
        private readonly int? _code;

        public MaxNotificationListener(int notificationCode) : this((int?)notificationCode)
        {
        }

        public MaxNotificationListener(ListenerType type) : this((int?)null)
        {
        }

        private MaxNotificationListener(int? code)
        {
            _code = code;
            lock (Live)
                Live.Add(this);
        }

        public event EventHandler<MaxNotificationEventArgs> NotificationRaised;

        public int GetNotificationCode()
        {
            return _code ?? -1;
        }

        public static void Notify(int notificationCode)
        {
            MaxNotificationListener[] listeners;
            lock (Live)
                listeners = Live.ToArray();
            foreach (var listener in listeners)
            {
                if (listener._code == null || listener._code == notificationCode)
                    listener.NotificationRaised?.Invoke(listener, new MaxNotificationEventArgs(notificationCode));
            }
        }

        public void Dispose()
        {
            lock (Live)
                Live.Remove(this);
        }
    }
}
