// Stands in for the radio web service (its JSON API, autocomplete, art and audio) and the
// listener-tracking server, on http://localhost:80 and https://localhost:443 in this process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace RadioService
{
    public static partial class Server
    {
        /// <summary>The folder make-cert.sh writes the localhost certificate to.</summary>
        public const string CertificateFolder = "/etc/ixmezo-radio";

        // The service's error codes, as the client's ErrorCode lists them.
        private const int InternalError = 0, UrlParamMissingMethod = 2, UrlParamMissingAuthToken = 3, UrlParamMissingPartnerId = 4,
            UrlParamMissingUserId = 5, SecureProtocolRequired = 6, ParameterTypeMismatch = 8, ParameterMissing = 9,
            ParameterValueInvalid = 10, LicensingRestrictions = 12, TimeOutOfSync = 13, MethodNotFound = 14,
            InvalidAuthToken = 1001, InvalidLogin = 1002, UserNotAuthorized = 1004, StationDoesNotExist = 1006,
            DeviceNotFound = 1009, PartnerNotAuthorized = 1010, InvalidUsername = 1011, InvalidPassword = 1012,
            UsernameAlreadyExists = 1013, DeviceAlreadyAssociatedToAccount = 1014, InvalidEmailAddress = 1016,
            DeviceModelInvalid = 1023, InvalidZipCode = 1024, InvalidBirthYear = 1025, UserTooYoung = 1026,
            InvalidGender = 1027, UserNotFound = 1029, InvalidAdToken = 1030, ErrorDeviceModelAlreadyExists = 1033;

        private const int SyncTimeTolerance = 3600;
        private const int PortWaitSeconds = 300;
        private const int OutputBufferBytes = 4096;

        private static readonly object StartLock = new object();
        private static WebApplication app;

        private static readonly HashSet<string> PlainMethods = new HashSet<string> { "auth.partnerLogin", "auth.partnerAdminLogin", "test.checkLicensing" };

        private static readonly Dictionary<string, Func<Call, JToken>> Methods = new Dictionary<string, Func<Call, JToken>>
        {
            { "auth.partnerLogin", PartnerLogin },
            { "auth.partnerAdminLogin", PartnerAdminLogin },
            { "device.createDevice", CreateDevice },
            { "auth.userLogin", UserLogin },
            { "user.createUser", CreateUser },
            { "user.emailPassword", EmailPassword },
            { "user.associateDevice", AssociateDevice },
            { "device.disassociateDevice", DisassociateDevice },
            { "user.getStationList", GetStationList },
            { "station.getStation", GetStation },
            { "station.getGenreStations", GetGenreStations },
            { "test.checkLicensing", CheckLicensing },
            { "station.getPlaylist", GetPlaylist },
            { "ad.getAdMetadata", GetAdMetadata },
            { "station.addFeedback", AddFeedback },
            { "user.sleepSong", SleepSong },
            { "bookmark.addSongBookmark", AddSongBookmark },
            { "track.explainTrack", ExplainTrack },
            { "station.createStation", CreateStation },
            { "station.deleteStation", DeleteStation },
            { "station.addMusic", AddMusic },
            { "music.search", Search },
            { "user.getExplicitContentFilter", GetExplicitContentFilter },
            { "user.setExplicitContentFilter", SetExplicitContentFilter },
            { "user.setQuickMix", SetQuickMix },
            { "station.shareStation", ShareStation },
        };

        public static void Main(string[] args)
        {
            EnsureRunning();
            app.WaitForShutdown();
        }

        /// <summary>Starts the service once in this process; later calls do nothing.</summary>
        public static void EnsureRunning()
        {
            lock (StartLock)
            {
                if (app != null)
                {
                    return;
                }

                var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(CertificateFolder, "localhost.crt"), Path.Combine(CertificateFolder, "localhost.key"));
                for (var attempt = 1; app == null; attempt++)
                {
                    var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
                    builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Extensions.Hosting", LogLevel.None);
                    builder.WebHost.ConfigureKestrel(kestrel =>
                    {
                        kestrel.ListenLocalhost(80);
                        kestrel.ListenLocalhost(443, listen => listen.UseHttps(certificate));
                    });
                    var web = builder.Build();
                    web.Run(Handle);
                    try
                    {
                        web.StartAsync().GetAwaiter().GetResult();
                        app = web;
                    }
                    catch (IOException) when (attempt < PortWaitSeconds)
                    {
                        // another process on this machine (a second test run) holds the ports: wait for them
                        Console.Error.WriteLine("RadioService: ports 80/443 in use, waiting");
                        ((IDisposable)web).Dispose();
                        Thread.Sleep(1000);
                    }
                }
            }
        }

        private static async Task Handle(HttpContext context)
        {
            var buffer = new MemoryStream();
            await context.Request.Body.CopyToAsync(buffer);
            var path = context.Request.Path.Value ?? "/";
            Reply reply;
            if (path.StartsWith("/art/", StringComparison.Ordinal))
            {
                // Every art path gets the same blank 100×100 white image here, whatever token it
                // names, whereas the service returns the picture for that station, album or ad.
                reply = new Reply(200, "image/png", BlankPng);
            }
            else if (path.StartsWith("/audio/", StringComparison.Ordinal))
            {
                reply = Audio(path);
            }
            else
            {
                lock (Sync)
                {
                    if (path.StartsWith("/lt_mobile/", StringComparison.Ordinal))
                    {
                        reply = Tracker(path, buffer.ToArray());
                    }
                    else if (path == "/autocomplete")
                    {
                        reply = AutoComplete(context.Request);
                    }
                    else
                    {
                        reply = Api(context.Request, buffer.ToArray());
                    }
                }
            }

            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = reply.ContentType;
            // As a web server does, a body that outgrows its output buffer goes out chunked, with no Content-Length.
            if (reply.Body.Length <= OutputBufferBytes)
            {
                context.Response.ContentLength = reply.Body.Length;
            }

            await context.Response.Body.WriteAsync(reply.Body, 0, reply.Body.Length);
        }

        private static Reply Api(HttpRequest request, byte[] body)
        {
            string method = request.Query["method"];
            try
            {
                if (string.IsNullOrEmpty(method))
                {
                    throw new ApiException(UrlParamMissingMethod, "Missing method parameter");
                }

                if (!Methods.TryGetValue(method, out var handler))
                {
                    throw new ApiException(MethodNotFound, "Method not found: " + method);
                }

                JObject json;
                try
                {
                    json = JObject.Parse(Encoding.UTF8.GetString(PlainMethods.Contains(method) ? body : Decrypt(body)));
                }
                catch (Exception)
                {
                    throw new ApiException(ParameterTypeMismatch, "The request body could not be read");
                }

                var result = handler(new Call(request, json));
                var envelope = new JObject { ["stat"] = "ok" };
                if (result != null)
                {
                    envelope["result"] = result;
                }

                return Json(envelope);
            }
            catch (ApiException e)
            {
                return Json(new JObject { ["stat"] = "fail", ["message"] = e.Message, ["code"] = e.Code });
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("RadioService: " + method + ": " + e);
                return Json(new JObject { ["stat"] = "fail", ["message"] = e.Message, ["code"] = InternalError });
            }
        }

        private static Reply Json(JObject json)
        {
            return new Reply(200, "application/json", Encoding.UTF8.GetBytes(json.ToString(Formatting.None)));
        }

        /// <summary>Hex, then Blowfish ECB with the request key; the client pads with 2s to 16 bytes.</summary>
        private static byte[] Decrypt(byte[] hex)
        {
            var data = Convert.FromHexString(Encoding.ASCII.GetString(hex).Trim());
            var engine = new BlowfishEngine();
            engine.Init(false, new KeyParameter(Encoding.UTF8.GetBytes(RequestKey)));
            var plain = new byte[data.Length - data.Length % 8];
            for (var i = 0; i < plain.Length; i += 8)
            {
                engine.ProcessBlock(data, i, plain, i);
            }

            var length = plain.Length;
            while (length > 0 && (plain[length - 1] == 2 || plain[length - 1] == 0))
            {
                length--;
            }

            return plain.Take(length).ToArray();
        }

        /// <summary>Four random bytes, the Unix time in ASCII digits, non-digit padding; Blowfish with the sync key, hex.</summary>
        private static string EncryptedSyncTime()
        {
            var plain = new List<byte>(Guid.NewGuid().ToByteArray().Take(4));
            plain.AddRange(Encoding.ASCII.GetBytes(Now().ToString(CultureInfo.InvariantCulture)));
            while (plain.Count % 8 != 0)
            {
                plain.Add(2);
            }

            var data = plain.ToArray();
            var engine = new BlowfishEngine();
            engine.Init(true, new KeyParameter(Encoding.UTF8.GetBytes(SyncTimeKey)));
            for (var i = 0; i < data.Length; i += 8)
            {
                engine.ProcessBlock(data, i, data, i);
            }

            return Convert.ToHexString(data).ToLowerInvariant();
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>The parts of one API call: query parameters, the decrypted body and the scheme.</summary>
        private sealed class Call
        {
            public Call(HttpRequest request, JObject body)
            {
                this.Request = request;
                this.Body = body;
            }

            public HttpRequest Request { get; }

            public JObject Body { get; }

            public string Query(string name)
            {
                string value = this.Request.Query[name];
                return value ?? string.Empty;
            }

            public string Text(string name)
            {
                var token = this.Body[name];
                return token == null || token.Type == JTokenType.Null ? null : (string)token;
            }

            public string Required(string name)
            {
                var value = this.Text(name);
                if (string.IsNullOrEmpty(value))
                {
                    throw new ApiException(ParameterMissing, "Missing parameter " + name);
                }

                return value;
            }

            public bool Flag(string name, bool fallback = false)
            {
                var token = this.Body[name];
                return token == null || token.Type == JTokenType.Null ? fallback : (bool)token;
            }

            public void RequireHttps()
            {
                if (!this.Request.IsHttps)
                {
                    throw new ApiException(SecureProtocolRequired, "This method must be called over https");
                }
            }

            public void CheckSyncTime()
            {
                var token = this.Body["syncTime"];
                if (token == null || token.Type != JTokenType.Integer)
                {
                    throw new ApiException(ParameterMissing, "Missing parameter syncTime");
                }

                if (Math.Abs((long)token - Now()) > SyncTimeTolerance)
                {
                    throw new ApiException(TimeOutOfSync, "The sync time is out of range");
                }
            }

            /// <summary>partner_id and auth_token of a partner session (the body may repeat the token).</summary>
            public PartnerSession Partner(string bodyTokenName, bool admin)
            {
                var token = this.Query("auth_token");
                if (token.Length == 0)
                {
                    throw new ApiException(UrlParamMissingAuthToken, "Missing auth_token");
                }

                if (this.Query("partner_id").Length == 0)
                {
                    throw new ApiException(UrlParamMissingPartnerId, "Missing partner_id");
                }

                var bodyToken = this.Text(bodyTokenName);
                if (!PartnerSessions.TryGetValue(token, out var session) || session.Admin != admin || (bodyToken != null && bodyToken != token))
                {
                    throw new ApiException(InvalidAuthToken, "Invalid auth token");
                }

                if (this.Query("partner_id") != PartnerId)
                {
                    throw new ApiException(PartnerNotAuthorized, "Partner not authorized");
                }

                this.CheckSyncTime();
                return session;
            }

            /// <summary>partner_id, user_id and auth_token of a signed-in user (the body repeats the token).</summary>
            public User User()
            {
                var token = this.Query("auth_token");
                if (token.Length == 0)
                {
                    throw new ApiException(UrlParamMissingAuthToken, "Missing auth_token");
                }

                if (this.Query("partner_id").Length == 0)
                {
                    throw new ApiException(UrlParamMissingPartnerId, "Missing partner_id");
                }

                if (this.Query("user_id").Length == 0)
                {
                    throw new ApiException(UrlParamMissingUserId, "Missing user_id");
                }

                var bodyToken = this.Text("userAuthToken");
                if (!UserTokens.TryGetValue(token, out var user) || (bodyToken != null && bodyToken != token) || user.UserId != this.Query("user_id"))
                {
                    throw new ApiException(InvalidAuthToken, "Invalid auth token");
                }

                if (this.Query("partner_id") != PartnerId)
                {
                    throw new ApiException(PartnerNotAuthorized, "Partner not authorized");
                }

                this.CheckSyncTime();
                return user;
            }
        }

        private sealed class ApiException : Exception
        {
            public ApiException(int code, string message) : base(message)
            {
                this.Code = code;
            }

            public int Code { get; }
        }

        private sealed record Reply(int Status, string ContentType, byte[] Body);
    }
}
