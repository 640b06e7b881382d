/*
 * Provides the list item for demo assets, whose statistics and thumbnail come from a
 * DemoAssets.Asset rather than from reading a .max file. isDemo is true when the name is not a
 * .max path or the file is missing; the shell is then built from the asset thumbnail, otherwise
 * from the real file. SetFileData has to run before SetShell in demo mode, because SetShell reads
 * AssetData.
 */
using System.IO;
using Prinotix.Classes.Extensions;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using static Prinotix.Manager.Assets.DemoAssets;

namespace Prinotix.Manager.ShellControls
{
    /// <summary>
    /// Special item for in demo assets
    /// This item is for demo max file that doesn't exist.
    /// </summary>
    public sealed class MaxFileItemDemo : MaxFileListItem, IDemoItem
    {
        #region primitive

        private Assets.MaxFileDemoInfo fileInfo;

        public MaxFileItemDemo(string text) : base(text)
        {
            this.ItemStatus = Status.Ok;
        }

        #endregion

        #region MaxFileItemDemo

        public Assets.DemoAssets.Asset AssetData { get; private set; }

        public void SetFileData(Assets.DemoAssets.Asset assetData)
        {
            this.AssetData = assetData;
            // The second argument is !isDemo, which is true only when the name is an existing .max
            // file.
            fileInfo = new Assets.MaxFileDemoInfo(this.Name, !isDemo);
            this.fileInfo.FileData.Faces = assetData.Faces;
            fileInfo.UpdateAssets(assetData.Bitmaps);
            this.fileInfo.FileData.Lights = assetData.Lights;
            this.fileInfo.FileData.Objects = assetData.Objects;
            this.fileInfo.FileData.Vertices = assetData.Vertices;
            this.fileInfo.FileData.Version = assetData.MaxVersion;
            this.fileInfo.FileData.Renderer = assetData.Renderer;
        }

        public override void SetShell(string path)
        {
            _shellUpdateAttempted = false;
            if (isDemo)
            {
                // In demo mode the path argument is ignored and replaced by the asset thumbnail,
                // or by the item's existing ThumbFile when the asset has none.
                if (string.IsNullOrWhiteSpace(AssetData.Thumbnail) == false)
                {
                    // The chained assignment writes the asset thumbnail to DependentFiles,
                    // ItemData and path, so all three agree.
                    this.DependentFiles.ThumbFile = path = this.ItemData.ThumbFile = AssetData.Thumbnail;
                }
                else
                {
                    path = this.ItemData.ThumbFile;
                }
            }
            _shell = new ShellData(path);
        }

        public override void SetShell()
        {
            _shellUpdateAttempted = false;
            if (isDemo)
            {
                SetShell(ItemData.ThumbFile);
            }

            else
            {
                // When the demo is loaded from a user selected path,
                // the max file exists on disk and is used directly.
                if (AssetPath.IsPathRooted(this.Name) && FileEx.Exists(this.Name))
                {
                    SetShell(this.Name);
                }
            }
        }

        #endregion

        #region MaxFileListItem

        public override string DisplayText
        {
            get => Path.GetFileName(Name);
            set => Text = value;
        }

        /// <summary>
        /// For example, a missing "scene.max" or any "x.fbx" counts as demo, while an existing
        /// "C:\a\b.max" does not.
        /// </summary>
        public override bool isDemo => !this.Name.EndsIgnoreCase(".max") || File.Exists(this.Name) == false;

        public override MaxFileInfo FileInfo => fileInfo;

        #endregion
    }
}
