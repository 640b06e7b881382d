using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using Prinotix.Manager.Install.Helpers;
using Prinotix.Manager.Settings;

namespace Prinotix.Manager.Install
{
    /// <summary>
    /// Activates the licence code given with /LICENSE: the code goes to the vendor's licence server
    /// (WebInfo.Registration), and the product counts as activated only when its licence library then
    /// reports the full version for every chosen 3ds Max version.
    /// </summary>
    internal static class LicenseActivator
    {
        internal enum Result
        {
            Activated,
            DeferredForeignProfile,
            Refused
        }

        public static Result Apply(Product.Plugin plugin, int[] maxVersions, string code)
        {
            try
            {
                using (var client = new ExtWebClient())
                {
                    client.PostParam = new NameValueCollection
                    {
                        { "product", ((int)plugin).ToString() },
                        { "product_name", plugin.ToString() },
                        { "license_key", code },
                        { "max_version", string.Join(",", maxVersions) },
                    };
                    client.DownloadData(new Uri(WebInfo.Registration));
                }
            }
            catch (WebException ex)
            {
                Logger.Write("License activation refused: " + ex.Message, Logger.MessageType.Error);
                return Result.Refused;
            }

            if (maxVersions.All(version => License.IsFullVersion(plugin, true, version)))
            {
                Logger.Write("License activated.", Logger.MessageType.Info);
                return Result.Activated;
            }

            Logger.Write("License activation failed: the product reports no licence.", Logger.MessageType.Error);
            return Result.Refused;
        }
    }
}
