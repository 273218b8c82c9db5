/*
 * Requests a station's playlist through a plain-HTTP POST to station.getPlaylist, along the same
 * path as other JsonCall subclasses: GetUri adds the session query string, GetRequestContent
 * builds the encrypted JSON body, and the base ProcessResponse returns the parsed reply or throws
 * a server error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using RalroZa.Helpers;
using RalroZa.Models;

namespace RalroZa.AsyncCalls
{
    public class GetStationPlaylistCall : JsonCall<StationGetPlaylistResponse>
    {
        private readonly string stationToken;
        /// <summary>
        /// Null leaves the request's filter field untouched.
        /// </summary>
        private readonly bool? forceExplicit;

        public GetStationPlaylistCall(string stationToken, bool? forceExplicitSetting)
            : base(false, "POST")
        {
            this.stationToken = stationToken;
            this.forceExplicit = forceExplicitSetting;
        }

        protected override HttpContent GetRequestContent(HttpClient client)
        {
            JsonSerializerSettings jsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            StationGetPlaylistRequest requestObject = new StationGetPlaylistRequest();
            SessionHelper.AddSyncTimeToRequest(requestObject);
            requestObject.UserAuthToken = SessionHelper.UserAuthToken;
            requestObject.StationToken = this.stationToken;

            // The flag is set only when given; with NullValueHandling.Ignore, a null flag is
            // dropped from the JSON instead of being sent as null.
            if (this.forceExplicit.HasValue)
            {
                requestObject.ForceExplicitContentFilterEnabled = this.forceExplicit;
            }

            string json = JsonConvert.SerializeObject(requestObject, jsonSettings);
            if (Debugger.IsAttached) { }
            var jsonBytes = Encoding.UTF8.GetBytes(json);

            // The bytes are padded with 2s to a multiple of 16, Blowfish-encrypted in ECB mode,
            // and returned as hex text bytes that form the raw POST body.
            var encryptedBytes = EncryptContent(jsonBytes);
            
            return new StreamContent(new MemoryStream(encryptedBytes));
        }


        protected override Uri GetUri()
        {
            var baseUri = base.GetUri();
            string newUri = string.Format("?method=station.getPlaylist&partner_id={0}&auth_token={1}&user_id={2}",
                SessionHelper.PartnerId, HttpUtility.UrlEncode(SessionHelper.UserAuthToken), SessionHelper.UserId);
            return new Uri(baseUri, newUri);
        }
    }
}
