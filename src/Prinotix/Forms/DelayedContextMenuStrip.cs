using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// A context menu that closes by itself CloseDelay milliseconds after the mouse left it, also
    /// when AutoClose is off so that several items can be ticked in one visit.
    /// </summary>
    public class DelayedContextMenuStrip : ContextMenuStripEx
    {
        private readonly Timer _closeTimer = new Timer();

        public DelayedContextMenuStrip()
        {
            _closeTimer.Tick += CloseTimer_Tick;
        }

        [DefaultValue(300)]
        public int CloseDelay { get; set; } = 300;

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _closeTimer.Interval = Math.Max(1, CloseDelay);
            _closeTimer.Start();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            _closeTimer.Stop();
        }

        protected override void OnClosed(ToolStripDropDownClosedEventArgs e)
        {
            _closeTimer.Stop();
            base.OnClosed(e);
        }

        private void CloseTimer_Tick(object sender, EventArgs e)
        {
            _closeTimer.Stop();
            // The mouse may be over one of the menu's own drop-downs.
            if (Bounds.Contains(Cursor.Position) || IsOverDropDown(this))
                return;
            Close();
        }

        private static bool IsOverDropDown(ToolStrip strip)
        {
            foreach (ToolStripItem item in strip.Items)
            {
                if (item is ToolStripDropDownItem dropDownItem && dropDownItem.DropDown.Visible
                    && (dropDownItem.DropDown.Bounds.Contains(Cursor.Position) || IsOverDropDown(dropDownItem.DropDown)))
                    return true;
            }
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _closeTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
