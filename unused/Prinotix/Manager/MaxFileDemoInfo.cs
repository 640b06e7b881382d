using Prinotix.AssetData;
using Prinotix.Classes.Extensions;
using Prinotix.Manager.Assets;
using Prinotix.Manager.ShellControls;
using System.IO;

namespace Prinotix.Manager
{
    using Asset = Prinotix.Manager.Assets.DemoAssets.Asset;

    public class MaxFileDemoInfo : MaxFileInfo
    {
        public MaxFileDemoInfo(string filePath)
        {
            FileData = new MaxFileData();
            // Only a path passing the .max check is kept as FileName; any other path turns
            // metadata support off.
            if (filePath.EndsIgnoreCase(".max"))
            {
                FileName = filePath;
            }
            else
            {
                IsMetadataSupport = false;
            }
        }

        public string UserComment { get; internal set; }

        internal void UpdateAssets(int numAssets)
        {
            // Replaces any earlier list with numAssets blank entries, so only the count carries
            // meaning; 3 gives three empty items.
            _assetFiles = new System.Collections.Generic.List<AssetItem>(numAssets);
            for (int i = 0; i < numAssets; i++)
            {
                _assetFiles.Add(new AssetItem("", "", 0));
            }
        }
    }

    public sealed class MaxFileItemDemo : MaxFileListItem
    {
        MaxFileDemoInfo fileInfo = null;
        internal Asset assetData;

        /// <summary>
        /// Counts as a demo whenever nothing exists at its Name path.
        /// </summary>
        public override bool isDemo => !File.Exists(this.Name);

        public MaxFileItemDemo(string text) : base(text)
        {
            ItemStatus = Status.Released;
        }

        public void SetFileData(Asset assetData)
        {
            this.assetData = assetData;
            this.fileInfo = new MaxFileDemoInfo(Name);
            this.fileInfo.FileData.Faces = assetData.Faces;
            // The asset's bitmap count sets how many placeholder asset entries are made.
            this.fileInfo.UpdateAssets(assetData.Bitmaps);
            this.fileInfo.FileData.Lights = assetData.Lights;
            this.fileInfo.FileData.Objects = assetData.Objects;
            this.fileInfo.FileData.Vertices = assetData.Vertices;
            this.fileInfo.FileData.Version = assetData.MaxVersion;
            this.fileInfo.FileData.Renderer = assetData.Renderer;
        }

        public override MaxFileInfo FileInfo => fileInfo;
    }
}
