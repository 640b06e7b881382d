/*
 * Reverses TranslatePathsToLocal by overriding only GetPath to turn local paths into share paths,
 * and reuses the base class for the rest of the flow.
 */
namespace Prinotix.Manager.Commands
{
    using System;

    using Prinotix.IO;
    using Prinotix.Manager.ShellControls;

    class TranslatePathsToNetwork : TranslatePathsToLocal
    {
        public TranslatePathsToNetwork(Prinotix.Product.Plugin plugin, ListViewBase listView)
            : base(plugin, listView)
        {  }

        /// <summary>
        /// Skips paths that are already network paths, and reports false when PathToShare leaves
        /// the path unchanged, compared ignoring case.
        /// </summary>
        protected override bool GetPath(string currentPath, ref string outPath)
        {
            if (!AssetPath.IsLegalPath(currentPath) || Shares.IsNetworkPath(currentPath))
                return false;

            outPath = Shares.Instance.PathToShare(currentPath);
            if (outPath.Equals(currentPath, StringComparison.OrdinalIgnoreCase))
                return false;

            return true;
        }

    }
}
