using System.Net;

namespace Prinotix
{
    /// <summary>
    /// Network set-up that the windows which reach the vendor's web services make first.
    /// </summary>
    public static class NetHelpers
    {
        /// <summary>
        /// Lets the framework's web clients use TLS 1.2 as well as the protocols the process
        /// already allows.
        /// </summary>
        public static void RegisterProvider()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }
    }
}
