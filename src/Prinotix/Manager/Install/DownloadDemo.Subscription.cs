using System;
using System.Collections.Specialized;
using System.Net;
using Prinotix.Manager.Settings;

namespace Prinotix.Manager.Install
{
    public partial class DownloadDemo
    {
        /// <summary>
        /// The answer of <see cref="CheckSubscriptionActive"/>: the date ("yyyy-MM-dd") until which the
        /// brand's subscription is active, or nothing when it is not.
        /// </summary>
        public event Action<DownloadDemo, DownloadStringCompletedEventArgs> DownloadStringCompleted;

        /// <summary>
        /// Asks the promotion server until when the brand's demo catalogue subscription is active.
        /// </summary>
        public void CheckSubscriptionActive(int brandId, int plugin)
        {
            var client = new ExtWebClient
            {
                PostParam = new NameValueCollection
                {
                    { "check_subscription", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() },
                    { "brand_id", brandId.ToString() },
                    { "plugin_id", plugin.ToString() },
                }
            };
            client.DownloadStringCompleted += (sender, e) =>
            {
                client.Dispose();
                DownloadStringCompleted?.Invoke(this, e);
            };
            client.DownloadStringAsync(new Uri(WebInfo.PromotionBaseUrl));
        }
    }
}
