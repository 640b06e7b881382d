/*
 * Wraps the flat track bar so it can sit on a tool strip. Every value change is forwarded as
 * ValueChanged and raises a pending flag. The next mouse or key release turns that flag into a
 * single ValueCommitted, so listeners can react live or only once the user lets go.
 * SetValueSilently moves the thumb without raising either event.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>
    /// A track bar on a tool strip. ValueChanged follows every change; ValueCommitted comes once the
    /// user lets go of the mouse or key that changed it.
    /// </summary>
    public class ToolStripTrackBar : ToolStripControlHost
    {
        /// <summary>
        /// Set only while SetValueSilently runs; the ValueChanged handler checks it and forwards
        /// nothing.
        /// </summary>
        private bool _silent;
        /// <summary>
        /// Raised by any change not made through SetValueSilently, including the Value setter, and
        /// cleared by Commit.
        /// </summary>
        private bool _changedByUser;

        public event EventHandler ValueChanged;

        public event EventHandler ValueCommitted;

        public ToolStripTrackBar() : base(new TrackBar { AutoSize = false, TickStyle = TickStyle.None })
        {
            TrackBar.ValueChanged += (s, e) =>
            {
                if (_silent)
                    return;
                _changedByUser = true;
                ValueChanged?.Invoke(this, e);
            };
            // Mouse and key releases both commit. A release that follows no change raises nothing.
            TrackBar.MouseUp += (s, e) => Commit();
            TrackBar.KeyUp += (s, e) => Commit();
        }

        [Browsable(false)]
        public TrackBar TrackBar => (TrackBar)Control;

        public int Value
        {
            get => TrackBar.Value;
            // Clamps to Minimum..Maximum through SetValue. Unlike SetValueSilently, it raises
            // ValueChanged when the value moves.
            set => TrackBar.SetValue(value);
        }

        public int Minimum
        {
            get => TrackBar.Minimum;
            set => TrackBar.Minimum = value;
        }

        public int Maximum
        {
            get => TrackBar.Maximum;
            set => TrackBar.Maximum = value;
        }

        public int SmallChange
        {
            get => TrackBar.SmallChange;
            set => TrackBar.SmallChange = value;
        }

        public int LargeChange
        {
            get => TrackBar.LargeChange;
            set => TrackBar.LargeChange = value;
        }

        public int TickFrequency
        {
            get => TrackBar.TickFrequency;
            set => TrackBar.TickFrequency = value;
        }

        public TickStyle TickStyle
        {
            get => TrackBar.TickStyle;
            set => TrackBar.TickStyle = value;
        }

        /// <summary>
        /// Sets the value without raising ValueChanged or ValueCommitted.
        /// </summary>
        public void SetValueSilently(int value)
        {
            // The hosted bar raises ValueChanged synchronously inside SetValue, so the flag is
            // still set when the handler checks it.
            _silent = true;
            try
            {
                TrackBar.SetValue(value);
            }
            finally
            {
                // Reset in finally so that a failing SetValue cannot leave every later change
                // muted. The pending commit flag is left as it was.
                _silent = false;
            }
        }

        private void Commit()
        {
            // Pressing and releasing Shift, or clicking the thumb where it already is, ends here
            // without a commit.
            if (!_changedByUser)
                return;
            _changedByUser = false;
            ValueCommitted?.Invoke(this, EventArgs.Empty);
        }
    }
}
