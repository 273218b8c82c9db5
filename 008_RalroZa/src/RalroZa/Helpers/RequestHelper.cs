#region

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.IO;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using RalroZa.Exceptions;
using RalroZa.Models;
#endregion

namespace RalroZa.Helpers
{
  /// <summary>
  /// Static helper that posts JSON requests to the server and turns the reply into a typed response
  /// or an exception for the callback.
  /// </summary>
  internal class RequestHelper
  {
    /// <summary>
    /// The callback gets either an exception with a null response, or a null exception with a
    /// response that passed the success checks in MakeRequest.
    /// </summary>
    public static void ExecuteRequest<T1, T2>(T1 request, string method, Action<Exception, T2> callback, 
      bool useSsl = false, bool encryptRequest = true) where T1 : class where T2 : class, INullEquivalentAware
    {
      if (request == null)
      {
        // Thrown synchronously on the calling thread, before any request starts or the callback
        // runs.
        throw new Exception("Invalid request");
      }

      // create JSON request
      var serializerSettings = new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore};
      // Null properties are left out of the JSON instead of being sent as null.
      var jsonRequest = JsonConvert.SerializeObject(request, serializerSettings);
      var requestBody = Encoding.UTF8.GetBytes(jsonRequest);

      if (encryptRequest)
      {
        requestBody = EncryptRequestBody(requestBody);
      }
      
      // ServerBaseUrl is expected without a scheme; the scheme comes only from useSsl.
      var url = string.Format("http{0}://", useSsl ? "s" : string.Empty) + SwitchingConfig.ServerBaseUrl;
      MakeRequest<T2>(method, callback, url, requestBody);
    }

    public static T DeserializeJsonTo<T>(string source) where T : class
    {
      var serializerSettings = new JsonSerializerSettings
      {
        Error = (sender, args) =>
        {
          // can turn this off in production
          if (Debugger.IsAttached)
          {
            Debugger.Break();
          }
        }
      };

      // The Error handler does not mark errors as handled, so a malformed body still throws to the
      // caller after the debugger break.
      return JsonConvert.DeserializeObject<T>(source, serializerSettings);
    }

    #region Private methods

    private static byte[] EncryptRequestBody(byte[] requestBody)
    {
      // encrypt the JSON string using blowfish
      var key = SwitchingConfig.BlowFishRequestKey;
      var keyBytes = Encoding.UTF8.GetBytes(key);
      var keyParameter = ParameterUtilities.CreateKeyParameter("blowfish", keyBytes);
      var cipher = CipherUtilities.GetCipher("blowfish/ECB/NoPadding");
      cipher.Init(true, keyParameter);

      // Create a new MemoryStream object to contain the encrypted bytes
      var memoryStream = new MemoryStream();

      // Create a new CipherStream object to process the data and write it to
      // memoryStream
      var stream = new CipherStream(memoryStream, null, cipher);

      // Make sure the length of what's being encrypted is evenly divisible
      // by 16. The data is padded to make it so.
      var paddingLength = requestBody.Length%16;
      if (paddingLength != 0)
      {
        // NoPadding needs whole cipher blocks. A 37-byte body leaves 37 % 16 = 5, so 11 bytes of
        // 0x02 are appended to reach 48.
        var paddedPostData = new byte[requestBody.Length + (16 - paddingLength)];
        requestBody.CopyTo(paddedPostData, 0);
        // Use 0x02 for padding the data
        for (var i = requestBody.Length; i < paddedPostData.Length; i++)
        {
          paddedPostData[i] = 2;
        }

        requestBody = paddedPostData;
      }

      try
      {
        // Due to a bug in the BouncyCastle CipherStream implementation,
        // each segment passed to the stream needs to be less than 4k.
        int offset;
        // Lengths here are always multiples of 16, so both halves are equal. For example, 48 bytes
        // are sent as 24 single-byte writes, then one 24-byte write.
        for (offset = 0; offset != requestBody.Length/2; offset++)
        {
          stream.WriteByte(requestBody[offset]);
        }

        stream.Write(requestBody, requestBody.Length/2, requestBody.Length - requestBody.Length/2);
        stream.Close();
      }
      catch (Exception)
      {
      }

      // Put the encrypted bytes from memoryStream into a byte[] array
      var body = memoryStream.ToArray();
      // The ciphertext is sent as hex text, so the body is twice its length: 48 encrypted bytes
      // become 96.
      return Hex.Encode(body);
    }

