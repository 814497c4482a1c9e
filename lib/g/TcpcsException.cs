/*
 * Defines a base exception with server and client subclasses. Each can take plain message text or
 * a tcpcs_error_code, and the code form builds its message from xapi.get_title plus the numeric
 * code.
 */
using System;

namespace g
{
    public class TcpcsException : Exception
    {
        public TcpcsException() { }
        public TcpcsException(string message) : base(message) { }
        public TcpcsException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Passes null as the inner exception, so InnerException stays unset.
        /// </summary>
        public TcpcsException(tcpcs_error_code code) : this(code, null) { }
        /// <summary>
        /// The message is the title followed by the integer code in parentheses; for example, code
        /// 5 gives the title plus " (错误码: 5)".
        /// </summary>
        public TcpcsException(tcpcs_error_code code, Exception inner) : base(xapi.get_title(code) + " (错误码: " + ((int)code) + ")", inner) { }
    }

    // 服务器端异常
    public class TcpcsServerException : TcpcsException
    {
        /// <summary>
        /// Supplies a fixed server-error message instead of the default Exception text.
        /// </summary>
        public TcpcsServerException() : base("服务器错误。") { }
        public TcpcsServerException(string message) : base(message) { }
        public TcpcsServerException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Reuses the base message format, so server and client code messages look alike.
        /// </summary>
        public TcpcsServerException(tcpcs_error_code code) : base(code) { }
        public TcpcsServerException(tcpcs_error_code code, Exception inner) : base(code, inner) { }
    }

    // 客户端异常
    public class TcpcsClientException : TcpcsException
    {
        /// <summary>
        /// Supplies a fixed client-error message.
        /// </summary>
        public TcpcsClientException() : base("客户端错误。") { }
        public TcpcsClientException(string message) : base(message) { }
        public TcpcsClientException(string message, Exception inner) : base(message, inner) { }
        public TcpcsClientException(tcpcs_error_code code) : base(code) { }
        public TcpcsClientException(tcpcs_error_code code, Exception inner) : base(code, inner) { }
    }
}
