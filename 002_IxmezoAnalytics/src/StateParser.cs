/*
 * Converts StateData to and from UTF-8 JSON using DataContractJsonSerializer, keyed by StateData's
 * data-member names.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.IO;

namespace Ixmezo.Analytics
{
    static class StateParser
    {
        public static StateData ParseStateString(string state)
        {
            // Null or empty input gives an empty StateData with no session or id, which still
            // reaches the listener-id file lookup.
            if(String.IsNullOrEmpty(state))
            {
                return new StateData();
            }
            var serializer = new DataContractJsonSerializer(typeof(StateData));

            try
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(state)))
                {
                    return serializer.ReadObject(stream) as StateData;
                }
            }
            catch (SerializationException ex)
            {
                // Only SerializationException is wrapped; other exceptions from decoding propagate
                // unchanged.
                throw new MalformedStateException("State was malformed.  Expecting UTF-8 JSON String", ex);
            }
        }

        public static string SerializeState(StateData state)
        {
            var serializer = new DataContractJsonSerializer(typeof(StateData));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, state);
                // ToArray copies just the written bytes, so the decoded string has no trailing
                // buffer padding.
                byte[] bytes = stream.ToArray();
                return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            }
        }
    }
}