    private static void MakeRequest<T2>(string method, Action<Exception, T2> callback, string url, 
        byte[] requestBody, bool canRetry = true) where T2 : class, INullEquivalentAware
    {
      // create http request
      var webRequest = WebRequest.Create(url + "?method=" + method);
      webRequest.Method = "POST";
      // This must match the bytes written to the request stream below, which is the hex length
      // when the body is encrypted.
      webRequest.ContentLength = requestBody.Length;

      webRequest.BeginGetRequestStream(requestResult =>
      {
        try
        {
          using (var requestStream = webRequest.EndGetRequestStream(requestResult))
          {
            requestStream.Write(requestBody, 0, requestBody.Length);
            requestStream.Close();
          }
        }
        catch (Exception e)
        {
          // respond with error
          callback(e, null);
          // The failure has already gone to the callback, so no response is requested.
          return;
        }

        webRequest.BeginGetResponse(responseResult =>
        {
          try
          {
            // receive response; it stays open until the read below has taken the body
            var response = webRequest.EndGetResponse(responseResult);
            {
              var webStream = response.GetResponseStream();
              // a body of unknown length (ContentLength -1, as when chunked) is read to its end below
              var buffer = new byte[Math.Max(response.ContentLength, 0)];
              webStream.BeginRead(buffer, 0, buffer.Length, readResult =>
              {
                try
                {
                  var read = webStream.EndRead(readResult);
                  // one read may give only the first part of the body
                  webStream.ReadExactly(buffer, read, buffer.Length - read);

                  // parse JSON
                  var memoryStream = new MemoryStream();
                  memoryStream.Write(buffer, 0, buffer.Length);
                  // Picks up any bytes past the declared length, or the whole body when the length
                  // was unknown and the buffer is empty.
                  webStream.CopyTo(memoryStream);
                  memoryStream.Position = 0;
                  webStream.Dispose();
                  TextReader reader = new StreamReader(memoryStream);
                  var responseBody = reader.ReadToEnd();
                  var jsonResponse = DeserializeJsonTo<T2>(responseBody);

                  // A success needs a non-null object that is not null-equivalent. BaseResponse
                  // types must also report IsSuccess(). Anything else is parsed again from the
                  // same text as an error response.
                  if ((jsonResponse != null)
                      && !jsonResponse.IsNullEquivalent()
                      // responses that implement base response are success/fail
                      && (!(jsonResponse is BaseResponse) || ((jsonResponse as BaseResponse).IsSuccess())))
                  {
                    callback(null, jsonResponse);
                    return;
                  }

                  // couldn't parse a success response, so parse error response
                  var errorResponse = DeserializeJsonTo<ServerErrorResponse>(responseBody);
                  if (errorResponse != null)
                  {
                    // server returned an error that we know about
                    callback(new ServerResponseException(errorResponse), null);
                  }
                  else
                  {
                    // server returned an error that we don't know about
                    callback(new UnknownServerResponseException(responseBody), null);
                  }
                }
                catch (Exception e)
                {
                  callback(e, null);
                }
              }, null);
            }
          }
          catch (WebException e)
          {
            if (e.Status == WebExceptionStatus.RequestCanceled)
            {
              // A cancelled request is retried once with canRetry false, so a second cancellation
              // goes to the callback.
              if (canRetry)
              {
                // try again
                MakeRequest(method, callback, url, requestBody, false);
              }
              else
              {
                // respond with error
                callback(e, null);
              }
            }
            else
            {
              // respond with error
              callback(e, null);
            }
          }
          catch (Exception e)
          {
            // respond with error
            callback(e, null);
          }
        }, null);
      }, null);
    }

    #endregion
  }
}
