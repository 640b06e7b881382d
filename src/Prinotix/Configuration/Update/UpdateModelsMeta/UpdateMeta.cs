/*
 * Writes the comment from a .dsk metadata file into the asset it describes and into the database.
 * Save deletes the metadata file when both tags and comment are blank. Otherwise it passes the
 * comment to ModelComment and to the file's database record, then marks the metadata file hidden.
 * ModelComment edits .max files through their summary information stream and .gfx files by
 * splicing bytes at a fixed offset, restoring the asset's last write time.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

using Prinotix.Classes.Extensions;
using Prinotix.Configuration.Update.UpdateModelsMeta;

using Prinotix.IO;
using Prinotix.Update.IO;
using MetaData = Prinotix.Update.IO.MetaData;
using ModelMeta = Prinotix.Update.IO.ModelMeta;

using VelroRen.Core.Services;

#nullable enable

namespace Prinotix.Configuration.Update.UpdateModelsMeta;

public class UpdateMeta(string file, DbService dbService) : ModelMeta(file)
{
    private readonly DbService _dbService = dbService;

    /// <summary>
    /// Drops the last extension, e.g. chair.max.dsk gives chair.max.
    /// </summary>
    public string ParentFile => System.IO.Path.ChangeExtension(FileName, null);

    /// <summary>
    /// Returns false and removes the metadata file when Tags and Comment are both blank. Resetting
    /// to Normal before Hidden leaves Hidden as the only attribute.
    /// </summary>
    public override bool Save()
    {
        if (string.IsNullOrWhiteSpace(Tags) && string.IsNullOrWhiteSpace(Comment))
        {
            if (AssetFile.Exists(FileName))
            {
                AssetFile.Delete(FileName);
            }

            return false;
        }

        UpdateValue(MetaData.Meta.Comment, Comment);

        if (System.IO.File.Exists(FileName))
        {
            System.IO.File.SetAttributes(FileName, System.IO.FileAttributes.Normal);
        }

        System.IO.File.SetAttributes(FileName, System.IO.FileAttributes.Hidden);
        return true;
    }

    /// <summary>
    /// Only the Comment key has an effect: the comment goes into the asset file, then is stored as
    /// UserComment in filedata against the id AddFile returns; a null id skips the database write.
    /// </summary>
    private void UpdateValue(MetaData.Meta xPath, string newValue)
    {
        if (xPath == MetaData.Meta.Comment)
        {
            ModelComment.Update(ParentFile, newValue);

            long? id = _dbService.AddFile(ParentFile, null);
            if (id != null)
            {
                _dbService.AddItemData(id.Value, VelroRen.Core.Types.Tables.filedata, VelroRen.Core.Types.Column.UserComment, newValue);
            }
        }
    }

    public static class ModelComment
    {
        /// <summary>
        /// Does nothing for a blank comment or an extension other than .max or .gfx, compared
        /// ignoring case. The last write time read beforehand is put back only when the save
        /// reports true.
        /// </summary>
        public static void Update(string filePath, string comment)
        {
            if (string.IsNullOrWhiteSpace(comment))
            {
                return;
            }

            if (!(filePath.EndsIgnoreCase(".max") || filePath.EndsIgnoreCase(".gfx")))
            {
                return;
            }

            System.IO.FileInfo fileInfo = new(filePath);
            var lastWriteTime = fileInfo.LastWriteTime;
            bool saved = false;

            if (filePath.EndsIgnoreCase(".max"))
            {
                saved = MaxFileSave(filePath, comment);
            }
            else if (filePath.EndsIgnoreCase(".gfx"))
            {
                saved = GrowFxSave(filePath, comment);
            }

            if (saved)
            {
                System.IO.File.SetLastWriteTime(filePath, lastWriteTime);
            }
        }

        /// <summary>
        /// Returns false when the file can't be opened, has no summary stream, or the merged
        /// comment is unchanged; an empty or non-property-set stream returns true without writing.
        /// </summary>
        private static bool MaxFileSave(string filePath, string comment)
        {
            using var compoundFile = GetCompoundFile(filePath, OpenMcdf.CFSUpdateMode.Update);
            if (compoundFile == null)
            {
                return false;
            }

            var stream = GetSummaryInformationStream(compoundFile.RootStorage);
            if (stream == null)
            {
                return false;
            }

            byte[] streamData = stream.GetData();
            if (streamData == null || streamData.Length == 0 || !NPOI.HPSF.PropertySet.IsPropertySetStream(streamData, 0, streamData.Length))
            {
                return true;
            }

            NPOI.HPSF.SummaryInformation summaryInformation = new(new NPOI.HPSF.PropertySet(streamData));
            string newComment = Append(summaryInformation.Comments, comment);
            if (newComment == summaryInformation.Comments)
            {
                return false;
            }

            summaryInformation.Comments = newComment;
            // The rebuilt property set is serialized and replaces the stream's bytes; Commit
            // writes the change back to the file opened in update mode.
            var streamIndex = summaryInformation.ToInputStream();
            stream.SetData(ReadAllBytes(streamIndex));
            compoundFile.Commit();
            return true;
        }

        /// <summary>
        /// Reads a count byte at offset 43214, needs the next byte to be zero and the last two of
        /// 180 bytes read from 43214 + counter to match fixed values, else returns false. The file
        /// becomes the first 43214 bytes, a new comment block, then everything from 43214 + counter
        /// on.
        /// </summary>
        private static bool GrowFxSave(string filePath, string comment)
        {
            using (var stream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite))
            {
                var binReader = new System.IO.BinaryReader(stream);

                binReader.BaseStream.Seek(43214, System.IO.SeekOrigin.Begin);
                int counter = binReader.BaseStream.ReadByte();

                bool maxCommentsExists = 0 == binReader.BaseStream.ReadByte();

                binReader.BaseStream.Seek(counter - 2, System.IO.SeekOrigin.Current);

                byte[] tail = binReader.ReadBytes(180);

                if (!maxCommentsExists || tail[tail.Length - 2] != 0xEE || tail[tail.Length - 1] != 0x70)
                {
                    return false;
                }

                binReader.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
                var gfxHerad = binReader.ReadBytes(43214).ToList();

                // The block is the comment in UTF-16 capped at 252 bytes, prefixed by its length
                // plus 2 and a zero byte; e.g. "Hi" is 4 bytes, giving 6, 0, then those 4 bytes.
                var fileComments = System.Text.Encoding.Unicode.GetBytes(comment).ToList();
                if (fileComments.Count > 252)
                {
                    fileComments.RemoveRange(252, fileComments.Count - 252);
                }

                fileComments.Insert(0, (byte)(fileComments.Count + 2));
                fileComments.Insert(1, 0x00);

                gfxHerad.AddRange(fileComments);

                binReader.BaseStream.Seek(43214 + counter, System.IO.SeekOrigin.Begin);
                long length = binReader.BaseStream.Length - binReader.BaseStream.Position;

                byte[] fileTail = binReader.ReadBytes((int)length);
                gfxHerad.AddRange(fileTail);

                binReader.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);

                stream.Write([.. gfxHerad], 0, gfxHerad.Count);
                stream.SetLength(gfxHerad.Count);
                gfxHerad.Clear();
            }

            return true;
        }

        /// <summary>
        /// Merges without repeating text: a blank side yields the other, and if either contains the
        /// other the containing one is kept. Otherwise the trimmed current comment, a newline and
        /// the new one are joined; e.g. "Oak" and "Chair" give "Oak", newline, "Chair".
        /// </summary>
        private static string Append(string commentCurrent, string newComment)
        {
            if (string.IsNullOrWhiteSpace(newComment))
            {
                return commentCurrent;
            }

            if (string.IsNullOrWhiteSpace(commentCurrent))
            {
                return newComment;
            }

            if (commentCurrent.Contains(newComment, true))
            {
                return commentCurrent;
            }

            if (newComment.Contains(commentCurrent, true))
            {
                return newComment;
            }

            return commentCurrent.TrimEnd() + Environment.NewLine + newComment;
        }

        private static OpenMcdf.CFStream? GetSummaryInformationStream(OpenMcdf.CFStorage? storage)
        {
            OpenMcdf.CFStream? summaryStream = null;
            storage.VisitEntries(cfStream =>
            {
                if (cfStream.Name != "\u0005SummaryInformation")
                {
                    return;
                }

                summaryStream = (OpenMcdf.CFStream)cfStream;
            }, false);

            return summaryStream;
        }

        /// <summary>
        /// Returns null when opening throws or the file has no source stream; an OverflowException
        /// also triggers a generation 0 collection and a 50 ms pause first.
        /// </summary>
        private static OpenMcdf.CompoundFile? GetCompoundFile(string filePath, OpenMcdf.CFSUpdateMode mode = OpenMcdf.CFSUpdateMode.ReadOnly)
        {
            try
            {
                var compoundFile = new OpenMcdf.CompoundFile(filePath, mode, OpenMcdf.CFSConfiguration.Default);

                if (compoundFile.HasSourceStream)
                {
                    return compoundFile;
                }
            }
            catch (OverflowException)
            {
                // memory has issue
                GC.Collect(0, GCCollectionMode.Optimized);
                Thread.Sleep(50);
            }
            catch (Exception) { }

            return null;
        }

        private static byte[] ReadAllBytes(Stream input)
        {
            var buffer = new byte[16 * 1024];
            using (var ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }

                return ms.ToArray();
            }
        }
    }
}
