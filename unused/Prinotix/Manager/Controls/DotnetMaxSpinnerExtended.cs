/*
 * Bridges a WinForms spinner to MAXScript unit conversion. When world units are on, the value is
 * shown as text produced by units.formatValue, and text typed by the user is turned back into a
 * number with units.decodeValue. Decoding runs when the edit box loses focus or when Return is
 * released. A failed decode falls back to reformatting the current FloatValue, so the box shows a
 * valid value again. A notification listener is created only outside design mode; it reformats the
 * text while world units are on, and Dispose unhooks and disposes it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Prinotix.Forms;
using Prinotix.Proxy;
using ManagedServices;

namespace Prinotix.Manager.Controls
{
    public sealed class DotnetMaxSpinnerExtended : DotnetMaxSpinner
    {
        /// <summary>
        /// Notification code passed to MaxNotificationListener; listener_NotificationRaised reacts
        /// to the notifications it raises.
        /// </summary>
        private const int NotifyUnitsChange = 1;

        private readonly MaxNotificationListener _listener;

        public DotnetMaxSpinnerExtended()
        {
            // In design mode no listener exists, so every later use of _listener checks for null.
            if (!CustomControls.IsInDesignMode())
            {
                _listener = new MaxNotificationListener(NotifyUnitsChange);
                _listener.NotificationRaised += listener_NotificationRaised;
            }

            UseWorldUnitsValueChanged += DotnetMaxSpinnerExtended_UseWorldUnitsValueChanged;
            TextBoxEdit.KeyUp += TextBoxEdit_KeyUp;
            TextBoxEdit.LostFocus += TextBoxEdit_LostFocus;
        }

        private void DotnetMaxSpinnerExtended_UseWorldUnitsValueChanged(object sender, EventArgs e)
        {
            try
            {

                // Turning world units off detaches the notification handler, and turning them on
                // reformats the current value into unit text at once.
                if (_listener != null && !UseWorldUnits)
                    _listener.NotificationRaised -= listener_NotificationRaised;
                if (UseWorldUnits)
                    UnitsFormatValue();
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex);
            }
        }

        private void UnitsFormatValue()
        {
            try
            {
                // FloatValue is formatted with the invariant culture before MAXScript parses it,
                // so the query text always uses a decimal point.
                var formatValue = MaxscriptSDK.ExecuteStringMaxscriptQuery(string.Format(CultureInfo.InvariantCulture, "units.formatValue {0}", FloatValue));
                TextBoxEdit.Text = formatValue;
                TextBoxEdit.SelectAll();
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex);
                // The first error is logged, then wrapped together with the FloatValue that could
                // not be formatted and logged again before it is rethrown.
                var exception = new NullReferenceException(string.Format("-- Runtime error: Unable to format value: {0}", FloatValue), ex);
                Logging.Instance.Error(exception);
                throw exception;
            }
        }


        /// <summary>
        /// Wraps the box text in a quoted MAXScript string, then rewrites each pair of adjacent
        /// quotes as a backslash and two quotes, so text a""b ends up in the query as "a\""b".
        /// </summary>
        private string FormatDecodeValue()
        {
            //用于修复max脚本 "" 引发的错误触发器
            return Regex.Replace(string.Format("units.decodeValue \"{0}\"",
                                TextBoxEdit.Text), "\"\"", "\\\"\"");
        }

        private ValueType UnitsDecodeValue()
        {
            try
            {
                return MaxscriptSDK.ExecuteFloatMaxscriptQuery(FormatDecodeValue());
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex);
                var exception = new NullReferenceException(string.Format("-- Runtime error: Unable to decode value: \"{0}\"", TextBoxEdit.Text), ex);
                Logging.Instance.Error(exception);
                throw exception;
            }
        }

        private void TextBoxEdit_LostFocus(object sender, EventArgs e)
        {
            if (!TextBoxEdit.Visible)
                return;
            try
            {
                // If decoding or the decimal conversion fails, the box is rewritten from the
                // current value. Errors from that rewrite are discarded, so losing focus never
                // throws.
                Value = Convert.ToDecimal(UnitsDecodeValue());
            }
            catch
            {
                try
                {
                    UnitsFormatValue();
                }
                catch
                {
                }
            }
        }

        private void TextBoxEdit_KeyUp(object sender, KeyEventArgs e)
        {
            // Only a Return key release commits; other keys leave the text as it is being edited.
            if (!TextBoxEdit.Visible || e.KeyData != Keys.Return)
                return;
            try
            {
                var value = UnitsDecodeValue();
                // Echoes the decoded number to MAXScript output, formatted with the invariant
                // culture.
                MaxscriptSDK.ExecuteMaxscriptCommand(string.Format(CultureInfo.InvariantCulture, "print (val:{0})", value));
                Value = Convert.ToDecimal(value);
                TextBoxEdit.SelectAll();
            }
            catch
            {
                try
                {
                    UnitsFormatValue();
                }
                catch
                {
                }
                // The key is marked handled only when decoding failed and the text was reset.
                e.Handled = true;
            }
        }

        private void listener_NotificationRaised(object sender, MaxNotificationEventArgs e)
        {
            if (!UseWorldUnits) return;
            try
            {
                UnitsFormatValue();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The handler is unhooked before the listener is disposed, so a late notification cannot
        /// reach a control that is being torn down.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_listener != null)
            {
                _listener.NotificationRaised -= listener_NotificationRaised;
                _listener.Dispose();
            }
            
            base.Dispose(disposing);
        }

        ~DotnetMaxSpinnerExtended()
        {
            Dispose(false);
        }
    }
}
