namespace RalroZa.Models {
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// One item of a playlist: a track, or an ad that carries only its token.
    /// </summary>
    [JsonConverter(typeof(BaseTrackOrAd.ItemConverter))]
    public abstract class BaseTrackOrAd {
        public bool IsTrack() {
            return this is Track;
        }

        public Track AsTrack() {
            return this as Track;
        }

        public bool IsAd() {
            return this is Ad;
        }

        public Ad AsAd() {
            return this as Ad;
        }

        /// <summary>
        /// Reads an item with an ad token as an Ad and any other as a Track.
        /// </summary>
        internal class ItemConverter : JsonConverter {
            public override bool CanWrite {
                get { return false; }
            }

            public override bool CanConvert(Type objectType) {
                return objectType == typeof(BaseTrackOrAd);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
                JObject item = JObject.Load(reader);
                BaseTrackOrAd result = item["adToken"] != null ? (BaseTrackOrAd)new Ad() : new Track();
                serializer.Populate(item.CreateReader(), result);
                return result;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
                throw new NotSupportedException();
            }
        }
    }
}
