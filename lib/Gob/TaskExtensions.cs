/*
 * Logs why a task ended. Its completion flags always go out at Verbose. A faulted task also gets
 * its innermost exception logged at Warning, with the socket error code for socket failures or the
 * exception type otherwise, and then its stack trace at Debug.
 */
using System;
using System.Threading.Tasks;
using System.Net.Sockets;

using Gob;
using Gob.Logging;

namespace Gob
{
    /// <summary>
    /// 显示 Task 不成功的原因
    /// </summary>
    public static class TaskExtensions
    {
        public static void ShowResult(this Task task, string category, string source = null) {
            Logger.Default.Log(LogLevel.Verbose, source, category, string.Format("IsCompleted:{0} IsCanceled:{1} IsFaulted:{2}",
                task.IsCompleted,
                task.IsCanceled,
                task.IsFaulted
                ));
            if (task.IsFaulted) {
                // GetBaseException unwraps the AggregateException, so the root cause is what gets
                // reported.
                var ex = task.Exception.GetBaseException();
                
                var socketexcept = ex as SocketException;
                if (socketexcept != null) {
                    Logger.Default.Log(LogLevel.Warning, source, category, socketexcept.SocketErrorCode, socketexcept.Message);
                }
                else {
                    Logger.Default.Log(LogLevel.Warning, source, category, ex.Message, ex.GetType());
                }
                Logger.Default.Log(LogLevel.Debug, source, category, ex.StackTrace);
            }
        }
    }
}
