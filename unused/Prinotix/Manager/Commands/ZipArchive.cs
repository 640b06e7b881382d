/*
 * A list command that computes only its visibility here: it shows when this list is the main
 * form's current list and the plugin is a project manager or Standalone. Enabled is not assigned
 * in this class.
 */
using System.Windows.Forms;
using Prinotix.Manager.Settings;

namespace Prinotix.Manager.Commands
{
	internal class ZipArchive : ListItemCommand
	{
		public ZipArchive(Product.Plugin plugin, ListView listView) : base(plugin, listView)
		{
			Name = CommandNames.ZipArchive;
			Caption = "归档场景";
		}

		public override void UpdateState()
		{
			Visible = MainForm != null && MainForm.CurrentList == ListView &&
				(Product.IsProjectManager(CommonProperties.Plugin) ||
				CommonProperties.Plugin == Product.Plugin.Standalone);
		}
	}
}
