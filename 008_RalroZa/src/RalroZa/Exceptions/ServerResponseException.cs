/*
 * Wraps a server error response in an exception whose message shows its code, status and message,
 * and keeps the response for callers to inspect.
 */
using RalroZa.Models;
using System;

namespace RalroZa.Exceptions
{
    public class ServerResponseException : Exception
    {
        /// <summary>
        /// A null response throws while the message is being built.
        /// </summary>
        public ServerResponseException(ServerErrorResponse response) : base($"Exception of type 'RalroZa.Exceptions.ServerResponseException' was thrown: Code: {response.Code}, Status: {response.Status}, Message: {response.Message}")
        {
            Response = response;
        }

        /// <summary>
        /// Gets or sets the error response.
        /// </summary>
        /// <value>The error response.</value>
        public ServerErrorResponse Response { get; set; }
    }
}
