using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Forms.WinApi;

namespace Prinotix.Forms.Extensions
{
    /// <summary>
    /// Extensions for controls: running code on the control's thread, pausing its redraw while it
    /// is filled, and debounced invalidation.
    /// </summary>
    public static partial class ControlExtensions
    {
        private const int WM_SETREDRAW = 0x000B;

        private static readonly HashSet<Control> _suspended = new HashSet<Control>();
        private static readonly Dictionary<Control, Timer> _invalidateTimers = new Dictionary<Control, Timer>();

        /// <summary>
        /// Runs the action on the control's thread: directly when already there, else through Invoke.
        /// </summary>
        public static void InvokeIfNeeded(this Control control, Action action)
        {
            if (control.InvokeRequired)
                control.Invoke(action);
            else
                action();
        }

        /// <summary>
        /// Runs the function on the control's thread and returns its result.
        /// </summary>
        public static T InvokeIfNeeded<T>(this Control control, Func<T> function)
        {
            if (control.InvokeRequired)
                return (T)control.Invoke(function);
            return function();
        }

        /// <summary>
        /// Stops the control from redrawing until ResumeDrawing. Returns true when this call
        /// suspended it, false when it was already suspended.
        /// </summary>
        public static bool SuspendDrawing(this Control control)
        {
            if (control == null || !_suspended.Add(control))
                return false;

            if (!SetRedraw(control, false))
                control.SuspendLayout();
            return true;
        }

        /// <summary>
        /// Lets a suspended control redraw again; with refresh it is repainted at once.
        /// </summary>
        public static void ResumeDrawing(this Control control, bool refresh = true)
        {
            if (control == null || !_suspended.Remove(control))
                return;

            if (!SetRedraw(control, true))
                control.ResumeLayout(refresh);

            if (refresh && !control.IsDisposed)
                control.Refresh();
        }

        /// <summary>
        /// Resumes every control still suspended, for example after an error left one paused, and
        /// gives how many there were.
        /// </summary>
        public static int ResumePendingDrawing()
        {
            var pending = _suspended.ToList();
            foreach (var control in pending)
                control.ResumeDrawing();
            return pending.Count;
        }

        /// <summary>
        /// Invalidates the control once, delay milliseconds after the last of a burst of calls.
        /// </summary>
        public static void InvalidateDelay(this Control control, bool invalidateChilds = false, int delay = 100)
        {
            if (control == null || control.IsDisposed)
                return;

            if (!_invalidateTimers.TryGetValue(control, out var timer))
            {
                timer = new Timer();
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    if (!control.IsDisposed)
                        control.Invalidate((bool)timer.Tag);
                };
                control.Disposed += (s, e) =>
                {
                    _invalidateTimers.Remove(control);
                    timer.Dispose();
                };
                _invalidateTimers[control] = timer;
            }
            timer.Stop();
            timer.Tag = invalidateChilds;
            timer.Interval = Math.Max(1, delay);
            timer.Start();
        }

        public static bool IsInDesignMode(this Control control)
        {
            return CustomControls.IsInDesignMode() || (control.Site != null && control.Site.DesignMode);
        }

        /// <summary>
        /// Sends WM_SETREDRAW; false where the window API is missing (Mono), so the caller falls back
        /// to pausing the layout.
        /// </summary>
        private static bool SetRedraw(Control control, bool redraw)
        {
            if (!control.IsHandleCreated)
                return false;
            try
            {
                User32.SendMessage(control.Handle, WM_SETREDRAW, redraw ? 1 : 0, 0);
                return true;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return false;
            }
        }
    }
}
