/*
 * Server side of the framed protocol, run per connection. HandleRequest reads a two-byte header
 * and dispatches on its method byte. Keepalive replies with a success header. Direct replies, then
 * hands the raw stream to OnDirectMethod. String decodes the payload, finds a non-public instance
 * method by name and invokes it, and sends back Response or a failure payload. The loop continues
 * while each handler returns true.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Reflection;

namespace g
{
	public class ustps : tcps
	{
		/// <summary>
		/// 初始化 ustps 类型的新实例
		/// </summary>
		public ustps()
		{
			Request = new ustprequest();
			Response = new ustpresponse();
		}

		protected ustprequest Request { get; private set; }
		protected ustpresponse Response { get; private set; }

		protected override void HandleRequest()
		{
			// 读取按照各种协议安排好的内容

			while (true)
			{
				byte method;
				if (!ustpcs.parse_request_header(this.BaseStream, out method, _buffer)) break;

				if (method == ustpcs._stringmethod)
				{
					if (!handle_string()) break;
				}
				else if (method == ustpcs._directmethod)
				{
					if (!handle_direct()) break;
				}
				else if (method == ustpcs._keepalivemethod)
				{
					if (!handle_keepalive()) break;
				}
				else
				{
					if (!OnUnknownMethod())
						break;
				}
			}
		}

		protected override void OnError(Exception ex, bool canbeignored)
		{
			base.OnError(ex, canbeignored);

			try
			{
				// It tries to send a failure header and payload only while the socket is
				// connected; errors while doing so are saved, not rethrown.
				if (BaseSocket.Connected)
				{
					ustpcs.build_response_header(ref _memory_send, false);
					xapi.write(BaseStream, _memory_send);
					ustpcs.build_fail_stream(ref _memory_output, tcpcs_error_code.server, xerr.get_ex_text(ex));
					xapi.write(BaseStream, _memory_output);
				}
			}
			catch (Exception oex)
			{
				xerr.save_exception(oex, true);
			}
		}

		bool handle_keepalive()
		{
			xlog.write(xloglevel.info, "<*KeepAlive>");
			ustpcs.build_response_header(ref _memory_send, true);
			xapi.write(BaseStream, _memory_send);
			return true;
		}

		bool handle_direct()
		{
			xlog.write(xloglevel.notice, "<*Direct>");
			Reader = BaseStream;
			Writer = BaseStream;
			// The success header is written to the raw stream before OnDirectMethod takes over; by
			// default that method throws.
			ustpcs.build_response_header(ref _memory_output, true);
			xapi.write(Writer, _memory_output);
			return OnDirectMethod();
		}

		bool handle_string()
		{
			// 统计执行效率 计时开始
			long beg = DateTime.Now.Ticks;

			// 读取缓存开关
			BufferFrameFlag flags = (BufferFrameFlag)((byte)BaseStream.ReadByte());
			if((flags & BufferFrameFlag.unused) != 0) throw new TcpcsClientException(tcpcs_error_code.invalid_flag);

			// 读取输入
			Reader = ustpcs.parse_buffer_stream(_buffer, flags, BaseStream, ref _memory_input, ref _memory_encrypt, ref _memory_compress);
			if (Reader == null) return false;

			// 执行请求
			tcpcs.use_stream(ref _memory_output);
			// Invoked methods can write to Writer, and Response is serialized after their output.
			Writer = _memory_output;

			bool ok = true;
			try
			{
				string_dispatch(flags);
			}
			catch (Exception oex)
			{
				ok = false;
				if (!(oex is TcpcsClientException))
				{
					xerr.save_exception(oex);
				}

				ustpcs.build_fail_stream(ref _memory_output, tcpcs_error_code.general, xerr.get_ex_text(oex));
			}

			// 发送数据流到临时存储包
			ustpcs.build_response_header(ref _memory_send, ok);
			_memory_send.WriteByte((byte)flags);
			MemoryStream ms = ustpcs.build_buffer_stream(flags, _memory_output, ref _memory_compress, ref _memory_encrypt);
			xapi.write(_memory_send, (int)ms.Length);
			xapi.write(_memory_send, ms);
			xapi.write(BaseStream, _memory_send);

			// 统计执行效率 计时结束
			long end = DateTime.Now.Ticks;
			xlog.write(xloglevel.notice, "[{0}] {1:0,0}/{2:0,0} byte(s) @ {3:0.000} sec",
				ok ? "OK" : "EE", _memory_send.Length, _memory_output.Length, (end - beg) / 10000000f);
			// A failed method still returns true, which keeps the connection open for the next
			// request.
			return true;
		}

		void string_dispatch(BufferFrameFlag flags)
		{
			string method = null;
			object[] args = null;

			bool useheaders = flags.HasFlag(BufferFrameFlag.headers);

			// 反序列化得到方法名和参数
			if (useheaders)
			{
				// 新的：请求方法_和返回结果
				Request.Read(Reader);
				method = Request.Method;
			}
			else
			{
				// 旧的：方法名和参数列表
				method = xapi.read_string_x1(Reader);
				int count = Reader.ReadByte();
				args = new object[count];
				for (int i = 0; i < count; i++)
				{
					args[i] = xapi.read_string_x4(Reader);
				}
			}

			xlog.write(xloglevel.notice, "<{0}{1}>", method, useheaders ? ":" : string.Empty);
			OnPreStringMethod(method);

			// Only non-public instance methods declared on the runtime type itself can be called,
			// matched by the name sent. Legacy calls pass their string arguments and header calls
			// pass none, so methods reached by header calls must take no parameters.
			MethodInfo mi = GetType().GetMethod(method, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod);
			if (mi == null) throw new TcpcsClientException(tcpcs_error_code.unknown_command);

			// 执行请求的方法
			// 除开旧的返回方式，加入新的 Writer 流写入
			Response.Clear();
			object result = mi.Invoke(this, args);
			// Only a string return value is copied into Result.
			if (mi.ReturnType.Equals(typeof(string)))
			{
				Response.Result = result as string;
			}
			Response.Write(_memory_output);
		}

		protected virtual bool OnDirectMethod()
		{
			throw new TcpcsClientException(tcpcs_error_code.not_support);
		}

		protected virtual void OnPreStringMethod(string method)
		{
		}

		protected virtual bool OnUnknownMethod()
		{
			throw new TcpcsClientException(tcpcs_error_code.invalid_method);
		}
	}
}
