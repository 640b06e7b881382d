/*
 * Routes window checks, license queries and data calls to one of six native libraries, picked on
 * each call by a Product.Plugin value. Each wrapper is a switch that passes its arguments
 * unchanged to a same-named extern in a private nested class, and each nested class binds its
 * externs to its own DLL through a constant file name. The managed side keeps no state of its own:
 * anything carried between calls, such as the callback handed to BeginData, lives inside the
 * selected library. Because every call names the plugin again, related calls like BeginData,
 * DataProcess and RemoveData only reach the same library, and so the same native state, when
 * callers pass the same plugin value each time. BatchRenderRelink_2 has no IsMaterialQTeditor_1
 * import, so that one operation throws for it.
 */
using System;
using System.Runtime.InteropServices;
using Prinotix.WinApi.Drawing;
using Product = Prinotix.Product;

namespace Prinotix.WinApi.Window
{
    public static partial class DragDropTarget
    {
        /// <summary>
        /// Signature of the callback handed to the native BeginData. StdCall must match the
        /// convention the library uses when it calls the pointer, because on x86 a mismatch leaves
        /// the stack unbalanced. The single IntPtr argument arrives raw with no size or type
        /// attached, so the handler has to know how to read it, for example with the Marshal class.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void UpdateData(IntPtr data);

        #region Properties

        /// <summary>
        /// Argument block for DataProcess, passed by value. A C# struct gets sequential layout by
        /// default, so the field order here is the binary layout the native side reads: reordering,
        /// inserting or retyping a field changes what every DataProcess import receives. It holds
        /// only IntPtr and Int32 fields, so it is blittable and copied without conversion. Every
        /// IntPtr must point at memory the caller allocated and keeps alive until DataProcess
        /// returns, since nothing in the struct pins or owns it.
        /// </summary>
        public struct ArraysData
        {
            /// <summary>
            /// Raw pointer rather than string, so no string marshaling happens. The caller must
            /// allocate the text in the encoding the native reader expects and free it afterwards.
            /// </summary>
            public IntPtr filename;
            /// <summary>
            /// Declared Int32 rather than bool, so it crosses as a plain 4-byte value. A C# bool
            /// field would make the whole struct non-blittable.
            /// </summary>
            public Int32 useMetaData;
            /// <summary>
            /// Like the other pointer fields, this refers to a caller-owned block whose element
            /// layout this struct does not describe, so that layout has to agree with what the
            /// native reader walks.
            /// </summary>
            public IntPtr guids;
            public IntPtr types;
            /// <summary>
            /// oldPathArray and newPathArray are independent pointers, and nothing on the managed
            /// side ties them to each other or to arraySize.
            /// </summary>
            public IntPtr oldPathArray;
            public IntPtr newPathArray;
            /// <summary>
            /// A plain Int32 with no enum guarding it here, so any value, including negative ones,
            /// reaches native code.
            /// </summary>
            public Int32 type;
            /// <summary>
            /// Being Int32, it cannot express counts above 2,147,483,647. Nothing on the managed
            /// side compares it with the blocks behind the pointer fields.
            /// </summary>
            public Int32 arraySize;
        }

        #endregion

        #region Method Public

        /// <summary>
        /// Forwards all four arguments unchanged to the selected library and returns its answer. No
        /// argument is checked here, so a zero hwnd or list reaches native code as is.
        /// </summary>
        public static bool IsMaterialParameterEditor(Product.Plugin plugin, IntPtr hwnd, IntPtr list, bool matEditorOpen, bool matEditorBasic)
        {
            // Each case maps one enum member to the nested class of the same name. This six-way
            // shape repeats in every wrapper, so adding a plugin means a new nested class plus a
            // case in each switch. Any other value, including an undefined integer cast to
            // Product.Plugin, falls to default.
            switch (plugin)
            {
                case Product.Plugin.ProjectManager_3:
                    return ProjectManager_3.IsMaterialParameterEditor_1(hwnd, list, matEditorOpen, matEditorBasic);
                case Product.Plugin.FilePathFinderPro_4:
                    return FilePathFinderPro_4.IsMaterialParameterEditor_1(hwnd, list, matEditorOpen, matEditorBasic);
                case Product.Plugin.BatchRenderRelink_2:
                    return BatchRenderRelink_2.IsMaterialParameterEditor_1(hwnd, list, matEditorOpen, matEditorBasic);
                case Product.Plugin.FilePathFinderLight_4:
                    return FilePathFinderLight_4.IsMaterialParameterEditor_1(hwnd, list, matEditorOpen, matEditorBasic);
                case Product.Plugin.ModelsManager_2:
                    return ModelsManager_2.IsMaterialParameterEditor_1(hwnd, list, matEditorOpen, matEditorBasic);
                case Product.Plugin.MaterialsManager_2:
                    return MaterialsManager_2.IsMaterialParameterEditor_1(hwnd, list, matEditorOpen, matEditorBasic);
                default:
                    // Thrown before any extern is called, so no DLL is loaded for a bad value. The
                    // exception carries the value as ActualValue, and the null message lets the
                    // exception supply its default text.
                    throw new ArgumentOutOfRangeException(nameof(plugin), plugin, null);
            }
        }

