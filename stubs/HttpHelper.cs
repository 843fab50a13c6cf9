// 替身：代替外部库 SufeiUtil.HttpHelper（没有包源提供它）。
// 只有认证检测用到的成员：用 HttpWebRequest 真正发出请求，按 item.Encoding 解码返回的页面。
// 调用方不捕获异常，所以请求失败时返回错误页面或错误信息作为 Html，而不抛出。
using System;
using System.IO;
using System.Net;
using System.Text;

namespace SufeiUtil
{
    /// <summary>
    /// Only String exists in this stub and GetHtml ignores ResultType, whereas the public SufeiUtil
    /// enum also offers Byte for returning the raw response bytes.
    /// </summary>
    public enum ResultType
    {
        String
    }

    public class HttpItem
    {
        public string URL { get; set; }
        public Encoding Encoding { get; set; }
        public string Method { get; set; }
        public bool IsToLower { get; set; }
        public string Cookie { get; set; }
        public string Referer { get; set; }
        public string Postdata { get; set; }
        public int Timeout { get; set; }
        public int ReadWriteTimeout { get; set; }
        public string UserAgent { get; set; }
        public string ContentType { get; set; }
        public bool Allowautoredirect { get; set; }
        public ResultType ResultType { get; set; }
    }

    public class HttpResult
    {
        public string Html { get; set; }
    }

    public class HttpHelper
    {
        public HttpResult GetHtml(HttpItem item)
        {
            HttpResult result = new HttpResult();
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(item.URL);
                request.Method = item.Method.ToUpper();
                request.Timeout = item.Timeout;
                request.ReadWriteTimeout = item.ReadWriteTimeout;
                request.UserAgent = item.UserAgent;
                request.ContentType = item.ContentType;
                request.Referer = item.Referer;
                request.AllowAutoRedirect = item.Allowautoredirect;
                if (!string.IsNullOrEmpty(item.Cookie)) request.Headers[HttpRequestHeader.Cookie] = item.Cookie;
                if (request.Method == "POST")
                {
                    byte[] 数据 = item.Encoding.GetBytes(item.Postdata ?? "");
                    request.ContentLength = 数据.Length;
                    using (Stream stream = request.GetRequestStream()) stream.Write(数据, 0, 数据.Length);
                }
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    response = (HttpWebResponse)ex.Response;
                }
                using (response)
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), item.Encoding))
                {
                    result.Html = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                result.Html = ex.Message;
            }
            if (item.IsToLower) result.Html = result.Html.ToLower();
            return result;
        }
    }
}
