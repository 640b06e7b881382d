/*
 * Handles renaming a material list item to a name that another item in the same list view already
 * uses, compared without regard to case. The user chooses in a message box to cancel, to rename
 * with a numeric suffix or, when a clashing item shares the material's superclass, to replace that
 * item. Replacing removes the old item from the library database, its cache files and the list. A
 * MaxScript replaceInstances call then moves scene references to the renamed material. The final
 * name comes back through the ref argument, and false means the user cancelled.
 */
using System.Linq;
using System.Windows.Forms;
using Autodesk.Max;
using Prinotix.Classes.Extensions;
using Prinotix.Forms;
using Prinotix.IO;
using static Prinotix.Manager.Assets.Properties;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.ShellControls;
using Prinotix.Manager.Settings;
using Prinotix.MaxOps;
using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.MaxCommands
{
    using static Prinotix.Manager.Assets.Properties;
    using Prinotix.Manager.Localization.Properties;
    public static class MaterialCommands
    {
        public static bool AutoRenameMaterial(ShellListView listView, MaterialListItem matItem, ref string newText, IMaterialLibrary matlibNode)
        {
            // The item being renamed is left out, so renaming it to its own current name is not a
            // clash.
            var items = listView.GetAllItems(false).Where(item => item != matItem).Cast<MaterialListItem>().ToArray();

            // A local copy is needed because C# lambdas cannot capture a ref parameter such as
            // newText.
            var newLabel = newText;
            var hasItem = items.Any(item => item.Text.EqualsIgnoreCase(newLabel));
            if (hasItem)
            {
                var sameNameItems = items.Where(item => item.Text.EqualsIgnoreCase(newLabel)).ToArray();
                // Replace is offered only when a clashing item has the same superclass, because
                // the script below only swaps instances between materials of matching superclass.
                var sameClassIDItem = sameNameItems.Any(item => item.MaterialInfo.SuperClass == matItem.MaterialInfo.SuperClass);
                var result = ShowRenameMaterialMessage(newLabel, sameClassIDItem, listView);
                switch (result)
                {
                    case DialogResult.Cancel:
                        return false;
                    case DialogResult.No:
                    case DialogResult.OK:
                        // The suffix is always appended to the original label rather than
                        // accumulated: if "Wood" and "Wood 1" are taken, the loop yields "Wood 2".
                        var i = 1;
                        var defName = newLabel;
                        while (items.Any(item => item.Text.EqualsIgnoreCase(newLabel)))
                        {
                            newLabel = defName + " " + i;
                            i++;
                        }
                        break;
                    case DialogResult.Yes:
                        var duplicatedItem = sameNameItems.FirstOrDefault(item => item.MaterialInfo.SuperClass == matItem.MaterialInfo.SuperClass);
                        if (duplicatedItem != null)
                        {
                            // The old material's anim handle is read before the item is removed,
                            // because the script needs it to find that material.
                            var duAnimHandle = Material.GetAnimHandle(duplicatedItem);

                            // The database rows are removed only when the target node is a
                            // MaterialLibrary and the duplicate has a positive DbIndex.
                            if (matlibNode is MaterialLibrary library && duplicatedItem.DbIndex > 0)
                            {
                                var materialLibrary = duplicatedItem.ParentNode as MaterialLibrary;
                                var parentLibDbIndex = materialLibrary?.DbIndex ?? 0;
                                // The cache path uses the parent library's DbIndex, or 0 when the
                                // parent is not a MaterialLibrary.
                                var matCachePath = MaterialDependents.GetCacheMatLibFile(duplicatedItem, parentLibDbIndex);
                                FileEx.Delete(matCachePath);
                                var database = GetDatabase(listView.Plugin);
                                database.RemoveMaterials(library, [duplicatedItem.DbIndex]);
                            }

                            listView?.CacheThread?.ForgetCachedImage(duplicatedItem);

                            // delete cache file.
                            var cacheFilePath = duplicatedItem.DependentFiles?.CacheFile;
                            if (Dependents.IsCachePath(cacheFilePath))
                            {
                                FileEx.Delete(cacheFilePath);
                            }

                            duplicatedItem.Remove();
                            try
                            {
                                listView.Items.Remove(duplicatedItem);
                            }
                            catch
                            {
                                // ignored
                            }

                            #region replace instances

                            // The script replaces instances of the old material with the renamed
                            // one only if both still share a superclass when it runs.
                            var script = $"(local matExplore = getAnimByHandle {duAnimHandle};" +
                                         $"local mat = getAnimByHandle {matItem.MaterialInfo.AnimHandle};" +
                                         "if(superClassOf matExplore == superClassOf mat) do " +
                                         "    replaceInstances matExplore mat;)";

                            MaxScript.OnExecuteMaxScript(script);

                            #endregion
                        }

                        break;
                }
            }

            // This is reached on every path except Cancel; with no clash the name is returned
            // unchanged.
            newText = newLabel;
            return true;
        }
        
        /// <summary>
        /// With YesNoCancel, Yes means Replace and No means Rename; with OKCancel, OK means Rename,
        /// so the caller treats No and OK alike.
        /// </summary>
        private static DialogResult ShowRenameMaterialMessage(string newLabel, bool allowReplace, IWin32Window parent)
        {
            MessageBoxButtons buttons = allowReplace ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.OKCancel;
            var form = new MessageBoxEx(buttons, MessageBoxIcon.Question)
            {
                Caption = Resources.MaxCommands_RenameMaterialCaption,
                Message = string.Format(Resources.MaxCommands_MaterialAlreadyExistsFormat, newLabel),
                FitButtons = true,
                Yes = Resources.MaxCommands_Replace,
                No = Resources.Common_Rename,
                OK = Resources.Common_Rename
            };

            var dialogResult = form.ShowDialog(parent);
            return dialogResult;
        }
        
        private static TreeDataBase GetDatabase(Plugin plugin)
        {
            var context = PluginContext.Get(plugin);
            return context.DataBase;
        }
    }
}
