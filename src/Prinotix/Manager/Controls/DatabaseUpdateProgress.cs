/*
 * Shows a modal progress window on a thread of its own while a MySqlService database update runs,
 * and dismisses it when the updater reports the end. All static state sits under one lock.
 * _starting keeps a second thread from starting, _closeRequested lets an early end cancel a window
 * still being created, and _form gives OnEnd the window to dismiss. Initialize must run before an
 * update to subscribe, and only its first call takes effect.
 */
using Prinotix.Manager.Controls;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Resources.Properties;
using VelroRen.Core.Services;
using System;
using System.Threading;
using System.Windows.Forms;
using Resources = Prinotix.Manager.Localization.Properties.Resources;

namespace Prinotix.Manager.Controls
{
    internal static class DatabaseUpdateProgress
    {
        private static readonly object _lock = new();
        private static ProgressBarForm _form;
        private static bool _closeRequested;
        private static bool _starting;
        private static bool _initialized;
        private static string _message; 

        public static void Initialize(string message)
        {
            lock (_lock)
            {
                // Later calls are ignored, including their message.
                if (_initialized) return;                
                _initialized = true;                
                _message = message;
                Updater.BeginUpdateDatabase += OnBegin;
                Updater.EndUpdateDatabase += OnEnd;
            }
        }

        private static void OnBegin(object sender, EventArgs e)
        {
            // Only a MySqlService sender opens the window, while OnEnd reacts to any sender.
            if (sender is not MySqlService) return;

            lock (_lock)
            {
                if (_form != null) return;
                // Clears a stale close request before the _starting check, so a thread that is
                // still starting goes on to show the window for the new update.
                _closeRequested = false;
                if (_starting) return;
                _starting = true;
            }

            var thread = new Thread(() =>
            {
                ProgressBarForm form;
                lock (_lock)
                {
                    _starting = false;
                    // The update ended before this thread took the lock, so no window is created.
                    if (_closeRequested) return;

                    form = new ProgressBarForm
                    {
                        ShowInTaskbar = true
                    };

                    form.ButtonCancel.Hide();
                    form.LabelInfo.Text = _message;
                    form.StartPosition = FormStartPosition.CenterScreen;

                    _form = form;
                }

                // Covers an end that arrives before the window has a handle, when OnEnd cannot
                // post to it. The flag is checked again once the window is shown.
                form.Shown += (s, ev) =>
                {
                    bool close;
                    lock (_lock) close = _closeRequested;
                    if (close)
                    {
                        // A result ends the modal window where Close does not: Mono refuses to close it while
                        // another modal window (the restore form that started the update) is the active one.
                        try { form.DialogResult = DialogResult.Cancel; } catch { }
                    }
                };

                try
                {
                    form.ShowDialog();
                }
                catch { }
                finally
                {
                    // Cleared so that the next update can open a new window.
                    lock (_lock) _form = null;
                }
            });

            // WinForms windows need an STA thread.
            thread.SetApartmentState(ApartmentState.STA);
            // Background, so that the window thread does not keep the process alive.
            thread.IsBackground = true;
            thread.Start();

        }

        private static void OnEnd(object sender, EventArgs e)
        {
            lock (_lock)
            {
                // Set first so that a thread still starting, or the Shown handler, sees it even
                // when no window exists yet.
                _closeRequested = true;

                var form = _form;
                if (form is null) return;

                try
                {
                    if (form.IsHandleCreated && !form.IsDisposed)
                    {
                        // Posts to the window's own thread without waiting, which matters while
                        // the lock is held.
                        form.BeginInvoke(new Action(() =>
                        {
                            try { form.DialogResult = DialogResult.Cancel; } catch { }
                        }));
                    }
                }
                catch { }
            }
        }
    }
}
