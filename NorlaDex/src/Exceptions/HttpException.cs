using System;
using NorlaDex.Models;

namespace NorlaDex.Exceptions
{
    /// <summary>
    /// A failed cloud request; AuthStatus says how it failed.
    /// </summary>
    public class HttpException : Exception
    {
        public HttpException(HttpStatus status) : base(status.ToString())
        {
            AuthStatus = status;
        }

        public HttpStatus AuthStatus { get; private set; }
    }
}
