using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Prinotix.Manager.Localization.Properties;

namespace Prinotix.AssetAI.Tray
{
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// Window that hosts the classifier's console window: the console is made a child of this form
    /// while it is shown, and handed back to the desktop with its frame restored.
    /// </summary>
    public class ConsoleHostForm : Form
    {
        private const int GWL_STYLE = -16;
        private const int WS_CAPTION = 0x00C00000;
        private const int WS_THICKFRAME = 0x00040000;

        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        private IntPtr _console;
        private int _originalStyle;
        private bool _hosted;

        public ConsoleHostForm(IntPtr consoleHandle)
        {
            _console = consoleHandle;
            Text = Resources.ConsoleHostForm_Title;
            Width = 900;
            Height = 500;
            ShowInTaskbar = true;
            Resize += (s, e) => FitConsole();
            // Closing only hides the window; the classifier keeps running.
            FormClosing += (s, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    HideWithConsole();
                }
            };
        }

        public void UpdateConsoleHandle(IntPtr consoleHandle)
        {
            RestoreConsoleChrome();
            _console = consoleHandle;
        }

        public void ShowWithConsole()
        {
            if (!_hosted && _console != IntPtr.Zero)
            {
                _originalStyle = GetWindowLong(_console, GWL_STYLE);
                SetWindowLong(_console, GWL_STYLE, _originalStyle & ~(WS_CAPTION | WS_THICKFRAME));
                SetParent(_console, Handle);
                _hosted = true;
            }
            Show();
            FitConsole();
            Activate();
        }

        public void HideWithConsole()
        {
            Hide();
        }

        /// <summary>
        /// Gives the console back to the desktop with its original frame.
        /// </summary>
        public void RestoreConsoleChrome()
        {
            if (!_hosted)
            {
                return;
            }
            _hosted = false;
            try
            {
                SetParent(_console, IntPtr.Zero);
                SetWindowLong(_console, GWL_STYLE, _originalStyle);
            }
            catch (Exception ex)
            {
                TrayApplicationContext.TrayLog("Cannot restore the console window: " + ex.Message);
            }
        }

        private void FitConsole()
        {
            if (_hosted)
            {
                MoveWindow(_console, 0, 0, ClientSize.Width, ClientSize.Height, true);
            }
        }
    }
}
