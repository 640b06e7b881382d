/*
 * When UseWorldUnits is on, the spinner's edit box shows its value as text from a Maxscript
 * units.formatValue query. Typed text is turned back into a number with units.decodeValue when
 * Return is released or focus leaves the box, and any failure puts the formatted current value
 * back. A notification listener, created only outside design mode, reformats the text on each
 * notification while world units are on. The _changing flag keeps UnitsFormatValue from
 * re-entering itself, and Dispose detaches and disposes the listener.
 */
using Prinotix.Forms;
using Prinotix.MaxLayers;
using Prinotix.Proxy;
using ManagedServices;
using System;
using System.Globalization;
using System.Windows.Forms;

namespace Prinotix.Manager.Controls
{
    public sealed class DotnetMaxSpinnerExtended : DotnetMaxSpinner
    {
        /// <summary>
        /// Stays null in design mode, so every use checks it first.
        /// </summary>
        private readonly MaxNotificationListener _listener;
        private bool _changing;

        public DotnetMaxSpinnerExtended()
        {
            // Returning here leaves a designer-hosted instance with no listener and no event
            // handlers attached.
            if (DesignMode || CustomControls.IsInDesignMode()) { return; }

            if (!CustomControls.IsInDesignMode())
            {
                _listener = new MaxNotificationListener(ListenerType.NotificationEvents);
                _listener.NotificationRaised += listener_NotificationRaised;
            }

            UseWorldUnitsValueChanged += DotnetMaxSpinnerExtended_UseWorldUnitsValueChanged;
            TextBoxEdit.KeyUp += TextBoxEdit_KeyUp;
            TextBoxEdit.LostFocus += TextBoxEdit_LostFocus;
        }

        #region *** Events *** 

        private void DotnetMaxSpinnerExtended_UseWorldUnitsValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Turning world units off detaches the notification handler; turning them on only
                // reformats the current value.
                if (_listener != null && !UseWorldUnits)
                {
                    _listener.NotificationRaised -= listener_NotificationRaised;
                }

                if (UseWorldUnits)
                {
                    UnitsFormatValue();
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex);
            }
        }

        #endregion

        #region *** Private Methods *** 

        private void UnitsFormatValue()
        {
            if (_changing) { return; }
            _changing = true;

            try
            {
                // FloatValue is formatted with the current UI culture, so 2.5 under a comma
                // culture is sent as "units.formatValue 2,5".
                var value = Maxscript.ExecuteStringMaxscriptQuery(string.Format(CultureInfo.CurrentUICulture, "units.formatValue {0}", FloatValue));

                // incase when units are "Vray_Frame" may be nothing is return
                if (string.IsNullOrWhiteSpace(value))
                {
                    // The retry uses the other decimal separator: a comma culture gets a format
                    // whose decimal separator stays ".", any other culture gets ",". So 2.5 is
                    // sent as "2,5" or "2.5" the second time.
                    var decimalSeperator = CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
                    var numberFormatInfo = new NumberFormatInfo();
                    if (decimalSeperator == ",")
                    {
                        numberFormatInfo.NumberGroupSeparator = ".";
                    }
                    else
                    {
                        numberFormatInfo.NumberDecimalSeparator = ",";
                    }

                    // just to expect the behaviour in opposite direction
                    value = Maxscript.ExecuteStringMaxscriptQuery(string.Format(numberFormatInfo, "units.formatValue {0}", FloatValue));
                }

                TextBoxEdit.Text = value;
                TextBoxEdit.SelectAll();
            }
            catch (Exception ex)
            {
                // Clears the guard before rethrowing, so later format calls are not blocked for
                // good.
                _changing = false;
                Logging.Instance.Error(ex);
                var exx = new NullReferenceException(string.Format("-- Runtime error: Unable to format value: {0}", FloatValue), ex);
                Logging.Instance.Error(exx);
                throw exx;
            }

            _changing = false;
        }

        private string FormatDecodeValue()
        {
            // Backslashes are escaped before quotes, so the backslashes added for quotes are not
            // doubled. For example, a"b becomes a\"b inside the Maxscript string literal.
            var text = (TextBoxEdit.Text ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
            return string.Format("units.decodeValue \"{0}\"", text);
        }

        private ValueType UnitsDecodeValue()
        {
            try
            {
                // The float comes back boxed as ValueType; callers turn it into a decimal with
                // Convert.ToDecimal.
                return Maxscript.ExecuteFloatMaxscriptQuery(FormatDecodeValue());
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex);
                var exx = new NullReferenceException(string.Format("-- Runtime error: Unable to decode value: \"{0}\"", TextBoxEdit.Text), ex);
                Logging.Instance.Error(exx);
                throw exx;
            }
        }

        #endregion

        #region *** Events *** 

        private void TextBoxEdit_LostFocus(object sender, EventArgs e)
        {
            // Does nothing while the edit box is hidden.
            if (!TextBoxEdit.Visible) { return; }

            try
            {
                // check format is valid or not
                // will raise an exceptin if invalid format
                var decodeValue = UnitsDecodeValue();

                // set decoded value
                Value = Convert.ToDecimal(decodeValue);
            }
            catch
            {
                // Formatting errors are swallowed here, so leaving the box never throws.
                try
                {
                    UnitsFormatValue();
                }
                catch { }
            }
        }

        private void TextBoxEdit_KeyUp(object sender, KeyEventArgs e)
        {
            // Acts only on the Return key with no modifiers, and only while the edit box is
            // visible.
            if (!TextBoxEdit.Visible || e.KeyData != Keys.Return) { return; }

            try
            {
                // check format is valid or not
                // will raise an exceptin if invalid format
                var decodeValue = UnitsDecodeValue();

                // set decoded value
                Value = Convert.ToDecimal(decodeValue);

                // Selecting the text after a good decode lets the next entry replace it.
                TextBoxEdit.SelectAll();
            }
            catch
            {
                try
                {
                    UnitsFormatValue();
                }
                catch { }

                // The key is marked handled only when decoding failed and the text was restored.
                e.Handled = true;
            }
        }

        private void listener_NotificationRaised(object sender, MaxNotificationEventArgs e)
        {
            // Notifications are ignored unless world units are on.
            if (!UseWorldUnits) { return; }
            try
            {
                UnitsFormatValue();
            }
            catch { }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // The listener is null for design-mode instances, so there is nothing to release.
            if (_listener != null)
            {
                _listener.NotificationRaised -= listener_NotificationRaised;
                _listener.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
