/*
 * Provides static helpers and small data types that describe assets shown in the manager's lists.
 * GetDimension, GetDescription and GeHasAlfa each fill an item's BitmapInfo on demand through
 * SetBitmapInfo. That method tries the item's thumbnail first, then a cache file or the source
 * image, and treats a positive width as the sign of valid data. IesData tokenizes an IES
 * photometric file after its TILT section and derives lumen, wattage and luminous-opening shape
 * values. Material holds a material list entry and can resolve its animatable handle by searching
 * 3ds Max material libraries by name, while RendererInfo and ModPanelObject parse a property
 * listing into a map from property names to the kind of value each accepts.
 */
using Autodesk.Max;

using Prinotix.Classes.Extensions;
using Prinotix.Drawing;
using Prinotix.Extensions;
using Prinotix.IO;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxBindings.Plugin;
using Prinotix.MaxOps;
using Prinotix.Shared;
using Prinotix.Thumbnail;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Prinotix.Manager.Assets
{
    /// <summary>
    /// Defines the <see cref="Properties" />
    /// </summary>
    public static class Properties
    {
        private const int BITMAP_MAX_LENGHT = 5242880; // 5Mb
        private const int EXIF_DESCRIPTION = 270;
        private const int BMM_CLOSE_COMPLETE = 0;
        private const int BMM_CLOSE_ABANDON = 1;

        /// <summary>
        /// A null item yields (0, 0) at once. Otherwise BitmapInfo is filled lazily, and (0, 0)
        /// also comes back when no source gives a positive width.
        /// </summary>
        public static (int, int) GetDimension(ListItemBase item)
        {
            string description = string.Empty;
            if (item == null)
            {
                return (0, 0);
            }

            if (!IsValidBitmapInfo(item))
            {
                SetBitmapInfo(item);
            }

            if (IsValidBitmapInfo(item))
            {
                return (item.BitmapInfo.Width, item.BitmapInfo.Height);
            }
            else
            {
                return (0, 0);
            }
        }

        /// <summary>
        /// Caches the text the host returns for type 0 with flags 0. GetDescription treats that
        /// string as a generic answer and falls back to the enum description instead. It is filled
        /// by the first call that has valid bitmap info.
        /// </summary>
        private static string _defaultDescription = null;

        public static string GetDescription(ListItemBase item)
        {
            string description = string.Empty;
            if (!IsValidBitmapInfo(item))
            {
                SetBitmapInfo(item);
            }

            if (IsValidBitmapInfo(item))
            {
                if (_defaultDescription == null)
                {
                    _defaultDescription = GlobalInterface.Instance.BMMGetBitmapTypeDescription(0, 0);
                }

                // The host is asked only when type or flags are nonzero. Its answer is kept only
                // if it is non-blank and differs from the generic default text.
                if (item.BitmapInfo.Flags != 0 || item.BitmapInfo.Type != 0)
                {
                    description = GlobalInterface.Instance.BMMGetBitmapTypeDescription((int)item.BitmapInfo.Type,
                                                                                       (uint)item.BitmapInfo.Flags);
                    if (!string.IsNullOrWhiteSpace(description) && description != _defaultDescription)
                    {
                        return description;
                    }
                }

                // The fallback uses the BitmapTypes value's own description for the listed types.
                // Any other type leaves the result empty, as do a null item and missing bitmap
                // info.
                switch (item.BitmapInfo.Type)
                {
                    case BitmapTypes.BMM_LINE_ART:
                    case BitmapTypes.BMM_PALETTED:
                    case BitmapTypes.BMM_GRAY_8:
                    case BitmapTypes.BMM_GRAY_16:
                    case BitmapTypes.BMM_TRUE_16:
                    case BitmapTypes.BMM_TRUE_32:
                    case BitmapTypes.BMM_TRUE_64:
                    case BitmapTypes.BMM_TRUE_24:
                    case BitmapTypes.BMM_TRUE_48:
                    case BitmapTypes.BMM_BMP_4:
                    case BitmapTypes.BMM_REALPIX_32:
                    case BitmapTypes.BMM_FLOAT_RGBA_32:
                    case BitmapTypes.BMM_FLOAT_GRAY_32:
                    case BitmapTypes.BMM_FLOAT_RGB_32:
                    case BitmapTypes.BMM_FLOAT_A_32:
                        description = item.BitmapInfo.Type.GetDescription();
                        break;
                }
            }

            return description;
        }

        /// <summary>
        /// Reports HasAlfa only for the listed bitmap types. Any other type, a null item or missing
        /// bitmap info returns false.
        /// </summary>
        public static bool GeHasAlfa(ListItemBase item)
        {
            bool hasAlpha = false;
            if (!IsValidBitmapInfo(item))
            {
                SetBitmapInfo(item);
            }

            if (IsValidBitmapInfo(item))
            {
                switch (item.BitmapInfo.Type)
                {
                    case BitmapTypes.BMM_LINE_ART:
                    case BitmapTypes.BMM_PALETTED:
                    case BitmapTypes.BMM_GRAY_8:
                    case BitmapTypes.BMM_GRAY_16:
                    case BitmapTypes.BMM_TRUE_16:
                    case BitmapTypes.BMM_TRUE_32:
                    case BitmapTypes.BMM_TRUE_64:
                    case BitmapTypes.BMM_TRUE_24:
                    case BitmapTypes.BMM_TRUE_48:
                    case BitmapTypes.BMM_BMP_4:
                    case BitmapTypes.BMM_REALPIX_32:
                    case BitmapTypes.BMM_FLOAT_RGBA_32:
                    case BitmapTypes.BMM_FLOAT_GRAY_32:
                    case BitmapTypes.BMM_FLOAT_RGB_32:
                    case BitmapTypes.BMM_FLOAT_A_32:
                        hasAlpha = item.BitmapInfo.HasAlfa;
                        break;
                }
            }

            return hasAlpha;
        }

        /// <summary>
        /// Tries sources in order and stops at the first that gives a positive width: existing
        /// info, then the item's thumbnail, then, for importable images, the cache file or the
        /// item's own file. The attempt ends with false for a null item, an item without a
        /// ListView, an additional extension, an asset type without the Default flag, or a
        /// thumbnail flagged both Embded and Cache.
        /// </summary>
        private static bool SetBitmapInfo(ListItemBase item)
        {
            if (IsValidBitmapInfo(item))
            {
                return true;
            }

            // HasFlag with the combined value is true only when both the Embded and Cache bits are
            // set; either flag alone does not stop the lookup.
            if (item == null || item.HasThumbnail.HasFlag(ThumbFlag.Embded | ThumbFlag.Cache) || item.ListView == null || ExtensionsManager.IsAdditionalExtensions(item.Name) || !item.DependentFiles.AssetType.HasFlag(AssetType.Default))
            {
                return false;
            }

            item.BitmapInfo = BitmapInfo.GetBitmapInfo(item.Thumbnail);
            if (IsValidBitmapInfo(item))
            {
                return true;
            }

            if (MaxScript.OnCanImportBitmap(item.Name, true))
            {
                // Prefers the cache file and falls back to the item's own name when the cache file
                // does not exist.
                string filename = item.DependentFiles.CacheFile;
                if (!Prinotix.IO.AssetFile.Exists(filename))
                {
                    filename = item.Name;
                }

                if (item.Shell != null && FileEx.Exists(filename))
                {
                    Exception exception = null;
                    try
                    {
                        // Files under PluginPaths.Cache are opened with FileShare.ReadWrite and
                        // decoded by System.Drawing. Any other path is read through
                        // BitmapInfo.GetBitmapInfo using item.Name. Errors are only recorded, so a
                        // failed read falls through to the final checks.
                        if (filename.StartsWith(PluginPaths.Cache))
                        {
                            using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                using (var bm = new Bitmap(fs, false))
                                {
                                    item.BitmapInfo = BitmapInfo.GetBitmapInfo(bm);
                                }
                            }
                        }
                        else
                        {
                            item.BitmapInfo = BitmapInfo.GetBitmapInfo(item.Name);
                        }
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                    }

                    // When the read succeeded but produced no width, a cache-based file is
                    // deleted, so later calls no longer find it and fall back to item.Name, and
                    // the method returns false. If deletion throws, the exception is swallowed and
                    // the final checks still run.
                    if (exception == null && !IsValidBitmapInfo(item))
                    {
                        try
                        {
                            if (filename.StartsWith(PluginPaths.Cache))
                            {
                                File.Delete(item.DependentFiles.CacheFile);
                            }

                            return false;
                        }
                        catch
                        {
                        }
                    }
                }
            }

            if (IsValidBitmapInfo(item))
            {
                return true;
            }

            // Runs only when the item has a Shell. The call's return value is ignored, and
            // validity is re-read from item.BitmapInfo.
            if (item.Shell != null)
            {
                MaxScript.OnCanImportBitmap(item.Name, false);
            }

            return IsValidBitmapInfo(item);
        }

        /// <summary>
        /// Validity rests solely on a positive BitmapInfo.Width; height, type and flags are not
        /// checked.
        /// </summary>
        private static bool IsValidBitmapInfo(ListItemBase item)
        {
            if (item == null)
            {
                return false;
            }

            return item.BitmapInfo.Width > 0;
        }

        /// <summary>
        /// The ListView is checked again after the read because GetBitmapInfo opens the file and
        /// the view may have been disposed in the meantime. In that case the result is dropped
        /// instead of being stored.
        /// </summary>
        private static void ApplyBitmapInfo(ListItemBase item)
        {
            if (item?.ListView == null || item.ListView.Disposing || item.ListView.IsDisposed)
            {
                return;
            }

            BitmapInfo bi = BitmapInfo.GetBitmapInfo(item.Name);
            if (item?.ListView == null || item.ListView.Disposing || item.ListView.IsDisposed)
            {
                return;
            }

            item.BitmapInfo = bi;
        }

        /// <summary>
        /// IES data structure as defined by the Illuminating Engineering Society
        /// </summary>
        public struct IesData
        {
            public enum LampType
            {
                Unknown = 0,

                /// <summary>
                /// Located in the ground, lamps with domes, tombs and tubular lamps
                /// </summary>
                C = 1,

                /// <summary>
                /// Upright and without a reflector, table lamps, lamps with basements and ball lamps
                /// </summary>
                B = 2,

                /// <summary>
                /// Rotated and with a reflector, spot lamps and outdoor lighting
                /// </summary>
                A = 3
            }

            public enum ShapeData
            {
                Unknown = 0,
                Circle = 1,
                Rect = 2,
                Box = 3
            }

            /// <summary>
            /// Expects a token list already split by GetDescription. There is no error handling
            /// here, so a list with fewer than 13 entries throws when FillData reads index 12.
            /// </summary>
            public IesData(IList<string> advancedInfo)
            {
                Luminous = 0;
                Power = 0;
                Width = 0;
                Length = 0;
                Height = 0;
                Shape = ShapeData.Unknown;
                IsValid = false;
                FillData(advancedInfo);
            }

            /// <summary>
            /// Reads the file with Encoding.Default. Any failure, such as a missing file or a short
            /// token list, is swallowed and leaves every value at its default with IsValid false.
            /// </summary>
            public IesData(string file)
            {
                Luminous = 0;
                Power = 0;
                Width = 0;
                Length = 0;
                Height = 0;
                Shape = ShapeData.Unknown;
                IsValid = false;

                try
                {
                    string[] lampText = File.ReadAllLines(file, Encoding.Default);
                    int tiltIndex = GetTiltIndex(lampText);

                    List<string> advancedInfo = GetDescription(lampText, tiltIndex);
                    if (advancedInfo == null || advancedInfo.Count < 12)
                    {
                        return;
                    }

                    FillData(advancedInfo);
                    advancedInfo.Clear();
                }
                catch
                {
                }
            }

            public bool IsValid { get; private set; }

            /// <summary>
            /// Gets value luminous
            /// </summary>
            public int Luminous { get; private set; }

            /// <summary>
            /// Gets value power
            /// </summary>
            public int Power { get; private set; }

            /// <summary>
            /// Gets value width of shape
            /// </summary>
            public int Width { get; private set; }

            /// <summary>
            /// Gets value length of shape
            /// </summary>
            public int Length { get; private set; }

            /// <summary>
            /// Gets value height of shape
            /// </summary>
            public int Height { get; private set; }

            public ShapeData Shape { get; private set; }

            /// <summary>
            /// Token positions follow the IES LM-63 layout after the TILT section: index 1 is
            /// lumens per lamp and index 12 is input watts. Unparseable tokens become 0 and IsValid
            /// is still set true, so IsValid only marks that enough tokens were present.
            /// </summary>
            private void FillData(IList<string> advancedInfo)
            {
                int.TryParse(advancedInfo[1], out int luminous);
                Luminous = luminous;

                int.TryParse(advancedInfo[12], out int power);
                Power = power;

                GetLampShape(advancedInfo);
                IsValid = true;
            }

            /// <summary>
            /// Indexes 7, 8 and 9 are the luminous opening's width, length and height. Each is made
            /// absolute, scaled by 1000 and truncated, so 0.35 becomes 350. Nonzero sizes are then
            /// shifted so that Width fills first, then Length, and Shape is chosen from how many
            /// remain.
            /// </summary>
            private void GetLampShape(IList<string> advancedInfo)
            {
                double.TryParse(advancedInfo[7], out double width);
                double.TryParse(advancedInfo[8], out double length);
                double.TryParse(advancedInfo[9], out double height);
                Width = (int)Math.Abs(width * 1000);
                Length = (int)Math.Abs(length * 1000);
                Height = (int)Math.Abs(height * 1000);

                // When all three sizes are zero, Shape stays Unknown and every size stays 0.
                if (Width == 0 && Length == 0 && Height == 0)
                {
                    return;
                }

                // Example: width 0, length 0.5 and height 0.2 give Width 500, Length 200 and
                // Height 0, which later becomes a Rect. Width 0, length 0 and height 0.1 give
                // Width 100 and a Circle.
                if (Width == 0)
                { // Only Light be have Height value
                    if (Length != 0)
                    {
                        Width = Length;
                        if (Height != 0)
                        {
                            Length = Height;
                        }

                        Height = 0;
                    }
                    else if (Height != 0)
                    {
                        Width = Height;
                        Length = 0;
                        Height = 0;
                    }
                }

                // Only Width left gives a Circle, and Width with Length gives a Rect. Width with
                // Height moves Height into Length and also gives a Rect, while all three nonzero
                // give a Box.
                if (Length == 0 && Height == 0)
                {
                    Shape = ShapeData.Circle;
                }
                else if (Height == 0)
                {
                    Shape = ShapeData.Rect;
                }
                else if (Length == 0)
                {
                    Shape = ShapeData.Rect;
                    Length = Height;
                    Height = 0;
                }
                else
                {
                    Shape = ShapeData.Box;
                }
            }

            /// <summary>
            /// Returns the index of the first data line: the line after "TILT=", or five lines
            /// after it for TILT=INCLUDE, which skips the four lines that follow in that form.
            /// Example: "TILT=NONE" at index 10 gives 11. Without a TILT line it returns 0, and the
            /// whole file is tokenized.
            /// </summary>
            private static int GetTiltIndex(string[] text)
            {
                var tiltIndex = 0;
                if (text == null || text.Length == 0)
                {
                    return tiltIndex;
                }

                for (var i = 0; i < text.Length; i++)
                {
                    if (Regex.IsMatch(text[i], @"TILT\s*=", RegexOptions.IgnoreCase))
                    {
                        var incActiveAngle = Regex.IsMatch(text[i], @"TILT\s*=\s*INCLUDE", RegexOptions.IgnoreCase);
                        tiltIndex = incActiveAngle ? i + 5 : i + 1;
                        break;
                    }
                }

                return tiltIndex;
            }

            /// <summary>
            /// Joins the lines from tiltIndex onward with tabs, then splits on commas, tabs, CR, LF
            /// and spaces and drops empty entries. So "1 1000 1" and "1,1000,1" both yield "1",
            /// "1000", "1". A tiltIndex of -1 makes it locate the TILT line first.
            /// </summary>
            public static List<string> GetDescription(string[] input, int tiltIndex = -1)
            {
                if (tiltIndex == -1)
                {
                    tiltIndex = GetTiltIndex(input);
                }

                string text = string.Join("\t", input, tiltIndex, input.Length - tiltIndex);
                List<string> result = text.Trim()
                    .Split(",\t\r\n ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                return result;
            }
        }

        /// <summary>
        /// Unknown is 1 rather than 0, and 1 &lt;&lt; 6 is not assigned.
        /// </summary>
        [Flags]
        public enum MaterialSuperClass
        {
            Unknown = 1,
            Material = 1 << 1,
            TextureMap = 1 << 2,
            Missing_Mtl = 1 << 3,
            Missing_TextureMap = 1 << 4,
            // The main window's kinds of material list items.
            SceneMaterial = 1 << 5,
            Gallery = 1 << 7,
            XRef = 1 << 8,
            Color = 1 << 9,
            OutputMap = 1 << 10,
            Node = 1 << 11,
            Sceneutilitypreset = 1 << 12,
            // Material classes the main window treats apart (not rendered, not upscaled, maps skipped).
            Manager = 1 << 13,
            Scene = 1 << 14,
            Composite = 1 << 15,
            Corona = 1 << 16,
            VR_Displacement = 1 << 17,
            VR_Normal = 1 << 18
        }

        public class Material
        {
            public Material(int superClass, string localizedname, long animHandle, int slotIndex, long parentAnimHandle)
                : this((MaterialSuperClass)superClass, localizedname, animHandle, slotIndex, parentAnimHandle, null)
            {
            }

            public Material(MaterialSuperClass superClass, string localizedname, long animHandle, int slotIndex, long parentAnimHandle)
                : this(superClass, localizedname, animHandle, slotIndex, parentAnimHandle, null)
            {
            }

            public Material(MaterialSuperClass superClass, string localizedname, long animHandle, int slotIndex, long parentAnimHandle, Bitmap bm)
            {
                Localizedname = localizedname;
                SuperClass = superClass;
                Image = bm;
                AnimHandle = animHandle;
                SlotIndex = slotIndex;
                ParentAnimHandle = parentAnimHandle;
                MissingBitmap = false;
                BitmapPath = string.Empty;
            }

            public string Localizedname { get; }

            public MaterialSuperClass SuperClass { get; }

            public Bitmap Image { get; private set; }

            public bool MissingBitmap { get; set; }

            public bool HasSubs { get; set; }

            public string BitmapPath { get; set; }

            public long AnimHandle { get; private set; }

            public int SlotIndex { get; private set; }

            public long ParentAnimHandle { get; private set; }

            public RenderFlags Renderer { get; set; }

            public int CustAttrib { get; set; }

            /// <summary>
            /// Only positive values overwrite, so passing 0 keeps the current handle. GetAnimHandle
            /// relies on this when it sets the library handle while passing the item's existing
            /// handle back in.
            /// </summary>
            public void UpdateHandle(long animHandle, long parentAnimHandle)
            {
                if (parentAnimHandle > 0)
                {
                    ParentAnimHandle = parentAnimHandle;
                }

                if (animHandle > 0)
                {
                    AnimHandle = animHandle;
                }
            }

            /// <summary>
            /// Returns a positive cached AnimHandle at once. Otherwise it takes the library handle
            /// from a MaterialLibrary parent node when the item lacks one and searches the live
            /// library with that handle by name. If no library object is found, it loads a library
            /// file into the core interface's material library and searches that. When nothing
            /// matches, the previous AnimHandle is returned; matItem and its MaterialInfo must not
            /// be null.
            /// </summary>
            public static long GetAnimHandle(MaterialListItem matItem)
            {
                if (matItem.MaterialInfo.AnimHandle > 0)
                {
                    return matItem.MaterialInfo.AnimHandle;
                }

                IMtlBaseLib matLib = null;
                if (matItem.ParentNode is MaterialLibrary matLibNode && matLibNode.AnimHandle > 0 && matItem.MaterialInfo.ParentAnimHandle == 0)
                {
                    matItem.MaterialInfo.UpdateHandle(matItem.MaterialInfo.AnimHandle, matLibNode.AnimHandle);
                }

                if (matItem.MaterialInfo.ParentAnimHandle > 0)
                {
                    matLib = GlobalInterface.Instance.Animatable.GetAnimByHandle(new System.UIntPtr((ulong)matItem.MaterialInfo.ParentAnimHandle)) as IMtlBaseLib;
                    long libraryHandle = matItem.MaterialInfo.ParentAnimHandle;
                    if (matLib != null)
                    {
                        UpdateHandle(matItem, matLib, libraryHandle);
                    }
                }

                // Runs only when no library object was found. A library found by handle that holds
                // no matching name does not trigger file loading.
                if (matLib == null)
                {
                    // The cache file lookup takes the parent library's DbIndex, or 0 when the
                    // parent is not a MaterialLibrary. When that cache file is absent, the item's
                    // own MatLibFile is loaded instead, and that branch also records the new
                    // library handle on a parent node whose AnimHandle is still 0.
                    long matLibIndex = matItem.ParentNode is MaterialLibrary library ? library.DbIndex : 0;
                    var tempfile = MaterialDependents.GetCacheMatLibFile(matItem, matLibIndex);
                    if (File.Exists(tempfile))
                    {
                        using (matLib = GlobalInterface.Instance.UtilGetCOREInterface.MaterialLibrary)
                        {
                            using (IInterface9 core9 = GlobalInterface.Instance.UtilGetCOREInterface9())
                            {
                                core9.LoadMaterialLib(tempfile, matLib);
                                if (matLib != null)
                                {
                                    long libraryHandle = (long)(ulong)GlobalInterface.Instance.Animatable.GetHandleByAnim(matLib);
                                    UpdateHandle(matItem, matLib, libraryHandle);
                                }
                            }
                        }
                    }
                    else
                    {
                        string filename = matItem.DependentFiles.MatLibFile;
                        if (File.Exists(filename))
                        {
                            using (matLib = GlobalInterface.Instance.UtilGetCOREInterface.MaterialLibrary)
                            {
                                using (IInterface9 core9 = GlobalInterface.Instance.UtilGetCOREInterface9())
                                {
                                    core9.LoadMaterialLib(filename, matLib);
                                    if (matLib != null)
                                    {
                                        long libraryHandle = (long)(ulong)GlobalInterface.Instance.Animatable.GetHandleByAnim(matLib);
                                        if (matItem.ParentNode is MaterialLibrary libraryNode && libraryNode.AnimHandle == 0)
                                        {
                                            libraryNode.AnimHandle = libraryHandle;
                                        }

                                        UpdateHandle(matItem, matLib, libraryHandle);
                                    }
                                }
                            }
                        }
                    }
                }

                return matItem.MaterialInfo.AnimHandle;
            }

            /// <summary>
            /// Scans the library's subs in order and takes the first whose name matches the item
            /// text case-insensitively and whose super class maps to the item's SuperClass. A
            /// Material super class ID maps to Material and anything else maps to TextureMap, so
            /// items with other SuperClass values, such as Missing_Mtl, never match.
            /// </summary>
            private static void UpdateHandle(MaterialListItem matItem, IMtlBaseLib matLibrary, long parentAnimHandle)
            {
                var name = matItem.Text;
                for (var jMat = 0; jMat < matLibrary.NumSubs; jMat++)
                {
                    IMtlBase mtlb = Prinotix.MaxLayers.Utilities.GetMtlFromMatlib(matLibrary, jMat);
                    if (mtlb != null)
                    {
                        MaterialSuperClass mSuperClass = matItem.MaterialInfo.SuperClass;
                        var bSuperClass = (uint)mtlb.SuperClassID == (uint)SuperClassIDs.Material ? MaterialSuperClass.Material : MaterialSuperClass.TextureMap;
                        if (mtlb != null && mtlb.Name.EqualsIgnoreCase(name) && mSuperClass == bSuperClass)
                        {
                            long animHandle = (long)(ulong)GlobalInterface.Instance.Animatable.GetHandleByAnim(mtlb);
                            matItem.MaterialInfo.UpdateHandle(animHandle, parentAnimHandle);
                            return;
                        }
                    }
                }
            }

            /// <summary>
            /// Equality compares AnimHandle alone. Two entries with different names but the same
            /// handle are equal, and so are two entries that both still have handle 0.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is Material material))
                {
                    return false;
                }

                return AnimHandle == material.AnimHandle;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode() + SuperClass.GetHashCode() + Localizedname.GetHashCode();
            }
        }

        /// <summary>
        /// Members are parsed from text: the regexes capture "texturemap", "bitmap", "material" or
        /// "filename", and Enum.Parse with ignoreCase maps them to TextureMap, Bitmap, Material and
        /// FileName.
        /// </summary>
        public enum DialogClassReceive
        {
            Unknown = 1,
            NotCan = 1 << 1,
            Bitmap = 1 << 2,
            TextureMap = 1 << 3,
            Material = 1 << 4,
            FileName = 1 << 5
        }

        public struct RendererInfo
        {
            /// <summary>
            /// The this() initializer zeroes every field first, which a struct constructor needs
            /// before it can call an instance method such as Create.
            /// </summary>
            public RendererInfo(string maxProperties) : this()
            {
                Create(maxProperties);
            }

            /// <summary>
            /// Each line of the form ".name: kind" adds an entry. The greedy Property group keeps
            /// everything between the dot and the colon, so ".bumpMap : texturemap" gives the key
            /// "bumpMap " (with its trailing space) and the value TextureMap. A later line with the
            /// same key overwrites the earlier one, and a null listing throws.
            /// </summary>
            private void Create(string maxProperties)
            {
                if (maxProperties == null)
                {
                    throw new ArgumentNullException(nameof(maxProperties));
                }

                CanReceiveClass = new Dictionary<string, DialogClassReceive>();
                MatchCollection matchcol = Regex.Matches(maxProperties, @"(\s{0,}\.)(?<Property>.*)((:\s{0,}(?<SuperClass>(texturemap|bitmap|material))))", RegexOptions.IgnoreCase);
                foreach (Match item in matchcol)
                {
                    var dialogClass = (DialogClassReceive)Enum.Parse(typeof(DialogClassReceive), item.Groups["SuperClass"].Value, true);
                    CanReceiveClass[item.Groups["Property"].Value] = dialogClass;
                }
            }

            public Dictionary<string, DialogClassReceive> CanReceiveClass { get; private set; }
        }

        [Flags]
        public enum MatEditorMode
        {
            Unknown = 1,
            Basic = 1 << 1,
            Advanced = 1 << 2,
            Open = 1 << 3
        }

        public struct MatEditorData
        {
            public MatEditorMode Mode { get; }

            public string View { get; }

            public MatEditorData(MatEditorMode mode, string view)
            {
                Mode = mode;
                View = view;
            }
        }

        public struct ModPanelObject
        {
            /// <summary>
            /// Accepts exactly three elements: a handle convertible by Convert.ToInt64, then a
            /// non-blank property listing and a non-blank object class string. Anything else throws
            /// ArgumentNullException, even when the array itself is not null.
            /// </summary>
            public ModPanelObject(object[] modPanelInfo) : this()
            {
                if (modPanelInfo == null || modPanelInfo.Length != 3 || string.IsNullOrWhiteSpace(modPanelInfo[1] as string) || string.IsNullOrWhiteSpace(modPanelInfo[2] as string))
                {
                    throw new ArgumentNullException(nameof(modPanelInfo));
                }

                Create(Convert.ToInt64(modPanelInfo[0]), (string)modPanelInfo[1], (string)modPanelInfo[2]);
            }

            public ModPanelObject(long animHandle, string maxProperties, string objectClass) : this()
            {
                Create(animHandle, maxProperties, objectClass);
            }

            /// <summary>
            /// objectClass must not be null. For "light" in any case, the pattern accepts filename,
            /// texturemap and bitmap but not material; other classes accept texturemap, bitmap and
            /// material. AnimHandle is set only after the parsing completes.
            /// </summary>
            private void Create(long animHandle, string maxProperties, string objectClass)
            {
                if (maxProperties == null)
                {
                    throw new ArgumentNullException(nameof(maxProperties));
                }

                CanReceiveClass = new Dictionary<string, DialogClassReceive>();
                string pattern = objectClass.ToLowerInvariant() == "light"
                    ? @"(\s{0,}\.)(?<Property>.*)((:\s{0,}(?<SuperClass>(filename|texturemap|bitmap))))"
                    : @"(\s{0,}\.)(?<Property>.*)((:\s{0,}(?<SuperClass>(texturemap|bitmap|material))))";
                MatchCollection matchcol = Regex.Matches(maxProperties, pattern, RegexOptions.IgnoreCase);

                foreach (Match item in matchcol)
                {
                    var dialogClass = (DialogClassReceive)Enum.Parse(typeof(DialogClassReceive), item.Groups["SuperClass"].Value, true);
                    CanReceiveClass[item.Groups["Property"].Value] = dialogClass;
                }

                AnimHandle = animHandle;
            }

            public long AnimHandle { get; private set; }

            public Dictionary<string, DialogClassReceive> CanReceiveClass { get; private set; }
        }
    }
}
