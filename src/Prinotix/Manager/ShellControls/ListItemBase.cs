using System.Windows.Forms;
namespace Prinotix.Manager.ShellControls { public class ListItemBase : ListViewItem { } }
