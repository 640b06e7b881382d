using System.Configuration;

namespace Prinotix.Manager.Settings
{
    public static partial class WebInfo
    {
        /// <summary>
        /// Bare host name without scheme or trailing slash, unlike SITE, which ends in a slash that
        /// the update path relies on.
        /// </summary>
        public const string HOST = "addons-vendor.example";
        const string SITE = "https://addons-vendor.example/";
        const string PROMOTION_URL = "https://addons-vendor.example/prinotix-content/plugins/collaboration.php";
        const string PRODUCT_INFO = "https://addons-vendor.example/prinotix-content/product-info.php";
        const string LOGIN_PAGE = "https://addons-vendor.example/my-account";
        const string REGISTRATION = "https://addons-vendor.example/prinotix-content/plugins/license/license-update.php";

        // Emails
        public const string SALES_EMAIL = "sales@addons-vendor.example";
        public const string SUPPORT_EMAIL = "support@addons-vendor.example";

        /// <summary>
        /// The "WebInfo.Site" setting of the program's config file points the site root elsewhere
        /// (the build points it at the local stand-in server); without it the vendor's site is used.
        /// The update check, the promotion (demo) and the registration addresses follow it.
        /// </summary>
        public static string Site { get; set; } = ConfigurationManager.AppSettings["WebInfo.Site"] ?? SITE;
        
        public static string ProductInfo { get { return PRODUCT_INFO; } }
        public static string PromotionBaseUrl { get { return PROMOTION_URL.Replace(SITE, Site); } }
        /// <summary>
        /// The plugin id is appended unencoded as the query value, for example product 99 gives
        /// "product-info.php?product=99".
        /// </summary>
        public static string GetProductPage(int plugin) {  return ProductInfo + "?product=" + plugin; }
        public static string GetChangelogPage(int plugin) { return ProductInfo + "?changelog=" + plugin; }
        public static string GetVideo(int plugin) { return ProductInfo + "?video=" + plugin; }
        public static string GetManualLink(int plugin) { return ProductInfo + "?manual=" + plugin; }
        public static string GetForumLink(int plugin) { return ProductInfo + "?forum=" + plugin; }
        public static string LoginPage { get { return LOGIN_PAGE; } }
        public static string Registration { get { return REGISTRATION.Replace(SITE, Site); } }
        /// <summary>
        /// Built from Site, so it follows any change to the site root, as the promotion and
        /// registration addresses do; the product page, forum and login links stay fixed.
        /// </summary>
        public static string CheckUpdateUrl { get { return Site + "prinotix-content/plugins/download/check-updates-2021.php"; } }
    }
}
