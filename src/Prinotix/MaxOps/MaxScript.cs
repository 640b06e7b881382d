/*
 * Lets the plugin's UI code ask the host Max session to do work without referencing the handlers
 * directly. Most On... methods follow one pattern: check that the event has a subscriber and that
 * the sending control is not disposed, pack the inputs into an event-args object, raise the event,
 * then read the handler's answer back from that same args object. A few members call Max directly
 * instead: the bitmap-import check with its two per-extension caches, the version lookup, quiet
 * mode, and writing a single material into a library file. The asset-item queries and relinks
 * share one lock, so they run one at a time. Paths of photometric files about to be dropped or
 * assigned are rewritten in place before any handler sees them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;
using Autodesk.Max;
using ManagedServices;
using Prinotix.AssetData;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.IO;
using Prinotix.Drawing;
using static Prinotix.Drawing.Thumbnail;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.ShellControls;
using Prinotix.Manager;
using Prinotix.Manager.Assets;
using Prinotix.MaxBindings;
using Prinotix.Proxy;
using Prinotix.Thumbnail.InteractiveRender;
using Prinotix.Thumbnail.Render;
using Plugin = Prinotix.Product.Plugin;
using Prinotix.MaxLayers;


namespace Prinotix.MaxOps {
    /// <summary>
    /// Class MaxScript.
    /// </summary>
    public static class MaxScript
    {
        #region Member variables
        /// <summary>
        /// Shared by OnGetMaxFileAssetItems, OnGetAssetItems and OnRelinkAssetItems, so only one of
        /// them raises its event at a time and two handlers never fill args objects concurrently.
        /// </summary>
        private static readonly object LockObject = new object();
        /// <summary>
        /// Cached result of GetMaxVersion, which is the major version times 1000. Zero means it has
        /// not been looked up yet; MaxVersion fills it on first read.
        /// </summary>
        private static int _maxVersion;
        /// <summary>
        /// Lower-case extensions, dot included, that an earlier OnCanImportBitmap call found
        /// importable. Consulted before Max is asked again.
        /// </summary>
        private static readonly ThreadSafeList<string> maxSupportBitmaps = new ThreadSafeList<string>();
        /// <summary>
        /// Lower-case extensions found not importable. CanImportBitmap and the defaultOnly path
        /// reject these without a new query to Max.
        /// </summary>
        private static readonly ThreadSafeList<string> notSupportBitmaps = new ThreadSafeList<string>();
        #endregion

        #region Window

        /// <summary>
        /// Hands back the host window handle straight from the SDK on every call; nothing is
        /// cached.
        /// </summary>
        public static IntPtr GetMaxHWND()
        {
            return AppSDK.GetMaxHWND();
        }

        #endregion

        #region Renderer

        /// <summary>
        /// Raised by OnRenderMaterialPreview. The handler stores the rendered picture in the args'
        /// Image, which the caller then returns.
        /// </summary>
        public static event EventHandler<RenderEventArgs<object>> RenderMaterialPreview;
        /// <summary>
        /// Raised by OnRenderPreview on the calling thread. The handler leaves its picture in the
        /// args' Image.
        /// </summary>
        public static event EventHandler<RenderEventArgs<ListViewItem>> RenderPreview;

        /// <summary>
        /// Raised by OnStopCaching. The args' Cancel starts out equal to the disposing flag, so
        /// handlers can tell a teardown from an ordinary stop.
        /// </summary>
        public static event EventHandler<CancelEventArgs> StopCaching;


        /// <summary>
        /// Raised by OnSetIfExistFile, marshalled onto the sender's UI thread when a cross-thread
        /// call is needed.
        /// </summary>
        public static event EventHandler<ListItemEventArgs> SetIfExistFile;

        /// <summary>
        /// Decides from the file's extension alone whether Max can load the file as a bitmap,
        /// caching each verdict per extension. With defaultOnly the question is whether the
        /// ordinary bitmap path takes the file, so plugin texture types are not answered from the
        /// positive cache. Otherwise those types pass when the matching plugin class is creatable
        /// in the running session. Example: C:\maps\wood.JPG becomes .jpg, hits no special case,
        /// goes to CanImportBitmap, and the verdict lands in one of the two caches.
        /// </summary>
        public static bool OnCanImportBitmap(string file, bool defaultOnly = false)
        {
            // Blank names, and names with no extension, are rejected before any cache is read or
            // written.
            if (string.IsNullOrWhiteSpace(file))
            {
                return false;
            }
            // Lower-casing makes the cache lookups, the switch below and the quoted script labels
            // match regardless of how the file was named.
            var type = AssetPath.GetExtension(file).ToLowerInvariant();
            if (string.IsNullOrWhiteSpace(type))
            {
                return false;
            }
            //IFL 可以导入
            if (type == ".ifl")
            {
                return true;
            }
            bool result;
            // defaultOnly path: .ies and .rpc are refused outright and never cached here.
            if (defaultOnly)
            {
                if (type == ".ies" || type == ".rpc")
                {
                    return false;
                }

                // A cached positive answer counts here only for non-plugin extensions. A plugin
                // type may have been cached as supported by the class query in the other path, and
                // that says nothing about the ordinary loader.
                if (maxSupportBitmaps.Contains(type) && !IsPluginTextureType(type))
                {
                    return true;
                }
                // A cached negative answer stands without asking Max again.
                if (notSupportBitmaps.Contains(type))
                {
                    return false;
                }
                // .tx is accepted without a query; every other extension goes through
                // CanImportBitmap. The verdict is cached, so the next call for the same extension
                // stops at the checks above.
                result = type == ".tx" || CanImportBitmap(type);
                if (result)
                {
                    maxSupportBitmaps.Add(type);
                }
                else
                {
                    notSupportBitmaps.Add(type);
                }
                return result;
            }
            // Outside defaultOnly any cached positive answer wins, including ones cached by the
            // defaultOnly path.
            if (maxSupportBitmaps.Contains(type))
            {
                return true;
            }
            switch (type)
            {
                // On this path .tx returns true and .ies/.rpc return false before the caching
                // step, so they never enter either list from here.
                case ".tx":
                    return true;
                case ".ies":
                case ".rpc":
                    return false;

                // Plugin-backed formats are decided by one MaxScript case expression. It maps the
                // extension to the class that would load it and yields true only when that name
                // resolves to a class of the expected kind (texture map or material) and reports
                // itself creatable. .glsl, .frag and .pfrag have no branch of their own: they fall
                // into default, which checks the shader-material class for those three and yields
                // false for anything else.
                case ".osl":
                case ".oso":
                case ".sbsar":
                case ".pfrag":
                case ".vrscan":
                case ".dsts":
                case ".glsl":
                case ".frag":
                    // The already lower-cased extension is spliced into the script twice: once as
                    // the case subject and once in the findItem lookup inside the default branch.
                    result = Maxscript.ExecuteBooleanMaxscriptQuery(
                        $"case \"{type}\" of ( \t(\".sbsar\"): ( " +
                        "classof SubstanceTexture == textureMap and SubstanceTexture.Creatable;" +
                        ") ;" +
                        "\t(\".vrscan\"):( " +
                        "classof VRayScannedMtl == material and VRayScannedMtl.Creatable; " +
                        ") ;" +
                        "\t(\".dsts\"): \t( " +
                        "classof VRaySimbiontMtl == material and VRaySimbiontMtl.Creatable; " +
                        ") ;" +
                        "\t(\".dstc\"): \t( " +
                        "classof VRaySimbiontMtl == material and VRaySimbiontMtl.Creatable; " +
                        ") ;" +
                        "\t(\".osl\"):" +
                        "\t( " +
                        "classof VRayOSLMtl == material and VRayOSLMtl.Creatable;" +
                        "\t) or ( " +
                        "classof OSLMap == textureMap and OSLMap.Creatable;" +
                        "\t);" +
                        "\t(\".oso\"):" +
                        "\t( " +
                        "classof VRayOSLMtl == material and VRayOSLMtl.Creatable; " +
                        ") ;" +
                        "\tdefault : " +
                        "\t( " +
                        $"if ( findItem #(\".glsl\", \".frag\" , \".pfrag\") \"{ type}\" > 0 ) then " +
                        "\t\t\tclassof VRayGLSLMtl == material and VRayGLSLMtl.Creatable\t" +
                        "\telse " +
                        "\t\t\tfalse " +
                        "\t) " +
                        ") ");

                    break;

                // Every other extension is decided by the bundled format tables and Max's own
                // importer check.
                default:
                    result = CanImportBitmap(type);
                    break;
            }

            // Both outcomes are cached, so for the extensions that reach this point Max is asked
            // at most once for as long as the process runs.
            if (result)
            {
                maxSupportBitmaps.Add(type);
            }
            else
            {
                notSupportBitmaps.Add(type);
            }
            return result;
        }
        /// <summary>
        /// The same eight extensions the switch in OnCanImportBitmap resolves through plugin
        /// classes. The defaultOnly path uses this list to ignore positive cache entries those
        /// extensions may have gained from that query.
        /// </summary>
        private static bool IsPluginTextureType(string type)
        {
            return new[] { ".osl", ".oso", ".sbsar", ".pfrag", ".vrscan", ".dsts", ".glsl", ".frag" }.Contains(type);
        }

        /// <summary>
        /// Checks the negative cache first, then the extensions the bundled image readers
        /// (FreeImage or .NET) accept, and only then asks Max's core interface. It writes to
        /// neither cache; its callers do that.
        /// </summary>
        private static bool CanImportBitmap(string fileType)
        {
            if (notSupportBitmaps.Contains(fileType))
            {
                return false;
            }
            if (Formats.IsFreeImageFormat(fileType) || Formats.IsDotnetImageFormat(fileType))
            {
                return true;
            }
            return CORECanImportBitmap(fileType);
        }

        /// <summary>
        /// Direct call through COREInterface10, the last step in the chain and the only one that
        /// asks Max itself.
        /// </summary>
        private static bool CORECanImportBitmap(string fileType)
        {
            return GlobalInterface.Instance.COREInterface10.CanImportBitmap(fileType);
        }


        /// <summary>
        /// Called when [stop caching].
        /// </summary>
        public static void OnStopCaching(Control sender, bool disposing)
        {
            // CancelEventArgs takes the disposing flag as its initial Cancel value, so a handler
            // sees true when the calling control is being torn down.
            if (StopCaching != null)
            {
                var arg = new CancelEventArgs(disposing);
                StopCaching?.Invoke(sender, arg);
            }
        }


        /// <summary>
        /// Called when [render preview].
        /// </summary>
        /// <param name="renderData">The render data.</param>
        /// <param name="singleThread">if set to <c>true</c> [single thread].</param>
        /// <param name="updateItemThumbnail">if set to <c>true</c> [update item thumbnail].</param>
        /// <returns>Image.</returns>
        public static Image OnRenderPreview(Control sender, IRenderData<ListViewItem> renderData, bool singleThread = false, bool updateItemThumbnail = true)
        {
            // Returns null when there is no subscriber, no render data, or the sender is already
            // disposed. Otherwise the handler runs on the calling thread and the image it stored
            // in arg.Image comes back.
            if (RenderPreview != null && renderData != null)
            {
                RenderEventArgs<ListViewItem> arg = new RenderEventArgs<ListViewItem>(renderData, singleThread, updateItemThumbnail);
                if (sender != null && sender.IsDisposed)
                {
                    return null;
                }
                RenderPreview?.Invoke(sender, arg);
                return arg.Image;
            }
            return null;
        }

        /// <summary>
        /// Called when [render material preview].
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>Image.</returns>
        public static Image OnRenderMaterialPreview(Control sender, IRenderData<object> item)
        {
            // Unlike OnRenderPreview, single-thread and update-thumbnail are both forced on. When
            // a sender is given, the handler is dispatched through that control's InvokeIfNeeded
            // helper; without one it runs directly. arg.Image is read after that call returns.
            if (item == null)
            {
                return null;
            }
            var arg = new RenderEventArgs<object>(item, true, true);
            if (sender != null && sender.IsDisposed)
            {
                return null;
            }
            if (sender != null)
            {
                sender.InvokeIfNeeded(() =>
                {
                    RenderMaterialPreview?.Invoke(sender, arg);
                });
            }
            else
            {

                RenderMaterialPreview?.Invoke(sender, arg);
            }

            return arg.Image;
        }

        /// <summary>
        /// Called when [exits file].
        /// </summary>
        /// <param name="item">The item.</param>
        public static void OnSetIfExistFile(Control sender, ListViewItem item)
        {
            // Marshals to the sender's thread only when its handle exists and a cross-thread call
            // is required. Control.Invoke is synchronous, so the handler has finished before this
            // method returns. A control without a handle gets the handler on the calling thread.
            if (SetIfExistFile != null && item != null)
            {
                if (sender != null && sender.IsDisposed)
                {
                    return;
                }
                var arg = new ListItemEventArgs(item);
                if (sender != null && sender.IsHandleCreated && sender.InvokeRequired)
                {
                    sender.Invoke(new MethodInvoker(() =>
                    {
                        SetIfExistFile?.Invoke(sender, arg);
                    }));
                }
                else
                {
                    SetIfExistFile?.Invoke(sender, arg);
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Shared by OnSaveSelectionToFile and both OnMaxScriptCommand overloads. Handlers receive
        /// plain EventArgs and tell the requests apart by the concrete args type and its command.
        /// </summary>
        public static event EventHandler<EventArgs> MaxScriptCommand;

        /// <summary>
        /// Raised by OnAtsOpsCommand, using the same generic args type as the MaxScript commands.
        /// </summary>
        public static event EventHandler<EventArgs> AtsOpsCommand;

        /// <summary>
        /// Raised by OnUtilityCommand with a null sender. The handler reports its outcome in the
        /// args' Result.
        /// </summary>
        public static event EventHandler<UtilityCommandEventArgs> UtilityCommand;

        /// <summary>
        /// Raised by both OnExecuteMaxScript overloads, and through them by OnStartScriptFile and
        /// OnCreateDialog. The sender passed is the Plugin value, not a control.
        /// </summary>
        public static event EventHandler<EventArgs> ExecuteMaxScript;


        /// <summary>
        /// Doubles every backslash so a Windows path survives inside a quoted MaxScript string; for
        /// example C:\maps\a.ms becomes C:\\maps\\a.ms. Blank input gives an empty string.
        /// </summary>
        public static string GetSafePath(string filePath)
        {
            return string.IsNullOrWhiteSpace(filePath) ? string.Empty : filePath.Replace(@"\", @"\\");
        }

        /// <summary>
        /// Returns false when nobody subscribes; otherwise whatever the handler put in Result.
        /// </summary>
        public static bool OnUtilityCommand(UtilityCommands command, object argument = null)
        {
            if (UtilityCommand == null)
            {
                return false;
            }

            UtilityCommandEventArgs arg = new UtilityCommandEventArgs(command, argument);
            UtilityCommand?.Invoke(null, arg);
            return arg.Result;
        }

        /// <summary>
        /// Called when [save selection to file].
        /// </summary>
        public static bool OnSaveSelectionToFile(Control sender, SaveSelectionToFileEventArgs eventArg)
        {
            // The caller's own args object is raised, so the handler's DialogResult is read
            // straight from it. False also covers no subscriber and a disposed sender.
            if (MaxScriptCommand != null)
            {
                if (sender != null && sender.IsDisposed)
                {
                    return false;
                }
                MaxScriptCommand.Invoke(sender, eventArg);
                return eventArg.DialogResult;
            }
            return false;
        }


        /// <summary>
        /// Called when [max script command].
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="argument">The argument.</param>
        public static object OnMaxScriptCommand(Control sender, MaxScriptCommands command, object argument = null)
        {
            // With no handler or a disposed sender, a fresh plain object comes back rather than
            // null. Otherwise the handler's Result is returned as is.
            if (MaxScriptCommand != null)
            {
                MaxScriptCommandEventArgs<object> arg = new MaxScriptCommandEventArgs<object>(command, argument);
                if (sender != null && sender.IsDisposed)
                {
                    return new object();
                }
                MaxScriptCommand.Invoke(sender, arg);
                return arg.Result;
            }
            return new object();
        }

        /// <summary>
        /// Typed variant: the handler writes a T into arg.Result. default(T) comes back when there
        /// is no handler or the sender is disposed, so for bool results false also means nothing
        /// ran.
        /// </summary>
        public static T OnMaxScriptCommand<T>(Control sender, MaxScriptCommands command, object argument = null)
        {
            if (MaxScriptCommand != null)
            {
                MaxScriptCommandEventArgs<T> arg = new MaxScriptCommandEventArgs<T>(command, argument);
                if (sender != null && sender.IsDisposed)
                {
                    return default;
                }
                MaxScriptCommand.Invoke(sender, arg);
                return arg.Result;
            }
            return default;
        }

        /// <summary>
        /// Passes straight to Max's core interface and returns its answer. Nothing here records or
        /// restores the previous mode.
        /// </summary>
        public static bool SetQuietMode(bool onOff)
        {
            return GlobalInterface.Instance.COREInterface.SetQuietMode(onOff);
        }

        /// <summary>
        /// Called when [ats ops command].
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="argument">The argument.</param>
        public static T OnAtsOpsCommand<T>(Control sender, AtsOpsCommands command, object argument = null)
        {
            // Same pattern as the typed MaxScript command but raised on AtsOpsCommand; default(T)
            // when there is no handler or the sender is disposed.
            if (AtsOpsCommand != null)
            {
                MaxScriptCommandEventArgs<T> arg = new MaxScriptCommandEventArgs<T>(command, argument);
                if (sender != null && sender.IsDisposed)
                {
                    return default;
                }
                AtsOpsCommand?.Invoke(sender, arg);
                return arg.Result;
            }
            return default;
        }
        /// <summary>
        /// Called when [execute maxscript].
        /// </summary>
        /// <param name="executeString">The execute string.</param>
        /// <param name="plugin">The plugin.</param>
        public static T OnExecuteMaxScript<T>(string executeString, Product.Plugin plugin = Product.Plugin.None)
        {
            // Blank scripts are never sent. The result slot starts at default(T) and is passed by
            // ref into the args, with silent mode and the final flag both set, unlike the void
            // overload. The handler's value is read back from arg.Result.
            if (ExecuteMaxScript != null && !string.IsNullOrWhiteSpace(executeString))
            {
                T result = default;
                var arg = new ExecuteMaxScriptEventArgs<T>(executeString, ref result, true, true);
                ExecuteMaxScript.Invoke(plugin, arg);
                return arg.Result;

            }
            return default;
        }

        /// <summary>
        /// Builds one MaxScript statement that, if the named rollout exists, destroys any open
        /// instance, creates it again and evaluates to its window handle. That handle comes back as
        /// an int and is cast to IntPtr. Example: dialog myRoll, width 300, height 200, no style or
        /// parent gives: if classOf myRoll == RolloutClass do (destroyDialog  myRoll; createDialog
        /// myRoll  300 200 ; myRoll.hwnd). Zero is returned when nothing subscribes or dialog is
        /// blank.
        /// </summary>
        public static IntPtr OnCreateDialog(string dialog, string style = "", int width = -1, int height = -1, int parent = 0)
        {
            int result = 0;

            if (ExecuteMaxScript != null && !string.IsNullOrWhiteSpace(dialog))
            {
                string size = string.Empty;
                // Width and height are only emitted as a pair; -1 in either leaves the size out of
                // the createDialog call.
                if (width > -1 && height > -1)
                {
                    size = $" {width} {height}";
                }
                string statement = $"if classOf {dialog} == RolloutClass do (destroyDialog  {dialog}; " +
                                   $"createDialog {dialog} {size} {style}";
                // A positive parent handle is appended as a parent: keyword argument; zero or less
                // omits it.
                if (parent > 0)
                {
                    statement += $" parent:{parent};";
                }
                statement += $"; {dialog}.hwnd)";
                result = MaxScript.OnExecuteMaxScript<int>(statement);
            }
            return (IntPtr)result;
        }
        /// <summary>
        /// Called when [execute maxscript].
        /// </summary>
        /// <param name="executeString">The execute string.</param>
        /// <param name="silentMode">if set to <c>true</c> [silent mode].</param>
        public static void OnExecuteMaxScript(string executeString, Product.Plugin plugin = Product.Plugin.None, bool silentMode = true)
        {
            // Fire-and-forget variant: the result slot is a throwaway object, the final flag is
            // false, silent mode is up to the caller, and nothing is returned.
            if (ExecuteMaxScript != null && !string.IsNullOrWhiteSpace(executeString))
            {
                object result = new object();
                var arg = new ExecuteMaxScriptEventArgs<object>(executeString, ref result, silentMode, false);
                ExecuteMaxScript.Invoke(plugin, arg);
            }
        }

        /// <summary>
        /// Called when [start script file].
        /// </summary>
        /// <param name="file">The file.</param>
        public static void OnStartScriptFile(string file, Product.Plugin plugin = Product.Plugin.None, bool silentMode = true)
        {
            // Runs a script file through MaxScript fileIn. When a .mse path does not exist on
            // disk, trailing e characters are trimmed and the .ms path is used instead; for
            // example tools\setup.mse becomes tools\setup.ms.
            if (ExecuteMaxScript != null && !string.IsNullOrWhiteSpace(file))
            {
                if (!FileEx.Exists(file) && file.EndsIgnoreCase(".mse"))
                {
                    //场景下的脚本按.mse为后缀，外部实体文件时自动补全即可
                    file = file.TrimEnd('e');
                }
                // Backslashes are doubled so the path stays intact inside the quoted fileIn
                // argument.
                string statement = $"fileIn \"{GetSafePath(file)}\";";
                OnExecuteMaxScript(statement, plugin, silentMode);
            }
        }


        /// <summary>
        /// Asks the handler to list the asset items stored in a Max file, under the shared lock so
        /// it never overlaps another asset query or a relink. The handler's Result is copied into a
        /// new list. An empty list stands for no subscriber, a blank path or a null Result.
        /// </summary>
        public static List<T> OnGetMaxFileAssetItems<T>(string file)
        {
            if (GetMaxFileAssetItems == null || string.IsNullOrWhiteSpace(file))
            {
                return new List<T>();
            }
            var arg = new UsedMapsEventArgs<T>(file);
            lock (LockObject)
            {
                GetMaxFileAssetItems?.Invoke(null, arg);
                return arg.Result != null ? arg.Result.ToList() : new List<T>();
            }
        }


        /// <summary>
        /// Called when [get asset items].
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="file">The file.</param>
        /// <returns>The asset items.</returns>
        public static List<T> OnGetAssetItems<T>(Product.Plugin plugin, string file)
        {
            // Same as OnGetMaxFileAssetItems but raises GetAssetItems, passing the plugin value as
            // the sender. Returns an empty list when nothing is produced.
            if (GetAssetItems == null || string.IsNullOrWhiteSpace(file))
            {
                return new List<T>();
            }
            var arg = new UsedMapsEventArgs<T>(file);
            lock (LockObject)
            {
                GetAssetItems?.Invoke(plugin, arg);
                return arg.Result != null ? arg.Result.ToList() : new List<T>();
            }
        }

        /// <summary>
        /// Called when [relink asset items].
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="args">The arguments.</param>
        public static void OnRelinkAssetItems(string filename, UsedMapsEventArgs<AssetData.AssetData> args)
        {
            // Relink and the after-relink notification run back to back inside the lock, so no
            // asset query can run between them. The after event gets the file name as its sender
            // and the same args object the relink handler worked on.
            if (RelinkAssetItems == null || args == null)
            {
                return;
            }
            lock (LockObject)
            {
                RelinkAssetItems?.Invoke(null, args);
                AfterRelinkAssets?.Invoke(filename, args);
            }
        }


        /// <summary>
        /// Gets the maximum version.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public static int GetMaxVersion()
        {
            // Returns the host's major version times 1000, taken from the running executable's
            // product version; a major part of 26 yields 26000. If that string does not parse,
            // MaxScript's maxVersion() is asked for its first element instead. Under unit tests
            // the fixed 26000 is returned without touching Max.
            int value = 26000;

            if (UnitTestDetector.IsInUnitTest)
            {
                return value;
            }
            try
            {
                var version = new Version(Application.ProductVersion);
                value = version.Major * 1000;
            }
            catch
            {
                value = Maxscript.ExecuteIntMaxscriptQuery("(maxVersion())[1]");
            }
            return value;
        }


        /// <summary>
        /// Converts the cached thousands value into a release number: the major part minus 10,
        /// added to 2008. Example: 26000 gives 26 - 10 = 16, so 2024. The lookup runs once. An
        /// exception falls back to 26000, and a lookup that returns 0 is tried again on the next
        /// read.
        /// </summary>
        public static int MaxVersion
        {
            get
            {
                if (_maxVersion == 0)
                {
                    try
                    {
                        _maxVersion = GetMaxVersion();
                    }
                    catch
                    {
                        _maxVersion = 26000;
                    }
                }
                return 2008 + ((_maxVersion / 1000) - 10);
            }
        }

        #endregion

        #region Material Editor

        /// <summary>
        /// Raised by OnPasteMaterials with source and target tree nodes plus the mapping list.
        /// </summary>
        public static event EventHandler<MaterialsEventArgs> PasteMaterials;
        /// <summary>
        /// Raised by OnMaterialsOperation, with the source node left null and the parent node as
        /// the target.
        /// </summary>
        public static event EventHandler<MaterialsEventArgs> MaterialsOperation;

        /// <summary>
        /// Raised by OnNavigateToMaterial; the handler puts the matching list items into MatItems.
        /// </summary>
        public static event EventHandler<NavigateToMaterialEventArgs> NavigateToMaterial;

        /// <summary>
        /// Raised by OnMaterialAttribute; the handler reports its value through the args'
        /// CustAttrib.
        /// </summary>
        public static event EventHandler<AttributeEventArgs> MaterialAttribute;

        public static event EventHandler<ScriptEventArgs> OpeninMaterialMapBrowser;

        /// <summary>
        /// Raised by OnFillMaterialTree with the tree control as sender.
        /// </summary>
        public static event EventHandler<MaterialEventArgs<bool>> FillMaterialTree;

        /// <summary>
        /// Uses NavigateToMaterialEventArgs as well, but here MatItems is the input and AssetItems
        /// carries the answer.
        /// </summary>
        public static event EventHandler<NavigateToMaterialEventArgs> GetMaterialsUsedMaps;

        /// <summary>
        /// Raised by OnSetTexturePath; the handler's Result decides whether its MaterialItem is
        /// returned.
        /// </summary>
        public static event EventHandler<MaterialEventArgs<bool>> SetTexturePath;
        /// <summary>
        /// These three are raised only inside the shared lock by the asset-item and relink methods.
        /// AfterRelinkAssets follows RelinkAssetItems within the same lock.
        /// </summary>
        public static event EventHandler<EventArgs> GetMaxFileAssetItems;
        public static event EventHandler<EventArgs> GetAssetItems;
        public static event EventHandler<EventArgs> RelinkAssetItems;
        public static event EventHandler<UsedMapsEventArgs<AssetData.AssetData>> AfterRelinkAssets;


        #region 参数


        /// <summary>
        /// Called when [material attribute].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="animHandle">The anim handle.</param>
        /// <param name="operation">The operation.</param>
        /// <param name="matlibFile">The matlib file.</param>
        /// <param name="assignId">The assign identifier.</param>
        /// <returns>System.Int32.</returns>
        public static int OnMaterialAttribute(object sender, long animHandle, AttributeEventArgs.Action operation, string matlibFile = "", int assignId = -1)
        {
            // Returns 0 when nobody handles the event, otherwise the handler's CustAttrib. The
            // optional library path and assign id are passed through unchanged.
            if (MaterialAttribute == null)
            {
                return 0;
            }

            var arg = new AttributeEventArgs(animHandle, matlibFile, operation, assignId);
            MaterialAttribute?.Invoke(sender, arg);
            return arg.CustAttrib;
        }

        /// <summary>
        /// Called when [save material library].
        /// </summary>
        /// <param name="matlibAnimHandle">The matlib anim handle.</param>
        /// <param name="matlibPath">The matlib path.</param>
        /// <param name="keepDate">if set to <c>true</c> [keep date].</param>
        public static bool OnSaveMaterialLibrary(long matlibAnimHandle, string matlibPath, bool keepDate)
        {
            // Saves through the SaveMaterialLibrary command, passing the handle and path as a
            // two-element object array. With keepDate, the file's write time is read before saving
            // and written back after a successful save. A file that does not exist yet has no time
            // to keep. A non-positive handle or an invalid path returns false without raising
            // anything.
            if (matlibAnimHandle > 0 && AssetPath.IsValidPath(matlibPath))
            {
                FileInfo fileInfo = null;
                DateTime dateTime = DateTime.MinValue;
                if (keepDate)
                {
                    fileInfo = new FileInfo(matlibPath);
                    if (fileInfo.Exists)
                    {
                        dateTime = fileInfo.LastWriteTime;
                    }
                }

                var cacheArg = new object[] { matlibAnimHandle, matlibPath };
                var result = OnMaxScriptCommand<bool>(null, MaxScriptCommands.SaveMaterialLibrary, cacheArg);

                // The time is restored only if the save succeeded and a real time was captured;
                // MinValue marks that none was.
                if (result && keepDate && dateTime != DateTime.MinValue)
                {
                    fileInfo.LastWriteTime = dateTime;
                }
                return result;
            }
            return false;
        }

        /// <summary>
        /// Save to matlib.
        /// The material is added to a new, empty IMtlBaseLib, so the file holds it alone.
        /// </summary>
        /// <param name="animHandle">The anim handle.</param>
        /// <param name="cacheMatlibFile">The cache matlib file.</param>
        /// <returns>justified Saved material lib to matlibfile</returns>
        public static bool AddMaterialToNewLibraryAndSave(long animHandle, string cacheMatlibFile)
        {
            // Resolves the handle to a material, writes it into a temp .mat file, then swaps that
            // file into cacheMatlibFile. An existing cache file is first moved aside under a
            // random suffix, so a failed copy can put it back. Returns whether the save reported a
            // non-zero count; any exception is logged and returns false. A handle that is not a
            // material, or a blank target, returns false before any file is touched.
            if (GlobalInterface.Instance.Animatable.GetAnimByHandle((UIntPtr)(ulong)animHandle) is not IMtlBase mat)
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(cacheMatlibFile))
            {
                return false;
            }

            // A random name in the temp folder keeps separate calls from writing to the same file.
            string tmpFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".mat");

            using (IInterface9 coreInterface = GlobalInterface.Instance.UtilGetCOREInterface9())
            {
                using (IMtlBaseLib materialLibray = GlobalInterface.Instance.MtlBaseLib.Create())
                {
                    materialLibray.Add(mat);
                    // backup, backedUp and swapped record how far the swap got, so the catch block
                    // undoes exactly that much.
                    string backup = null;
                    bool backedUp = false;
                    bool swapped = false;
                    try
                    {
                        int count = coreInterface.SaveMaterialLib(tmpFile, materialLibray);
                        // If Max wrote nothing, the existing cache is left alone and only the
                        // reported count decides the result.
                        if (!File.Exists(tmpFile))
                        {
                            return count != 0;
                        }

                        if (File.Exists(cacheMatlibFile))
                        {
                            // 先把旧 cache 挪到旁边而非直接覆盖
                            backup = cacheMatlibFile + Path.GetRandomFileName();
                            File.Move(cacheMatlibFile, backup);
                        }
                        // Set even when there was no old file to move, so a copy that throws
                        // afterwards also removes whatever partial target it left.
                        backedUp = true;
                        File.Copy(tmpFile, cacheMatlibFile, true);
                        swapped = true;
                        // The old cache is discarded only once the new copy is in place; when
                        // there was no old file, backup is still null here.
                        FileEx.Delete(backup);
                        return count != 0;
                    }
                    catch (Exception e)
                    {
                        Logging.Instance.Error(e, $"AddMaterialToNewLibraryAndSave: {cacheMatlibFile}");
                        // copy 未完成时把半成品删掉
                        if (backedUp && !swapped)
                        {
                            FileEx.Delete(cacheMatlibFile);
                        }
                        // 把 backup 还回原位
                        if (backup != null && File.Exists(backup))
                        {
                            // If a target file still exists at this point, the backup is kept
                            // rather than overwritten, and its path is logged so it can be found
                            // later.
                            if (File.Exists(cacheMatlibFile))
                            {
                                Logging.Instance.Warn(
                                    $"Restore cache matlib skipped, target exists: {cacheMatlibFile} (backup kept: {backup})");
                            }
                            else
                            {
                                try
                                {
                                    // A failed restore is logged together with the backup path,
                                    // and the backup stays on disk.
                                    File.Move(backup, cacheMatlibFile);
                                }
                                catch (Exception e3)
                                {
                                    Logging.Instance.Error(e3, $"Restore cache matlib: {cacheMatlibFile} (backup kept: {backup})");
                                }
                            }
                        }
                        return false;
                    }
                    finally
                    {
                        // 不管走哪条路（早 return / 异常 / 正常）都清掉 .mat 临时文件
                        FileEx.Delete(tmpFile);
                    }
                }
            }

        }

        /// <summary>
        /// Called when [navigate to material].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="matLibrary">The mat library.</param>
        /// <returns>ListViewItem[].</returns>
        public static ListViewItem[] OnNavigateToMaterial(Control sender, TreeNode matLibrary)
        {
            // Returns an empty array when there is no subscriber or the sender is disposed;
            // otherwise whatever the handler placed in MatItems for the given library node.
            if (NavigateToMaterial != null && (sender == null || !sender.IsDisposed))
            {
                NavigateToMaterialEventArgs arg = new NavigateToMaterialEventArgs(matLibrary);
                NavigateToMaterial?.Invoke(sender, arg);
                return arg.MatItems;
            }
            return Array.Empty<ListViewItem>();
        }

        /// <summary>
        /// Called when [paste materials].
        /// </summary>
        /// <param name="mappingItems">The mapping items.</param>
        /// <param name="sourceTreeNode">The source tree node.</param>
        /// <param name="targetTreeNode">The target tree node.</param>
        /// <param name="operation">The operation.</param>
        public static void OnPasteMaterials(object sender, ref List<MatDictionary> mappingItems, TreeNode sourceTreeNode, TreeNode targetTreeNode, Operation operation)
        {
            // Nothing happens without a subscriber. The args carry the mapping list, source and
            // target nodes, and the operation.
            if (PasteMaterials == null)
            {
                return;
            }
            MaterialsEventArgs arg = new MaterialsEventArgs(ref mappingItems, sourceTreeNode, targetTreeNode, operation);
            PasteMaterials?.Invoke(sender, arg);
        }

        /// <summary>
        /// Same args type as pasting, with no source node and the parent node as target.
        /// </summary>
        public static void OnMaterialsOperation(object sender, ref List<MatDictionary> mappingItems, TreeNode parentTreeNode, Operation operation)
        {
            if (MaterialsOperation == null)
            {
                return;
            }
            MaterialsEventArgs arg = new MaterialsEventArgs(ref mappingItems, null, parentTreeNode, operation);
            MaterialsOperation?.Invoke(sender, arg);
        }

        /// <summary>
        /// Does nothing without a subscriber or a sender. The plugin value travels inside the args,
        /// while sender stays the event source.
        /// </summary>
        public static void OnOpeninMaterialMapBrowser(Product.Plugin plugin, object sender)
        {
            if (OpeninMaterialMapBrowser == null || sender == null)
            {
                return;
            }
            OpeninMaterialMapBrowser?.Invoke(sender, new ScriptEventArgs(plugin));
        }

        /// <summary>
        /// Called when [fill material tree].
        /// </summary>
        /// <param name="materialTree">The material tree.</param>
        /// <param name="materialItem">The material item.</param>
        /// <param name="animHandle">The anim handle.</param>
        public static void OnFillMaterialTree(TreeView materialTree, ListViewItem materialItem, long animHandle)
        {
            // The tree control is the event sender; a disposed tree skips the handler.
            if (FillMaterialTree == null)
            {
                return;
            }
            MaterialEventArgs<bool> arg = new MaterialEventArgs<bool>(materialItem, animHandle);
            if (materialTree != null && materialTree.IsDisposed)
            {
                return;
            }
            FillMaterialTree?.Invoke(materialTree, arg);
        }

        /// <summary>
        /// Called when [get material used maps].
        /// </summary>
        /// <param name="matLibrary">The mat library.</param>
        /// <param name="listItems">The list items.</param>
        /// <returns>AssetItem[][].</returns>
        public static AssetItem[][] OnGetMaterialsUsedMaps(TreeNode matLibrary, List<ListViewItem> listItems)
        {
            // Returns early unless there is a subscriber, a library node attached to a live tree,
            // and at least one list item. The handler runs through the tree's InvokeIfNeeded
            // helper. The tree is checked again afterwards because it may have been disposed while
            // the handler ran; the handler's AssetItems are returned only if it is still live.
            if (GetMaterialsUsedMaps == null || matLibrary == null || listItems.Count == 0 || matLibrary.TreeView == null || matLibrary.TreeView.IsDisposed)
            {
                return Array.Empty<AssetItem[]>();
            }
            var arg = new NavigateToMaterialEventArgs(matLibrary)
            {
                MatItems = listItems.ToArray()
            };

            matLibrary.TreeView.InvokeIfNeeded(() =>
            {
                GetMaterialsUsedMaps?.Invoke(matLibrary, arg);
            });
            if (matLibrary.TreeView == null || matLibrary.TreeView.IsDisposed)
            {
                return Array.Empty<AssetItem[]>();
            }
            return arg.AssetItems;
        }

        /// <summary>
        /// Called when [set texture path].
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="animHandle">The anim handle.</param>
        public static ListViewItem OnSetTexturePath(Control sender, ListViewItem item, long animHandle)
        {
            // Returns the handler's MaterialItem only when the handler sets Result. Null means no
            // subscriber, a disposed sender, or a declined change.
            if (SetTexturePath == null)
            {
                return null;
            }

            if (sender != null && sender.IsDisposed)
            {
                return null;
            }
            MaterialEventArgs<bool> arg = new MaterialEventArgs<bool>(item, animHandle);
            SetTexturePath(sender, arg);
            if (arg.Result)
            {
                return arg.MaterialItem;
            }
            return null;
        }


        #endregion

        #endregion

        #region Drag Drop
        /// <summary>
        /// Raised by OnFilterDragDropItems; setting Cancel empties the caller's list.
        /// </summary>
        public static event EventHandler<ItemsMergeEventArgs> FilterDragDropItems;

        /// <summary>
        /// Called when [before merge items].
        /// </summary>
        public static event EventHandler<ItemsMergeEventArgs> BeforeMergeItems;

        /// <summary>
        /// 拖拽之前事件
        /// </summary>
        public static event EventHandler<BeforeDragDropItemsEventArgs> BeforeDragDropItems;
        /// <summary>
        /// Called when [listItems drop on].
        /// </summary>
        public static event EventHandler<DragDropItemsEventArgs> DragDropItems;
        /// <summary>
        /// 处理拖走Materials预览项
        /// </summary>
        public static event EventHandler<DragDropMaterialsItemsEventArgs> DragDropMaterialsItems;
        /// <summary>
        /// Called when [list path merge].
        /// </summary>
        public static event EventHandler<ListPathEventArgs> MergeModels;

        /// <summary>
        /// Raised by OnExportModels after the same BeforeMergeItems veto that merges use.
        /// </summary>
        public static event EventHandler<ExportEventArgs> ExportModels;

        /// <summary>
        /// Raised by both OnReplaceSelection overloads: once with a rooted file path and once with
        /// a bool.
        /// </summary>
        public static event EventHandler<ListPathEventArgs> ReplaceSelection;


        /// <summary>
        /// 拖入应用先启动一次
        /// </summary>
        /// <param name="items">The items.</param>
        public static void OnFilterDragDropItems(Control sender, List<ListViewItem> items)
        {
            // If the handler cancels, the caller's own list is cleared in place, so the caller
            // learns of the cancel through an empty list, not a return value.
            if (FilterDragDropItems != null)
            {
                var e = new ItemsMergeEventArgs(items);
                if (sender != null && sender.IsDisposed)
                {
                    return;
                }
                FilterDragDropItems?.Invoke(sender, e);
                if (e.Cancel)
                {
                    items.Clear();
                }
            }
        }

        /// <summary>
        /// 击中对象前处理
        /// </summary>
        /// <param name="dropTarget">The drop target.</param>
        public static void OnBeforeDragDropListItems(Control sender, ref Target dropTarget)
        {
            // The handler may change the drop target, and its choice is written back through the
            // ref parameter. A disposed sender leaves the target unchanged.
            if (BeforeDragDropItems != null)
            {
                BeforeDragDropItemsEventArgs arg = new BeforeDragDropItemsEventArgs(dropTarget);
                if (sender != null && sender.IsDisposed)
                {
                    return;
                }
                BeforeDragDropItems?.Invoke(sender, arg);
                dropTarget = arg.DropTarget;
            }
        }


        /// <summary>
        /// Checks disposal and the BeforeMergeItems veto before building args. Nothing is returned,
        /// so the handler's work is the only effect.
        /// </summary>
        public static void OnDragDropMaterialsItems(Control sender, DragData dragData, AssetCategory dropHandlerType, Target dropTarget, ulong[] targetNodeHandle, Keys keyPressed = Keys.None, Point mousePoint = default)
        {
            if (DragDropMaterialsItems != null)
            {
                if (sender != null && sender.IsDisposed)
                {
                    return;
                }
                if (IsCancelMergeItems(sender, dragData))
                {
                    return;
                }

                var arg = new DragDropMaterialsItemsEventArgs(dragData, dropHandlerType, dropTarget, targetNodeHandle, keyPressed, mousePoint);
                DragDropMaterialsItems?.Invoke(sender, arg);
            }
        }
        /// <summary>
        /// Determines whether [is cancel merge items] [the specified sender].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="dragData">The drag data.</param>
        /// <returns><c>true</c> if [is cancel merge items] [the specified sender]; otherwise, <c>false</c>.</returns>
        private static bool IsCancelMergeItems(Control sender, DragData dragData)
        {
            // Gives BeforeMergeItems subscribers a chance to veto the merge of the dragged items;
            // with no subscriber the merge goes ahead.
            if (BeforeMergeItems != null)
            {

                ItemsMergeEventArgs arg = new ItemsMergeEventArgs(dragData.ListItems);
                BeforeMergeItems?.Invoke(sender, arg);
                return arg.Cancel;
            }
            return false;
        }
        /// <summary>
        /// Determines whether [is cancel merge items] [the specified sender].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="files">The files.</param>
        /// <returns><c>true</c> if [is cancel merge items] [the specified sender]; otherwise, <c>false</c>.</returns>
        private static bool IsCancelMergeItems(Control sender, List<string> files)
        {
            // Same veto, for a plain list of paths.
            if (BeforeMergeItems != null)
            {
                ItemsMergeEventArgs arg = new ItemsMergeEventArgs(files);
                BeforeMergeItems?.Invoke(sender, arg);
                return arg.Cancel;
            }
            return false;
        }

        /// <summary>
        /// Called when [drag drop items].
        /// </summary>
        /// <param name="dragData">The drag data.</param>
        /// <param name="dropHandlerType">Type of the drop handler.</param>
        /// <param name="dropTarget">The drop target.</param>
        /// <param name="targetNodeHandle">The target node handle.</param>
        /// <param name="keyPressed">相应的按钮</param>
        /// <param name="mousePoint">鼠标的位置</param>
        /// <returns>TextureInfo.</returns>
        public static TextureInfo OnDragDropTextures(Control sender, DragData dragData, AssetCategory dropHandlerType, Target dropTarget, ulong targetNodeHandle = 0, Keys keyPressed = Keys.None, Point mousePoint = default)
        {
            // Runs the disposal and veto checks, then raises DragDropItems with viewport placement
            // on, merging off and no drop action. For bitmap-light assets the file paths are first
            // converted in place. If that conversion fails the handler is skipped, but
            // arg.TextureInfo is still returned.
            if (DragDropItems != null)
            {
                if (sender != null && sender.IsDisposed)
                {
                    return null;
                }
                if (IsCancelMergeItems(sender, dragData))
                {
                    return null;
                }

                {
                    var arg = new DragDropItemsEventArgs(dragData, dropHandlerType, dropTarget, targetNodeHandle,
                        true, false, keyPressed, mousePoint, ModelDropAction.None);
                    if (arg.AssetType != AssetCategory.BitmapLights ||
                        TryPrepareScenePhotometry(sender, arg.Files))
                    {
                        DragDropItems?.Invoke(sender, arg);
                    }
                    return arg.TextureInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Called when [drag drop items].
        /// </summary>
        /// <param name="dragData">The drag data.</param>
        /// <param name="dropHandlerType">Type of the drop handler.</param>
        /// <param name="dropTarget">The drop target.</param>
        /// <param name="targetNodeHandle">The target node handle.</param>
        public static void OnDragDropListItems(Control sender, DragData dragData, AssetCategory dropHandlerType, Target dropTarget, ulong targetNodeHandle = 0)
        {
            // Short overload with no key, mouse point or drop action. It places items in the
            // viewport, does not merge, and returns nothing.
            if (DragDropItems != null)
            {
                if (sender != null && sender.IsDisposed)
                {
                    return;
                }
                if (IsCancelMergeItems(sender, dragData))
                {
                    return;
                }

                {
                    var arg = new DragDropItemsEventArgs(dragData, dropHandlerType, dropTarget, targetNodeHandle,
                        true, false, Keys.None, default, ModelDropAction.None);
                    // 落到 Max 之前必须先烤光度学坐标
                    if (arg.AssetType != AssetCategory.BitmapLights ||
                        TryPrepareScenePhotometry(sender, arg.Files))
                    {
                        DragDropItems?.Invoke(sender, arg);
                    }
                }
            }
        }

        /// <summary>
        /// Called when [drag drop items].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="dragData">The drag data.</param>
        /// <param name="dropHandlerType">Type of the drop handler.</param>
        /// <param name="dropTarget">The drop target.</param>
        /// <param name="targetNodeHandle">The target node handle.</param>
        /// <param name="keyPressed">The key pressed.</param>
        /// <param name="mousePoint">The mouse point.</param>
        /// <param name="dropAction">In-Viewport drag modifier result</param>
        /// <returns>sessionCount</returns>
        public static int OnDragDropListItems(Control sender, DragData dragData, AssetCategory dropHandlerType, Target dropTarget, ulong targetNodeHandle, Keys keyPressed, Point mousePoint, ModelDropAction dropAction)
        {
            // Full overload used with in-viewport modifiers. Returns the session count the handler
            // reports, or 0 when nothing was raised.
            if (DragDropItems != null)
            {
                if (sender != null && sender.IsDisposed)
                {
                    return 0;
                }
                // Releasing a session skips the merge veto, so a BeforeMergeItems cancel cannot
                // stop the handler from closing it.
                if (dropAction != ModelDropAction.ReleaseSession && IsCancelMergeItems(sender, dragData))
                {
                    return 0;
                }
                // Viewport placement covers the two paint actions and None, and only MergeOriginal
                // turns on merging. For example, ReleaseSession sets neither flag.
                bool placeInViewport = dropAction == ModelDropAction.PlaceAndPaint
                    || dropAction == ModelDropAction.PlaceAndPaintOnObject
                    || dropAction == ModelDropAction.None;
                bool mergeIntoScene = dropAction == ModelDropAction.MergeOriginal;
                var arg = new DragDropItemsEventArgs(dragData, dropHandlerType, dropTarget, targetNodeHandle,
                    placeInViewport, mergeIntoScene, keyPressed, mousePoint, dropAction);
                // IES 拖拽导入的 backstop
                if (arg.AssetType != AssetCategory.BitmapLights ||
                    TryPrepareScenePhotometry(sender, arg.Files))
                {
                    DragDropItems?.Invoke(sender, arg);
                }
                return arg.SessionCount;
            }
            return 0;
        }


        /// <summary>
        /// Called when [insert model].
        /// </summary>
        /// <param name="dragData">The drag data.</param>
        public static void OnInsertModel(Control sender, DragData dragData)
        {
            // Inserts as a plain asset merge: viewport target, no node handle, no viewport
            // placement, merge on.
            if (DragDropItems != null)
            {
                if (sender != null && sender.IsDisposed)
                {
                    return;
                }
                if (IsCancelMergeItems(sender, dragData))
                {
                    return;
                }
                var arg = new DragDropItemsEventArgs(dragData, AssetCategory.Asset, Target.ViewPort, 0, false, true, Keys.None, default, ModelDropAction.None);
                DragDropItems?.Invoke(sender, arg);
            }
        }
        /// <summary>
        /// Called when [list path merge].
        /// </summary>
        /// <param name="files">The files.</param>
        /// <param name="useMergeDialog">if set to <c>true</c> [use merge dialog].</param>
        public static void OnMergeModels(Control sender, List<string> files, bool useMergeDialog)
        {
            // The veto runs on the path list before the handler sees it; useMergeDialog is passed
            // through in the args.
            if (MergeModels != null)
            {
                if (sender != null && sender.IsDisposed)
                {
                    return;
                }
                if (IsCancelMergeItems(sender, files))
                {
                    return;
                }

                ListPathEventArgs arg = new ListPathEventArgs(files, useMergeDialog);
                MergeModels?.Invoke(sender, arg);
            }
        }


        /// <summary>
        /// Called when [export to file].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="targetPath">The target path.</param>
        /// <param name="files">The files.</param>
        public static void OnExportModels(Control sender, string targetPath, object exportIdentity, List<string> files)
        {
            // Exports are subject to the same BeforeMergeItems veto as merges; the identity object
            // is passed through untouched.
            if (ExportModels != null)
            {
                if (sender != null && sender.IsDisposed)
                {
                    return;
                }
                if (IsCancelMergeItems(sender, files))
                {
                    return;
                }

                ExportEventArgs arg = new ExportEventArgs(targetPath, files, exportIdentity);
                ExportModels?.Invoke(sender, arg);
            }
        }

        /// <summary>
        /// Called when [replace model].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="file">The file.</param>
        public static void OnReplaceSelection(Control sender, string file)
        {
            // Only absolute paths are sent. The veto runs before the disposal check, so
            // BeforeMergeItems handlers can run even when the sender is already gone.
            if (ReplaceSelection == null || string.IsNullOrWhiteSpace(file) || !AssetPath.IsPathRooted(file))
            {
                return;
            }

            if (IsCancelMergeItems(sender, new List<string> { file }))
            {
                return;
            }

            ListPathEventArgs arg = new ListPathEventArgs(file);
            if (sender != null && sender.IsDisposed)
            {
                return;
            }
            ReplaceSelection?.Invoke(sender, arg);
        }
        /// <summary>
        /// Builds the args from a bool instead of a path, and runs no veto check.
        /// </summary>
        public static void OnReplaceSelectionFromScene(Control sender, bool data)
        {
            if (ReplaceSelection != null)
            {
                if (sender != null && sender.IsDisposed)
                {
                    return;
                }

                ListPathEventArgs arg = new ListPathEventArgs(data);
                ReplaceSelection?.Invoke(sender, arg);
            }
        }

        #endregion

        #region database

        public static event EventHandler<CreateTextureEventArgs> CreateTexture;
        /// <summary>
        /// Called when [create texture].
        /// </summary>
        /// <param name="textureInfo">The texture information.</param>
        public static void OnCreateTexture(TextureInfo textureInfo)
        {
            // Raised with a null sender; nothing comes back to the caller.
            if (CreateTexture != null)
            {
                CreateTextureEventArgs arg = new CreateTextureEventArgs(textureInfo);
                CreateTexture(null, arg);
            }
        }

        #endregion

        #region Batch Render

        /// <summary>
        /// 前处理
        /// </summary>
        public static event EventHandler<CancelEventArgs> BeforeRender;

        /// <summary>
        /// 渲染处理
        /// </summary>
        public static event EventHandler<BatchRenderRelinkEventArgs> StartRender;

        /// <summary>
        /// 渲染后的
        /// </summary>
        public static event EventHandler<EventArgs> AfterRender;

        /// <summary>
        /// Called when [before render].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>bool.</returns>
        public static bool OnBeforeRender(Control sender)
        {
            // Returns the handler's Cancel flag, so true means stop. Without a subscriber false is
            // returned and rendering goes ahead.
            if (BeforeRender == null)
            {
                return false;
            }
            CancelEventArgs arg = new CancelEventArgs();
            BeforeRender(sender, arg);
            return arg.Cancel;
        }

        /// <summary>
        /// Called when [start render].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="listView">The list view.</param>
        /// <param name="type">The type.</param>
        /// <param name="files">The files.</param>
        /// <param name="renderLog">The render log.</param>
        /// <param name="overwriteExistingImages">if set to <c>true</c> [overwrite existing images].</param>
        /// <returns>bool.</returns>
        public static bool OnStartRender(Control sender, ListView listView, AssetCategory type, List<string> files, ref StringBuilder renderLog, bool overwriteExistingImages = true)
        {
            // An empty file list returns false without raising. Afterwards the handler's log
            // replaces the caller's StringBuilder through the ref parameter, and the return value
            // is the args' Stop flag.
            if (StartRender == null || files.Count == 0)
            {
                return false;
            }
            BatchRenderRelinkEventArgs arg = new BatchRenderRelinkEventArgs(listView, type, files.ToArray(), overwriteExistingImages);
            StartRender(sender, arg);
            renderLog = arg.Log;
            return arg.Stop;
        }

        /// <summary>
        /// Called when [start render].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="listView">The list view.</param>
        /// <param name="type">The type.</param>
        /// <param name="files">The files.</param>
        /// <param name="renderLog">The render log.</param>
        /// <param name="overwriteExistingImages">if set to <c>true</c> [overwrite existing images].</param>
        /// <returns>bool.</returns>
        public static bool OnStartRender(Control sender, ListView listView, AssetCategory type, List<ListViewItem> files, ref StringBuilder renderLog, bool overwriteExistingImages = true)
        {
            // Same as the path overload, but the list items themselves go into the args.
            if (StartRender == null || files.Count == 0)
            {
                return false;
            }
            BatchRenderRelinkEventArgs arg = new BatchRenderRelinkEventArgs(listView, type, files.ToArray(), overwriteExistingImages);
            StartRender(sender, arg);
            renderLog = arg.Log;
            return arg.Stop;
        }

        /// <summary>
        /// Called when [after render].
        /// </summary>
        /// <param name="sender">The sender.</param>
        public static void OnAfterRender(Control sender)
        {
            // Raised only through the null-conditional call, with EventArgs.Empty as the args.
            AfterRender?.Invoke(sender, EventArgs.Empty);
        }

        #endregion

        #region Batch Relink

        /// <summary>
        /// Called when [add to database].
        /// </summary>
        public static event EventHandler<ListPathEventArgs> AddtoBatchRenderRelink;
        /// <summary>
        /// Called when [add toBatch render relink].
        /// </summary>
        /// <param name="batchFiles">The batch files.</param>
        public static void OnAddtoBatchRenderRelink(Control sender, List<string> batchFiles)
        {
            // Empty lists and a missing subscriber are no-ops.
            if (AddtoBatchRenderRelink == null || batchFiles.Count == 0)
            {
                return;
            }
            ListPathEventArgs arg = new ListPathEventArgs(batchFiles);
            AddtoBatchRenderRelink?.Invoke(sender, arg);
        }

        /// <summary>
        /// 批处理相关
        /// </summary>
        public static event EventHandler<CancelEventArgs> BeforeRenderRelink;

        /// <summary>
        /// 批处理相关
        /// </summary>
        public static event EventHandler<BatchRenderRelinkEventArgs> StartBatchRender;

        /// <summary>
        /// 处理结束
        /// </summary>
        public static event EventHandler<EventArgs> AfterRenderRelink;

        /// <summary>
        /// Called when [before render relink].
        /// </summary>
        public static void OnBeforeRenderRelink(Control sender, CancelEventArgs args)
        {
            // The caller's args object is raised directly, so any Cancel a handler sets is visible
            // to the caller afterwards.
            BeforeRenderRelink?.Invoke(sender, args);
        }
        /// <summary>
        /// Called when [after render relink].
        /// </summary>
        public static void OnAfterRenderRelink(Control sender)
        {
            AfterRenderRelink?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Called when [start batch render].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="listView">The list view.</param>
        /// <param name="type">The type.</param>
        /// <param name="files">The files.</param>
        /// <param name="renderLog">The render log.</param>
        /// <param name="overwriteExistingImages">if set to <c>true</c> [overwrite existing images].</param>
        /// <returns><c>true</c> if stopped, <c>false</c> otherwise.</returns>
        public static bool OnStartBatchRender(Control sender, ListView listView, AssetCategory type, List<string> files, ref StringBuilder renderLog, bool overwriteExistingImages = true)
        {
            // Same contract as OnStartRender, but raises StartBatchRender; true means the handler
            // asked to stop.
            if (StartBatchRender == null || files.Count == 0)
            {
                return false;
            }
            BatchRenderRelinkEventArgs arg = new BatchRenderRelinkEventArgs(listView, type, files.ToArray(), overwriteExistingImages);
            StartBatchRender(sender, arg);
            renderLog = arg.Log;
            return arg.Stop;
        }

        #endregion

        #region Gallery:list Preview

        /// <summary>
        /// Called when [select dependency objects].
        /// </summary>
        public static event EventHandler<SelectObjectsEventArgs> SelectDependencyObjects;

        /// <summary>
        /// Called when [assign web file].
        /// </summary>
        public static event EventHandler<ListPathEventArgs> AssignWebFile;

        /// <summary>
        /// Called when [add to database].
        /// </summary>
        public static event EventHandler<AddToDatabaseEventArgs> AddToGalleryDatabase;

        /// <summary>
        /// Called when [add to database].
        /// </summary>
        public static event EventHandler<AddMaterialsToDatabaseEventArgs> AddItemsToGalleryDatabase;

        /// <summary>
        /// Called when [sort gallery database].
        /// </summary>
        public static event EventHandler<SortGalleryEventArgs> SortGalleryDatabase;

        /// <summary>
        /// Raised by OnReclassifyFiles with a null sender and the cleaned-up file list.
        /// </summary>
        public static event EventHandler<ReclassifyFilesEventArgs> ReclassifyFiles;

        /// <summary>
        /// Blank entries are dropped and duplicates removed case-insensitively before raising,
        /// keeping the first spelling; for example A.max, a.MAX and an empty entry become just
        /// A.max. Null input, or nothing left after cleaning, raises no event.
        /// </summary>
        public static void OnReclassifyFiles(IEnumerable<string> files, AssetCategory type)
        {
            var normalized = files?
                .Where(file => !string.IsNullOrWhiteSpace(file))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (ReclassifyFiles == null || normalized == null || normalized.Count == 0)
            {
                return;
            }

            ReclassifyFiles(null, new ReclassifyFilesEventArgs(normalized, type));
        }


        /// <summary>
        /// Forwards the priority lists, exclusions, item ids, selection flag and progress bar
        /// unchanged, with a null sender.
        /// </summary>
        public static void OnSortGallery(IEnumerable<string> sortingHigh, IEnumerable<string> sortingLow, IEnumerable<string> exclusions, IEnumerable<long> processItems, bool selectionOnly, System.Windows.Forms.ProgressBar progressBar)
        {
            if (SortGalleryDatabase == null)
            {
                return;
            }
            SortGalleryEventArgs arg = new SortGalleryEventArgs(sortingHigh, sortingLow, exclusions, processItems, selectionOnly, progressBar);
            SortGalleryDatabase(null, arg);
        }
        /// <summary>
        /// Called when [add gallery to database].
        /// </summary>
        /// <param name="parentFile">The parent file.</param>
        /// <param name="files">The files.</param>
        /// <param name="type">The type.</param>
        public static void OnAddGalleryToDatabase(string parentFile, string[] files, AssetCategory type, bool silentMode = false)
        {
            // Raised only for a non-blank parent file and at least one file.
            if (AddToGalleryDatabase == null || string.IsNullOrWhiteSpace(parentFile) || !files.Any())
            {
                return;
            }
            var arg = new AddToDatabaseEventArgs(parentFile, files, type, silentMode);
            AddToGalleryDatabase(null, arg);
        }

        /// <summary>
        /// Batch form keyed by parent path. It can insert at the front, and its replace-folder set
        /// is merged into the args' own set. Returns the raised args so the caller can read what
        /// the handler recorded, or null when nothing was raised.
        /// </summary>
        public static AddToDatabaseEventArgs OnAddGalleryToDatabase(Dictionary<string, List<string>> batchData, AssetCategory type, bool silentMode = false, bool insertAtFirst = false, IEnumerable<string> replaceFolders = null)
        {
            if (AddToGalleryDatabase == null || batchData == null || !batchData.Any())
            {
                return null;
            }
            var arg = new AddToDatabaseEventArgs(batchData, type, silentMode)
            {
                InsertAtFirst = insertAtFirst
            };
            if (replaceFolders != null)
            {
                arg.ReplaceGalleryFolders.UnionWith(replaceFolders);
            }
            AddToGalleryDatabase(null, arg);
            return arg;
        }

        public static void OnAddToMaterialsGalleryToDatabase(TreeNode matFolder, ListViewItem parentItem, string[] files, bool silentMode = false)
        {
            // Needs a subscriber, a parent item and at least one file. matFolder is not checked
            // and is passed as is.
            if (AddItemsToGalleryDatabase == null || parentItem == null || !files.Any())
            {
                return;
            }
            var arg = new AddMaterialsToDatabaseEventArgs(matFolder, parentItem, files, silentMode);
            AddItemsToGalleryDatabase(null, arg);
        }
        /// <summary>
        /// Selects the gallery scene objects.
        /// </summary>
        /// <param name="listItems">The list items.</param>
        public static void OnSelectDependencyObjects(Control sender, ListViewItem[] listItems)
        {
            // Empty input or no subscriber is a no-op; otherwise the selected list items go to the
            // handler.
            if (SelectDependencyObjects == null || listItems.Length == 0)
            {
                return;
            }
            SelectObjectsEventArgs arg = new SelectObjectsEventArgs(listItems);
            SelectDependencyObjects(sender, arg);
        }

        public static void OnSelectDependencyObjects(Control sender, string[] itemLinks, bool findMissing)
        {
            // Same event fed with item links instead of list items; findMissing is passed through.
            if (SelectDependencyObjects == null || itemLinks.Length == 0)
            {
                return;
            }
            SelectObjectsEventArgs arg = new SelectObjectsEventArgs(itemLinks, findMissing);
            SelectDependencyObjects(sender, arg);
        }

        /// <summary>
        /// 把即将交给 Max 的 IES/LDT 烤成场景内坐标。
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="files">The files.</param>
        private static bool TryPrepareScenePhotometry(Control sender, string[] files)
        {
            // Maps every path through PhotometricFiles.EnsureSceneIes and copies the results back
            // into the same array, so holders of that array, such as the drag-drop args, see the
            // new paths. The copy happens only after every file has converted, so on failure the
            // array is unchanged. The error is then logged and shown in a message box owned by
            // sender, and false tells the caller to skip its handler.
            try
            {
                var resolved = files.Select(PhotometricFiles.EnsureSceneIes).ToArray();
                Array.Copy(resolved, files, resolved.Length);
                return true;
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex);
                MessageBox.Show(sender, ex.Message, "LDT to IES", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Called when [assign web file].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="iesFile">The ies file.</param>
        public static void OnAssignWebFile(Control sender, string iesFile)
        {
            if (AssignWebFile == null || string.IsNullOrWhiteSpace(iesFile) || !AssetPath.IsPathRooted(iesFile))
            {
                return;
            }

            // A one-element array, so the in-place rewrite by TryPrepareScenePhotometry can be
            // read back from arr[0].
            var arr = new[] { iesFile };
            if (!TryPrepareScenePhotometry(sender, arr))
            {
                return;
            }

            ListPathEventArgs arg = new ListPathEventArgs(arr[0]);
            AssignWebFile(sender, arg);
        }

        /// <summary>
        /// Called when [fill xref list].
        /// </summary>
        public static event EventHandler<FillXrefListEventArgs> FillXrefList;

        /// <summary>
        /// Raised by the first OnSearchDataBaseAssets overload; the handler fills ResolvedAssets.
        /// </summary>
        public static event EventHandler<SearchDataBaseAssetsEventArgs> SearchDataBaseAssets;

        /// <summary>
        /// Called when [fill xref list].
        /// </summary>
        /// <param name="maxFile">The max file.</param>
        public static void OnFillXrefList(Control sender, object maxFile)
        {
            // maxFile is passed through as an untyped object with no checks.
            if (FillXrefList == null)
            {
                return;
            }
            FillXrefListEventArgs arg = new FillXrefListEventArgs(maxFile);
            FillXrefList(sender, arg);
        }

        /// <summary>
        /// 搜索数据库里的资产
        /// Called when [search data base assets].
        /// </summary>
        public static string[] OnSearchDataBaseAssets(string[] assets)
        {
            // Blank entries are removed before raising. After the handler runs, resolved paths
            // that do not exist on disk are dropped, so only existing files come back.
            if (SearchDataBaseAssets == null || assets == null || assets.Length == 0)
            {
                return Array.Empty<string>();
            }
            var fileList = assets.ToList();
            //清除空选项
            fileList.RemoveAll(string.IsNullOrWhiteSpace);
            if (fileList.Count == 0)
            {
                return Array.Empty<string>();
            }
            SearchDataBaseAssetsEventArgs arg = new SearchDataBaseAssetsEventArgs(fileList.ToArray());
            SearchDataBaseAssets(null, arg);
            if (arg.ResolvedAssets.Length != 0)
            {
                var resolvedAssets = arg.ResolvedAssets.ToList();
                resolvedAssets.RemoveAll(file => !FileEx.Exists(file));
                arg.ResolvedAssets = resolvedAssets.ToArray();
            }
            return arg.ResolvedAssets;

        }

        /// <summary>
        /// Resolves through the database first, then keeps only the results found under the given
        /// directories, grouped in directory order.
        /// </summary>
        public static string[] OnSearchDataBaseAssets(string[] assets, string[] searchDirectories, bool firstFileOnly)
        {
            // Checks each search directory in turn: a path is claimed by the first directory that
            // contains it and then removed from the pool. With firstFileOnly, only the first path
            // per file name, ignoring case, is kept across all directories. Paths under none of
            // the directories are dropped. With no files, no directories or only blank ones, the
            // input is returned whole. Example: directory D:\lib with paths D:\lib\a\x.jpg,
            // D:\lib\b\x.jpg and E:\y.jpg under firstFileOnly gives D:\lib\a\x.jpg alone.
            IEnumerable<string> LocaleSearch(IReadOnlyCollection<string> assetFiles, IReadOnlyCollection<string> searchDirs)
            {
                if (assetFiles.Count == 0 || searchDirs.Count == 0 || searchDirs.All(string.IsNullOrWhiteSpace))
                {
                    return assetFiles;
                }
                var assetsSet = assetFiles.ToList();

                var localeAssetFiles = new List<string>();

                HashSet<string> uniqueFileNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var searchDir in searchDirs)
                {
                    if (string.IsNullOrWhiteSpace(searchDir))
                    {
                        continue;
                    }

                    // The trailing separator added before normalising stops D:\lib from also
                    // matching paths under D:\library.
                    var directory = Path.GetFullPath($"{searchDir}\\");
                    // Thanks to the short-circuit &&, the file-name set is only touched for paths
                    // already under this directory, so names outside it do not block later
                    // matches.
                    var filesInDir = assetsSet.Where(file =>
                        file.StartsWith(directory, StringComparison.OrdinalIgnoreCase) &&
                        (!firstFileOnly || uniqueFileNames.Add(Path.GetFileName(file)))).ToList();
                    localeAssetFiles.AddRange(filesInDir);

                    // Removing claimed paths keeps a later, broader directory from taking them a
                    // second time.
                    _ = assetsSet.RemoveAll(file => filesInDir.Contains(file));
                }

                return localeAssetFiles;

            }

            // Times the whole search for the log line; whole seconds and the leftover milliseconds
            // are logged separately.
            var dateTime = DateTime.Now;
            var missing = OnSearchDataBaseAssets(assets);
            var result = LocaleSearch(missing, searchDirectories).ToArray();
            var ts = (DateTime.Now - dateTime);
            Logging.Instance.Info($"Search missing assets.Find {result.Length} from {assets.Length} in {(int)ts.TotalSeconds}s {ts.Milliseconds}ms");
            return result;
        }

        #endregion

    }

}
