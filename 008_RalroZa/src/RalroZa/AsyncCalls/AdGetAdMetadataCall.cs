/*
 * Fetches metadata for one ad through a plain-HTTP POST to ad.getAdMetadata. The base Run calls
 * GetUri for the session query string, then GetRequestContent for the encrypted JSON body, then
 * ProcessResponse, which parses the reply and stamps the requested ad token onto its Result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RalroZa.Helpers;
using RalroZa.Models;

namespace RalroZa.AsyncCalls
{
    public class AdGetAdMetadataCall : JsonCall<AdGetAdMetadataResponse>
    {
        private readonly string advertToken;

        public AdGetAdMetadataCall(string advertToken)
            : base(false, "POST")
        {
            this.advertToken = advertToken;
        }

        protected override HttpContent GetRequestContent(HttpClient client)
        {
            JsonSerializerSettings jsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            AdGetAdMetadataRequest requestObject = new AdGetAdMetadataRequest();
            SessionHelper.AddSyncTimeToRequest(requestObject);
            requestObject.UserAuthToken = SessionHelper.UserAuthToken;
            requestObject.AdToken = this.advertToken;

            string json = JsonConvert.SerializeObject(requestObject, jsonSettings);
            if (Debugger.IsAttached) { }
            var jsonBytes = Encoding.UTF8.GetBytes(json);

            var encryptedBytes = EncryptContent(jsonBytes);


            return new StreamContent(new MemoryStream(encryptedBytes));
        }

        protected override async Task<AdGetAdMetadataResponse> ProcessResponse(HttpResponseMessage responseMessage)
        {
            AdGetAdMetadataResponse response = await base.ProcessResponse(responseMessage);
            // The base processing has already thrown on an HTTP or server error, and the token
            // this call was built with overwrites whatever the JSON held.
            response.Result.AdToken = this.advertToken;
            return response;
        }


        protected override Uri GetUri()
        {
            var baseUri = base.GetUri();
            // The leading '?' makes this a relative reference, so only the query is added to the
            // base scheme and host; only the auth token is URL-encoded.
            string newUri = string.Format("?method=ad.getAdMetadata&partner_id={0}&auth_token={1}&user_id={2}",
                SessionHelper.PartnerId, HttpUtility.UrlEncode(SessionHelper.UserAuthToken), SessionHelper.UserId);
            return new Uri(baseUri, newUri);
        }
    }
}
