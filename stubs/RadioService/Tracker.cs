// Stands in for the listener-tracking server that 002 posts to (reached through the HTTP proxy
// setting): create_listenerid, start and burst under /lt_mobile/1.0/.
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace RadioService
{
    public static partial class Server
    {
        private static readonly XNamespace ListenerNamespace = "http://schemas.tritondigital.com/lt-listener-1.0";
        private static readonly XNamespace MobileNamespace = "http://schemas.tritondigital.com/lt-mobile-1.0";

        private static Reply Tracker(string path, byte[] body)
        {
            var parts = path.Split('/');
            var call = parts.Length == 5 ? parts[3] : null;
            if (call == "create_listenerid")
            {
                var listenerId = NextId("L");
                Listeners.Add(listenerId);
                return Xml(new XElement(ListenerNamespace + "lt-listener", new XElement(ListenerNamespace + "listener", new XAttribute("listenerId", listenerId))));
            }

            XElement item;
            try
            {
                item = XDocument.Parse(Encoding.UTF8.GetString(body).TrimStart('\uFEFF')).Root.Elements().First();
            }
            catch (System.Exception)
            {
                return new Reply(400, "text/plain", Encoding.UTF8.GetBytes("Bad request"));
            }

            if (call == "start" && item.Name.LocalName == "session-start" && !string.IsNullOrEmpty((string)item.Attribute("listenerId")))
            {
                var session = new TrackerSession
                {
                    SessionId = NextId("S"),
                    ListenerId = (string)item.Attribute("listenerId"),
                    StationId = (string)item.Attribute("stationId"),
                    StartTime = (long?)item.Attribute("startTime") ?? 0,
                };
                TrackerSessions.Add(session);
                return Xml(new XElement(MobileNamespace + "lt-mobile", new XElement(MobileNamespace + "session-response", new XAttribute("sessionId", session.SessionId))));
            }

            if (call == "burst" && item.Name.LocalName == "burst" && long.TryParse(parts[4], out var burstTime) && !string.IsNullOrEmpty((string)item.Attribute("sessionId")))
            {
                Bursts.Add(new Burst
                {
                    ListenerId = (string)item.Attribute("listenerId"),
                    SessionId = (string)item.Attribute("sessionId"),
                    BurstTime = burstTime,
                    Pings = item.Elements().Where(e => e.Name.LocalName == "ping").Select(e => (long)e.Attribute("timestamp")).ToList(),
                });
                return new Reply(200, "text/xml", new byte[0]);
            }

            return new Reply(404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
        }

        private static Reply Xml(XElement root)
        {
            return new Reply(200, "text/xml", Encoding.UTF8.GetBytes(new XDocument(root).ToString()));
        }
    }
}
