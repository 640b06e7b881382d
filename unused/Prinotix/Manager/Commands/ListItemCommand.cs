/*
 * Provides commands on a list view's selection. ListItemCommand stores the view once untyped and
 * twice typed (each typed field is null when the view is not of that type), finds the hosting form
 * lazily, and enables itself for a non-empty selection while LabelEdit is off. ViewImage opens
 * each selected item's image, or the thumbnail of its dependent files, either through a MaxScript
 * bitmap display or in the default application, depending on a preference.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using Prinotix.Manager.ShellControls;
using Microsoft.WindowsAPICodePack.Shell;
using B = System.Byte;
using D = System.Double;
using F = System.Single;
using I = System.Int32;
using U = System.UInt32;
using Prinotix.Manager.Assets;
using Prinotix.MaxOps;
using Prinotix.Forms;
using Prinotix.IO;



namespace Prinotix.Manager.Commands
{
    abstract class ListItemCommand : AbstractCommand
    {
        /// <summary>
        /// One view kept in three fields; only the fields matching its runtime type are non-null.
        /// </summary>
        protected readonly ListView ListView;
        protected readonly ShellListView shellList;
        protected readonly AssetListView assetList;

        protected MainFormBase MainForm
        {
            get
            {
                if (_form == null && ListView != null)
                {
                    _form = ListView.FindForm() as MainFormBase;
                }
                return _form;
            }
        }

        protected MainFormBase _form;

        protected ListItemCommand(Prinotix.Product.Plugin plugin, ListView listView)
            : base(plugin)
        {
            ListView = listView;
            shellList = listView as ShellListView;
            assetList = listView as AssetListView;
        }
        
        public override void UpdateState()
        {
            Enabled = IsEnable();
        }

        /// <summary>
        /// Any selected item suffices, provided LabelEdit is off on the view.
        /// </summary>
        protected virtual bool IsEnable()
        {
            return (ListView.SelectedIndices.Count > 0 && !ListView.LabelEdit);
        }
    }

    class ViewImage : ListItemCommand
    {
        public ViewImage(Prinotix.Product.Plugin plugin, ListView listView)
            : base(plugin, listView)
        {
        }

        public override void Execute()
        {
            UpdateState();
            if (!Enabled)
            {
                return;
            }

            // A preference value of 1 sends images to MaxScript; any other value opens them in the
            // default application.
            var useMaxBitMap = CommonProperties.IniSetting.Preferences.ImageViewer == 1;
            foreach (int selectedIndex in ListView.SelectedIndices)
            {
                string filename = GetImageFile(ListView.Items[selectedIndex] as ListItemBase);
                if (!string.IsNullOrEmpty(filename))
                {
                    if (useMaxBitMap)
                    {
                        // The path is escaped with GetSafePath, and the try/catch turns a failed
                        // openBitMap into false, so a file that cannot be opened is not displayed.
                        MaxScript.OnExecuteMaxScript(
                            string.Format("(local bm; if try (bm=openBitMap \"{0}\")!=undefined catch(false) do display bm)", MaxScript.GetSafePath(filename)), Prinotix.Product.Plugin.Common, true);
                    }
                    else
                    {
                        OpenInDefaultApplication.OpenFile(filename, MainForm);
                    }
                }
            }
        }
        
        /// <summary>
        /// Only a ShellListView changes Visible, and it needs a TreeView for that. When not
        /// visible, Enabled keeps its old value; otherwise it is true if any selected item resolves
        /// to an importable image.
        /// </summary>
        public override void UpdateState()
        {
            if (ListView is ShellListView)
            {
                var thisView = (ShellListView)ListView;
                Visible = thisView.TreeView != null;
            }

            if (!Visible)
            {
                return;
            }
            
            Enabled = ListView.SelectedIndices.Cast<int>().Any(
                itm => MaxScript.OnCanImportBitmap(GetImageFile((ListItemBase)ListView.Items[itm]), false));
        }

        /// <summary>
        /// Uses the item's own name when it is an importable bitmap, otherwise the thumbnail from
        /// its dependent files; null comes back when neither exists on disk. E.g. "brick.png"
        /// returns itself, and "chair.max" returns its thumb file.
        /// </summary>
        private static string GetImageFile(ListItemBase item)
        {
            string imageFile = null;
            if (MaxScript.OnCanImportBitmap(item.Name, false))
            {
                imageFile = item.Name;
            }
            else if (item.DependentFiles != null)
            {
                imageFile = item.DependentFiles.ThumbFile;
            }

            if (string.IsNullOrEmpty(imageFile) || !FileEx.Exists(imageFile)) 
            {
                return null;
            }

            return imageFile;
        }
    }
}
