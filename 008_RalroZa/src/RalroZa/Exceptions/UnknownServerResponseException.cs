using System;

namespace RalroZa.Exceptions
{
    /// <summary>
    /// Raised when the server reply could not be read as a known error shape; keeps the raw text.
    /// </summary>
    public class UnknownServerResponseException : Exception
    {
        /// <summary>
        /// The message names ServerResponseException as its type, not this class.
        /// </summary>
        public UnknownServerResponseException(string response) : base($"Exception of type 'RalroZa.Exceptions.ServerResponseException' was thrown: Response: {response}")
        {
            Response = response;
        }

        /// <summary>
        /// Gets or sets the error response.
        /// </summary>
        /// <value>The error response.</value>
        public string Response { get; set; }
    }
}
