/*
 * Holds two HTTP helpers: DownloadFile forwards to base_function, and GetWebMethodResult builds a
 * URL with an escaped query string, sends one HttpWebRequest with optional headers and body, and
 * returns the response text. Nothing is caught here, so request exceptions reach the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using g;

namespace Jalmevik.Forest
{
    /// <summary>
    /// HTTP 调用: 下载文件与 Web 方法
    /// </summary>
    public static class n_httpobject
    {
        public static bool DownloadFile(string as_url, string as_filename)
        {
            return base_function.DownloadFile(as_url, as_filename);
        }

        /// <summary>
        /// 以 as_method 调用 as_url (as_parms 附加为查询串),as_body 为请求正文,返回响应正文
        /// </summary>
        public static string GetWebMethodResult(string as_url, string as_method, xdic as_parms, object as_body, xdic as_headers = null, string as_contenttype = "application/json;charset=utf-8")
        {
            if (as_parms != null && as_parms.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (var kvp in as_parms)
                    sb.Append(sb.Length == 0 ? "" : "&").Append(Uri.EscapeDataString(kvp.Key)).Append("=").Append(Uri.EscapeDataString(Convert.ToString(kvp.Value)));
                as_url += (as_url.IndexOf("?") < 0 ? "?" : "&") + sb.ToString();
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(as_url);
            request.Method = as_method;
            if (as_headers != null)
                foreach (var kvp in as_headers) request.Headers[kvp.Key] = Convert.ToString(kvp.Value);

            // A body is never sent with GET, whatever as_body holds. Otherwise its ToString text
            // is encoded as UTF-8 and ContentLength is set to the byte count.
            if (as_body != null && as_method.ToUpper() != "GET")
            {
                byte[] lb_body = Encoding.UTF8.GetBytes(as_body.ToString());
                request.ContentType = as_contenttype;
                request.ContentLength = lb_body.Length;
                using (Stream output = request.GetRequestStream()) output.Write(lb_body, 0, lb_body.Length);
            }

            // GetResponse throws WebException for error status codes, and the body is always
            // decoded as UTF-8.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
