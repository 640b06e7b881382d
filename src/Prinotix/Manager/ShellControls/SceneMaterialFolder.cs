/*
 * Provides tree nodes for scene material sources. The top-level SceneMaterialFolder fills itself
 * once with child library nodes. Each node refuses rename, move and delete and wraps no shell
 * object. GetSceneMaterialNode finds one of those children by exact type under the tree's first
 * root.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using VelroRen.Core.Types;
using Prinotix.Extensions;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.IO;
using Prinotix.MaxLayers;
using Plugin = Prinotix.Product.Plugin;
using static Prinotix.Manager.Configuration;
using Prinotix.Manager.Localization;
using Microsoft.WindowsAPICodePack.Shell;
using Maxscript = Prinotix.MaxLayers.Maxscript;
// ReSharper disable PossibleUnintendedReferenceComparison
// ReSharper disable once CheckNamespace

namespace Prinotix.Manager.ShellControls
{
    // ReSharper disable once UnusedMember.Global
    // ReSharper disable once PossibleNullReferenceException
    public class SceneMaterialFolder : FolderBase
    {
        /// <summary>
        /// [DEV-14352] Slate Material Editor(SME) views support is removed in Max 2017, disable it till SME get fixed.
        /// </summary>
        private const bool ENABLE_SME = false;

        protected SceneMaterialFolder()
        { }

        public SceneMaterialFolder(string text) : base(text)
        { }

        /// <summary>
        /// No shell object backs these nodes, and SetShell ignores any it is given.
        /// </summary>
        public override ShellObject NodeShell => null;
        public override string DisplayName => systemPath;
        public override string DefaultImageKey => "MaterialLibrary";
        public override bool CanRename => false;
        public override bool CanMove => false;
        public override bool CanDelete => false;

        /// <summary>
        /// Returns null for a null tree or when the first root is not a SceneMaterialFolder; a
        /// non-null tree needs at least one root node for Nodes[0]. It matches the exact runtime
        /// type among that root's direct children, so a subclass of T is not found.
        /// </summary>
        public static T GetSceneMaterialNode<T>(TreeView tree) where T : SceneMaterialFolder
        {
            if (!(tree?.Nodes[0] is SceneMaterialFolder))
                return null;

            return (from TreeNode node in tree.Nodes[0].Nodes
                    where node.GetType() == typeof(T) && node is SceneMaterialFolder
                    select (T)node).FirstOrDefault();
        }

        public override void SetShell(ShellObject folder)
        {
            //This node doesn't wrap a managed ShellPath, so nothing to do here.
        }

		/// <summary>
		/// Populates only once and only on a top-level node. A node that already has children or
		/// sits below the root returns at once, so the child libraries never fill themselves.
		/// </summary>
		public override void UpdateNodes(bool refresh, bool invalidate = true)
		{
			if (Nodes.Count > 0 || Level > 0) return;

            var sceneMaterialFolders = new List<SceneMaterialFolder>()
            {
                new SceneMaterialLibrary("Scene Materials"),
                new SlateMatEditor("Slate Material Editor"),
                new MaterialEditorLibrary("Material Editor"),
                new SelectedMaterialsLibrary("Selected materials"),
            };

            // [DEV-14352] Slate Material Editor(SME) view support is removed in Max 2017, disable it till SME get fixed.
            sceneMaterialFolders.RemoveAll(node => node is SlateMatEditor);

            // A Slate editor node gets one SlateView child per named view, with the view count and
            // each name read through MAXScript using 1-based indices. Views whose name query
            // returns empty are skipped. Other nodes just take their default image for both normal
            // and selected states.
            foreach (SceneMaterialFolder node in sceneMaterialFolders)
            {
                if (node is SlateMatEditor)
                {
                    var numberViewsInMatEditor = Maxscript.ExecuteIntMaxscriptQuery("sme.GetNumViews() ");

                    for (int viewIndex = 0; viewIndex < numberViewsInMatEditor; viewIndex++)
                    {
                        var viewName = Maxscript.ExecuteStringMaxscriptQuery(string.Format("try((sme.GetView {0}).name)catch(\"\")", viewIndex + 1));
                        if (string.IsNullOrEmpty(viewName))
                            continue;

                        var slateView = new SlateView(viewName);
                        slateView.ImageKey = slateView.SelectedImageKey = slateView.DefaultImageKey;
                        node.Nodes.Add(slateView);
                    }
                }
                else
                {
                    node.ImageKey = node.SelectedImageKey = node.DefaultImageKey;
                }
            }

            // Children are added in list order, so the tree shows them in the order built above.
            Nodes.AddRange(sceneMaterialFolders.ToArray());
        }

        /// <summary>
        /// Always false, matching CanRename and CanDelete.
        /// </summary>
        public override bool Rename(string newName, bool silent = false)
        {
            return false;
        }

        public override bool Delete()
        {
            return false;
        }

        /// <summary>
        /// Always true, so no shell object is filtered out.
        /// </summary>
        protected override bool FilterNode(ShellObject shell)
        {
            return true;
        }
    }

    /// <summary>
    /// [DEV-14352] Slate Material Editor(SME) view support is removed in Max 2017, disable it till SME get fixed.
    /// </summary>
    public sealed class SlateMatEditor : SceneMaterialFolder
    {
        public SlateMatEditor(string text) : base(text)
        { }
    }

    /// <summary>
    /// Child node for one Slate editor view, named after that view.
    /// </summary>
    public sealed class SlateView : SceneMaterialFolder, IMaterialLibrary
    {
        public SlateView(string text) : base(text)
        { }

        public long AnimHandle { get; set; }
    }

    public sealed class SceneMaterialLibrary : SceneMaterialFolder, IMaterialLibrary
    {
        public SceneMaterialLibrary(string text) : base(text)
        { }

        public long AnimHandle { get; set; }
    }

    public sealed class MaterialEditorLibrary : SceneMaterialFolder, IMaterialLibrary
    {
        public MaterialEditorLibrary(string text) : base(text)
        { }

        public long AnimHandle { get; set; }
    }


    public sealed class SelectedMaterialsLibrary : SceneMaterialFolder, IMaterialLibrary
    {
        public SelectedMaterialsLibrary(string text) : base(text)
        { }

        public long AnimHandle { get; set; }
    }

}
