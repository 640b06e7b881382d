/*
 * Event argument classes that carry a request (a file, a list item, a size, paths or an animation
 * handle) from the code raising an event to its handlers. Some expose public setters
 * (CanImportBitmap, Result, MaterialItem, MaxBitmap) that a handler can fill in as its answer.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace Prinotix.MaxOps
{
    public class CanImportBitmapEventArgs : EventArgs
    {
        public CanImportBitmapEventArgs(string file, bool defaultOnly = false)
        {
            File = file;
            DefaultOnly = defaultOnly;
            // Starts false, so the answer is no unless some handler sets it to true.
            CanImportBitmap = false;
        }

        public string File { get; private set; }
        public bool DefaultOnly { get; private set; }

        public bool CanImportBitmap { get; set; }
    }

    public class RenderEventArgs : EventArgs
    {
        public RenderEventArgs(ListViewItem item, int outputSize)
        {
            Item = item;
            OutputSize = outputSize;
        }

        public ListViewItem Item { get; private set; }
        public int OutputSize { get; private set; }
    }

    public class CacheBitmapEventArgs : EventArgs
    {
        public CacheBitmapEventArgs(ListViewItem item, string sourcePath, string savePath)
        {
            Item = item;
            SourcePath = sourcePath;
            SavePath = savePath;
        }

        public ListViewItem Item { get; private set; }
        public string SourcePath { get; private set; }
        public string SavePath { get; private set; }
    }

    public class MaterialEventArgs : EventArgs
    {
        public MaterialEventArgs(ListViewItem item, long animHandle)
        {
            MaterialItem = item;
            AnimHandle = animHandle;

            // Result starts false until a handler reports otherwise.
            Result = false;
        }

        /// <summary>
        /// Used for events with no list item: MaterialItem starts null, and its public setter lets
        /// a handler supply one later.
        /// </summary>
        public MaterialEventArgs(long animHandle) : this(null, animHandle)
        {
        }

        public ListViewItem MaterialItem { get; set; }
        public long AnimHandle { get; private set; }
        public bool Result { get; set; }
    }

    public class GetMaxBitmapEventArgs : EventArgs
    {
        /// <summary>
        /// The ref argument is only read here; assigning MaxBitmap later does not change the
        /// caller's variable.
        /// </summary>
        public GetMaxBitmapEventArgs(string file, ref Bitmap maxBitmap)
        {
            File = file;
            MaxBitmap = maxBitmap;
        }

        public string File { get; private set; }
        public Bitmap MaxBitmap { get; set; }
    }
}
