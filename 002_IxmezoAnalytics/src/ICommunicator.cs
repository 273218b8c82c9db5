using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Windows.Storage;


using System.Threading.Tasks;
using System.Runtime.Serialization.Json;

using Microsoft.AppStudio.Phone;

namespace Ixmezo.Analytics
{
    /// <summary>
    /// Talks to the audience-measurement service on behalf of a listener.
    /// </summary>
    public interface ICommunicator
    {
        ITimeTracker Timer { get; set; }
        /// <summary>
        /// Creates a listener id
        /// </summary>
        /// <returns>The listener id.</returns>
        Task<string> CreateListenerId();

        /// <summary>
        /// Starts a session
        /// </summary>
        /// <param name="listenerId">The listener for which to open a session.</param>
        /// <returns>The session id.</returns>
        Task<string> StartSession(string listenerId);

        /// <summary>
        /// Sends the collected pings as one burst stamped with burstTime; the result reports
        /// whether the burst was accepted.
        /// </summary>
        Task<bool> SendBurst(string listenerId, string sessionId, DateTime burstTime, List<ping> pings);
    }
}