        /// <summary>
        /// Takes a root window as well as hwnd and forwards both untouched, together with list and
        /// the two flags.
        /// </summary>
        public static bool IsMaterialQTeditor(Product.Plugin plugin, IntPtr hwndRoot, IntPtr hwnd, IntPtr list, bool matEditorOpen, bool matEditorBasic)
        {
            // Only five plugins are listed. BatchRenderRelink_2 has no IsMaterialQTeditor_1
            // import, so passing it falls to default and throws ArgumentOutOfRangeException,
            // exactly as an unknown value would. A case for it would not compile without a
            // matching extern in its nested class.
            switch (plugin)
            {
                case Product.Plugin.ProjectManager_3:
                    return ProjectManager_3.IsMaterialQTeditor_1(hwndRoot, hwnd, list, matEditorOpen, matEditorBasic);
                case Product.Plugin.FilePathFinderPro_4:
                    return FilePathFinderPro_4.IsMaterialQTeditor_1(hwndRoot, hwnd, list, matEditorOpen, matEditorBasic);
                case Product.Plugin.FilePathFinderLight_4:
                    return FilePathFinderLight_4.IsMaterialQTeditor_1(hwndRoot, hwnd, list, matEditorOpen, matEditorBasic);
                case Product.Plugin.ModelsManager_2:
                    return ModelsManager_2.IsMaterialQTeditor_1(hwndRoot, hwnd, list, matEditorOpen, matEditorBasic);
                case Product.Plugin.MaterialsManager_2:
                    return MaterialsManager_2.IsMaterialQTeditor_1(hwndRoot, hwnd, list, matEditorOpen, matEditorBasic);
                default:
                    throw new ArgumentOutOfRangeException(nameof(plugin), plugin, null);
            }
        }

        /// <summary>
        /// viewName reaches native code as a null-terminated UTF-16 string because the import marks
        /// it LPWStr. A null viewName arrives as a null pointer, and an embedded null character
        /// ends the string early for the native reader.
        /// </summary>
        public static bool IsSlateMaterialEditorView(Product.Plugin plugin, IntPtr hwnd, IntPtr list, string viewName, bool matEditorOpen, bool matEditorBasic)
        {
            switch (plugin)
            {
                case Product.Plugin.ProjectManager_3:
                    return ProjectManager_3.IsSlateMaterialEditorView_1(hwnd, list, viewName, matEditorOpen, matEditorBasic);
                case Product.Plugin.FilePathFinderPro_4:
                    return FilePathFinderPro_4.IsSlateMaterialEditorView_1(hwnd, list, viewName, matEditorOpen, matEditorBasic);
                case Product.Plugin.BatchRenderRelink_2:
                    return BatchRenderRelink_2.IsSlateMaterialEditorView_1(hwnd, list, viewName, matEditorOpen, matEditorBasic);
                case Product.Plugin.FilePathFinderLight_4:
                    return FilePathFinderLight_4.IsSlateMaterialEditorView_1(hwnd, list, viewName, matEditorOpen, matEditorBasic);
                case Product.Plugin.ModelsManager_2:
                    return ModelsManager_2.IsSlateMaterialEditorView_1(hwnd, list, viewName, matEditorOpen, matEditorBasic);
                case Product.Plugin.MaterialsManager_2:
                    return MaterialsManager_2.IsSlateMaterialEditorView_1(hwnd, list, viewName, matEditorOpen, matEditorBasic);
                default:
                    throw new ArgumentOutOfRangeException(nameof(plugin), plugin, null);
            }
        }

        /// <summary>
        /// This is the only check with no bool flags: it forwards a root window, the window itself
        /// and list.
        /// </summary>
        public static bool IsBitmapTextureSlot(Product.Plugin plugin, IntPtr hwndRoot, IntPtr hwnd, IntPtr list)
        {
            switch (plugin)
            {
                case Product.Plugin.ProjectManager_3:
                    return ProjectManager_3.IsBitmapTextureSlot_1(hwndRoot, hwnd, list);
                case Product.Plugin.FilePathFinderPro_4:
                    return FilePathFinderPro_4.IsBitmapTextureSlot_1(hwndRoot, hwnd, list);
                case Product.Plugin.BatchRenderRelink_2:
                    return BatchRenderRelink_2.IsBitmapTextureSlot_1(hwndRoot, hwnd, list);
                case Product.Plugin.FilePathFinderLight_4:
                    return FilePathFinderLight_4.IsBitmapTextureSlot_1(hwndRoot, hwnd, list);
                case Product.Plugin.ModelsManager_2:
                    return ModelsManager_2.IsBitmapTextureSlot_1(hwndRoot, hwnd, list);
                case Product.Plugin.MaterialsManager_2:
                    return MaterialsManager_2.IsBitmapTextureSlot_1(hwndRoot, hwnd, list);
                default:
                    throw new ArgumentOutOfRangeException(nameof(plugin), plugin, null);
            }
        }

