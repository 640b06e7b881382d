using System;
using System.Collections.Generic;
using System.Linq;
using Prinotix.Forms.ShellControls;

namespace Prinotix.Manager.Assets.AssignPreviews
{
    /// <summary>
    /// フィルタリング結果のイベント引数
    /// </summary>
    public class FilterEventArgs : EventArgs
    {
        /// <summary>
        /// <see cref="FilterEventArgs"/> を生成します。
        /// </summary>
        /// <param name="files">ファイルパス</param>
        /// <param name="type">TreeTypeに応じたフィルタを行ってください</param>
        /// <exception cref="ArgumentNullException" />
        public FilterEventArgs(IEnumerable<string> files, TreeViewType type)
        {
            // ToList snapshots the sequence, so later changes to the caller's collection never
            // reach handlers; a null sequence throws ArgumentNullException here. The list itself
            // stays mutable, so handlers can filter it in place.
            Files = files.ToList();
            Type = type;
        }
        /// <summary>
        /// TreeTypeに応じたフィルタを行ってください
        /// </summary>
        public TreeViewType Type { get; }
        /// <summary>
        /// ファイルパス
        /// </summary>
        public List<string> Files { get; }
    }
}
