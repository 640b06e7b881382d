using System;
using System.IO;
using System.Windows.Forms;

namespace Prinotix.IO
{
    /// <summary>
    /// The shell's "Preferred DropEffect" of a clipboard or drag object: whether files were cut (moved) or copied.
    /// It is a stream of one 32-bit value, the drop effect.
    /// </summary>
    public static class DragDropData
    {
        public const string PreferredDropEffect = "Preferred DropEffect";

        /// <summary>Reads the preferred effect of the data, if it carries one.</summary>
        public static bool GetPreferredEffect(this IDataObject data, ref DragDropEffects effect)
        {
            if (data == null || !data.GetDataPresent(PreferredDropEffect))
            {
                return false;
            }
            if (!(data.GetData(PreferredDropEffect) is Stream stream))
            {
                return false;
            }
            var bytes = new byte[4];
            stream.Position = 0;
            if (stream.Read(bytes, 0, 4) != 4)
            {
                return false;
            }
            effect = (DragDropEffects)BitConverter.ToInt32(bytes, 0);
            return true;
        }

        /// <summary>The stream that marks files put on the clipboard as copied, or as cut.</summary>
        public static MemoryStream GetDropEffectStream(bool isCopy)
        {
            var effect = isCopy ? DragDropEffects.Copy : DragDropEffects.Move;
            return new MemoryStream(BitConverter.GetBytes((int)effect));
        }
    }
}
