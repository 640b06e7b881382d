/*
 * Builds the vendor site's URLs by putting a scheme in front of host-relative paths, with the
 * contact addresses kept alongside.
 */
namespace Prinotix.Manager.Settings {
    public static class WebInfo {
        public const string HOST = "plugin-vendor.example";
        /// <summary>
        /// Each path starts with "://", so Protocol must hold the bare scheme with no separator.
        /// </summary>
        private const string SITE = "://" + HOST + "/";
        private const string PRODUCT_INFO = "://" + HOST + "/site-content/product-info.php";
        private const string LOGIN_PAGE = "://" + HOST + "/my-account";
        private const string REGISTRATION = "://" + HOST + "/site-content/plugins/license/license-update.php";
        public const string SALES_EMAIL = "sales@plugin-vendor.example";
        public const string SUPPORT_EMAIL = "support@plugin-vendor.example";

        public static string Site
        {
            get { return Protocol + SITE; }
        }
        public static string ProductInfo
        {
            get { return Protocol + PRODUCT_INFO; }
        }
        public static string LoginPage
        {
            get { return Protocol + LOGIN_PAGE; }
        }

        public static string Registration
        {
            get { return Protocol + REGISTRATION; }
        }

        /// <summary>
        /// Site already ends with a slash, so the appended path starts without one.
        /// </summary>
        public static string CheckUpdateUrl
        {
            get { return Site + "site-content/plugins/download/check-updates.php"; }
        }

        /// <summary>
        /// A mutable static field read on every get, so changing it switches all the URLs at once,
        /// including CheckUpdateUrl through Site.
        /// </summary>
        public static string Protocol = "https";
    }
}
