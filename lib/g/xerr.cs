/*
 * Turns exceptions into log lines and readable messages. save_exception writes the type, the
 * unwrapped message from get_ex_text and the stack trace through xlog.write.
 */
using System;
using System.Reflection;

namespace g
{
    /// <summary>
    /// 异常的记录与描述
    /// </summary>
    public static class xerr
    {
        public static void save_exception(Exception ex)
        {
            // An exception not marked as ignorable is logged at the error level.
            save_exception(ex, false);
        }

        /// <summary>
        /// 把异常写入日志, 可以忽略的异常记为警告
        /// </summary>
        public static void save_exception(Exception ex, bool canbeignored)
        {
            xlog.write(canbeignored ? xloglevel.warn : xloglevel.error, "<{0}> {1}\r\n{2}", ex.GetType(), get_ex_text(ex), ex.StackTrace);
        }

        /// <summary>
        /// 异常的描述文本, 反射调用的异常取其内部异常
        /// </summary>
        public static string get_ex_text(Exception ex)
        {
            while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
            // Nested TargetInvocationException wrappers are removed one by one. A wrapper around a
            // wrapper around an IOException yields the IOException's message; a wrapper with no
            // inner exception keeps its own message.
            return ex.Message;
        }
    }
}
