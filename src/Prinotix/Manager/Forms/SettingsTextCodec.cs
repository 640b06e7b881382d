using System;
using System.Text;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// Keeps typed text (find/replace history, regular expressions) intact in the user settings:
    /// stored as Base64 of its UTF-8 behind a marker; a value without the marker is read as it is.
    /// </summary>
    public static class SettingsTextCodec
    {
        private const string Marker = "b64:";

        public static string Encode(string text)
        {
            return Marker + Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        public static string Decode(string value)
        {
            if (value == null || !value.StartsWith(Marker, StringComparison.Ordinal)) return value;
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(value.Substring(Marker.Length)));
            }
            catch (FormatException)
            {
                return value;
            }
        }
    }
}
