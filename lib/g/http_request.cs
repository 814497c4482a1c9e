/*
 * Reads one HTTP request head at a time from the connection's stream: a request line, then header
 * lines up to a blank line, with no body read. The stream reader is created once and kept across
 * Parse calls, so bytes it buffered past one request stay available for the next keep-alive
 * request.
 */
using System;
using System.Text;
using System.IO;

namespace g
{
	public class http_request
	{
		public string Method { get; internal set; }
		public string Url { get; internal set; }
		public string Version { get; internal set; }
		public http_header Headers { get; internal set; }

		tcphttps _http = null;
		StreamReader _reader = null;

		internal http_request(tcphttps http)
		{
			Headers = new http_header();
			_http = http;
			_reader = new StreamReader(_http.Reader, System.Text.Encoding.Default, false);
		}

		internal void Clear()
		{
			Method = null;
			Url = null;
			Version = null;
			Headers.Clear();
		}

		internal bool Parse()
		{
			Clear();

			while (true)
			{
				// 读取请求行
				string line = _reader.ReadLine();
				if (line == null) return false;

				// 解析完成
				if (line.Length == 0) return true;

				// GET / HTTP/1.1
				if (Method == null)
				{
					int i = line.IndexOf(' ');
					Method = line.Substring(0, i).ToUpper();
					int j = line.LastIndexOf(' ');
					Version = line.Substring(j + 1).ToUpper();
					Url = line.Substring(i + 1, j - i - 1);
					continue;
				}

				// Content-Length: 0
				int k = line.IndexOf(':');
				string name = line.Substring(0, k);
				// Drops one space after the colon, so "Content-Length: 0" stores the value "0".
				if (k + 1 < line.Length && line[k + 1] == ' ') k++;
				string value = line.Substring(k + 1);
				Headers.Add(name, value);
			}
		}
	}
}
