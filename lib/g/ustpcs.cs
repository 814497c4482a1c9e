/*
 * Shared framing for the protocol used by ustpc and ustps. Every message starts with a two-byte
 * header: protocol version, then method or status. String calls follow it with a flags byte and a
 * length-prefixed payload, zipped on the way out and unzipped on the way in, while encryption is
 * refused both ways. Scratch MemoryStreams are passed by ref to tcpcs.use_stream before use. The
 * stream returned by the build and parse methods is one of the caller's own scratch streams, so
 * the next call that uses it overwrites it.
 */
using System;
using System.IO;

namespace g
{
	internal class ustpcs
	{
		#region 协议特定的常量

		/// <summary>
		/// 使用的协议版本号
		/// </summary>
		public const byte _version = 0x05;

		/// <summary>
		/// keepalive 请求的方法名
		/// </summary>
		public const byte _keepalivemethod = 0x00;

		/// <summary>
		/// direct 请求的方法名
		/// </summary>
		public const byte _directmethod = 0x01;

		/// <summary>
		/// string 请求的方法名
		/// </summary>
		public const byte _stringmethod = 0x02;

		/// <summary>
		/// 成功执行的应答码
		/// </summary>
		public const byte _successstatus = 0x00;

		/// <summary>
		/// 执行失败的应答码
		/// </summary>
		public const byte _failstatus = 0xff;

		/// <summary>
		/// 压缩使用的固定密钥
		/// </summary>
		private const string _compresspassword = "<compress-password>";

		#endregion

		#region 公共方法

		/// <summary>
		/// 解析请求帧
		/// </summary>
		/// <returns></returns>
		public static bool parse_request_header(Stream s, out byte method, byte[] buffer)
		{
			// Requests and responses share one header layout, so both wrap parse_frame_header.
			return parse_frame_header(s, out method, buffer, 0);
		}

		/// <summary>
		/// 解析响应帧
		/// </summary>
		public static bool parse_response_header(Stream s, out byte status, byte[] buffer)
		{
			return parse_frame_header(s, out status, buffer, 0);
		}

		static bool parse_frame_header(Stream s, out byte methodorstatus, byte[] buffer, int offset)
		{
			methodorstatus = 0;
			// The caller's buffer must hold two bytes from offset. A wrong version byte throws
			// instead of returning false, so false means only that the read failed.
			if (offset + 2 > buffer.Length) throw new TcpcsServerException();
			if (!xapi.read(s, buffer, offset, 2)) return false;

			if (buffer[offset + 0] != _version) throw new TcpcsClientException(tcpcs_error_code.invalid_version.ToString() + ":" + BitConverter.ToString(buffer, offset, 2));
			methodorstatus = buffer[offset + 1];
			return true;
		}

		/// <summary>
		/// 使用指定的转换解析缓存头
		/// 返回存放数据的未释放（服务器注意）流
		/// </summary>
		public static MemoryStream parse_buffer_stream(byte[] buffer, BufferFrameFlag flags, Stream s, ref MemoryStream msinput, ref MemoryStream msencrypt, ref MemoryStream mscompress)
		{
			tcpcs.use_stream(ref msinput);

			// 读取实际数据长度
			int length = xapi.read_int32(s);

			// A negative length ends parsing with null, which callers treat as a read error.
			if (length < 0) return null;

			// 接收并填充文本
			msinput.SetLength(0);
			msinput.Position = 0;
			if (!read_to_stream(s, msinput, length, buffer)) return null;
			msinput.Position = 0;
			MemoryStream msr = msinput;

			// 不支持加密的数据流
			if (flags.HasFlag(BufferFrameFlag.encrypt))
			{
				throw new TcpcsClientException(tcpcs_error_code.not_support);
			}

			// 解压数据流
			if (flags.HasFlag(BufferFrameFlag.compress))
			{
				tcpcs.use_stream(ref mscompress);

				unzip_stream(msr, mscompress);
				msr = mscompress;
			}

			// 将已经读到数据流末尾的流重置会开始位置，可直接用于读取
			msr.Position = 0;
			return msr;
		}

		static bool read_to_stream(Stream s, MemoryStream ms, int length, byte[] buffer)
		{
			while (length > 0)
			{
				// Reads at most the buffer size or the remaining count. For example, 10000 bytes
				// with a 4096-byte buffer take at least three reads: 4096, 4096 and 1808. A read
				// of zero before the count is met returns false.
				int n = s.Read(buffer, 0, Math.Min(buffer.Length, length));
				if (n <= 0) return false;
				ms.Write(buffer, 0, n);
				length -= n;
			}
			return true;
		}

