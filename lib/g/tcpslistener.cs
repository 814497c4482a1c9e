/*
 * Accepts TCP connections on a port and hands each one to a pooled server object of type T, run on
 * the thread pool. Start queues the accept loop onto a pool thread. The loop polls the listening
 * socket, accepts, pops an instance, attaches the socket and stream, and queues its Work with this
 * listener as state; finished instances come back through RecycleServer. Stop sets a volatile flag
 * and spins until the loop has closed the socket and set IsExited.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Net;
using Json;

namespace g
{
	/// <summary>
	/// 监听 TCP 端口, 由池中取出 T 类型的服务器实例处理每个连接.
	/// </summary>
	public class tcpslistener<T> : itcpslistener, itcpslistenerforserver
		where T : tcps, new()
	{
		#region 字段

		/// <summary>
		/// 未完成的连接队列中最大的长度
		/// </summary>
		const int _default_back_log = 100;

		/// <summary>
		/// 线程池初始大小
		/// </summary>
		const int _default_pool_count = 100;

		/// <summary>
		/// 返回服务是否已经退出
		/// </summary>
		public bool IsExited
		{
			get;
			private set;
		}

		#endregion

		#region 构造

		/// <summary>
		/// 初始化 tcpslistener 类型的新实例
		/// </summary>
		public tcpslistener()
		{
			_pool = new xpool<T>(_default_pool_count);
			// True until the accept loop runs; Stop waits for it to become true again.
			IsExited = true;
		}

		#endregion

		#region 公共方法

		/// <summary>
		/// 开始提供服务
		/// </summary>
		public void Start(int port)
		{
			ThreadPool.QueueUserWorkItem(_start, port);
		}

		/// <summary>
		/// 停止提供服务, 会阻塞当前线程直到注销
		/// </summary>
		public void Stop()
		{
			_stop();
		}

		/// <summary>
		/// 回收并重用服务器实例
		/// </summary>
		public void RecycleServer(object server)
		{
			// Detaching the socket before pushing lets the next Pop give the instance a fresh
			// connection.
			T ls = server as T;
			ls.set_socket(null);
			_pool.Push(ls);
		}

		#endregion

		#region 保护函数

		/// <summary>
		/// 在启动服务器时执行, 可以按需要注册一些必要的服务器实例
		/// \note 在基类中, 不进行任何操作
		/// </summary>
		protected virtual void OnStart()
		{
		}

		/// <summary>
		/// 在销毁服务器时执行, 可以按需要注销一些额外的服务器实例
		/// \note 在基类中, 不进行任何操作
		/// </summary>
		protected virtual void OnStop()
		{
		}

		#endregion

		#region 私有函数

		void _start(object state)
		{
			xlog.write(xloglevel.notice, "Server starting...");

			IsExited = false;

			OnStart();

			// 开始监听
			_listenSocket = xapi.create_tcp_socket();

			// IPAddress.Any 监听所有地址的请求
			// 绑定到监听端口
			try
			{
				IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, (Int32)state);

				_listenSocket.Bind(endPoint);

				// 开始监听, 允许的最大挂起队列长度为设定值
				_listenSocket.Listen(_default_back_log);

				xlog.write(xloglevel.notice, "Socket listening at {0}...", _listenSocket.LocalEndPoint);
				xlog.write(xloglevel.notice, "Waiting for connections...");

				while (!_pendingExit)
				{
					// 没有连接请求, 测试可以断开了
					// 注意: 此异步测试未必有效
					if (!_listenSocket.Poll(1, SelectMode.SelectRead))
					{
						Thread.Sleep(1);
						continue;
					}

					// 尝试连接, 获得客户端和服务端连接Socket
					Socket socket = _listenSocket.Accept();

					// 由池中取出任务对象, 投递到线程池
					tcps task = _pool.Pop();
					task.set_socket(socket);
					task.set_stream();
					ThreadPool.QueueUserWorkItem(task.Work, this);
				}
			}
			catch (Exception ex)
			{
				// 端口已被占用或 Accept 出错时停止服务, 照常关闭监听并标记已退出
				xerr.save_exception(ex);
			}

			// Reached after the loop ends or the catch runs, so Stop's wait can end.
			_listenSocket.Close();
			xlog.write(xloglevel.notice, "Socket closed.");

			OnStop();

			IsExited = true;

			xlog.write(xloglevel.notice, "Server stopped.");
		}

		void _stop()
		{
			// 请求退出
			_pendingExit = true;

			// 阻塞等待退出循环
			while (!IsExited)
			{
				Thread.Sleep(1);
			}
		}

		Socket _listenSocket = null;
		xpool<T> _pool = null;

		/// <summary>
		/// 这个标记表示, 是否请求了退出
		/// </summary>
		volatile bool _pendingExit = false;

		#endregion
	}
}
