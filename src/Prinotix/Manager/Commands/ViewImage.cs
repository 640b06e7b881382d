/*
 * Opens the image files behind the selected list items, either in the system default application
 * or inside 3ds Max through a MaxScript command. The parameterless Execute takes the
 * default-application route, while a subclass can pass true to use 3ds Max. For each item,
 * GetImageFile resolves a path that exists on disk or returns null. UpdateState enables the
 * command when any selected item resolves to an importable image.
 */
using System.Collections.Generic;
using System.Linq;
using Prinotix.IO;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;
using Resources = Prinotix.Manager.Localization.Properties.Resources;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Define view image command.
    /// </summary>
    class ViewImage : ListItemCommand
    {
        public ViewImage(Plugin plugin, ListViewBase listView)
            : base(plugin, listView)
        {
            this.Name = CommandNames.ViewImage;
        }

        #region / / / / / / / / / / / / / / / / / / Methods

        public override void Execute()
        {
            this.Execute(false);
        }

        public bool IsCurrentListView()
        {
            // Compares references and reads CurrentList directly, so MainForm must already be
            // resolved.
            return this.ListView == this.MainForm.CurrentList;
        }

        protected void Execute(bool openIn3dMax)
        {
            this.UpdateState(false);

            if (this.Enabled == false)
            {
                return;
            }

            // Items are handled one by one, and unresolved items are skipped without stopping the
            // rest; three items with one missing file open two images.
            foreach (var item in ListView.SelectedShellItems)
            {
                string imageFile = GetImageFile(item);

                if (!string.IsNullOrWhiteSpace(imageFile))
                {
                    if (openIn3dMax)
                    {
                        MaxScript.OnMaxScriptCommand(this.ListView, MaxScriptCommands.ViewImage, imageFile);
                    }
                    else
                    {
                        //  Open in default application
                        OpenInDefaultApplication.OpenFile(imageFile, (System.Windows.Forms.Form)this.MainForm);
                    }
                }
            }
        }

        public override void UpdateState(bool fastLook = false)
        {
            if (this.ListView == null)
            {
                this.Enabled = false;
                return;
            }

            // Visible is reassigned only for a ShellListView; for other list types it keeps its
            // earlier value.
            var list = this.ListView as ShellListView;
            if (list != null)
            {
                this.Visible = list.TreeView != null;
            }

            if (!this.Visible)
            {
                this.Enabled = false;
                return;
            }

            List<ListItemBase> temp = this.ListView.SelectedShellItems;
            // A thumbnail in a format OnCanImportBitmap rejects does not count toward enabling.
            this.Enabled = temp.Any(itm => MaxScript.OnCanImportBitmap(GetImageFile(itm), false));
        }

        /// <summary>
        /// Gets the image file path.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// Returns null if image path could not be resolved.
        /// </returns>
        private static string GetImageFile(ListItemBase item)
        {
            if (item == null)
            {
                return null;
            }

            string imageFile = null;

            // The item's own file wins when it is an importable bitmap, otherwise the thumbnail
            // path from ItemData is used, and an item with neither yields null.
            if (MaxScript.OnCanImportBitmap(item.Name, false))
            {
                imageFile = item.Name;
            }
            else if (item.ItemData != null)
            {
                imageFile = item.ItemData.ThumbFile;
            }

            // A blank path, or a path whose file does not exist, gives null, so callers skip that
            // item.
            if (string.IsNullOrWhiteSpace(imageFile) || !FileEx.Exists(imageFile))
            {
                return null;
            }

            return imageFile;
        }
        #endregion / / / / / / / / / Methods
    }
}
