using System;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// RegistrationForm's request to look for an update once a licence was applied: with
    /// DownloadFullVersion set, the full version replaces the demo.
    /// </summary>
    public class CheckUpdatesEventArgs : EventArgs
    {
        public CheckUpdatesEventArgs(bool downloadFullVersion)
        {
            DownloadFullVersion = downloadFullVersion;
        }

        public bool DownloadFullVersion { get; }
    }
}
