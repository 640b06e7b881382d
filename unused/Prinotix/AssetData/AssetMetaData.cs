/*
 * Describes one asset by id, type and two paths: the name as recorded and where it was resolved.
 * FileStatus is either an explicitly set override or, when none is set, worked out from disk on
 * every read. AssetMetaData3 differs only in two ways: it keeps FileName as the resolved path when
 * a blank one is passed, and it clones as its own type.
 */
using Prinotix.Extensions;
using Prinotix.IO;
using Prinotix.Manager.Assets;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Prinotix.AssetData
{
    public class AssetMetaData
    {
        public string FileName { get; private set; }
        public string ResolvedFileName { get; protected set; }
        public Guid Guid { get; protected set; }
        public string Type { get; protected set; }
        public bool IsRenderOutput { get; set; }

        public AssetMetaData(Guid guid, string type, string fileName, bool isRenderOutput = false)
        {
            Guid = guid;
            Type = type;
            FileName = fileName;
            ResolvedFileName = fileName;
            IsRenderOutput = isRenderOutput;
        }

        public AssetMetaData(Guid guid, string type, string fileName, string resolvedFileName, bool isRenderOutput = false)
        {
            Guid = guid;
            Type = type;
            FileName = fileName;
            ResolvedFileName = resolvedFileName;
            IsRenderOutput = isRenderOutput;
        }

        public void UpdateFileName(string path)
        {
            ResolvedFileName = path;
            FileName = path;
            // Clearing the override makes FileStatus probe the disk again for the new path.
            _fileStatus = null;
        }

        public virtual AssetMetaData Clone()
        {
            // The clone copies names, id, type and render flag but not a status override, so it
            // probes the disk on its first FileStatus read.
            return new AssetMetaData(Guid, Type, FileName, IsRenderOutput)
            {
                ResolvedFileName = ResolvedFileName
            };
        }


        private Status? _fileStatus;

        public Status FileStatus
        {
            get
            {
                if (_fileStatus != null) return _fileStatus.GetValueOrDefault();
                // FileName is checked first, so the result is Ok whenever it exists, even if
                // ResolvedFileName differs. Found means only the resolved path exists.
                if (FileEx.Exists(FileName)) return Status.Ok;
                if (FileEx.Exists(ResolvedFileName)) return Status.Found;
                return Status.Missing;
            }
            protected internal set
            {
                _fileStatus = value;
            }
        }

        public override string ToString()
        {
            return FileName + " Resolved:" + ResolvedFileName;
        }
    }

    public class AssetMetaData3 : AssetMetaData
    {

        public AssetMetaData3(Guid guid, string type, string fileName, bool isRenderOutput = false) : base(guid, type, fileName, isRenderOutput) { }


        /// <summary>
        /// Chains to the base constructor, which sets ResolvedFileName to fileName, then replaces
        /// it only with a non-blank value.
        /// </summary>
        public AssetMetaData3(Guid guid, string type, string fileName,string resolvedFileName, bool isRenderOutput = false) : this(guid, type, fileName, isRenderOutput)
        {
            if (!string.IsNullOrWhiteSpace(resolvedFileName)) ResolvedFileName = resolvedFileName;
        }

        public override AssetMetaData Clone()
        {

            return new AssetMetaData3(Guid, Type, FileName, ResolvedFileName, IsRenderOutput);
        }
    }
}
