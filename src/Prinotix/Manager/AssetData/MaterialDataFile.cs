using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Prinotix.Manager.Assets;
using static Prinotix.Manager.Assets.Properties;
using static Prinotix.Manager.Extensions;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxBindings.Plugin;
using Prinotix.MaxOps;
using Prinotix.IO;
using Prinotix.Manager.Localization;
using Microsoft.WindowsAPICodePack.Shell;

namespace Prinotix.Manager.AssetData
{
    /// <summary>
    /// Details of a material in a material library; bitmaps, renderers and modifiers are cached on
    /// first read.
    /// </summary>
    public class MaterialDataFile : AssetDataFile
    {
        #region Fields

        private (int Total, int Missing)? _usedBitmaps;
        private List<string> _compatibleRenderers;
        private List<string> _modifiers;
        private readonly MaterialListItem _item;

        /// <summary>
        /// Shared across instances so only one used-maps query runs at a time.
        /// </summary>
        private static readonly object LockObject = new object();

        #endregion


        public MaterialDataFile(MaterialListItem item) : base(item)
        {
            _item = item;
        }

        /// <summary>
        /// Categories can be assigned only when the parent is a material library that is not of the
        /// Library type.
        /// </summary>
        public override bool CanAssignCategory
        {
            get
            {
                var matLib = _item?.ParentNode as MaterialLibrary;
                return matLib != null && matLib.Type != MatLIbType.Mat;
            }
        }

        [Description("Name: ")]
        public string Name
        {
            get
            {
                if (_item == null)
                    return string.Empty;
                return _item.Text ?? string.Empty;
            }
        }

        [Description("Type: ")]
        public string Type
        {
            get
            {
                if (_item == null)
                    return string.Empty;
                var type = _item.MaterialInfo.Localizedname;
                // Only texture maps flagged with a missing bitmap get the suffix.
                if (_item.MaterialInfo.SuperClass == MaterialSuperClass.TextureMap && _item.MaterialInfo.MissingBitmap)
                {
                    type += " (Missing)";
                }
                return type;
            }
        }

        [Description("Bitmaps: ")]
        public (int Total, int Missing) Bitmaps
        {
            get
            {
                if (_item == null)
                    return (0, 0);
                if (_usedBitmaps.HasValue)
                    return _usedBitmaps.Value;

                // An empty used-maps list triggers a query for this material; a null list skips
                // the query and is handled below.
                if (_item.DependentFiles?.UsedMaps?.Count == 0)
                {
                    if(_item.ParentNode is System.Windows.Forms.TreeNode)
                    lock (LockObject)
                    {
                    var materialDetail = MaxScript.OnGetMaterialsUsedMaps(_item.ParentNode as System.Windows.Forms.TreeNode, new List<System.Windows.Forms.ListViewItem> { _item });
                    // If the query returns nothing or the tree or list view is gone or disposed,
                    // zero is cached and no result is stored on the item.
                    if (materialDetail.Length == 0 || (_item.ParentNode as System.Windows.Forms.TreeNode).TreeView == null || (_item.ParentNode as System.Windows.Forms.TreeNode).TreeView.IsDisposed 
                        || _item.ListView == null || _item.ListView.IsDisposed)
                    {
                        _usedBitmaps = (0, 0);
                        return _usedBitmaps.Value;
                    }
                    var detail = materialDetail[0];
                    _item.DependentFiles.SetUsedMaps(detail);
                    }
                }

                if(_item.DependentFiles?.UsedMaps == null)
                {
                    _usedBitmaps = (0, 0);
                    return _usedBitmaps.Value;
                }
                var totalCount = _item.DependentFiles.UsedMaps.Count;
                // Non-material classes with no maps return zero; materials fall through to the
                // same zero result below.
                if (totalCount == 0 && _item.MaterialInfo.SuperClass != MaterialSuperClass.Material)
                {
                    _usedBitmaps = (0, 0);
                    return _usedBitmaps.Value;
                }
                    

                var missingCount = 0;
                if (totalCount > 0)
                {
                    missingCount = _item.DependentFiles.UsedMaps.Count(itm =>
                        itm.FileStatus == Assets.Status.Missing);
                }

                if (totalCount == 0)
                {
                    _usedBitmaps = (0, 0);
                    return _usedBitmaps.Value;
                }
                _usedBitmaps = (totalCount, missingCount);
                return _usedBitmaps.Value;
            }
        }

        public bool IsCanRelink
        {
            get
            {
                return _item?.ParentNode != null;
            }
        }
        
        [Description("Renderers: ")]
        public string[] Renderers
        {
            get
            {
                if (_item == null)
                    return Array.Empty<string>();
                if (_compatibleRenderers != null)
                {
                    return _compatibleRenderers.ToArray();
                }
                // A material with no renderer flags returns an empty array and is not cached, so
                // it is checked again next time.
                if (_item.MaterialInfo.Renderer == RenderFlags.None)
                {
                    return Array.Empty<string>();
                }
                _compatibleRenderers = new List<string>();
                foreach (var renderer in PluginManager.Instance.Renderers)
                {
                    if (renderer.RenderFlags == RenderFlags.None) continue;
                    // Child renderers are skipped so each compatible renderer family is listed
                    // once, by its parent's name.
                    if (PluginManager.Renderer.HasParent(renderer)) continue;

                    if (!_item.MaterialInfo.Renderer.HasFlag(renderer.RenderFlags)) continue;

                    var renderName = renderer.DisplayName;

                    if (string.IsNullOrWhiteSpace(renderName))
                        continue;
                    _compatibleRenderers.Add(renderName);
                }

                return _compatibleRenderers.ToArray();
            }
        }

        [Description("Modifiers: ")]
        public string[] Modifiers
        {
            get
            {
                if (_item == null)
                    return Array.Empty<string>();
                if (_modifiers != null)
                {
                    return _modifiers.ToArray();
                }

                // A missing or blank modifier file caches an empty list so the check is not
                // repeated.
                if (string.IsNullOrWhiteSpace(_item.DependentFiles.MatModifierFile) || !IO.AssetFile.Exists(_item.DependentFiles.MatModifierFile))
                {
                    _modifiers = new List<string>();
                    return _modifiers.ToArray();
                }
                
                var doc = new XmlDocument();
                // No resolver means external entities and DTDs referenced by the file are not
                // fetched.
                doc.XmlResolver = null;
                doc.Load(_item.DependentFiles.MatModifierFile);
                // Only direct Modifier children of the root with a name attribute count; blank
                // names are dropped.
                var modifierNodes = doc.DocumentElement?.SelectNodes("Modifier[@name]");
                _modifiers = new List<string>();

                if (modifierNodes != null)
                {
                    foreach (XmlNode node in modifierNodes)
                    {
                        var attribute = node.Attributes?["name"];
                        if (attribute != null && !string.IsNullOrWhiteSpace(attribute.Value))
                            _modifiers.Add(attribute.Value);
                    }
                }

                return _modifiers.ToArray();
            }
        }
    }
}
