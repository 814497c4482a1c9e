/*
 * Exception that carries an HTTP status code, stored as a plain int, with an optional message.
 */
using System;
using System.Net;

namespace Jalmevik.FWS
{
    public sealed class HttpException : Exception
    {
        public int StatusCode { get; private set; }

        public HttpException(HttpStatusCode statusCode)
            : this(statusCode, string.Empty)
        {
        }

        public HttpException(HttpStatusCode statusCode, string message)
            : base(message)
        {
            // The enum is cast to its numeric code, so HttpStatusCode.NotFound is stored as 404.
            StatusCode = (int)statusCode;
        }
    }
}
