using System;
using System.Collections.Specialized;
using System.IO;
using Prinotix.Manager.Settings;
using Prinotix.Proxy;

namespace Prinotix.Manager.Install
{
    /// <summary>The demo catalogue's requests that the main window sends: a report and an asset's download.</summary>
    public partial class DownloadDemo
    {
        /// <summary>The catalogue whose subscription is being checked (the answer is written into it).</summary>
        public Prinotix.Manager.Assets.DemoAssets Data { get; set; }

        /// <summary>Reports to the promotion server what the user did with a demo asset (the request type says what).</summary>
        public void Send(DownloadData data)
        {
            var client = new ExtWebClient { PostParam = ToPostParam(data) };
            client.UploadStringCompleted += (sender, e) =>
            {
                if (e.Error != null)
                    Logging.Instance.Warn("Demo request not sent: " + e.Error.Message);
                client.Dispose();
            };
            client.UploadStringAsync(new Uri(WebInfo.PromotionBaseUrl), string.Empty);
        }

        /// <summary>Downloads a demo asset that is missing on disk to its place in the catalogue (<see cref="DownloadData.file"/>).</summary>
        public void DownloadStart(DownloadData data)
        {
            if (string.IsNullOrWhiteSpace(data.downloadUrl) || string.IsNullOrWhiteSpace(data.file))
                return;
            var folder = Path.GetDirectoryName(data.file);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            string part = data.file + ".part";
            var client = new ExtWebClient { PostParam = ToPostParam(data) };
            client.DownloadFileCompleted += (sender, e) =>
            {
                client.Dispose();
                if (e.Error != null || e.Cancelled)
                {
                    Logging.Instance.Warn("Demo asset not downloaded: " + data.downloadUrl + " " + e.Error?.Message);
                    File.Delete(part);
                    return;
                }
                if (File.Exists(data.file))
                    File.Delete(data.file);
                File.Move(part, data.file);
            };
            client.DownloadFileAsync(new Uri(data.downloadUrl), part);
        }

        private static NameValueCollection ToPostParam(DownloadData data) => new NameValueCollection
        {
            { "brand_id", data.brand_id.ToString() },
            { "plugin_id", data.plugin_id.ToString() },
            { "max_version", data.max_version.ToString() },
            { "request_type", data.request_type.ToString() },
            { "file", data.file },
            { "category", data.category },
            { "language", data.language },
        };
    }
}
