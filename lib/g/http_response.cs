/*
 * Buffers a response body in memory and sends it behind a status line and headers on Output. Clear
 * resets to 200 OK with default headers before each request. Handlers then set the status and
 * headers and Write body bytes. Output sets Content-Length from the buffer size and omits the body
 * for HEAD.
 */
using System;
using System.Text;
using System.IO;

namespace g
{
	public class http_response
	{
		public string Version
		{
			get
			{
				return "1.1";
			}
		}

		public int StatusCode { get; set; }
		public string Status { get; set; }

		public http_header Headers { get; internal set; }

		internal int Length
		{
			get
			{
				return (int)_ms.Length;
			}
		}
		tcphttps _http = null;
		MemoryStream _ms = null;
		StreamWriter _writer = null;

		internal http_response(tcphttps http)
		{
			Headers = new http_header();

			_http = http;
			_ms = new MemoryStream();
			// 报头不带 BOM, 行以 CRLF 结束 (Mono 上 Encoding.Default 为带 BOM 的 UTF-8, NewLine 为 LF)
			_writer = new StreamWriter(_http.Writer, new UTF8Encoding(false));
			_writer.NewLine = "\r\n";
		}

		public void Write(string text)
		{
			xapi.write(_ms, text, System.Text.Encoding.Default);
		}

		public void Write(byte[] bytes)
		{
			_ms.Write(bytes, 0, bytes.Length);
		}

		internal void Clear()
		{
			StatusCode = 200;
			Status = "OK";
			Headers.Clear();
			SetServerValue();
			Headers["Content-Type"] = "text/html";
			Headers["Content-Length"] = "0";
			_ms.SetLength(0);
		}

		internal void SetServerValue()
		{
			Headers["Server"] = "FWS/1.1";
			Headers["Date"] = DateTime.Now.ToString("R");
		}

		internal void Output(http_request req)
		{
			SetServerValue();

			// A HEAD response advertises length 0 and skips the body below.
			if (req.Method != "HEAD")
			{
				Headers["Content-Length"] = _ms.Length.ToString();
			}
			else
			{
				Headers["Content-Length"] = "0";
			}

			// HTTP/1.1 200 OK
			_writer.WriteLine("HTTP/{0} {1} {2}", 
				Version, StatusCode, Status);

			// Content-Length: 100
			foreach (string name in Headers)
			{
				_writer.WriteLine("{0}: {1}", name, Headers[name]);
			}

			_writer.WriteLine();
			// Flush first: the StreamWriter buffers text, while the body is copied straight onto
			// the underlying stream, so unflushed headers would land after it.
			_writer.Flush();

			if (req.Method != "HEAD")
			{
				xapi.write(_http.Writer, _ms);
			}
		}
	}
}
