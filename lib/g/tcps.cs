using System;

namespace g
{
	/// <summary>
	/// 服务器端的一个连接, 由 tcpslistener 从池中取出并投递到线程池
	/// </summary>
	public abstract class tcps : tcpcs
	{
		/// <summary>
		/// 线程池中处理连接, state 为所属的 tcpslistener
		/// </summary>
		public void Work(object state)
		{
			try
			{
				OnOpen();
				HandleRequest();
			}
			catch (Exception ex)
			{
				OnError(ex, false);
			}
			finally
			{
				set_socket(null);
				(state as itcpslistenerforserver).RecycleServer(this);
			}
		}

		/// <summary>
		/// 处理连接上的全部请求
		/// </summary>
		protected abstract void HandleRequest();

		/// <summary>
		/// 连接开始时执行
		/// </summary>
		protected virtual void OnOpen()
		{
		}

		/// <summary>
		/// 出错时执行的逻辑. 默认记录异常
		/// </summary>
		protected virtual void OnError(Exception ex, bool canbeignored)
		{
			xerr.save_exception(ex, canbeignored);
		}
	}
}