        /// <summary>
        /// The last flag is named matEditorAdvanced here, while the other material checks take
        /// matEditorBasic. The wrapper only passes the value along, so callers must supply the
        /// meaning this particular export expects.
        /// </summary>
        public static bool IsMaterialEditor(Product.Plugin plugin, IntPtr hwnd, IntPtr list, bool matEditorOpen, bool matEditorAdvanced)
        {
            switch (plugin)
            {
                case Product.Plugin.ProjectManager_3:
                    return ProjectManager_3.IsMaterialEditor_1(hwnd, list, matEditorOpen, matEditorAdvanced);
                case Product.Plugin.FilePathFinderPro_4:
                    return FilePathFinderPro_4.IsMaterialEditor_1(hwnd, list, matEditorOpen, matEditorAdvanced);
                case Product.Plugin.BatchRenderRelink_2:
                    return BatchRenderRelink_2.IsMaterialEditor_1(hwnd, list, matEditorOpen, matEditorAdvanced);
                case Product.Plugin.FilePathFinderLight_4:
                    return FilePathFinderLight_4.IsMaterialEditor_1(hwnd, list, matEditorOpen, matEditorAdvanced);
                case Product.Plugin.ModelsManager_2:
                    return ModelsManager_2.IsMaterialEditor_1(hwnd, list, matEditorOpen, matEditorAdvanced);
                case Product.Plugin.MaterialsManager_2:
                    return MaterialsManager_2.IsMaterialEditor_1(hwnd, list, matEditorOpen, matEditorAdvanced);
                default:
                    throw new ArgumentOutOfRangeException(nameof(plugin), plugin, null);
            }
        }

        /// <summary>
        /// numSubWindows is forwarded as a 32-bit signed value, and negative numbers are not
        /// rejected here.
        /// </summary>
        public static bool IsEnvironmentDialog(Product.Plugin plugin, IntPtr hwnd, IntPtr list, int numSubWindows)
        {
            switch (plugin)
            {
                case Product.Plugin.ProjectManager_3:
                    return ProjectManager_3.IsEnvironmentDialog_1(hwnd, list, numSubWindows);
                case Product.Plugin.FilePathFinderPro_4:
                    return FilePathFinderPro_4.IsEnvironmentDialog_1(hwnd, list, numSubWindows);
                case Product.Plugin.BatchRenderRelink_2:
                    return BatchRenderRelink_2.IsEnvironmentDialog_1(hwnd, list, numSubWindows);
                case Product.Plugin.FilePathFinderLight_4:
                    return FilePathFinderLight_4.IsEnvironmentDialog_1(hwnd, list, numSubWindows);
                case Product.Plugin.ModelsManager_2:
                    return ModelsManager_2.IsEnvironmentDialog_1(hwnd, list, numSubWindows);
                case Product.Plugin.MaterialsManager_2:
                    return MaterialsManager_2.IsEnvironmentDialog_1(hwnd, list, numSubWindows);
                default:
                    throw new ArgumentOutOfRangeException(nameof(plugin), plugin, null);
            }
        }

        /// <summary>
        /// Has the same parameter list as IsEnvironmentDialog and differs only in which export it
        /// reaches.
        /// </summary>
        public static bool IsRenderDialog(Product.Plugin plugin, IntPtr hwnd, IntPtr list, int numSubWindows)
        {
            switch (plugin)
            {
                case Product.Plugin.ProjectManager_3:
                    return ProjectManager_3.IsRenderDialog_1(hwnd, list, numSubWindows);
                case Product.Plugin.FilePathFinderPro_4:
                    return FilePathFinderPro_4.IsRenderDialog_1(hwnd, list, numSubWindows);
                case Product.Plugin.BatchRenderRelink_2:
                    return BatchRenderRelink_2.IsRenderDialog_1(hwnd, list, numSubWindows);
                case Product.Plugin.FilePathFinderLight_4:
                    return FilePathFinderLight_4.IsRenderDialog_1(hwnd, list, numSubWindows);
                case Product.Plugin.ModelsManager_2:
                    return ModelsManager_2.IsRenderDialog_1(hwnd, list, numSubWindows);
                case Product.Plugin.MaterialsManager_2:
                    return MaterialsManager_2.IsRenderDialog_1(hwnd, list, numSubWindows);
                default:
                    throw new ArgumentOutOfRangeException(nameof(plugin), plugin, null);
            }
        }

        /// <summary>
        /// Forwards hwnd and list only; the result is whatever the selected export returns.
        /// </summary>
        public static bool IsCommandPanel(Product.Plugin plugin, IntPtr hwnd, IntPtr list)
        {
            switch (plugin)
            {
                case Product.Plugin.ProjectManager_3:
                    return ProjectManager_3.IsCommandPanel_1(hwnd, list);
                case Product.Plugin.FilePathFinderPro_4:
                    return FilePathFinderPro_4.IsCommandPanel_1(hwnd, list);
                case Product.Plugin.BatchRenderRelink_2:
                    return BatchRenderRelink_2.IsCommandPanel_1(hwnd, list);
                case Product.Plugin.FilePathFinderLight_4:
                    return FilePathFinderLight_4.IsCommandPanel_1(hwnd, list);
                case Product.Plugin.ModelsManager_2:
                    return ModelsManager_2.IsCommandPanel_1(hwnd, list);
                case Product.Plugin.MaterialsManager_2:
                    return MaterialsManager_2.IsCommandPanel_1(hwnd, list);
                default:
                    throw new ArgumentOutOfRangeException(nameof(plugin), plugin, null);
            }
        }

