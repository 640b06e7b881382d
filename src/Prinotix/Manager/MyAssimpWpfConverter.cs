using Ab3d.Assimp;

namespace Prinotix.Manager
{
    /// <summary>
    /// The asset viewer's converter of imported scenes to WPF models; its animation controller is
    /// built over the same converter.
    /// </summary>
    public class MyAssimpWpfConverter : AssimpWpfConverter
    {
    }
}
