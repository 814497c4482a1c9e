using System;
using System.IO;
using System.Net;
using System.Text;

namespace Jalmevik.Forest
{
    /// <summary>
    /// HTTP 调用: Web 接口
    /// </summary>
    public static partial class n_httpobject
    {
        /// <summary>
        /// 以 as_method 调用 as_url，正文按 aenc_body 编码(null 为 UTF-8)，返回应答正文；HTTP 错误抛出 WebException
        /// </summary>
        public static string GetWebMethodResult(string as_url, string as_method, Encoding aenc_body, object as_body, g.xdic adic_heads = null, string as_contenttype = "application/json;charset=utf-8")
        {
            Encoding lenc = aenc_body ?? Encoding.UTF8;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(as_url);
            request.Method = as_method;
            request.ContentType = as_contenttype;
            if (adic_heads != null)
                foreach (var item in adic_heads) request.Headers[item.Key] = Convert.ToString(item.Value);
            if (as_body != null && as_method != "GET")
            {
                byte[] lb_body = lenc.GetBytes(as_body.ToString());
                request.ContentLength = lb_body.Length;
                using (Stream stream = request.GetRequestStream()) stream.Write(lb_body, 0, lb_body.Length);
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), lenc))
                return reader.ReadToEnd();
        }
    }
}
