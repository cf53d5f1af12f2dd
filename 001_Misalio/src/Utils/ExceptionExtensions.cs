using System;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;

namespace Utils
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// True when the request never got an answer: no route or name, refused or dropped
        /// connection, or a timeout. An answer carrying an error is not a connectivity problem.
        /// </summary>
        public static bool IsNoInternetConnection(this Exception e)
        {
            for (var it = e; it != null; it = it.InnerException)
            {
                switch (it)
                {
                    case SocketException:
                    case IOException:
                    case TimeoutException:
                    case HttpRequestException { HttpRequestError: HttpRequestError.NameResolutionError
                        or HttpRequestError.ConnectionError or HttpRequestError.SecureConnectionError }:
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The text to show to the user. Service errors carry the service's own text as their
        /// message; a task's wrapper is unwrapped first.
        /// </summary>
        public static string ExtractMessage(this Exception e)
        {
            while (e is AggregateException { InnerExceptions.Count: > 0 } aggregate)
                e = aggregate.InnerExceptions[0];
            return e.Message;
        }
    }
}
