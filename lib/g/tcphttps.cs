/*
 * Runs the HTTP side of a server connection. On open it wires request and response objects to the
 * socket stream. It then loops: parse a request, reset the response, call the subclass's
 * OnRequest, log, and send the reply. Exceptions from OnRequest become an error response; an
 * http_ex keeps its code, and anything else becomes 500 and is saved. The loop ends when the
 * stream ends or when neither the request nor the response carries Connection: keep-alive.
 */
using System;

namespace g
{
	public abstract class tcphttps : tcps
	{
		/// <summary>
		/// 200 OK, 404 Not Found, 500 Internal Server Error; 其余为 HttpStatusCode 的名称
		/// </summary>
		public static string get_status_desc(int code)
		{
			switch (code)
			{
				case 200: return "OK";
				case 404: return "Not Found";
				case 500: return "Internal Server Error";
				default: return ((System.Net.HttpStatusCode)code).ToString();
			}
		}

		protected abstract void OnRequest();

		public http_request Request { get; private set; }
		public http_response Response { get; private set; }

		protected override void OnOpen()
		{
			base.OnOpen();
			// Both directions use the raw stream, and the request and response constructors read
			// these, so they must be set first.
			Reader = Writer = BaseStream;
			Request = new http_request(this);
			Response = new http_response(this);
		}

		protected override void HandleRequest()
		{
			while (true)
			{
				if (!Request.Parse()) break;
				Response.Clear();
				try
				{
					OnRequest();
				}
				catch (http_ex ex)
				{
					Response.Clear();
					Response.StatusCode = ex.Code;
					Response.Status = get_status_desc(Response.StatusCode);
					Response.Write(Response.StatusCode + " " + Response.Status);
				}
				catch (Exception ex)
				{
					Response.Clear();
					Response.StatusCode = 500;
					Response.Status = get_status_desc(Response.StatusCode);
					Response.Write(Response.StatusCode + " " + Response.Status);
					xerr.save_exception(ex);
				}
				
				xlog.write(xloglevel.notice, "{0} {1} {2} {3}",
						Request.Method, Request.Url, Response.StatusCode, Response.Length);

				Response.Output(Request);

				if (Request.Headers.Get("Connection") == null || Request.Headers.Get("Connection").ToLower() != "keep-alive")
					if (Response.Headers.Get("Connection") == null || Response.Headers.Get("Connection").ToLower() != "keep-alive") break;
			}
		}

		/// <summary>
		/// 出错时执行的逻辑。默认将异常信息输出到控制台
		/// </summary>
		/// <param name="e">发生的异常</param>
		/// <param name="canbeignored">是否可以继续执行</param>
		protected override void OnError(Exception e, bool canbeignored)
		{
			Console.WriteLine(e.Message);
			Console.WriteLine(e.StackTrace);
		}
	}
}
