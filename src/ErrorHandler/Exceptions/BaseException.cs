/*
 * Base for the app's errors. It carries a user-facing inner Exception, an optional chat id to
 * notify and an HTTP status code.
 */
using System;
using System.Net;

namespace MidgarDL.Api.ErrorHandler.Exceptions
{
    public class BaseException : Exception
    {
        public BaseException()
        { }

        public BaseException(string message) : base(message)
        {
            // A null message falls back to the same default text as the property initializer.
            Exception = new Exception(message ?? "Internal Server Error");
        }

        public Exception Exception { get; set; } = new Exception("Internal Server Error");
        public long? ActorId { get; set; }
        public HttpStatusCode Code { get; set; }
    }
}
