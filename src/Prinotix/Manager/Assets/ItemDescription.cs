/*
 * Builds the display text shown for asset list items: multi-line tooltips, one-line status labels,
 * file labels, short type info, and a description for a file path or extension. The public methods
 * chain private fragment builders. Each fragment returns either an empty string or "prefix + value
 * + suffix", so absent values drop out together with their separator. Fragments branch on the item
 * kind: on-disk asset items, and material, proxy, model, texture, IES and .max items recognised by
 * type tests or DependentFiles.AssetType flags. Field captions are read through reflection from
 * DescriptionAttribute on the data classes. The only shared state is a lock that serialises the
 * MaxScript used-maps query in UseBitmaps, which caches its result on the item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.Extensions;
using Prinotix.IO;
using Prinotix.Manager.AssetData;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxBindings.Plugin;
using Prinotix.MaxOps;
using static Prinotix.Manager.EnumHelpers;

namespace Prinotix.Manager.Assets
{
    public static class ItemDescription
    {
        /// <summary>
        /// Held in UseBitmaps around the MaxScript used-maps query and the SetUsedMaps write.
        /// Concurrent tooltip builds therefore never run that query or store its result at the same
        /// time.
        /// </summary>
        private static readonly object LockObject = new object();

        /// <summary>
        /// Chooses one of three layouts: on-disk asset items, items accepted by the Materials
        /// category filter, and all other library items. Each fragment carries its own trailing
        /// newline, and the last one gets an empty suffix. If that last fragment is itself empty,
        /// the previous fragment's newline still ends the tooltip.
        /// </summary>
        public static string GetTooltip(ListItemBase item)
        {
            if (item == null)
            {
                return string.Empty;
            }

            string tooltip;
            string suffix = Environment.NewLine;
            if (item is AssetListItem)
            {
                // Asset files show their resolved file with no "Name: " caption. BitmapInfo
                // separates its fields with newlines and ends its block with one more.
                tooltip = Filename(item, suffix, string.Empty)
                          + FileStatus(item, suffix)
                          + ItemType(item, suffix)
                          + BitmapInfo(item, Environment.NewLine, suffix)
                          + ItemSize(item, suffix)
                          + ModifiedDate(item, string.Empty);
            }
            else if (ItemsFilter.FilterItem(AssetCategory.Materials, item))
            {
                // IesInfo checks this same Materials filter again, so IES fields can only appear
                // in this branch or in GetFileLabels.
                tooltip = Filename(item, suffix, "Name: ")
                          + ItemSize(item, suffix)
                          + ItemType(item, suffix)
                          + IesInfo(item, suffix)
                          + ModifiedDate(item, string.Empty);
            }
            else
            {
                // ModifiedDate gets a newline here, not an empty suffix, because the
                // material-in-scene notice may follow it.
                tooltip = Filename(item, suffix, "Name: ")
                          + ItemSize(item, suffix)
                          + ItemType(item, suffix)
                          + CompatibleRenderers(item, suffix)
                          + UseBitmaps(item, suffix)
                          + ProxyWithMat(item, suffix)
                          + BitmapInfo(item, Environment.NewLine, suffix)
                          + ModifiedDate(item, suffix)
                          + MaterialExistIfo(item, string.Empty);
            }

            return tooltip;
        }

        /// <summary>
        /// Returns one line whose fragments are joined by " | ". A null item gives an empty string.
        /// </summary>
        public static string GetStatusLabel(ListItemBase item)
        {
            if (item == null)
            {
                return string.Empty;
            }

            string infoText;
            if (item is AssetListItem)
            {
                // Asset items lead with a shortened path instead of the name. ShortBitmapInfo
                // joins its own values with ", " and closes with " | ".
                infoText = ElipsisPath(item, " | ")
                           + FileStatus(item, " | ")
                           + ItemType(item, " | ")
                           + ShortBitmapInfo(item, ", ", " | ")
                           + ItemSize(item, " | ")
                           + ModifiedDate(item, string.Empty);
            }
            else
            {
                infoText = Filename(item, " | ", "Name: ")
                           + ItemType(item, " | ")
                           + UseBitmaps(item, " | ")
                           + ShortBitmapInfo(item, ", ", " | ")
                           + ItemSize(item, " | ")
                           + ModifiedDate(item, string.Empty);
            }

            return infoText;
        }

        /// <summary>
        /// Returns an empty string for null items and for every AssetListItem. Proxy and model
        /// items return only their geometry stats. Other items collect IES data, used bitmaps,
        /// renderers, bitmap fields and .max data, and kinds that don't apply contribute nothing.
        /// </summary>
        public static string GetFileLabels(ListItemBase item)
        {
            var label = string.Empty;
            if (item == null)
            {
                return label;
            }

            var suffix = Environment.NewLine;
            if (!(item is AssetListItem))
            {
                if (item.ItemData.Asset is ProxyDataFile)
                {
                    label = ProxyInfo(item, suffix);
                    return label;
                }

                if (item.ItemData.Asset is ModelDataFile)
                {
                    label = ModelInfo(item, suffix);
                    return label;
                }

                label = IesInfo(item, suffix);
                // UseBitmaps is skipped for MaterialListItem.
                if (!(item is MaterialListItem))
                {
                    label += UseBitmaps(item, suffix);
                }

                // Passing a newline as the separator switches CompatibleRenderers to its indented,
                // one-renderer-per-line layout.
                label += CompatibleRenderers(item, Environment.NewLine, Environment.NewLine);
                label += BitmapInfo(item, "\n", suffix);
                // The "as" cast gives null for items that are not MaxFileListItem, and MaxFileInfo
                // returns an empty string for null.
                label += MaxFileInfo(item as MaxFileListItem, suffix);
            }

            return label;
        }

        /// <summary>
        /// Accepts a full path or a bare extension. Null or whitespace gives an empty string.
        /// Example: ".max" or "scene.MAX" gives "3ds Max file". For "a.png" with no proxy class,
        /// the result is "png file". A recognised proxy gives "&lt;renderer&gt; Proxy", or an empty
        /// string if no renderer is found for it.
        /// </summary>
        public static string GetFileDescription(string file)
        {
            if (string.IsNullOrWhiteSpace(file))
            {
                return string.Empty;
            }

            // A leading dot means the argument is already the extension. Either way the .max test
            // ignores case.
            var extension = file[0] == '.' ? file : AssetPath.GetExtension(file);
            if (extension.EqualsIgnoreCase(".max"))
            {
                return "3ds Max file";
            }

            // The original argument, not the extracted extension, is handed to the proxy lookup.
            var proxy = PluginManager.Proxy.GetProxyClass(file);
            if (proxy == null)
            {
                var displayName = extension.TrimStart('.');
                return displayName + " file";
            }

            var renderer = PluginManager.Proxy.GetRenderer(proxy);
            return renderer == null ? string.Empty : renderer.DisplayName + " Proxy";
        }

        /// <summary>
        /// Returns the type line followed by compact bitmap info, each ending with the suffix,
        /// which is " | " by default.
        /// </summary>
        public static string GetShorInfo(ListItemBase item, string suffix = " | ")
        {
            if (item == null)
            {
                return string.Empty;
            }

            string infoText = ItemType(item, suffix) + ShortBitmapInfo(item, ", ", suffix);
            return infoText;
        }

        /// <summary>
        ///     Add Filename
        /// </summary>
        private static string Filename(ListItemBase item, string suffix, string prefix = "Name: ")
        {
            // Asset items use AssetFile.ResolvedFile. Material names are used unchanged, and other
            // items have their Name reduced to its file-name part.
            var fileItem = item as AssetListItem;
            var fileName = fileItem != null
                ? fileItem.AssetFile.ResolvedFile
                : item is MaterialListItem
                    ? item.Name
                    : AssetPath.GetFileName(item.Name);

            // A blank name yields no text at all, not even the prefix.
            return AddPrefixSuffix(prefix, fileName, suffix);
        }

        private static string Directory(ListItemBase item, string suffix)
        {
            var fileItem = item as AssetListItem;
            // The suffix is appended directly rather than through AddPrefixSuffix, so an empty
            // directory still produces the suffix.
            return fileItem != null
                ? fileItem.AssetFile.ResolvedPath + suffix
                : AssetPath.GetDirectoryName(item.Name) + suffix;
        }

        private static string ElipsisPath(ListItemBase item, string suffix)
        {
            var fileItem = item as AssetListItem;
            // Uses the same sources as Filename, shortened by GetShortPath. The suffix is always
            // appended.
            return fileItem != null
                ? Prinotix.Strings.GetShortPath(fileItem.AssetFile.ResolvedFile) + suffix
                : Prinotix.Strings.GetShortPath(item.Name) + suffix;
        }

        private static string FileStatus(ListItemBase item, string suffix)
        {
            var fileItem = item as AssetListItem;
            // Only asset items report a status, which is written as the Status value's ToString
            // text.
            return fileItem != null
                ? "File Status: " + fileItem.AssetFile.FileStatus + suffix
                : string.Empty;
        }

        private static string ProxyInfo(ListItemBase item, string suffix)
        {
            var label = string.Empty;
            // Each field is captioned by its property's DescriptionAttribute and dropped when zero
            // or blank.
            if (!(item.ItemData.Asset is ProxyDataFile))
            {
                return label;
            }

            var dataInfo = (ProxyDataFile)item.ItemData.Asset;
            label = AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "Faces"), dataInfo.Faces, suffix);
            label += AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "Vertices"), dataInfo.Vertices, suffix);
            label += AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "Frames"), dataInfo.Frames, suffix);
            label += AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "BoundingBox"), dataInfo.BoundingBox, suffix);
            // HasMaterial is three-state: null drops the line, true prints "Yes", and false prints
            // "No". The same pattern is used for model HasMaterial and texture HasAlfa below.
            label += AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "HasMaterial"),
                dataInfo.HasMaterial.HasValue ? dataInfo.HasMaterial.Value ? "Yes" : "No" : string.Empty, suffix);
            return label;
        }

        private static string ModelInfo(ListItemBase item, string suffix)
        {
            var label = string.Empty;
            var dataInfo = item.ItemData.Asset as ModelDataFile;
            if (dataInfo == null)
            {
                return label;
            }

            // Uses the same field rules as ProxyInfo, with Lights and Duration in place of Frames
            // and BoundingBox.
            label = AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "Faces"), dataInfo.Faces, suffix);
            label += AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "Vertices"), dataInfo.Vertices, suffix);
            label += AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "Lights"), dataInfo.Lights, suffix);
            label += AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "Duration"), dataInfo.Duration, suffix);
            label += AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "HasMaterial"),
                dataInfo.HasMaterial.HasValue ? dataInfo.HasMaterial.Value ? "Yes" : "No" : string.Empty, suffix);
            return label;
        }

        /// <summary>
        ///     Additional Bitmap information
        /// </summary>
        private static string BitmapInfo(ListItemBase item, string suffix, string suffixFinal)
        {
            var infoText = string.Empty;
            // Returns an empty string, without suffixFinal, in these cases: items outside a
            // ListView, model items, missing asset files, non-texture data, and names MaxScript
            // will not accept as an importable bitmap.
            if (item?.ListView == null)
            {
                return infoText;
            }

            if (item.DependentFiles != null &&
                HasAssetTypeFlag(item.DependentFiles.AssetType, AssetType.Model))
            {
                return infoText;
            }

            if (item is AssetListItem fileItem &&
                fileItem.AssetFile.FileStatus == Status.Missing)
            {
                return infoText;
            }

            var dataInfo = item.ItemData.Asset as TextureDataFile;
            if (dataInfo == null)
            {
                return infoText;
            }

            var strName = item.Name;
            if (!MaxScript.OnCanImportBitmap(strName, false))
            {
                return infoText;
            }

            // Dimensions appear only when a width string is present. Example: width "512" and
            // height "256" become "512x256px" followed by the suffix.
            if (!string.IsNullOrWhiteSpace(dataInfo.Width))
            {
                infoText = AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "Dimensions: "),
                    dataInfo.Width + "x" + dataInfo.Height + "px", suffix);
            }

            infoText += AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "Bits"), dataInfo.Bits, suffix);
            infoText += AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "ColorMode"), dataInfo.ColorMode,
                suffix);
            infoText += AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "HasAlfa"),
                dataInfo.HasAlfa.HasValue ? dataInfo.HasAlfa.Value ? "Yes" : "No" : string.Empty, suffix);

            // suffixFinal is added whenever the checks above pass, so a texture with no filled
            // fields still contributes just suffixFinal.
            return infoText + suffixFinal;
        }

        internal static string ShortBitmapInfo(ListItemBase item, string suffix, string suffixFinal)
        {
            // Unlike BitmapInfo, this does not check the ListView, model type or MaxScript import.
            // Bits and colour mode appear as bare values without captions. The item must be
            // non-null, because ItemData is read without a check.
            if (item is AssetListItem fileItem &&
                fileItem.AssetFile.FileStatus == Status.Missing)
            {
                return string.Empty;
            }

            var infoText = string.Empty;
            var dataInfo = item.ItemData.Asset as TextureDataFile;
            if (dataInfo == null)
            {
                return infoText;
            }

            var dimensions = string.Empty;
            if (!string.IsNullOrWhiteSpace(dataInfo.Width))
            {
                dimensions = AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "Dimensions: "),
                    dataInfo.Width + "x" + dataInfo.Height + "px", suffix);
            }

            if (!string.IsNullOrWhiteSpace(dataInfo.Bits))
            {
                // Values are chained with the suffix. With no width and bits "24", the text starts
                // with the separator: ", 24".
                dimensions = dimensions + suffix + dataInfo.Bits;
            }

            if (!string.IsNullOrWhiteSpace(dataInfo.ColorMode))
            {
                dimensions = dimensions + suffix + dataInfo.ColorMode;
            }

            // suffixFinal is added once to the whole run, or nothing is returned when no values
            // were found.
            dimensions = AddPrefixSuffix(string.Empty, dimensions, suffixFinal);
            return dimensions;
        }

        private static string IesInfo(ListItemBase item, string suffix)
        {
            var label = string.Empty;
            // Only items accepted by the Materials filter and holding IesDataFile data produce
            // text.
            if (!ItemsFilter.FilterItem(AssetCategory.Materials, item) || !(item.ItemData.Asset is IesDataFile dataFile))
            {
                return label;
            }

            label = AddPrefixSuffix(GetCustomAttribute(dataFile.GetType(), "Manufacturer"), dataFile.Manufacturer,
                suffix);
            label += AddPrefixSuffix(GetCustomAttribute(dataFile.GetType(), "Description"), dataFile.Description,
                suffix);
            label += AddPrefixSuffix(GetCustomAttribute(dataFile.GetType(), "Lamps"), dataFile.Lamps, suffix);
            // The lamp type line is left out when the type is Unknown. All other IES fields are
            // dropped when empty or zero.
            label += dataFile.Type != Prinotix.Manager.Assets.Properties.IesData.LampType.Unknown
                ? AddPrefixSuffix(GetCustomAttribute(dataFile.GetType(), "Type"), dataFile.Type.ToString(),
                    suffix)
                : string.Empty;

            label += AddPrefixSuffix(GetCustomAttribute(dataFile.GetType(), "Luminous"), dataFile.Luminous, suffix);
            label += AddPrefixSuffix(GetCustomAttribute(dataFile.GetType(), "Power"), dataFile.Power, suffix);
            label += AddPrefixSuffix(GetCustomAttribute(dataFile.GetType(), "Shape"), dataFile.Shape, suffix);
            return label;
        }

        /// <summary>
        ///  Get Custom attributes
        /// </summary>
        private static string GetCustomAttribute(Type type, string name)
        {
            // Looks up a public property by name and returns the text of its first
            // DescriptionAttribute, searching inherited attributes. If either the property or the
            // attribute is absent, the caption is empty but callers still print the value.
            var prop = type.GetProperty(name);
            if (prop != null)
            {
                var attObjs = prop.GetCustomAttributes(typeof(DescriptionAttribute), true);
                if (attObjs.Length != 0 && attObjs[0] is DescriptionAttribute attr)
                {
                    return attr.Description;
                }
            }

            return string.Empty;
        }

        private static string AddPrefixSuffix(string prefix, int input, string suffix)
        {
            // Zero counts as "no value" and drops the whole fragment, so a real count of 0 is
            // never shown.
            if (input == 0)
            {
                return string.Empty;
            }

            return prefix + input + suffix;
        }

        private static string AddPrefixSuffix(string prefix, long input, string suffix)
        {
            // Uses the same zero rule as the int overload.
            if (input == 0)
            {
                return string.Empty;
            }

            return prefix + input + suffix;
        }

        private static string AddPrefixSuffix(string prefix, string input, string suffix)
        {
            // Null, empty or whitespace input drops the prefix and suffix too.
            return string.IsNullOrWhiteSpace(input) ? string.Empty : prefix + input + suffix;
        }

        private static string FormatPrefixSuffix(string prefix, int input, string suffix)
        {
            // Formats with group separators from the current culture, so 12345 becomes "12,345"
            // under en-US. Unlike AddPrefixSuffix, zero is still printed.
            return string.Format("{0}{1:n0}{2}", prefix, input, suffix);
        }

        /// <summary>
        ///  Returns item size header
        ///  </summary>
        private static string ItemSize(ListItemBase item, string suffix)
        {
            // Missing asset files, material-flagged items and items with no Shell show no size.
            // DependentFiles is read without a null check, so it must be set.
            if (item is AssetListItem fileItem && fileItem.AssetFile.FileStatus == Status.Missing)
            {
                return string.Empty;
            }

            if (HasAssetTypeFlag(item.DependentFiles.AssetType, AssetType.Material) ||
                item.Shell == null)
            {
                return string.Empty;
            }

            // Strings.FormatSize renders the Shell byte count, and a blank result drops the line.
            return AddPrefixSuffix("Size: ", Prinotix.Strings.FormatSize(item.Shell.Size), suffix);
        }

        private static string CreatedDate(ListItemBase item, string suffix)
        {
            // Follows the same exclusions as ItemSize. The date uses DateTime.ToString, so its
            // format follows the current culture.
            if (item is AssetListItem fileItem && fileItem.AssetFile.FileStatus == Status.Missing)
            {
                return string.Empty;
            }

            if (HasAssetTypeFlag(item.DependentFiles.AssetType, AssetType.Material) ||
                item.Shell == null)
            {
                return string.Empty;
            }

            return AddPrefixSuffix("Created: ", item.Shell.Created.ToString(), suffix);
        }

        private static string ModifiedDate(ListItemBase item, string suffix)
        {
            // Uses the same exclusions and culture-dependent date format as CreatedDate.
            if (item is AssetListItem fileItem && fileItem.AssetFile.FileStatus == Status.Missing)
            {
                return string.Empty;
            }

            if (HasAssetTypeFlag(item.DependentFiles.AssetType, AssetType.Material) ||
                item.Shell == null)
            {
                return string.Empty;
            }

            return AddPrefixSuffix("Modified: ", item.Shell.Modified.ToString(), suffix);
        }

        internal static string ItemType(ListItemBase item, string suffix)
        {
            var fileItem = item as AssetListItem;
            // Present asset files return the Shell file type with no "Type: " caption. Missing
            // asset files fall through to the flag checks below.
            if (fileItem != null && fileItem.AssetFile.FileStatus != Status.Missing)
            {
                return fileItem.Shell == null
                    ? string.Empty
                    : fileItem.Shell.FileType + suffix;
            }

            string info;
            // Flags are tested in a fixed order: Default, Material, Proxy, then a Shell fallback.
            // An item carrying several flags takes the first match.
            if (HasAssetTypeFlag(item.DependentFiles.AssetType, AssetType.Default))
            {
                if (item.Shell == null)
                {
                    return string.Empty;
                }

                info = item.Shell.FileType;
            }
            else if (HasAssetTypeFlag(item.DependentFiles.AssetType, AssetType.Material))
            {
                // A material flag on anything other than MaterialListItem is treated as an error
                // and throws InvalidCastException.
                if (!(item is MaterialListItem matItem))
                {
                    throw new InvalidCastException("MaterialListItem: " + item);
                }

                info = matItem.MaterialInfo.Localizedname;
                // Only texture-map materials whose bitmap is missing get " (Missing)" appended to
                // the localized name.
                if (matItem.MaterialInfo.SuperClass == Properties.MaterialSuperClass.TextureMap &&
                    matItem.MaterialInfo.MissingBitmap)
                {
                    info += " (Missing)";
                }
            }
            else if (HasAssetTypeFlag(item.DependentFiles.AssetType, AssetType.Proxy))
            {
                // The proxy class is resolved from the item name, as GetFileDescription does from
                // a path. An unknown proxy class or renderer gives no type line.
                var proxy = PluginManager.Proxy.GetProxyClass(item.Name);
                if (proxy == null)
                {
                    return string.Empty;
                }

                var renderer = PluginManager.Proxy.GetRenderer(proxy);
                if (renderer == null)
                {
                    return string.Empty;
                }

                info = renderer.DisplayName + " Proxy";
            }
            else
            {
                if (item.Shell == null)
                {
                    return string.Empty;
                }

                info = item.Shell.FileType;
            }

            return AddPrefixSuffix("Type: ", info, suffix);
        }

        public static string UseBitmaps(ListItemBase item, string suffix)
        {
            // Only material items with a non-null UsedMaps list qualify. An empty list triggers a
            // lazy query through MaxScript, whose result is cached on the item with SetUsedMaps.
            // An empty query result is not cached, so the query runs again on the next call.
            var matItem = GetMatItem(item);
            if (matItem == null ||
                item.DependentFiles?.UsedMaps == null)
            {
                return string.Empty;
            }

            if (item.DependentFiles.UsedMaps.Count == 0)
            {
                var node = matItem.ParentNode as System.Windows.Forms.TreeNode;
                if (node != null)
                {
                    lock (LockObject)
                    {
                        // A single item is passed, and only the first returned array is used.
                        var usedMaps = MaxScript.OnGetMaterialsUsedMaps(node, new List<System.Windows.Forms.ListViewItem> { matItem });
                        // If the query returns nothing, or the tree or list view is gone or
                        // disposed by the time it returns, nothing is stored and no text is
                        // produced.
                        if (usedMaps.Length == 0 ||
                            node.TreeView == null ||
                            node.TreeView.IsDisposed ||
                            matItem.ListView == null ||
                            matItem.ListView.IsDisposed)
                        {
                            return string.Empty;
                        }

                        AssetItem[] maps = usedMaps[0];
                        matItem.DependentFiles.SetUsedMaps(maps);
                    }
                }
            }

            // An empty map list is still reported, as "Use 0 Bitmaps", only for materials of
            // SuperClass Material.
            if (item.DependentFiles.UsedMaps.Count == 0 && matItem.MaterialInfo.SuperClass != Properties.MaterialSuperClass.Material)
            {
                return string.Empty;
            }

            int missingMaps = 0;
            if (item.DependentFiles.UsedMaps.Count > 0)
            {
                missingMaps = item.DependentFiles.UsedMaps.Count(itm =>
                    itm.FileStatus == Status.Missing);
            }

            // Example: five maps with two missing gives "Use 5 Bitmaps (Missing 2) " followed by
            // the suffix.
            string text = $"Use {item.DependentFiles.UsedMaps.Count} Bitmaps ";
            if (missingMaps > 0)
            {
                text += $"(Missing {missingMaps}) ";
            }

            return text + suffix;
        }

        /// <summary>
        ///     Returns MaxFile information
        /// </summary>
        private static string MaxFileInfo(MaxFileListItem item, string suffix)
        {
            // A null item, meaning not a .max list item, or data that is not MaxDataFile gives an
            // empty string. Each listed field is dropped when zero or blank.
            if (item == null)
            {
                return string.Empty;
            }

            var label = string.Empty;
            if (!(item.ItemData.Asset is MaxDataFile dataInfo))
            {
                return label;
            }

            label = AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "MaxVersion"), dataInfo.MaxVersion, suffix);
            label += AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "Renderer"), dataInfo.Renderer, suffix);
            label += AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "Faces"), dataInfo.Faces, suffix);
            label += AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "Vertices"), dataInfo.Vertices, suffix);
            label += AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "Objects"), dataInfo.Objects, suffix);
            label += AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "Cameras"), dataInfo.Cameras, suffix);
            label += AddPrefixSuffix(GetCustomAttribute(dataInfo.GetType(), "Lights"), dataInfo.Lights, suffix);
            return label;
        }

        private static string CompatibleRenderers(ListItemBase item, string suffix, string separator = ", ")
        {
            var matItem = GetMatItem(item);
            // Renderers are listed only for SuperClass Material with a known renderer flag.
            if (matItem?.MaterialInfo == null || matItem.MaterialInfo.SuperClass != Properties.MaterialSuperClass.Material)
            {
                return string.Empty;
            }

            if (matItem.MaterialInfo.Renderer == RenderFlags.Unknown)
            {
                return string.Empty;
            }

            var renderers = new List<string>();
            foreach (var renderer in PluginManager.Instance.Renderers)
            {
                // Keeps a registered renderer when it has known flags, has no parent renderer, and
                // its flags are all set in the material's Renderer flags.
                if (renderer.RenderFlags != RenderFlags.Unknown &&
                    !PluginManager.Renderer.HasParent(renderer) &&
                    matItem.MaterialInfo.Renderer.HasFlag(renderer.RenderFlags))
                {
                    var displayName = renderer.DisplayName;
                    if (!string.IsNullOrWhiteSpace(displayName))
                    {
                        renderers.Add(displayName);
                    }
                }
            }

            // With a newline separator and two renderers A and B, the join gives "    \n    A\n
            // B". So "Compatible renderers:" is followed by each name on its own indented line. A
            // single renderer stays inline.
            if (separator == Environment.NewLine &&
                renderers.Count > 1)
            {
                renderers[0] = separator + "    " + renderers[0];
                for (var i = 0; i < renderers.Count; i++)
                {
                    renderers[i] = "    " + renderers[i];
                }
            }

            var text = string.Join(separator, renderers.ToArray());
            return AddPrefixSuffix("Compatible renderers: ", text, suffix);
        }

        private static string MaterialExistIfo(ListItemBase item, string suffix)
        {
            var matItem = GetMatItem(item);
            if (matItem == null)
            {
                return string.Empty;
            }

            // Produces text only for material items whose ExistFile is true. The sentence names
            // the SuperClass enum value.
            if (!item.ExistFile)
            {
                return string.Empty;
            }

            return $"The similar {matItem.MaterialInfo.SuperClass} is present at a scene" + suffix;
        }

        private static MaterialListItem GetMatItem(ListItemBase item)
        {
            // Returns null for asset items, items without DependentFiles and items without the
            // Material flag. A Material-flagged item that is not a MaterialListItem throws
            // InvalidCastException.
            if (item is AssetListItem ||
                item.DependentFiles == null ||
                !HasAssetTypeFlag(item.DependentFiles.AssetType, AssetType.Material))
            {
                return null;
            }

            if (!(item is MaterialListItem matItem))
            {
                throw new InvalidCastException("MaterialListItem: " + item);
            }

            return matItem;
        }

        private static string ProxyWithMat(ListItemBase item, string suffix)
        {
            // Only non-asset proxy items with a non-blank MatLibFile produce text.
            if (item is AssetListItem ||
                item.DependentFiles == null)
            {
                return string.Empty;
            }

            if (!HasAssetTypeFlag(item.DependentFiles.AssetType, AssetType.Proxy) ||
                string.IsNullOrWhiteSpace(item.DependentFiles.MatLibFile))
            {
                return string.Empty;
            }

            // The material library file's existence is checked on disk on every call.
            string text = FileEx.Exists(item.DependentFiles.MatLibFile) ? "Material: exist" : "Material: not exist";
            return text + suffix;
        }
    }
}