        /// <summary>
        /// cursor is passed through untouched as an int. The range of values it may take is set by
        /// the native export, not checked here.
        /// </summary>
        public static bool IsViewport(Product.Plugin plugin, IntPtr hwnd, IntPtr list, int cursor)
        {
            switch (plugin)
            {
                case Product.Plugin.ProjectManager_3:
                    return ProjectManager_3.IsViewport_1(hwnd, list, cursor);
                case Product.Plugin.FilePathFinderPro_4:
                    return FilePathFinderPro_4.IsViewport_1(hwnd, list, cursor);
                case Product.Plugin.BatchRenderRelink_2:
                    return BatchRenderRelink_2.IsViewport_1(hwnd, list, cursor);
                case Product.Plugin.FilePathFinderLight_4:
                    return FilePathFinderLight_4.IsViewport_1(hwnd, list, cursor);
                case Product.Plugin.ModelsManager_2:
                    return ModelsManager_2.IsViewport_1(hwnd, list, cursor);
                case Product.Plugin.MaterialsManager_2:
                    return MaterialsManager_2.IsViewport_1(hwnd, list, cursor);
                default:
                    throw new ArgumentOutOfRangeException(nameof(plugin), plugin, null);
            }
        }

        /// <summary>
        /// Like the other checks, it returns exactly what the selected export answers on every
        /// call, with nothing cached between calls.
        /// </summary>
        public static bool IsAcceptFiles(Product.Plugin plugin, IntPtr hwnd, IntPtr list)
        {
            switch (plugin)
            {
                case Product.Plugin.ProjectManager_3:
                    return ProjectManager_3.IsAcceptFiles_1(hwnd, list);
                case Product.Plugin.FilePathFinderPro_4:
                    return FilePathFinderPro_4.IsAcceptFiles_1(hwnd, list);
                case Product.Plugin.BatchRenderRelink_2:
                    return BatchRenderRelink_2.IsAcceptFiles_1(hwnd, list);
                case Product.Plugin.FilePathFinderLight_4:
                    return FilePathFinderLight_4.IsAcceptFiles_1(hwnd, list);
                case Product.Plugin.ModelsManager_2:
                    return ModelsManager_2.IsAcceptFiles_1(hwnd, list);
                case Product.Plugin.MaterialsManager_2:
                    return MaterialsManager_2.IsAcceptFiles_1(hwnd, list);
                default:
                    throw new ArgumentOutOfRangeException(nameof(plugin), plugin, null);
            }
        }

        #endregion

        #region Method Private

        /// <summary>
        /// Returns the native result as an opaque IntPtr. This method neither reads nor frees it,
        /// so whatever it points to is owned and released by the selected library's own rules.
        /// IntPtr.Zero passes through like any other value.
        /// </summary>
        internal static IntPtr GetChildWindows(Product.Plugin plugin, IntPtr hwnd)
        {
            switch (plugin)
            {
                case Product.Plugin.ProjectManager_3:
                    return ProjectManager_3.AllChildWindows(hwnd);
                case Product.Plugin.FilePathFinderPro_4:
                    return FilePathFinderPro_4.AllChildWindows(hwnd);
                case Product.Plugin.BatchRenderRelink_2:
                    return BatchRenderRelink_2.AllChildWindows(hwnd);
                case Product.Plugin.FilePathFinderLight_4:
                    return FilePathFinderLight_4.AllChildWindows(hwnd);
                case Product.Plugin.ModelsManager_2:
                    return ModelsManager_2.AllChildWindows(hwnd);
                case Product.Plugin.MaterialsManager_2:
                    return MaterialsManager_2.AllChildWindows(hwnd);
                default:
                    throw new ArgumentOutOfRangeException(nameof(plugin), plugin, null);
            }
        }

        /// <summary>
        /// POINT is passed by value, so its managed layout must match the native one. The two bool
        /// flags have no MarshalAs attribute in the imports, but they are still marshaled as a
        /// 4-byte BOOL, the P/Invoke default for bool parameters.
        /// </summary>
        internal static IntPtr GetWindowFromPoint(Product.Plugin plugin, POINT point, bool toplevel, bool enabledOnly)
        {
            switch (plugin)
            {
                case Product.Plugin.ProjectManager_3:
                    return ProjectManager_3.GetWindowFromPoint_1(point, toplevel, enabledOnly);
                case Product.Plugin.FilePathFinderPro_4:
                    return FilePathFinderPro_4.GetWindowFromPoint_1(point, toplevel, enabledOnly);
                case Product.Plugin.BatchRenderRelink_2:
                    return BatchRenderRelink_2.GetWindowFromPoint_1(point, toplevel, enabledOnly);
                case Product.Plugin.FilePathFinderLight_4:
                    return FilePathFinderLight_4.GetWindowFromPoint_1(point, toplevel, enabledOnly);
                case Product.Plugin.ModelsManager_2:
                    return ModelsManager_2.GetWindowFromPoint_1(point, toplevel, enabledOnly);
                case Product.Plugin.MaterialsManager_2:
                    return MaterialsManager_2.GetWindowFromPoint_1(point, toplevel, enabledOnly);
                default:
                    throw new ArgumentOutOfRangeException(nameof(plugin), plugin, null);
            }
        }

