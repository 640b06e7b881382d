using System.Collections.Generic;

namespace VelroRen.Core.Services
{
    // The form of MoveShortCuts that the browser's category drag and drop calls.
    public abstract partial class DbService
    {
        /// <summary>
        /// Moves links to another directory. Links an AI category holds are made anew in the target and kept,
        /// excluded, in the AI category, so the classifier does not link them again.
        /// </summary>
        public void MoveShortCuts(long newParentId, long oldParentId, List<string> shortcutPaths, bool fromAiCategory)
        {
            if (!fromAiCategory)
            {
                MoveShortCuts(newParentId, oldParentId, shortcutPaths);
                return;
            }
            CopyShortCuts(oldParentId, newParentId, shortcutPaths);
            RemoveShortCuts(shortcutPaths, oldParentId, true);
        }
    }
}
