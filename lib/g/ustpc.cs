/*
 * Client side of a framed request protocol over a TCP connection. Each call connects if needed,
 * sends a two-byte header of version and method, and checks the reply. keepalive only confirms
 * success. use_direct then switches Reader and Writer to the raw stream. getstringres sends a
 * compressed payload and reads a framed reply into Response. Every public method returns the value
 * of set_error, which carries the outcome as a bool.
 */
using System;
using System.Net.Sockets;
using System.IO;

namespace g
{
	public class ustpc : tcpc
	{
		public int try_getres_times
		{
			get
			{
				return _try_getres_times;
			}
			set
			{
				// At least one send attempt is required; getstringres tries up to this many times.
				if (value < 1) throw new ArgumentOutOfRangeException();
				_try_getres_times = value;
			}
		}

		/// <summary>
		/// 返回当前请求转换的数据
		/// </summary>
		public ustprequest Request { get; private set; }

		/// <summary>
		/// 返回当前接收到的响应数据
		/// </summary>
		public ustpresponse Response { get; private set; }

		public ustpc()
			: this(string.Empty, 0)
		{
		}

		int _try_getres_times = 1;

		public ustpc(string host, int port)
			: base(host, port)
		{
			Request = new ustprequest();
			Response = new ustpresponse();
		}

		public bool keepalive()
		{
			// 尝试连接
			SocketError se = check_connect();
			if (se != SocketError.Success) return set_error(se, "无法连接服务器, 请检查网络设置。");

			xlog.write(xloglevel.info, "<*KeepAlive>");

			// 发送报头请求
			ustpcs.build_request_header(ref _memory_send, ustpcs._keepalivemethod);
			try
			{
				xapi.write(BaseStream, _memory_send);
				// The reply is exactly two bytes: version and status.
				if (!xapi.read(BaseStream, _buffer, 0, 2)) return set_error(1, "网络读取错误1。");
			}
			catch (IOException ioex) when (ioex.InnerException is SocketException ex)
			{
				// 网络流把发送时的 SocketException 包在 IOException 中
				xerr.save_exception(ex);
				return set_error(ex.SocketErrorCode);
			}

			// 检验服务器返回
			if (_buffer[0] != ustpcs._version) return set_error(tcpcs_error_code.invalid_version);
			if (_buffer[1] != ustpcs._successstatus) return set_error(tcpcs_error_code.general);
			return set_error();
		}

		public bool use_direct()
		{
			// 尝试连接
			SocketError se = check_connect();
			if (se != SocketError.Success) return set_error(se, "无法连接服务器, 请检查网络设置。");

			xlog.write(xloglevel.notice, "<*Direct>");

			// 发送报头请求
			ustpcs.build_request_header(ref _memory_send, ustpcs._directmethod);
			try
			{
				xapi.write(BaseStream, _memory_send);
				if (!xapi.read(BaseStream, _buffer, 0, 2)) return set_error(1, "网络读取错误1。");
			}
			catch (IOException ioex) when (ioex.InnerException is SocketException ex)
			{
				xerr.save_exception(ex);
				return set_error(ex.SocketErrorCode);
			}
			if (_buffer[0] != ustpcs._version) return set_error(tcpcs_error_code.invalid_version);
			if (_buffer[1] != ustpcs._successstatus) return set_error(tcpcs_error_code.general);
			// After the server accepts, both directions use the raw stream for whatever follows.
			Reader = BaseStream;
			Writer = BaseStream;

			return set_error();
		}

		public bool getstringres()
		{
			try
			{
				// Sends whatever the caller put into Request through New and Set.
				return getstringres(true, null, null);
			}
			catch(Exception ex)
			{
				xerr.save_exception(ex);
				return set_error(tcpcs_error_code.general, xerr.get_ex_text(ex));
			}
		}

