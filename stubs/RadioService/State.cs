// Stands in for the radio web service's data: its settings (the client's own keys), the catalogue
// shipped beside it (catalogue.json) and the in-memory state every answer is computed from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace RadioService
{
    public static partial class Server
    {
        /// <summary>Held by every request while it reads or changes the state; tests take it to read.</summary>
        public static readonly object Sync = new object();

        public static readonly Catalogue Music = JsonConvert.DeserializeObject<Catalogue>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalogue.json")));

        public static readonly string PartnerId = "42";
        /// <summary>
        /// Accounts, sessions, stations and plays live only in these in-memory collections and
        /// start empty with each process, whereas the real service keeps accounts between runs.
        /// </summary>
        public static readonly HashSet<string> DeviceModels = new HashSet<string>();
        public static readonly Dictionary<string, PartnerSession> PartnerSessions = new Dictionary<string, PartnerSession>();
        public static readonly Dictionary<string, User> Users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        public static readonly Dictionary<string, User> UserTokens = new Dictionary<string, User>();
        public static readonly Dictionary<string, User> Devices = new Dictionary<string, User>();
        public static readonly Dictionary<string, Station> Stations = new Dictionary<string, Station>();
        public static readonly Dictionary<string, Play> Plays = new Dictionary<string, Play>();
        public static readonly List<Feedback> Feedbacks = new List<Feedback>();
        public static readonly List<Bookmark> Bookmarks = new List<Bookmark>();
        public static readonly List<Sleep> Sleeps = new List<Sleep>();
        public static readonly List<Share> Shares = new List<Share>();
        public static readonly List<string> PasswordEmails = new List<string>();
        public static readonly List<string> Listeners = new List<string>();
        public static readonly List<TrackerSession> TrackerSessions = new List<TrackerSession>();
        public static readonly List<Burst> Bursts = new List<Burst>();

        private static int counter = 1000;

        private static readonly Dictionary<string, string> Config = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "LiveConfig.resx"))
            .Root.Elements("data").ToDictionary(d => (string)d.Attribute("name"), d => (string)d.Element("value"));
        private static readonly string RequestKey = Config["BlowFishRequestKey"];
        private static readonly string SyncTimeKey = Config["SyncTimeKey"];
        private static readonly string PartnerUserName = Config["PartnerUserName"];
        private static readonly string PartnerPassword = Config["PartnerPassword"];

        private static string NextId(string prefix)
        {
            counter++;
            return prefix + counter;
        }

        public class Catalogue
        {
            public List<Genre> Genres { get; set; }
            public List<Artist> Artists { get; set; }
            public List<Song> Songs { get; set; }
            public List<AdSpot> Ads { get; set; }
        }

        public class Genre
        {
            public string Name { get; set; }
            public List<GenreStation> Stations { get; set; }
        }

        public class GenreStation
        {
            public string Token { get; set; }
            public string Name { get; set; }
            public List<string> Artists { get; set; }
        }

        public class Artist
        {
            public string Token { get; set; }
            public string Name { get; set; }
            public string Genre { get; set; }
        }

        public class Song
        {
            public string Token { get; set; }
            public string Title { get; set; }
            public string Artist { get; set; }
            public string Album { get; set; }
            public bool Explicit { get; set; }
            public int Seconds { get; set; }
        }

        public class AdSpot
        {
            public string Title { get; set; }
            public string Company { get; set; }
            public string ClickThroughUrl { get; set; }
            public int Seconds { get; set; }
        }

        public class PartnerSession
        {
            public string DeviceModel;
            public bool Admin;
        }

        public class User
        {
            public string UserId;
            public string Username;
            public string Password;
            public string ZipCode;
            public int BirthYear;
            public string Gender;
            public bool EmailOptIn;
            public bool ExplicitContentFilter;
            public List<string> QuickMix = new List<string>();
            public int TracksSinceAd;
        }

        public class Station
        {
            public string Token;
            public string Name;
            public User Owner;
            public bool IsQuickMix;
            public bool IsShared;
            public DateTime Created;
            public List<string> Seeds = new List<string>();
            public Dictionary<string, int> Played = new Dictionary<string, int>();
        }

        /// <summary>A track or ad token handed out in a playlist.</summary>
        public class Play
        {
            public string Token;
            public User User;
            public Song Song;
            public AdSpot Ad;
            public string StationToken;
            public string Seed;
        }

        public class Feedback
        {
            public string UserId;
            public string StationToken;
            public string SongToken;
            public bool IsPositive;
        }

        public class Bookmark
        {
            public string UserId;
            public string SongToken;
        }

        public class Sleep
        {
            public string UserId;
            public string SongToken;
            public DateTime Until;
        }

        public class Share
        {
            public string UserId;
            public string StationToken;
            public string[] Emails;
            public string Message;
        }

        public class TrackerSession
        {
            public string SessionId;
            public string ListenerId;
            public string StationId;
            public long StartTime;
        }

        public class Burst
        {
            public string ListenerId;
            public string SessionId;
            public long BurstTime;
            public List<long> Pings;
        }
    }
}
