namespace Prinotix.Manager
{
    public static partial class License
    {
        /// <summary>
        /// Applies the licence key file written for the product (RegistrationForm): the product's
        /// licence library reads it and tells whether the full version is now licensed. That
        /// library is not rebuilt here, so no key is ever accepted.
        /// </summary>
        public static bool ApplyOfflineLicense(Product.Plugin plugin, bool checkOnline, out string applyLicenseResult)
        {
            applyLicenseResult = string.Empty;
            return IsFullVersion(plugin, checkOnline, 0);
        }
    }
}
