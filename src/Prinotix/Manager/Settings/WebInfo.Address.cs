using System;
using System.Configuration;

namespace Prinotix.Manager.Settings
{
    public static partial class WebInfo
    {
        /// <summary>
        /// The address with its site root replaced as the program's config file says (a setting named after the
        /// site, such as "https://models.example/", whose value is the site to ask instead); unchanged without one.
        /// </summary>
        public static string Address(string url)
        {
            var site = new Uri(url).GetLeftPart(UriPartial.Authority) + "/";
            var local = ConfigurationManager.AppSettings[site];
            return local == null ? url : local + url.Substring(site.Length);
        }
    }
}
