/*
 * Subclass of WebClient whose request setup applies fixed timeouts and disables keep-alive. When
 * form fields are present, it turns the request into a URL-encoded POST and writes the body before
 * WebClient continues.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace Prinotix.Manager.Install {
    // WebClient with long timeouts for large downloads and a UTF-8 response encoding. Also carries
    // an optional form body, posted instead of a GET when PostParam is set.
    public sealed class ExtWebClient : WebClient {
        public ExtWebClient() {
            this.Encoding = Encoding.UTF8;
        }

        public NameValueCollection PostParam {
            get; set;
        }

        /// <summary>
        /// WebClient calls this for every request, so PostParam must be set before a download
        /// starts. By the time the request is returned, its body has already been written.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address) {
            WebRequest request = base.GetWebRequest(address);
            HttpWebRequest wr = request as HttpWebRequest;

            if (wr != null) {
                wr.KeepAlive = false;
                wr.Timeout = 5 * 60 * 1000;             // 5 minutes
                wr.ReadWriteTimeout = 5 * 60 * 1000;    // 5 minutes
            }

            if (wr != null && PostParam != null && PostParam.Count > 0) {
                StringBuilder postData = new StringBuilder();

                wr.Method = "POST";
                wr.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                // Sends the body without first waiting for a 100-Continue reply.
                wr.ServicePoint.Expect100Continue = false;

                for (int i = 0; i < PostParam.Count; i++) {
                    string key = PostParam.GetKey(i);
                    string value = PostParam.Get(i);

                    // A pair with a blank key or a blank value is dropped entirely.
                    if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(value)) {
                        continue;
                    }

                    // Both sides are percent-encoded, so key "q" with value "a b" becomes
                    // "q=a%20b".
                    postData.AppendFormat("{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(value));
                    if (i < PostParam.Count - 1) {
                        postData.Append("&");
                    }
                }

                byte[] paramBytes = Encoding.UTF8.GetBytes(postData.ToString());

                // ContentLength must be set before GetRequestStream opens the body stream.
                wr.ContentLength = paramBytes.Length;
                using (Stream stream = wr.GetRequestStream()) {
                    stream.Write(paramBytes, 0, paramBytes.Length);
                }
            }
            return request;
        }
    }
}
