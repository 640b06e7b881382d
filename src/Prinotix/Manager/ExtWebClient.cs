/*
 * Extends WebClient so that every HTTP request it builds has keep-alive turned off and, when
 * PostParam holds entries, becomes a form-urlencoded POST. The body is written inside
 * GetWebRequest, so PostParam must be set before the download call that triggers the request.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Collections.Specialized;

namespace Prinotix.Manager
{
    /// <summary>
    /// POST送信に対応したWebクライアント
    /// </summary>
    internal sealed class ExtWebClient : WebClient
    {
        /// <summary>ポストパラメータ（POST送信の必要がない場合はnullを設定）</summary>
        public NameValueCollection PostParam { get; set; }

        /// <summary>
        /// Web要求オブジェクトを返す（ここでPostParamの設定を確認して、必要ならPOST送信する）
        /// </summary>
        /// <param name="address">URI</param>
        /// <returns>Web要求オブジェクト</returns>
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            HttpWebRequest hwr = request as HttpWebRequest;

            // KeepAliveをOFFにしてTIME_WAITに入る対策
            if (hwr != null)
            {
                hwr.KeepAlive = false;
            }

            // POST送信の準備がされているか
            if (hwr != null && PostParam != null && PostParam.Count > 0)
            {
                StringBuilder sb = new StringBuilder();

                // ポストパラメータをセットする（暗黙の型変換で見落とさないように念のためStringのAppendFormatを使う）
                hwr.Method = "POST";
                for (int i = 0; i < PostParam.Count; i++)
                {
                    string key = PostParam.GetKey(i);
                    string val = PostParam.Get(i);
                    // Pairs with a blank key or value are left out of the body.
                    if (!string.IsNullOrWhiteSpace(key) && !string.IsNullOrWhiteSpace(val))
                    {
                        // Percent-encoding keeps the body pure ASCII, e.g. key "a b" and value
                        // "x&y" become "a%20b=x%26y".
                        sb.AppendFormat("{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(val));
                        if (i < PostParam.Count - 1)
                        {
                            sb.Append("&");
                        }
                    }
                }

                // 送信処理
                byte[] byteArray = Encoding.ASCII.GetBytes(sb.ToString());
                // The length must be set before GetRequestStream, because the headers go out when
                // the stream is opened.
                hwr.ContentLength = byteArray.Length;
                hwr.ContentType = "application/x-www-form-urlencoded";
                Stream reqStream = hwr.GetRequestStream();
                if (reqStream != null)
                {
                    reqStream.Write(byteArray, 0, byteArray.Length);
                    reqStream.Close();
                    reqStream.Dispose();
                }
            }
            // The same instance as hwr is returned, so WebClient reads the response of the POST
            // whose body was already sent.
            return request;
        }
    }
}
