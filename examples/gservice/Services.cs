/*
 * Declares two hosted services and their installers: one answers ustp calls through hello_server's
 * methods, the other serves the hello page and files over HTTP. Each Service attribute's name
 * matches a ServiceInstaller attribute's name, which pairs a listening port with the display name
 * and description used at install time.
 */
using System;
using g;

namespace gservice
{
    /// <summary>
    /// ustp 服务: 客户端以 ustpc.getstringres 调用下面的方法
    /// </summary>
    [Service("gservice_ustp", ListenPort = 7381)]
    public class ustp_service : service<hello_server>
    {
    }

    public class hello_server : ustps
    {
        /// <summary>
        /// 旧的调用方式: getstringres("hello", name)
        /// </summary>
        protected string hello(string name)
        {
            // An empty name is rejected with ArgumentException instead of producing the bare
            // greeting "hello, ".
            if (name.Length == 0) throw new ArgumentException("name is empty.");
            return "hello, " + name;
        }

        /// <summary>
        /// 带 ustprequest 报头的调用: Request.New("greet", target), 参数 name
        /// </summary>
        protected string greet()
        {
            // The request's Target is copied into the response before the greeting is built, and
            // greet then goes through hello, so it shares the empty-name check.
            Response.Set("target", Request.Target);
            return hello(Request.Get("name"));
        }
    }

    /// <summary>
    /// 网页服务: /gservice/hello.zop 为页面 gservice.hello, 其余为 gservice 目录下的文件
    /// </summary>
    [Service("gservice_http", ListenPort = 7382)]
    public class http_service : service<viahttps>
    {
    }

    public class hello : httppage
    {
        public override void HandleRequest(http_request Request, http_response Response)
        {
            // Every request gets the same page, stamped with the server's local time at the moment
            // of the call.
            Response.Write("<html><body><h1>hello</h1><p>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "</p></body></html>");
        }
    }

    [ServiceInstaller("gservice_ustp", DisplayName = "gservice ustp", Description = "ustp example service on port 7381")]
    public class ustp_installer : serviceinstaller
    {
    }

    [ServiceInstaller("gservice_http", DisplayName = "gservice http", Description = "page example service on port 7382")]
    public class http_installer : serviceinstaller
    {
    }
}