		/// <summary>
		/// 尝试发送一个字符请求
		/// </summary>
		/// <param name="method">请求的方法名</param>
		/// <param name="args">请求的参数, 将被序列化为文本</param>
		public bool getstringres(string method, params object[] args)
		{
			try
			{
				return getstringres(false, method, args);
			}
			catch(Exception ex)
			{
				xerr.save_exception(ex);
				return set_error(tcpcs_error_code.general, xerr.get_ex_text(ex));
			}
		}

		bool getstringres(bool useheaders, string method, object[] args)
		{
			xlog.write("+ ustp.get >{0}<", method);

			// 尝试连接
			SocketError se = check_connect();
			if (se != SocketError.Success) return set_error(se, "无法连接服务器, 请检查网络设置。");

			tcpcs.use_stream(ref _memory_output);
			// The payload is always compressed; the headers flag is added when Request is
			// serialized.
			BufferFrameFlag flags = BufferFrameFlag.compress;

			// 1. 构造输出数据
			if (useheaders)
			{
				Request.Write(_memory_output);
				flags |= BufferFrameFlag.headers;
				method = Request.Method;
			}
			else
			{
				// Legacy body: method name, argument count as one byte, then each argument as
				// text.
				xapi.write_string_x1(_memory_output, method);
				// Note: 不要超过 255 个参数
				_memory_output.WriteByte((byte)args.Length);
				foreach (object arg in args)
				{
					xapi.write_string_x4(_memory_output, arg.ToString());
				}
			}
			xlog.write(xloglevel.notice, ">{0}{1}<", method, useheaders ? ":" : string.Empty);
			MemoryStream ms = ustpcs.build_buffer_stream(flags, _memory_output, ref _memory_compress, ref _memory_encrypt);

			// 2. 发送请求
			ustpcs.build_request_header(ref _memory_send, ustpcs._stringmethod);
			_memory_send.WriteByte((byte)flags);
			xapi.write(_memory_send, (int)ms.Length);
			xapi.write(_memory_send, ms);

			// 尝试使用
			for (int i = 0; i < try_getres_times; i++)
			{
				try
				{
					xapi.write(BaseStream, _memory_send);
				}
				catch (IOException ioex) when (ioex.InnerException is SocketException ex)
				{
					xerr.save_exception(ex);
					if (i == try_getres_times - 1)
						return set_error(ex.SocketErrorCode);

					// 如果目标 close 了会断开连接, 尝试重连
					set_socket(null);
					se = try_connect();

					if (se != SocketError.Success)
						return set_error(se);

					continue;
				}
				break;
			}

			// 读取返回码
			byte status;
			// Reply: a header with status, a flags byte, then a length-prefixed payload decoded by
			// parse_buffer_stream.
			if (!ustpcs.parse_response_header(BaseStream, out status, _buffer))
				return set_error(1, "网络读取错误1。");

			// 读取缓存标记
			int flag = BaseStream.ReadByte();
			if (flag == -1) return set_error(1, "网络读取错误2。");
			BufferFrameFlag bff = (BufferFrameFlag)flag;

			// 读取数据
			Reader = ustpcs.parse_buffer_stream(_buffer, bff, BaseStream, ref _memory_input, ref _memory_encrypt, ref _memory_compress);
			if (Reader == null) return set_error(1, "网络读取错误3。");

			// 读取错误
			if (status != ustpcs._successstatus)
			{
				int code;
				string message;
				ustpcs.parse_fail_stream(Reader, out code, out message);
				return set_error(code, message);
			}

			// 转换到对象
			Response.Read(Reader);

			xlog.write("- ustp.get >{0}<", method);

			return set_error();
		}

		/// <summary>
		/// Without a message, the text comes from xapi.get_title for the code.
		/// </summary>
		protected bool set_error(tcpcs_error_code code)
		{
			return base.set_error((int)code, xapi.get_title(code));
		}

		protected bool set_error(tcpcs_error_code code, string message)
		{
			return base.set_error((int)code, message + " (" + code + ")");
		}
	}
}
