using System;
using System.Drawing;
using System.Runtime.InteropServices;

using System.Windows.Forms;
using Prinotix.Drawing;

namespace Prinotix.Manager.Install
{
    /// <summary>
    /// Opts a ScrollableControl into the dark-mode scrollbar rendering
    /// (SetWindowTheme "DarkMode_Explorer") and optionally tints its BackColor
    /// to an offset variant of the scrollbar track color.
    /// </summary>
    internal static class DarkScrollBar
    {
        private const int SBP_LOWERTRACKVERT = 7;
        private const int SCRBS_NORMAL = 1;
        private const int BACK_COLOR_OFFSET = 40;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int Left, Top, Right, Bottom; }

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        private static extern int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList);

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenThemeData(IntPtr hWnd, string pszClassList);

        [DllImport("uxtheme.dll")]
        private static extern int CloseThemeData(IntPtr hTheme);

        [DllImport("uxtheme.dll")]
        private static extern int DrawThemeBackground(IntPtr hTheme, IntPtr hdc, int iPartId, int iStateId, ref RECT pRect, IntPtr pClipRect);

        /// <summary>
        /// Applies dark scrollbars to the control (now if its handle exists,
        /// otherwise as soon as the handle is created).
        /// </summary>
        public static void Apply(Control control, bool tintBackColor = false)
        {
            if (control == null) { return; }
            if (control.IsHandleCreated) { SetTheme(control, tintBackColor); }
            // Subscribing even when the handle already exists lets the theme be set again on every
            // later handle recreation, because SetWindowTheme applies to one HWND and a recreated
            // window starts without it.
            control.HandleCreated += (s, e) => SetTheme((Control)s, tintBackColor);
        }

        /// <summary>
        /// Reads the themed lower-track background color of the scrollbar,
        /// falling back to a standard near-black.
        /// </summary>
        public static Color GetTrackColor(Control control)
        {
            IntPtr hTheme = IntPtr.Zero;
            try
            {
                hTheme = OpenThemeData(control.Handle, "Scrollbar");
                // OpenThemeData returns zero when visual styles are off, so no drawing is tried
                // then.
                if (hTheme == IntPtr.Zero) { return FallbackTrackColor; }

                using (Bitmap bitmap = new Bitmap(16, 16))
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.Transparent);
                    // The GDI drawing goes through this hdc, and the pixel is read only after
                    // ReleaseHdc has returned it in the finally block.
                    IntPtr hdc = graphics.GetHdc();
                    try
                    {
                        RECT rect = new RECT { Left = 0, Top = 0, Right = 16, Bottom = 16 };
                        // DrawThemeBackground returns an HRESULT, so any nonzero value is treated
                        // as failure.
                        if (DrawThemeBackground(hTheme, hdc, SBP_LOWERTRACKVERT, SCRBS_NORMAL, ref rect, IntPtr.Zero) != 0)
                        {
                            return FallbackTrackColor;
                        }
                    }
                    finally { graphics.ReleaseHdc(hdc); }

                    // The centre of the 16x16 tile is sampled, and only a fully opaque pixel is
                    // trusted, so a partly transparent track gives the fallback.
                    Color color = bitmap.GetPixel(8, 8);
                    return color.A == 255 ? color : FallbackTrackColor;
                }
            }
            catch (Exception)
            {
                return FallbackTrackColor;
            }
            finally
            {
                // This runs on every exit path, including the early returns and the catch.
                if (hTheme != IntPtr.Zero) { CloseThemeData(hTheme); }
            }
        }

        private static void SetTheme(Control control, bool tintBackColor)
        {
            try
            {
                // A failure here only leaves the default scrollbar look, so it is ignored and the
                // optional tint still runs.
                SetWindowTheme(control.Handle, "DarkMode_Explorer", null);
            }
            catch (Exception) { }

            if (tintBackColor)
            {
                // The tint uses the track colour read from this control with an offset of 40.
                control.BackColor = Colors.GetOffsetColor(GetTrackColor(control), BACK_COLOR_OFFSET);
            }
        }

        /// <summary>Track fallback used when the visual-style theme is unavailable (e.g., Classic theme).</summary>
        private static readonly Color FallbackTrackColor = Color.FromArgb(23, 23, 23);
    }
}