        /// <summary>
        /// x and y go as two separate Int32 values rather than a POINT. The Int32 result is
        /// returned without any interpretation.
        /// </summary>
        public static Int32 GetWindowInfoEx(Product.Plugin plugin, Int32 x, Int32 y, bool toplevel)
        {
            switch (plugin)
            {
                case Product.Plugin.ProjectManager_3:
                    return ProjectManager_3.GetWindowInfoEx_1(x, y, toplevel);
                case Product.Plugin.FilePathFinderPro_4:
                    return FilePathFinderPro_4.GetWindowInfoEx_1(x, y, toplevel);
                case Product.Plugin.BatchRenderRelink_2:
                    return BatchRenderRelink_2.GetWindowInfoEx_1(x, y, toplevel);
                case Product.Plugin.FilePathFinderLight_4:
                    return FilePathFinderLight_4.GetWindowInfoEx_1(x, y, toplevel);
                case Product.Plugin.ModelsManager_2:
                    return ModelsManager_2.GetWindowInfoEx_1(x, y, toplevel);
                case Product.Plugin.MaterialsManager_2:
                    return MaterialsManager_2.GetWindowInfoEx_1(x, y, toplevel);
                default:
                    throw new ArgumentOutOfRangeException(nameof(plugin), plugin, null);
            }
        }

        /// <summary>
        /// Import table for one library. Nothing is loaded when this type is first touched: the
        /// runtime resolves the DLL by name on the first call to any of its externs. So a missing
        /// file shows up as DllNotFoundException, and a missing export as
        /// EntryPointNotFoundException, only when this plugin is actually selected.
        /// </summary>
        private static class ProjectManager_3
        {
            /// <summary>
            /// A bare file name, so the standard native search order decides which copy is loaded.
            /// All externs in this class use the same name, so they share one loaded module and
            /// whatever state it keeps.
            /// </summary>
            private const String WIN_API_DLL = "ProjectManager_3.WinApi.dll";

            /// <summary>
            /// No EntryPoint is given, so the managed method name is the exported symbol that gets
            /// looked up, and renaming this extern changes what it binds to. The bool result is
            /// read as a 4-byte Win32 BOOL, so any nonzero value becomes true.
            /// </summary>
            [DllImport(WIN_API_DLL)]
            public static extern bool IsMaterialParameterEditor_1(IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorBasic);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsMaterialQTeditor_1(IntPtr hwndRoot, IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorBasic);

            /// <summary>
            /// Only this import sets CharSet, because it is the only one here that takes a string.
            /// </summary>
            [DllImport(WIN_API_DLL, CharSet = CharSet.Unicode)]
            public static extern bool IsSlateMaterialEditorView_1(IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.LPWStr)] string viewName, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorBasic);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsBitmapTextureSlot_1(IntPtr hwndRoot, IntPtr hwnd, IntPtr list);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsMaterialEditor_1(IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorAdvanced);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsEnvironmentDialog_1(IntPtr hwnd, IntPtr list, Int32 numSubWindows);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsRenderDialog_1(IntPtr hwnd, IntPtr list, Int32 numSubWindows);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsCommandPanel_1(IntPtr hwnd, IntPtr list);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsViewport_1(IntPtr hwnd, IntPtr list, Int32 cursor);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsAcceptFiles_1(IntPtr hwnd, IntPtr list);

            /// <summary>
            /// POINT comes from Prinotix.WinApi.Drawing and is copied onto the native call by
            /// value, so changes the library makes to it are not seen by the caller.
            /// </summary>
            [DllImport(WIN_API_DLL)]
            internal static extern IntPtr GetWindowFromPoint_1(POINT point, bool toplevel, bool enabledOnly);

            /// <summary>
            /// The raw pointer returned here is handed back unchanged through GetChildWindows.
            /// </summary>
            [DllImport(WIN_API_DLL)]
            internal static extern IntPtr AllChildWindows(IntPtr hWndParent);

            [DllImport(WIN_API_DLL)]
            public static extern Int32 GetWindowInfoEx_1(Int32 x, Int32 y, bool toplevel);

            /// <summary>
            /// Takes no arguments, so its answer can depend only on state inside the loaded
            /// library.
            /// </summary>
            [DllImport(WIN_API_DLL)]
            internal static extern bool GetLicenseInfo();

            /// <summary>
            /// The delegate is turned into a native function pointer for this call. That pointer
            /// stays valid only while the delegate object is reachable. If the library keeps it for
            /// later calls, the caller must hold a reference to the delegate for as long as
            /// callbacks can arrive, because this import does not do that.
            /// </summary>
            [DllImport(WIN_API_DLL, CallingConvention = CallingConvention.StdCall)]
            internal static extern void BeginData([MarshalAs(UnmanagedType.FunctionPtr)] UpdateData callback);

            /// <summary>
            /// Has no arguments, so it can only act on state the library already holds.
            /// </summary>
            [DllImport(WIN_API_DLL)]
            internal static extern void RemoveData();

