/*
 * Holds the pieces of an HTTP server: per-connection state with a socket and a reusable memory
 * buffer, helpers that write text into buffers, and a response that collects status, headers and
 * body in memory. WriteFile instead builds the status line and headers in the context's buffer and
 * sends them, followed by the file, straight through the socket. fserver's start and stop do
 * nothing unless overridden.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Jalmevik.FWS
{
	#region fwebsvr internal classes

	internal class ConnectionState
	{
		public Socket Socket { get; set; }
		public MemoryStream BufferStream { get; } = new MemoryStream();
	}

	internal class fc_inner_ex : Exception
	{
		public bool need_retry { get; private set; } = false;

		public fc_inner_ex() : base() { }
		/// <summary>
		/// The parameterless constructor leaves need_retry false, but this one defaults it to true.
		/// </summary>
		public fc_inner_ex(string message, bool needRetry = true) : base(message)
		{
			need_retry = needRetry;
		}
	}

	internal static class HttpExtensions
	{
		public static string read_http(this NetworkStream s)
		{
			return g.xapi.read_line(s, Encoding.Default, 4096);
		}

		public static void write_http(this MemoryStream ms, string text)
		{
			g.xapi.write(ms, text, Encoding.Default);
		}

		public static void write_http(this MemoryStream ms, string format, params object[] args)
		{
			g.xapi.write(ms, String.Format(format, args), Encoding.Default);
		}

		public static void save_memory_stream_to_file(string path, MemoryStream ms)
		{
			using (FileStream fs = File.Create(path))
			{
				// GetBuffer returns the whole backing array, which can be longer than the data, so
				// only Length bytes are written.
				fs.Write(ms.GetBuffer(), 0, (int)ms.Length);
			}
		}
	}

	#endregion

	public sealed class fresponse
	{
		fcontext _context = null;
		/// <summary>
		/// Body text is always encoded as UTF-8; nothing here changes it.
		/// </summary>
		Encoding contentEncoding = Encoding.UTF8;

		#region internal constructor

		internal fresponse(fcontext context)
		{
			_context = context;
		}

		#endregion

		#region public method

		public int StatusCode { get; set; }

		public NameValueCollection Headers { get; } = new NameValueCollection();

		public Stream OutputStream { get; } = new MemoryStream();

		public void Write(string text)
		{
			g.xapi.write(OutputStream, text, contentEncoding);
		}

		public void Write(string format, params object[] args)
		{
			Write(string.Format(format, args));
		}

		static readonly byte[] file_marker = Encoding.UTF8.GetBytes("<FILE>");
		public void WriteFile(string filename)
		{
			WriteFile(filename, null, null);
		}

		public void WriteFile(string filename, string encoding)
		{
			WriteFile(filename, encoding, null);
		}

		public void WriteFile(string filename, string encoding, string contenttype)
		{
			MemoryStream ms = _context.BufferStream;
			// Clears the shared buffer so earlier bytes are not sent ahead of this response.
			ms.SetLength(0);
			HttpWriter.httpWriteStatus(ms, 200);

			NameValueCollection resheaders = new NameValueCollection();
			// Copies the headers so the file headers below do not change this.Headers.
			foreach (string key in this.Headers) resheaders[key] = this.Headers[key];  //复制headers
			if (contenttype == null) resheaders["Content-Type"] = "application/octet-stream";
			else resheaders["Content-Type"] = contenttype;

			// FileInfo.Length throws if the file is missing, before anything reaches the socket.
			resheaders["Content-Length"] = new FileInfo(filename).Length.ToString();
			if (encoding != null) resheaders["Content-Encoding"] = encoding;

			// With no content type, the file is offered as a download under its URL-encoded name.
			if (contenttype == null) resheaders["Content-Disposition"] = "attachment; filename=" + fhelper.urlEncode(Path.GetFileName(filename));
			resheaders["Connection"] = "close";

			HttpWriter.httpWriteHeaders(ms, resheaders);

			byte[] bytes = ms.ToArray();
			// Only the headers and a marker go to the debug stream, not the file body.
			_context._dbg_stream?.Write(bytes, 0, bytes.Length);
			_context._dbg_stream?.Write(file_marker, 0, file_marker.Length);

			var client = _context.Socket;
			// The header bytes are sent as the pre-buffer, then the file contents.
			client.SendFile(filename, bytes, null, TransmitFileOptions.WriteBehind);

			_context.directoutput = true;
		}

		#endregion
	}

	/// <summary>
	/// HTTP SERVER
	/// </summary>
	public abstract class fserver
	{
		#region public virtual

		public virtual void start(int port)
		{
			// IPAddress.Any listens on every IPv4 interface.
			start(new IPEndPoint(IPAddress.Any, port));
		}

		public virtual void start(IPEndPoint localEP)
		{ }

		public virtual void stop()
		{ }

		#endregion
	}
}
