/*
 * Client side of a TCP connection that connects on demand and keeps the outcome of its last call
 * as a code and a text. check_connect keeps a socket that is still connected and otherwise opens a
 * new one, handing it to the base class only after Connect succeeds. The set_error overloads store
 * the outcome and return true only for code 0, so a method can end with return set_error(...).
 */
using System;
using System.Net.Sockets;

namespace g
{
	/// <summary>
	/// 客户端连接, 记录最后一次调用的错误
	/// </summary>
	public class tcpc : tcpcs
	{
		public string Host { get; set; }
		public int Port { get; set; }

		/// <summary>
		/// 最后一次调用的错误码, 0 为成功
		/// </summary>
		public int ErrorCode { get; private set; }

		/// <summary>
		/// 最后一次调用的错误描述
		/// </summary>
		public string ErrorText { get; private set; }

		public tcpc(string host, int port)
		{
			Host = host;
			Port = port;
			ErrorText = string.Empty;
		}

		/// <summary>
		/// 没有连接时尝试连接
		/// </summary>
		protected SocketError check_connect()
		{
			if (BaseSocket != null && BaseSocket.Connected) return SocketError.Success;
			return try_connect();
		}

		protected SocketError try_connect()
		{
			Socket socket = xapi.create_tcp_socket();
			try
			{
				socket.Connect(Host, Port);
			}
			catch (SocketException ex)
			{
				// A failed attempt closes its own new socket and leaves the base class's socket as
				// it was.
				socket.Close();
				return ex.SocketErrorCode;
			}
			set_socket(socket);
			set_stream();
			return SocketError.Success;
		}

		protected bool set_error()
		{
			return set_error(0, string.Empty);
		}

		protected bool set_error(int code, string message)
		{
			ErrorCode = code;
			ErrorText = message;
			// Every overload funnels here, so the return value is true exactly when the stored
			// code is 0.
			return code == 0;
		}

		protected bool set_error(SocketError se)
		{
			return set_error((int)se, se.ToString());
		}

		protected bool set_error(SocketError se, string message)
		{
			// The enum name is appended to the text: SocketError.ConnectionRefused with "connect"
			// stores 10061 and "connect (ConnectionRefused)".
			return set_error((int)se, message + " (" + se + ")");
		}
	}
}
