using System.Windows.Forms;
namespace Prinotix.Forms { public class VirtualCheckBoxPanel : Panel { } }
