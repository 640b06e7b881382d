using System.Windows.Forms;
namespace Prinotix.Manager.Assets { public class TreeListView : ListView { } }
