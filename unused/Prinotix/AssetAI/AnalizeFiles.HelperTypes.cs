/*
 * Helper types for file analysis. A collector takes items from the priority queue first and then,
 * unless limited to priority items, from the regular queue, up to a size scaled by the processor
 * count. A processor runs each batch through the owner's ProcessBatch and updates shared counters.
 * AnalyzeIndices sends selected images to one native call and writes the results back by index.
 * The remaining types hold a preview load, a connection, a Win32 memory layout and a
 * plugin-version matcher.
 */
using System.Data.SQLite;
using System.Drawing;
using System.Text.Json;
using Prinotix.Categories.Parser;
using Prinotix.Configuration;
using Prinotix.Extensions;
using Prinotix.FreeImage;
using Prinotix.Logging.Proxy;
using Prinotix.Manager;
using Prinotix.Shared;
using static Prinotix.Shared.AssetAI;
using Prinotix.StatusInformation;
using Prinotix.Thumbnail;
using NPOI.HSSF.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Thread = System.Threading.Thread;

namespace Prinotix.AssetAI;

public partial class AnalizeFiles
{
    //メモリ状況の構造体
    private struct MEMORYSTATUSEX
    {
        /// <summary>
        /// The fields follow the Win32 MEMORYSTATUSEX order and widths, so they must not be
        /// reordered, and the API expects dwLength to hold the structure's size before the call.
        /// </summary>
        public uint dwLength;
        public uint dwMemoryLoad;
        public ulong ullTotalPhys;
        public ulong ullAvailPhys;
        public ulong ullTotalPageFile;
        public ulong ullAvailPageFile;
        public ulong ullTotalVirtual;
        public ulong ullAvailVirtual;
        public ulong ullAvailExtendedVirtual;
    }

    /// <summary>
    /// Auto layout lets the runtime reorder fields, so this struct cannot be passed to native code.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct ConnectionHolder
    {
        public SQLiteConnection connection;
    }

    private sealed class PreviewImageLoader
    {
        public AnalizeFiles.AnalyzeData file;
        public Image image;
        public be parent;

        internal void LoadImage()
        {
            // Fills image with the render of the file's Preview at the size held by parent.
            this.image = this.parent.ol._render3D.GetImage(this.file.Preview, this.parent.imgSize);
        }
    }

    private sealed partial class be
    {
        internal void AnalyzeIndices(List<int> indices, AssetCategory type, AnalyzeMode mode)
        {
            // An empty list returns before any arrays are allocated or native code is called.
            if (indices.Count == 0)
                return;
            Bitmap[] bitmaps = new Bitmap[indices.Count];
            bool[] maskFlags = new bool[indices.Count];
            for (int index = 0; index < indices.Count; ++index)
            {
                bitmaps[index] = this.imageList[indices[index]];
                maskFlags[index] = this.maskList[indices[index]];
            }
            (ColorInfo[][] first, Native.Top5Result[] second) = Native.AnalyzeBitmapsExt(bitmaps, maskFlags, type, mode);
            ColorInfo[][] array = first;
            Native.Top5Result[] top5ResultArray = second;
            // Results go back by the same mapping as the gather above: for indices [3, 7], the
            // second result lands in colorInfo[7] and top5Results[7].
            for (int index = 0; index < indices.Count; ++index)
            {
                this.colorInfo[indices[index]] = array[index];
                this.top5Results[indices[index]] = top5ResultArray[index];
            }
        }
    }

    private sealed class BatchCollector
    {
        public AnalizeFiles owner;
        public Dictionary<string, Parser.CategoryIndexEntry> simpleIndex;
        public Dictionary<string, List<string>> compoundKeywords;
        public int batchLimit;
        public bool priorityOnly;

        internal List<AnalizeFiles.AnalyzeData> CollectBatch()
        {
            // This is the upper bound on the batch size: a batchLimit of 4 with a ProcessorCount
            // of 8 allows 32 items.
            int num = this.batchLimit * AnalizeFiles.ProcessorCount;
            List<AnalizeFiles.AnalyzeData> source = new List<AnalizeFiles.AnalyzeData>();
            AnalizeFiles.AnalyzeData result1;
            while (source.Count() < num && this.owner.priorityQueue.TryDequeue(out result1))
                source.Add(result1);
            // Regular items only fill the space the priority queue left, and with priorityOnly set
            // they stay queued.
            if (!this.priorityOnly)
            {
                AnalizeFiles.AnalyzeData result2;
                while (source.Count() < num && this.owner.regularQueue.TryDequeue(out result2))
                    source.Add(result2);
            }
            return source;
        }
    }

    private sealed class BatchProcessor
    {
        public int localErrorCount;
        public int batchSetProcessedCount;
        public int batchErrorCount;
        public BatchCollector collector;

        internal void ProcessBatchSet(List<AnalizeFiles.AnalyzeData> batch)
        {
            int count = batch.Count;
            int val = 0;
            try
            {
                // An exception here counts the whole batch as errors instead of propagating.
                this.collector.owner.ProcessBatch(batch, ref this.localErrorCount, this.collector.simpleIndex, this.collector.compoundKeywords);
            }
            catch (Exception)
            {
                Interlocked.Add(ref val, batch.Count);
            }
            // When a stop was requested, the method returns before any counter or batchErrorCount
            // is updated.
            if (this.collector.owner.stopRequested)
                return;
            // Pauses 50 ms after each batch only when more than one processor is used.
            if (AnalizeFiles.ProcessorCount > 1)
                Thread.Sleep(50);
            // Adds the errors ProcessBatch reported through localErrorCount, which is not reset
            // here and so carries over to later calls.
            if (this.localErrorCount > 0)
                Interlocked.Add(ref val, this.localErrorCount);
            this.collector.owner.IncrementProcessedFiles(batch.Count);
            Interlocked.Add(ref this.batchSetProcessedCount, count);
            // The value is overwritten rather than added to, so it holds only this batch's error
            // total.
            this.batchErrorCount = val;
        }
    }

    private sealed class InstallationMatcher
    {
        public AnalizeFiles.DatabaseClassificationRequest request;
        public Func<PluginInstallation, bool> cachedMatcher;

        internal bool MatchesVersion(PluginInstallation i) => i.MaxVersion == this.request.MaxVersion;

        internal bool HasMatchingInstallation(AnalizeFiles.DatabaseTarget t)
        {
            DiscoveredDatabase discovery = t.Discovery;
            // A target with no Discovery never matches, and the matcher delegate is created on
            // first use and then reused.
            return discovery != null && discovery.Installations.Any<PluginInstallation>(this.cachedMatcher ?? (this.cachedMatcher = new Func<PluginInstallation, bool>(this.MatchesRequestVersion)));
        }

        internal bool MatchesRequestVersion(PluginInstallation i) => i.MaxVersion == this.request.MaxVersion;
    }
}
