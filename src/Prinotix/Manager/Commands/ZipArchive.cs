/*
 * Defines the scene-archive menu command for asset lists. In this form Execute only shows a notice
 * and returns. The class also holds two helpers. One writes an archive log as XML on a background
 * thread, written always on failure or warnings and otherwise only when logging is enabled. The
 * other reads a native Data block and applies its asset path changes to a scene file. Depending on
 * useMeta, that helper either updates asset metadata stored in the file or sends relink results
 * through MaxScript, then frees the unmanaged buffers.
 */
namespace Prinotix.Manager.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;

    using Prinotix;
    using Prinotix.AssetData;


    using Prinotix.Configuration;
    using Prinotix.Drawing;

    using Prinotix.IO;

    using Prinotix.WinApi;

    using Prinotix.MaxOps;

    using Prinotix.Manager.Assets;
    using Prinotix.Manager.ShellControls;

    using static Prinotix.Manager.Relink;
    using Prinotix.Resources;
    using Prinotix.Proxy;


    class ZipArchive : ListItemCommand
    {
        /// <summary>
        /// Field order and types define the native memory layout read by Marshal.PtrToStructure.
        /// Each pointer array holds arraySize entries, indexed in parallel across the four arrays.
        /// </summary>
        public struct Data
        {
            public IntPtr filename;
            public int useMeta;
            /// <summary>
            /// An array of pointers, each pointing to 16 raw bytes that make up one Guid.
            /// </summary>
            public IntPtr guids;
            public IntPtr types;
            public IntPtr oldPathArray;
            public IntPtr newPathArray;
            /// <summary>
            /// Picks the metadata class when useMeta is 1: 0 selects AssetMetaData, 1 selects
            /// AssetMetaData3, and any other value throws.
            /// </summary>
            public int type;
            public int arraySize;
        }

        public ZipArchive(Prinotix.Product.Plugin plugin, ListViewBase listView)
            : base(plugin, listView)
        {
            this.Name = CommandNames.ZipArchive;
            this.Caption = Prinotix.Manager.Localization.Properties.Resources.ToolsMenu_ArchiveSceneCaption;

        }


        public override void Execute()
        {
            this.UpdateState();
            if (!this.Enabled) return;


            // After a passing state check, the command shows a message box and returns without
            // archiving.
            MessageBox.Show((IWin32Window)this.MainForm, Prinotix.Manager.Localization.Properties.Resources.ToolsMenu_NotAvailableInDemo, Prinotix.Manager.Localization.Properties.Resources.BatchRelink_DemoVersionCaption);
            return;
        }


        private void WriteArchiveLog(List<RelinkData> relinkDataList, DateTime startTime, RelinkSettings settings, bool isCancel, string result, string archiveFile, IReadOnlyList<string> warnings)
        {
            // Failed and SuccessWithWarnings always produce a log. Any other result is logged only
            // when MakeLog is on.
            bool hasIssue = result == "Failed" || result == "SuccessWithWarnings";
            if (!hasIssue && !this.PluginContext.Config.Properties.Preferences.MakeLog)
                return;

            string logDir = this.PluginContext.Paths.Logs;
            string plugin = Prinotix.Product.GetName(this.MainForm.Plugin);
            RelinkData.ArchiveLogInfo archive = new RelinkData.ArchiveLogInfo
            {
                Result = result,
                File = archiveFile,
                Warnings = warnings
            };
            // The time format uses hyphens instead of colons, because colons aren't valid in
            // Windows file names. An error log gets the "Archive Scene Error " prefix.
            string logName = (hasIssue ? "Archive Scene Error " : "Archive Scene ") + startTime.ToString("yyyy-MM-dd HH-mm-ss") + ".xml";

            // Paths and names are computed on the calling thread. The worker thread only creates
            // the directory and formats the log.
            Thread thread = new Thread(delegate ()
            {
                try
                {
                    DirectoryEx.CreateDirectory(logDir, true);
                    RelinkData.FormatLog(relinkDataList, startTime, AssetPath.Combine(logDir, logName), plugin, settings, isCancel, archive);
                }
                catch (Exception ex)
                {
                    // Errors are logged and not rethrown, because an unhandled exception on a raw
                    // Thread would end the process.
                    Logging.Instance.Error(ex);
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Sets only Visible, which requires the current list to be this command's AssetListView
        /// under a project-manager or MaxExplorer plugin. Enabled isn't changed here.
        /// </summary>
        public override void UpdateState(bool fastLook = false)
        {

            this.Visible = this.MainForm != null
                && this.MainForm.CurrentList == this.ListView
                && (this.MainForm.CurrentList is Prinotix.Manager.Assets.AssetListView)
                && (Prinotix.Product.IsProjectManager(this.PluginContext.Plugin) || this.PluginContext.Plugin == Prinotix.Product.Plugin.MaxExplorer);
        }

        private static void Update(IntPtr data)
        {
            // The pointer refers to a native Data struct, and its fields are copied into a managed
            // value.
            Data unmanagedData = Marshal.PtrToStructure<Data>(data);

            string file = Marshal.PtrToStringUni(unmanagedData.filename);

            Guid[] guidArray = new Guid[unmanagedData.arraySize];
            for (int i = 0; i < unmanagedData.arraySize; i++)
            {
                // Reads the i-th pointer at offset i times the pointer size, for example 8 bytes
                // apart on 64-bit, then copies the 16 bytes it points to.
                IntPtr unmanagedByteArrayPointer = Marshal.ReadIntPtr(unmanagedData.guids, i * IntPtr.Size);
                byte[] byteArray = new byte[16];
                Marshal.Copy(unmanagedByteArrayPointer, byteArray, 0, 16);
                guidArray[i] = new Guid(byteArray);
            }

            // The three string arrays line up with guidArray by index.
            string[] typeArray = Unmanaged.ConvertIntPtrArrayToStringArray(unmanagedData.types, unmanagedData.arraySize);
            string[] oldPathArray = Unmanaged.ConvertIntPtrArrayToStringArray(unmanagedData.oldPathArray, unmanagedData.arraySize);
            string[] newPathArray = Unmanaged.ConvertIntPtrArrayToStringArray(unmanagedData.newPathArray, unmanagedData.arraySize);

            // A useMeta value of 1 writes metadata straight into the file. Any other value relinks
            // through MaxScript using relink results built from the same data.
            if (unmanagedData.useMeta == 1)
            {
                List<AssetMetaData> metaDatas = new List<AssetMetaData>();
                for (int i = 0; i < unmanagedData.arraySize; i++)
                {
                    if (unmanagedData.type == 0)
                    {
                        AssetMetaData metaData = new AssetMetaData(guidArray[i], typeArray[i], oldPathArray[i], newPathArray[i], false);
                        metaDatas.Add(metaData);
                    }
                    else if (unmanagedData.type == 1)
                    {
                        AssetMetaData3 metaData = new AssetMetaData3(guidArray[i], typeArray[i], oldPathArray[i], newPathArray[i], false);
                        metaDatas.Add(metaData);
                    }
                    else
                    {
                        throw new Exception("Invalid data type" + unmanagedData.type);
                    }
                }
                MaxStreamData.UpdateAssetsInFile(file, metaDatas);
            }
            else
            { 
                List<AssetData> data2 = new List<AssetData>();
                for (int i = 0; i < unmanagedData.arraySize; i++)
                {
                    AssetData assetData = new AssetData(new AssetMetaData(guidArray[i], typeArray[i], oldPathArray[i], newPathArray[i], false));
                    data2.Add(assetData);
                }
                // The relink arguments carry the file name and the full array of built AssetData
                // entries.
                UsedMapsEventArgs<AssetData> usedMapsEventArgs = new UsedMapsEventArgs<AssetData>(file);
                usedMapsEventArgs.Result = data2.ToArray();
                MaxScript.OnRelinkAssetItems(file, usedMapsEventArgs);
            }

            // The filename buffer is freed with FreeHGlobal, and the four pointer arrays are freed
            // through Unmanaged.FreeIntPtrArray using the same arraySize.
            Marshal.FreeHGlobal(unmanagedData.filename);

            List<IntPtr> stringIntPtrList = new List<IntPtr>();
            Unmanaged.FreeIntPtrArray(unmanagedData.guids, ref stringIntPtrList, unmanagedData.arraySize);
            Unmanaged.FreeIntPtrArray(unmanagedData.types, ref stringIntPtrList, unmanagedData.arraySize);
            Unmanaged.FreeIntPtrArray(unmanagedData.newPathArray, ref stringIntPtrList, unmanagedData.arraySize);
            Unmanaged.FreeIntPtrArray(unmanagedData.oldPathArray, ref stringIntPtrList, unmanagedData.arraySize);

        }
    }
}
