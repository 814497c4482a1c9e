using System;
using System.IO;
using System.Net.Sockets;

namespace g
{
	/// <summary>
	/// tcpc 与 tcps 共用的连接、流和缓存.
	/// </summary>
	public abstract class tcpcs
	{
		/// <summary>
		/// 返回当前连接的 Socket
		/// </summary>
		public Socket BaseSocket { get; private set; }

		/// <summary>
		/// 返回当前连接的网络流
		/// </summary>
		public Stream BaseStream { get; private set; }

		/// <summary>
		/// 读取请求或响应数据的流
		/// </summary>
		public Stream Reader { get; protected set; }

		/// <summary>
		/// 写入请求或响应数据的流
		/// </summary>
		public Stream Writer { get; protected set; }

		protected byte[] _buffer = new byte[4096];
		protected MemoryStream _memory_send = null;
		protected MemoryStream _memory_output = null;
		protected MemoryStream _memory_input = null;
		protected MemoryStream _memory_encrypt = null;
		protected MemoryStream _memory_compress = null;

		/// <summary>
		/// 取得一个空的内存流, 没有时新建
		/// </summary>
		public static void use_stream(ref MemoryStream ms)
		{
			if (ms == null) ms = new MemoryStream();
			ms.SetLength(0);
			ms.Position = 0;
		}

		/// <summary>
		/// 设置连接, 关闭原有的连接
		/// </summary>
		public void set_socket(Socket socket)
		{
			if (BaseSocket != null && BaseSocket != socket) xapi.close_socket(BaseSocket);
			BaseSocket = socket;
			BaseStream = null;
			Reader = null;
			Writer = null;
		}

		/// <summary>
		/// 在当前连接上建立网络流
		/// </summary>
		public void set_stream()
		{
			BaseStream = new NetworkStream(BaseSocket, false);
		}
	}
}