		/// <summary>
		/// 构造请求帧
		/// </summary>
		public static void build_request_header(ref MemoryStream ms, byte method)
		{
			build_frame_header(ref ms, method);
		}

		/// <summary>
		/// 构造响应帧
		/// </summary>
		public static void build_response_header(ref MemoryStream ms, bool ok)
		{
			build_frame_header(ref ms, ok ? _successstatus : _failstatus);
		}

		static void build_frame_header(ref MemoryStream ms, byte methodorstatus)
		{
			// 能传进来的一定是空，尝试用他就好
			tcpcs.use_stream(ref ms);

			// 报文头分为 2 个字节
			// 第一个 byte 是协议版本
			ms.WriteByte(_version);

			// 第二个 byte 是命令或应答状态
			ms.WriteByte(methodorstatus);
		}

		/// <summary>
		/// 使用指定的转换构造缓存流
		/// </summary>
		public static MemoryStream build_buffer_stream(BufferFrameFlag flags, MemoryStream msoutput, ref MemoryStream mscompress, ref MemoryStream msencrypt)
		{
			// 经过不同转换处理的流
			MemoryStream msw = msoutput;

			// 压缩数据流
			if (flags.HasFlag(BufferFrameFlag.compress))
			{
				// Rewind so the zip reads the whole output, which the caller has just written and
				// left at its end.
				msw.Position = 0;

				tcpcs.use_stream(ref mscompress);
				zip_stream(msw, mscompress);
				msw = mscompress;
			}

			// 不支持加密的数据流
			if (flags.HasFlag(BufferFrameFlag.encrypt))
			{
				throw new TcpcsServerException();
			}

			return msw;
		}

		/// <summary>
		/// 解析失败的消息内容
		/// </summary>
		public static void parse_fail_stream(Stream s, out int code, out string message)
		{
			// The first byte of a failure payload must be 0. A value of -1 means the stream ended
			// and any other value is rejected; both are reported as code 1.
			int version = s.ReadByte();
			if (version == -1)
			{
				code = 1;
				message = "网络已经断开。";
			}
			else if (version != 0)
			{
				code = 1;
				message = "无法识别的协议版本。";
			}
			else
			{
				// 读取错误在这里
				code = xapi.read_int32(s);
				message = xapi.read_string_x4(s);
			}
		}

		/// <summary>
		/// 构造失败的消息内容
		/// 以返回码和文本描述信息为例
		/// Version(1) + Code(4) + Length(4) + Message(n)
		/// </summary>
		public static void build_fail_stream(ref MemoryStream msoutput, int code, string message)
		{
			tcpcs.use_stream(ref msoutput);

			// 协议版本
			msoutput.WriteByte(0x00);

			// 响应状态标识
			// 是否压缩/加密数据的标识是包含在帧头中的

			// 写入具体数据
			// 自定义格式在这里
			xapi.write(msoutput, code);

			// 文本描述信息, 必须带有长度报头
			xapi.write_string_x4(msoutput, message);
		}

		public static void build_fail_stream(ref MemoryStream msoutput, tcpcs_error_code code)
		{
			build_fail_stream(ref msoutput, (int)code, xapi.get_title(code));
		}

		public static void build_fail_stream(ref MemoryStream msoutput, tcpcs_error_code code, string message)
		{
			build_fail_stream(ref msoutput, (int)code, message);
		}

		/// <summary>
		/// 将输入流使用固定密匙压缩到输出流
		/// </summary>
		public static void zip_stream(MemoryStream msin, MemoryStream msout)
		{
			// The payload travels as a one-entry zip archive named "0" with the fixed password
			// set. unzip_stream reads entry 0 with the same password, so both ends must share it.
			using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
			{
				zip.Password = _compresspassword;
				zip.AddEntry("0", msin);
				zip.Save(msout);
			}
		}

		/// <summary>
		/// 将输入流使用固定密匙解压到输出流
		/// </summary>
		public static void unzip_stream(MemoryStream msin, MemoryStream msout)
		{
			using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(msin))
			{
				zip.Password = _compresspassword;
				Ionic.Zip.ZipEntry entry = zip[0];
				// Truncate first, so bytes left from a longer earlier payload are not read after
				// the new data.
				msout.SetLength(0);
				msout.Position = 0;
				entry.Extract(msout);
			}
		}

		#endregion
	}
}
