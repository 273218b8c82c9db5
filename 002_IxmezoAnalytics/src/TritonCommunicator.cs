/*
 * Talks to a remote listener-tracking HTTP service through three calls: a GET that creates a
 * listener id, a POST that starts a session, and a POST that sends a burst of pings. The calls are
 * used in that order, since each needs the id returned by the one before. Outgoing payloads are
 * wrapped in an ltmobile root, written as UTF-8 XML into a memory stream, and posted by
 * SendAnalytic. Apart from MalformedStateException, failures are traced and turned into a null or
 * false result instead of being thrown. The injected ITimeTracker turns timestamps into
 * milliseconds since the epoch for both the URLs and the payload fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace Ixmezo.Analytics
{
    public class TritonCommunicator : ICommunicator
    {
        /// <summary>
        /// Timeout in milliseconds. Only SendAnalytic applies it, so the POSTs use it and
        /// CreateListenerId keeps HttpClient's default timeout.
        /// </summary>
        private const double Timeout = 1000;

        /// <summary>
        /// Used both in the create-listener URL and as the stationId field of the session-start
        /// payload.
        /// </summary>
        private const int StationId = 9718;

        private const string TritonServer = "lt150.tritondigital.com";

        /// <summary>
        /// Chains to the injecting constructor with a TimeUtility as the time tracker.
        /// </summary>
        public TritonCommunicator() : this(new TimeUtility())
        {
        }

        public TritonCommunicator(ITimeTracker timer)
        {
            this.Timer = timer;
        }

        /// <summary>
        /// Both StartSession and GetSessionStartXml read this property on every call, so replacing
        /// it changes the timestamps that later requests use.
        /// </summary>
        public ITimeTracker Timer { get; set; }

        public async Task<string> CreateListenerId()
        {
            // Stays null if the request or the parsing fails, so callers get null instead of an
            // exception.
            string listenerId = null;
            var client = new HttpClient();

            try
            {
                string response = await client.GetStringAsync(createUrl);
                StringReader reader = new StringReader(response);
                // This response is read with an ltlistener root, not the ltmobile root the other
                // calls use. A body that does not match throws, and the catch below treats that as
                // a failure.
                var serializer = new XmlSerializer(typeof(ltlistener));
                ltlistener deserialized = (ltlistener)serializer.Deserialize(reader);

                listenerId = deserialized.listener.listenerId;
                TrackerTrace.WriteLine("CreateListenerId successful");
            }
            catch (MalformedStateException)
            {
                // Rethrown so that this one exception type reaches the caller while all others are
                // swallowed.
                throw;
            }
            catch (Exception exception)
            {
                if (IsTimedOutException(exception))
                {
                    TrackerTrace.WriteLine("CreateListenerId Timed-out");
                }
                else
                {
                    TrackerTrace.WriteLine("CreateListenerId failed");
                }
            }
            finally
            {
                client.Dispose();
            }

            return listenerId;
        }

        public async Task<string> StartSession(string listenerId)
        {
            // One captured instant feeds both the URL suffix and the payload's startTime, so the
            // two are converted from the same time.
            DateTime sessionStart = DateTime.UtcNow;
            Stream xmlStream = GetSessionStartXml(listenerId, sessionStart);
            string sessionUri = string.Format("{0}/{1}", startUrl, Timer.GetMillisecondsSinceEpoch(sessionStart));
            HttpResponseMessage message = await SendAnalytic("StartSession", sessionUri, xmlStream);

            // A null message means a transport failure or a timeout. An HTTP error status still
            // produces a message, so only a successful parse of the body yields a session id.
            if(message != null)
            {
                ltmobile responseObject = await DeserializeResponse(message);
                if (responseObject != null)
                {
                    // Item can hold other payload types. Anything that is not a sessionresponse
                    // falls through to null.
                    sessionresponse response = responseObject.Item as sessionresponse;
                    if (response != null)
                    {
                        return response.sessionId;
                    }
                }
            }

            return null;
        }

        public async Task<bool> SendBurst(string listenerId, string sessionId, DateTime burstTime, List<ping> pings)
        {
            // A null or empty list counts as success and sends no request.
            if (pings == null || pings.Count == 0)
            {
                return true;
            }

            Stream xmlStream = GetBurstXml(listenerId, sessionId, pings);
            string endTimeUri = string.Format("{0}/{1}", burstUrl, Timer.GetMillisecondsSinceEpoch(burstTime));
            HttpResponseMessage message = await SendAnalytic("SendBurst", endTimeUri, xmlStream);

            // True whenever any HTTP response came back, whatever its status code.
            return message != null;
        }

        private static async Task<HttpResponseMessage> SendAnalytic(string methodName, string uri, Stream xmlStream)
        {
            HttpResponseMessage httpResponse = null;
            var client = new HttpClient();
            client.Timeout = TimeSpan.FromMilliseconds(Timeout);

            var content = new StreamContent(xmlStream);
            // Any default encoding values are cleared first, so the header carries only utf-8.
            content.Headers.ContentEncoding.Clear();
            content.Headers.ContentEncoding.Add("utf-8");
            content.Headers.ContentType = new MediaTypeHeaderValue("text/xml");
            try
            {
                // Logs the target URI and the method name, not the XML body.
                TrackerTrace.WriteLine(string.Format("Payload to {0}\r\n{1}", uri, methodName));
                httpResponse = await client.PostAsync(uri, content);
                TrackerTrace.WriteLine(methodName + " successful");
            }
            catch (MalformedStateException)
            {
                throw;
            }
            catch (Exception exception)
            {
                if (IsTimedOutException(exception))
                {
                    TrackerTrace.WriteLine(methodName + " Timed-out");
                }
                else
                {
                    TrackerTrace.WriteLine(methodName + " FAILED");
                }
            }
            finally
            {
                // Disposing the StreamContent also disposes the memory stream built by
                // GetPayloadXml.
                content.Dispose();
                client.Dispose();
            }

            return httpResponse;
        }

        /// <summary>
        /// Returns null on any read or parse failure, including a body whose root is not ltmobile.
        /// </summary>
        private static async Task<ltmobile> DeserializeResponse(HttpResponseMessage message)
        {
            ltmobile response;

            try
            {
                string responseXml = await message.Content.ReadAsStringAsync();
                var serializer = new XmlSerializer(typeof(ltmobile));
                StringReader reader = new StringReader(responseXml);
                response = (ltmobile)serializer.Deserialize(reader);
            }
            catch
            {
                response = null;
            }

            return response;
        }

        /// <summary>
        /// An HttpClient timeout surfaces as a TaskCanceledException whose token reports a
        /// cancellation request. That exception may also arrive wrapped in an AggregateException,
        /// but only the first TaskCanceledException inside the wrapper is checked.
        /// </summary>
        private static bool IsTimedOutException(Exception exception)
        {
            bool isTimedOut = IsTimedOutCanceledException(exception);
            if (isTimedOut)
            {
                return true;
            }
            var aggregateException = exception as AggregateException;
            if (aggregateException != null)
            {
                var innerTaskException = aggregateException.InnerExceptions
                    .Where(e => e is TaskCanceledException)
                    .FirstOrDefault();
                if (innerTaskException != null)
                {
                    return IsTimedOutCanceledException(innerTaskException);
                }
            }
            return false;
        }

        private static bool IsTimedOutCanceledException(Exception exception)
        {
            var cancelException = exception as TaskCanceledException;
            if (cancelException != null)
            {
                return cancelException.CancellationToken.IsCancellationRequested;
            }
            return false;
        }

        /// <summary>
        /// Static initializers run in textual order, so baseUrl must stay above the three URLs
        /// built from it.
        /// </summary>
        private static string baseUrl = string.Format("http://{0}/lt_mobile/1.0", TritonServer);
        private static string createUrl = string.Format("{0}/create_listenerid/{1}", baseUrl, StationId);
        private static string startUrl = string.Format("{0}/start", baseUrl);
        private static string burstUrl = string.Format("{0}/burst", baseUrl);

        private static Stream GetBurstXml(string listenerId, string sessionId, List<ping> pings)
        {
            burst burstMessage = new burst();
            burstMessage.listenerId = listenerId;
            burstMessage.sessionId = sessionId;
            // The serializer needs an array, so the list is copied.
            burstMessage.ping = pings.ToArray();

            return GetPayloadXml(burstMessage);
        }

        private static Stream GetPayloadXml(object payload)
        {
            TrackerTrace.WriteLine(string.Format("XML serializing payload. Type: {0}", payload.GetType().FullName));
            // The serializer works on the ltmobile root, so each payload is emitted as that root's
            // Item element.
            var serializer = new XmlSerializer(typeof(ltmobile));

            ltmobile root = new ltmobile();
            root.Item = payload;
            
            MemoryStream stream = new MemoryStream();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;
            settings.OmitXmlDeclaration = false;
            XmlWriter xmlWriter = XmlWriter.Create(stream, settings);
            serializer.Serialize(xmlWriter, root);
            // Rewinds the stream so StreamContent reads from the start. Without this the posted
            // body would be empty.
            stream.Position = 0;
            return stream;
        }

        private Stream GetSessionStartXml(string listenerId, DateTime start)
        {
            sessionstart sessionStartMessage = new sessionstart();
            sessionStartMessage.listenerId = listenerId;
            sessionStartMessage.stationId = StationId;
            // Uses the same Timer conversion as the StartSession URL, so for the same start value
            // the field equals the URL suffix.
            sessionStartMessage.startTime = Timer.GetMillisecondsSinceEpoch(start);

            return GetPayloadXml(sessionStartMessage);
        }
    }
}
