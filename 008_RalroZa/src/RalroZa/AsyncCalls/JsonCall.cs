using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto.IO;
using Org.BouncyCastle.Security;
using RalroZa.Exceptions;
using RalroZa.Helpers;
using RalroZa.Models;

namespace RalroZa.AsyncCalls
{
    /// <summary>
    /// Base for one request/response round trip: subclasses supply URI, headers and body. Results
    /// must be reference types that can report being null-equivalent.
    /// </summary>
    public abstract class JsonCall<TResult> where TResult : class, INullEquivalentAware
    {
        private readonly string method;
        private readonly bool https;

        protected JsonCall(bool https, string method)
        {
            this.method = method;
            this.https = https;
        }

        /// <summary>
        /// Each run uses and disposes its own HttpClient. Headers are set before the request is
        /// sent, and the response is disposed only after processing has read its body.
        /// </summary>
        public async Task<TResult> Run()
        {
            using HttpClient client = new HttpClient();
            this.SetRequestHeaders(client.DefaultRequestHeaders);
            using var responseMessage = await this.RunCall(client);
            return await this.ProcessResponse(responseMessage);
        }

        /// <summary>
        /// Pads, encrypts with Blowfish in ECB mode and returns the ciphertext as ASCII hex, so the
        /// output is twice the padded length.
        /// </summary>
        protected static byte[] EncryptContent(byte[] requestBody)
        {
            //Set the encryption key
            string encryptionKey = SwitchingConfig.BlowFishRequestKey;
            var encryptionKeyBytes = Encoding.UTF8.GetBytes(encryptionKey);

            //Setup the encrypter with the key and set it to encrypt mode
            var keyParameter = ParameterUtilities.CreateKeyParameter("blowfish", encryptionKeyBytes);
            // NoPadding needs input in whole 8-byte Blowfish blocks; the 16-byte padding below
            // guarantees that.
            var blowfishCipher = CipherUtilities.GetCipher("blowfish/ECB/NoPadding");
            blowfishCipher.Init(true, keyParameter);

            //Setup a destination stream and a crypto stream to write into it, and rock'n'roll
            var secretStream = new MemoryStream();
            var cipherStream = new CipherStream(secretStream, null, blowfishCipher);
            
            //To get the encryption to work (borrowed from android code), we need the "request body" to have a length that is
            //a multiple of 16, filled up with 2s.
            int remainder = requestBody.Length % 16;
            // Example: a 37-byte body has remainder 5, so 11 bytes of value 2 are appended to make
            // 48 bytes. These encrypt to 48 bytes and encode to 96 hex characters. A body already
            // a multiple of 16, including an empty one, is left as is.
            if (remainder != 0)
            {
                byte[] newBody = new byte[requestBody.Length + (16 - remainder)];
                requestBody.CopyTo(newBody, 0);
                for (int i = requestBody.Length; i < newBody.Length; i++)
                {
                    newBody[i] = 2;
                }
                requestBody = newBody;
            }
            
            
            //First half of the bytes we write one at a time, making sure the encryption doesn't lock up!  Don't know why it does this, 
            //but this is what the java code does to get it to work.
            try
            {
                // After padding the length is even, so the two writes together cover every byte
                // exactly once.
                for (int i = 0; i != requestBody.Length/2; i++)
                {
                    cipherStream.WriteByte(requestBody[i]);
                }
                cipherStream.Write(requestBody, requestBody.Length / 2, requestBody.Length - (requestBody.Length / 2));
                cipherStream.Close();
            }
            catch (Exception)
            { } //For some reason,  the encryption stream throws an exception internally.  We catch it, since it seems to work, 
                //and the output result is identical to what Java produces.

            //Collect the stream and hexify the output
            var result = secretStream.ToArray();
            return Org.BouncyCastle.Utilities.Encoders.Hex.Encode(result);
        }

        protected virtual void SetRequestHeaders(HttpRequestHeaders headers)
        {
            //By default, we assume a standard "Internet call", and thus set no headers.
            return;
        }

        protected virtual Uri GetUri()
        {
            string scheme = this.https ? "https" : "http";
            // ServerBaseUrl is expected without a scheme. The invariant culture keeps the format
            // independent of the current locale.
            return new Uri(string.Format(CultureInfo.InvariantCulture, "{0}://{1}", scheme, SwitchingConfig.ServerBaseUrl));
        }

        /// <summary>
        /// Only POST and PUT reach this, so GET-only subclasses need not override it.
        /// </summary>
        protected virtual HttpContent GetRequestContent(HttpClient client)
        {
            throw new NotImplementedException("No logic has been implemented to get the request content");
        }

        protected virtual async Task<TResult> ProcessResponse(HttpResponseMessage responseMessage)
        {
            // A non-success status always ends in the exception from EnsureSuccessStatusCode; the
            // body is not parsed for a server error.
            if (!responseMessage.IsSuccessStatusCode)
            {
                try
                {
                    responseMessage.EnsureSuccessStatusCode(); //This will throw an exception
                }
                catch (Exception)
                {
                    throw;
                }

                return null; //We'll never get here.
            }

            Func<TResult> convertJsonToResult;
            Func<ServerErrorResponse> convertJsonToServerError;
            string json = await responseMessage.Content.ReadAsStringAsync();
            if (Debugger.IsAttached) { } //A spot to hook for debugging
            convertJsonToResult = () => JsonConvert.DeserializeObject<TResult>(json);
            var content = await Task.Run(convertJsonToResult); //Make sure this happens off the main thread, since it can be slow
            // A parsed body counts as a result only when it is non-null, not null-equivalent, and,
            // for a BaseResponse, reports success. Anything else is reread as a server error.
            if (content != null && !content.IsNullEquivalent() &&
                (!(content is BaseResponse) || (content as BaseResponse).IsSuccess()))
            {
                return content;
            }
            convertJsonToServerError = () => JsonConvert.DeserializeObject<ServerErrorResponse>(json);
            var errorResponse = await Task.Run(convertJsonToServerError); //Same thing, make sure this happens off the main thread, since it can be slow
            // If the error parse also yields null, the raw JSON is carried in an
            // UnknownServerResponseException.
            if (errorResponse != null)
            {
                throw new ServerResponseException(errorResponse);
            }

            throw new UnknownServerResponseException(json);
        }

        private async Task<HttpResponseMessage> RunCall(HttpClient client)
        {
            Uri requestUri = this.GetUri();

            if (Debugger.IsAttached) { }  //Good hook-in for debugging

            // The verb is matched case-insensitively; any verb other than POST, GET or PUT throws
            // before a request is made.
            switch (this.method.ToUpperInvariant())
            {
                case "POST":
                    var postContent = this.GetRequestContent(client);
                    return await client.PostAsync(requestUri, postContent);
                case "GET":
                    return await client.GetAsync(requestUri);
                case "PUT":
                    var putContent = this.GetRequestContent(client);
                    return await client.PutAsync(requestUri, putContent);
                default:
                    throw new InvalidOperationException("Call does not support HTTP verb " + this.method);
            }
        }
    }
}
