/*
 * Pairs an asset's recorded file name with the path it resolves to, backed by an AssetMetaData
 * instance that holds its id, type and status.
 */
using Prinotix.Manager.Assets;
using System.Runtime;

namespace Prinotix.AssetData
{
    public class AssetData
    {
        public string FoundFileName { get; set; } = string.Empty;
        public AssetData(string fileName, string resolvedFileName, string type = "")
        {
            FileName = fileName;

            // A blank or whitespace resolved name falls back to fileName.
            if (!string.IsNullOrWhiteSpace(resolvedFileName))
            {
                ResolvedFileName = resolvedFileName;
            }
            else
            {
                ResolvedFileName = fileName;
            }

            // Metadata built here always gets Guid.Empty.
            MetaData = new AssetMetaData(System.Guid.Empty, type, FileName, ResolvedFileName);
        }

        public AssetData(AssetMetaData asset)
        {
            FileName = asset.FileName;

            if (!string.IsNullOrWhiteSpace(asset.ResolvedFileName))
            {
                ResolvedFileName = asset.ResolvedFileName;
            }
            else
            {
                ResolvedFileName = asset.FileName;
            }

            // Shares the passed instance rather than copying it, so changes made through either
            // object are seen by both.
            MetaData = asset;
        }


        public AssetMetaData MetaData { get; private set; }

        public string FileName { get; protected set; }
        public string ResolvedFileName { get; protected set; }


        public void UpdateFileName(string path)
        {
            // Only ResolvedFileName changes here, while MetaData.UpdateFileName sets both of its
            // names and clears its status override.
            ResolvedFileName = path;
            MetaData.UpdateFileName(path);
        }

        public void SetStatus(Status status)
        {
            MetaData.FileStatus = status;
        }

        public override string ToString()
        {
            return FileName + " Resolved:" + ResolvedFileName;
        }
    }
}