            /// <summary>
            /// ArraysData goes by value, so the native function receives a copy of all eight
            /// fields. Changes it makes to the struct itself never reach the caller, though writes
            /// made through its pointer fields do.
            /// </summary>
            [DllImport(WIN_API_DLL)]
            internal static extern void DataProcess(ArraysData data);
        }

        /// <summary>
        /// Same imports as ProjectManager_3, bound to a different file, so the two libraries share
        /// no loaded state.
        /// </summary>
        private static class FilePathFinderPro_4
        {
            private const String WIN_API_DLL = "FilePathFinderPro_4.WinApi.dll";

            [DllImport(WIN_API_DLL)]
            public static extern bool IsMaterialParameterEditor_1(IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorBasic);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsMaterialQTeditor_1(IntPtr hwndRoot, IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorBasic);

            [DllImport(WIN_API_DLL, CharSet = CharSet.Unicode)]
            public static extern bool IsSlateMaterialEditorView_1(IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.LPWStr)] string viewName, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorBasic);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsBitmapTextureSlot_1(IntPtr hwndRoot, IntPtr hwnd, IntPtr list);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsMaterialEditor_1(IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorAdvanced);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsEnvironmentDialog_1(IntPtr hwnd, IntPtr list, Int32 numSubWindows);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsRenderDialog_1(IntPtr hwnd, IntPtr list, Int32 numSubWindows);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsCommandPanel_1(IntPtr hwnd, IntPtr list);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsViewport_1(IntPtr hwnd, IntPtr list, Int32 cursor);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsAcceptFiles_1(IntPtr hwnd, IntPtr list);

            [DllImport(WIN_API_DLL)]
            internal static extern IntPtr GetWindowFromPoint_1(POINT point, bool toplevel, bool enabledOnly);

            [DllImport(WIN_API_DLL)]
            internal static extern IntPtr AllChildWindows(IntPtr hWndParent);

            [DllImport(WIN_API_DLL)]
            public static extern Int32 GetWindowInfoEx_1(Int32 x, Int32 y, bool toplevel);

            [DllImport(WIN_API_DLL)]
            internal static extern bool GetLicenseInfo();

            [DllImport(WIN_API_DLL, CallingConvention = CallingConvention.StdCall)]
            internal static extern void BeginData([MarshalAs(UnmanagedType.FunctionPtr)] UpdateData callback);

            [DllImport(WIN_API_DLL)]
            internal static extern void RemoveData();

            [DllImport(WIN_API_DLL)]
            internal static extern void DataProcess(ArraysData data);
        }

        /// <summary>
        /// Unlike the other five classes, this one has no IsMaterialQTeditor_1. That is why the
        /// IsMaterialQTeditor wrapper leaves this plugin out.
        /// </summary>
        private static class BatchRenderRelink_2
        {
            private const String WIN_API_DLL = "BatchRenderRelink_2.WinApi.dll";

            [DllImport(WIN_API_DLL)]
            public static extern bool IsMaterialParameterEditor_1(IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorBasic);

            [DllImport(WIN_API_DLL, CharSet = CharSet.Unicode)]
            public static extern bool IsSlateMaterialEditorView_1(IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.LPWStr)] string viewName, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorBasic);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsBitmapTextureSlot_1(IntPtr hwndRoot, IntPtr hwnd, IntPtr list);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsMaterialEditor_1(IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorAdvanced);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsEnvironmentDialog_1(IntPtr hwnd, IntPtr list, Int32 numSubWindows);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsRenderDialog_1(IntPtr hwnd, IntPtr list, Int32 numSubWindows);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsCommandPanel_1(IntPtr hwnd, IntPtr list);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsViewport_1(IntPtr hwnd, IntPtr list, Int32 cursor);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsAcceptFiles_1(IntPtr hwnd, IntPtr list);

            [DllImport(WIN_API_DLL)]
            internal static extern IntPtr GetWindowFromPoint_1(POINT point, bool toplevel, bool enabledOnly);

            [DllImport(WIN_API_DLL)]
            internal static extern IntPtr AllChildWindows(IntPtr hWndParent);

            [DllImport(WIN_API_DLL)]
            public static extern Int32 GetWindowInfoEx_1(Int32 x, Int32 y, bool toplevel);

            [DllImport(WIN_API_DLL)]
            internal static extern bool GetLicenseInfo();

            [DllImport(WIN_API_DLL, CallingConvention = CallingConvention.StdCall)]
            internal static extern void BeginData([MarshalAs(UnmanagedType.FunctionPtr)] UpdateData callback);

            [DllImport(WIN_API_DLL)]
            internal static extern void RemoveData();

            [DllImport(WIN_API_DLL)]
            internal static extern void DataProcess(ArraysData data);
        }

        /// <summary>
        /// Full import set, bound to its own file and loaded only when this plugin is first used.
        /// </summary>
        private static class FilePathFinderLight_4
        {
            private const String WIN_API_DLL = "FilePathFinderLight_4.WinApi.dll";

            [DllImport(WIN_API_DLL)]
            public static extern bool IsMaterialParameterEditor_1(IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorBasic);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsMaterialQTeditor_1(IntPtr hwndRoot, IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorBasic);

            [DllImport(WIN_API_DLL, CharSet = CharSet.Unicode)]
            public static extern bool IsSlateMaterialEditorView_1(IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.LPWStr)] string viewName, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorBasic);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsBitmapTextureSlot_1(IntPtr hwndRoot, IntPtr hwnd, IntPtr list);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsMaterialEditor_1(IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorAdvanced);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsEnvironmentDialog_1(IntPtr hwnd, IntPtr list, Int32 numSubWindows);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsRenderDialog_1(IntPtr hwnd, IntPtr list, Int32 numSubWindows);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsCommandPanel_1(IntPtr hwnd, IntPtr list);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsViewport_1(IntPtr hwnd, IntPtr list, Int32 cursor);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsAcceptFiles_1(IntPtr hwnd, IntPtr list);

            [DllImport(WIN_API_DLL)]
            internal static extern IntPtr GetWindowFromPoint_1(POINT point, bool toplevel, bool enabledOnly);

            [DllImport(WIN_API_DLL)]
            internal static extern IntPtr AllChildWindows(IntPtr hWndParent);

            [DllImport(WIN_API_DLL)]
            public static extern Int32 GetWindowInfoEx_1(Int32 x, Int32 y, bool toplevel);

            [DllImport(WIN_API_DLL)]
            internal static extern bool GetLicenseInfo();

            [DllImport(WIN_API_DLL, CallingConvention = CallingConvention.StdCall)]
            internal static extern void BeginData([MarshalAs(UnmanagedType.FunctionPtr)] UpdateData callback);

            [DllImport(WIN_API_DLL)]
            internal static extern void RemoveData();

            [DllImport(WIN_API_DLL)]
            internal static extern void DataProcess(ArraysData data);
        }

        /// <summary>
        /// Same shape as the other full import tables; its DLL is resolved independently of theirs.
        /// </summary>
        private static class ModelsManager_2
        {
            private const String WIN_API_DLL = "ModelsManager_2.WinApi.dll";

            [DllImport(WIN_API_DLL)]
            public static extern bool IsMaterialParameterEditor_1(IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorBasic);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsMaterialQTeditor_1(IntPtr hwndRoot, IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorBasic);

            [DllImport(WIN_API_DLL, CharSet = CharSet.Unicode)]
            public static extern bool IsSlateMaterialEditorView_1(IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.LPWStr)] string viewName, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorBasic);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsBitmapTextureSlot_1(IntPtr hwndRoot, IntPtr hwnd, IntPtr list);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsMaterialEditor_1(IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorAdvanced);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsEnvironmentDialog_1(IntPtr hwnd, IntPtr list, Int32 numSubWindows);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsRenderDialog_1(IntPtr hwnd, IntPtr list, Int32 numSubWindows);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsCommandPanel_1(IntPtr hwnd, IntPtr list);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsViewport_1(IntPtr hwnd, IntPtr list, Int32 cursor);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsAcceptFiles_1(IntPtr hwnd, IntPtr list);

            [DllImport(WIN_API_DLL)]
            internal static extern IntPtr GetWindowFromPoint_1(POINT point, bool toplevel, bool enabledOnly);

            [DllImport(WIN_API_DLL)]
            internal static extern IntPtr AllChildWindows(IntPtr hWndParent);

            [DllImport(WIN_API_DLL)]
            public static extern Int32 GetWindowInfoEx_1(Int32 x, Int32 y, bool toplevel);

            [DllImport(WIN_API_DLL)]
            internal static extern bool GetLicenseInfo();

            [DllImport(WIN_API_DLL, CallingConvention = CallingConvention.StdCall)]
            internal static extern void BeginData([MarshalAs(UnmanagedType.FunctionPtr)] UpdateData callback);

            [DllImport(WIN_API_DLL)]
            internal static extern void RemoveData();

            [DllImport(WIN_API_DLL)]
            internal static extern void DataProcess(ArraysData data);
        }

        /// <summary>
        /// Full import set against its own DLL; its native state is separate from that of every
        /// other plugin.
        /// </summary>
        private static class MaterialsManager_2
        {
            private const String WIN_API_DLL = "MaterialsManager_2.WinApi.dll";

            [DllImport(WIN_API_DLL)]
            public static extern bool IsMaterialParameterEditor_1(IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorBasic);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsMaterialQTeditor_1(IntPtr hwndRoot, IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorBasic);

            [DllImport(WIN_API_DLL, CharSet = CharSet.Unicode)]
            public static extern bool IsSlateMaterialEditorView_1(IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.LPWStr)] string viewName, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorBasic);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsBitmapTextureSlot_1(IntPtr hwndRoot, IntPtr hwnd, IntPtr list);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsMaterialEditor_1(IntPtr hwnd, IntPtr list, [MarshalAs(UnmanagedType.Bool)] bool matEditorOpen, [MarshalAs(UnmanagedType.Bool)] bool matEditorAdvanced);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsEnvironmentDialog_1(IntPtr hwnd, IntPtr list, Int32 numSubWindows);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsRenderDialog_1(IntPtr hwnd, IntPtr list, Int32 numSubWindows);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsCommandPanel_1(IntPtr hwnd, IntPtr list);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsViewport_1(IntPtr hwnd, IntPtr list, Int32 cursor);

            [DllImport(WIN_API_DLL)]
            public static extern bool IsAcceptFiles_1(IntPtr hwnd, IntPtr list);

            [DllImport(WIN_API_DLL)]
            internal static extern IntPtr GetWindowFromPoint_1(POINT point, bool toplevel, bool enabledOnly);

            [DllImport(WIN_API_DLL)]
            internal static extern IntPtr AllChildWindows(IntPtr hWndParent);

            [DllImport(WIN_API_DLL)]
            public static extern Int32 GetWindowInfoEx_1(Int32 x, Int32 y, bool toplevel);

            [DllImport(WIN_API_DLL)]
            internal static extern bool GetLicenseInfo();

            [DllImport(WIN_API_DLL, CallingConvention = CallingConvention.StdCall)]
            internal static extern void BeginData([MarshalAs(UnmanagedType.FunctionPtr)] UpdateData callback);

            [DllImport(WIN_API_DLL)]
            internal static extern void RemoveData();

            [DllImport(WIN_API_DLL)]
            internal static extern void DataProcess(ArraysData data);
        }

        /// <summary>
        /// Returns the bool reported by the selected library. The call carries no input, so
        /// repeated calls can differ only through that library's own state.
        /// </summary>
        public static bool GetLicenseInfo(Product.Plugin plugin)
        {
            switch (plugin)
            {
                case Product.Plugin.ProjectManager_3:
                    return ProjectManager_3.GetLicenseInfo();
                case Product.Plugin.FilePathFinderPro_4:
                    return FilePathFinderPro_4.GetLicenseInfo();
                case Product.Plugin.BatchRenderRelink_2:
                    return BatchRenderRelink_2.GetLicenseInfo();
                case Product.Plugin.FilePathFinderLight_4:
                    return FilePathFinderLight_4.GetLicenseInfo();
                case Product.Plugin.ModelsManager_2:
                    return ModelsManager_2.GetLicenseInfo();
                case Product.Plugin.MaterialsManager_2:
                    return MaterialsManager_2.GetLicenseInfo();
                default:
                    throw new ArgumentOutOfRangeException(nameof(plugin), plugin, null);
            }
        }

        /// <summary>
        /// Hands the callback to the selected library. The wrapper keeps no reference to data, so
        /// keeping the delegate alive while native code can still call it is the caller's job. A
        /// null delegate is marshaled as a null function pointer.
        /// </summary>
        public static void BeginData(Product.Plugin plugin, UpdateData data)
        {
            switch (plugin)
            {
                case Product.Plugin.ProjectManager_3:
                    ProjectManager_3.BeginData(data);
                    return;
                case Product.Plugin.FilePathFinderPro_4:
                    FilePathFinderPro_4.BeginData(data);
                    return;
                case Product.Plugin.BatchRenderRelink_2:
                    BatchRenderRelink_2.BeginData(data);
                    return;
                case Product.Plugin.FilePathFinderLight_4:
                    FilePathFinderLight_4.BeginData(data);
                    return;
                case Product.Plugin.ModelsManager_2:
                    ModelsManager_2.BeginData(data);
                    return;
                case Product.Plugin.MaterialsManager_2:
                    MaterialsManager_2.BeginData(data);
                    return;
                default:
                    throw new ArgumentOutOfRangeException(nameof(plugin), plugin, null);
            }
        }

        /// <summary>
        /// Reaches only the library of the given plugin. State set up through BeginData with a
        /// different plugin value is left alone, because each plugin has its own DLL.
        /// </summary>
        public static void RemoveData(Product.Plugin plugin)
        {
            switch (plugin)
            {
                case Product.Plugin.ProjectManager_3:
                    ProjectManager_3.RemoveData();
                    return;
                case Product.Plugin.FilePathFinderPro_4:
                    FilePathFinderPro_4.RemoveData();
                    return;
                case Product.Plugin.BatchRenderRelink_2:
                    BatchRenderRelink_2.RemoveData();
                    return;
                case Product.Plugin.FilePathFinderLight_4:
                    FilePathFinderLight_4.RemoveData();
                    return;
                case Product.Plugin.ModelsManager_2:
                    ModelsManager_2.RemoveData();
                    return;
                case Product.Plugin.MaterialsManager_2:
                    MaterialsManager_2.RemoveData();
                    return;
                default:
                    throw new ArgumentOutOfRangeException(nameof(plugin), plugin, null);
            }
        }

        /// <summary>
        /// Passes data by value to the selected library. Every pointer inside it must stay valid
        /// for the length of the call, and afterwards the caller still owns that memory, since
        /// nothing here releases it.
        /// </summary>
        public static void DataProcess(Product.Plugin plugin, ArraysData data)
        {
            switch (plugin)
            {
                case Product.Plugin.ProjectManager_3:
                    ProjectManager_3.DataProcess(data);
                    return;
                case Product.Plugin.FilePathFinderPro_4:
                    FilePathFinderPro_4.DataProcess(data);
                    return;
                case Product.Plugin.BatchRenderRelink_2:
                    BatchRenderRelink_2.DataProcess(data);
                    return;
                case Product.Plugin.FilePathFinderLight_4:
                    FilePathFinderLight_4.DataProcess(data);
                    return;
                case Product.Plugin.ModelsManager_2:
                    ModelsManager_2.DataProcess(data);
                    return;
                case Product.Plugin.MaterialsManager_2:
                    MaterialsManager_2.DataProcess(data);
                    return;
                default:
                    throw new ArgumentOutOfRangeException(nameof(plugin), plugin, null);
            }
        }

        #endregion
    }
}
