/*
 * Work item that creates a station from one of three seeds: a music token, a track token with its
 * music type, or an existing station token. The parameterless constructor leaves every seed null,
 * and the three factory methods each set one seed plus the callback. Run copies all seeds onto the
 * request, converts a returned result to a Station, and hands the callback null otherwise.
 */
namespace RalroZa.WorkerQueue.WorkerQueueItems {
    using System;
    using Helpers;
    using Models;

    public class StationCreateStationQueueItem : WorkerQueueItem {
        private string musicToken;
        private string trackToken;
        private string musicType;
        private string stationToken;

        public StationCreateStationQueueItem() {
            
        }

        public Action<Exception, Station> Callback { get; set; }

        public static StationCreateStationQueueItem CreateUsingMusicToken(string musicToken, Action<Exception, Station> callback) {
          return 
            new StationCreateStationQueueItem() {
              musicToken = musicToken,
              Callback = callback
            };
        }

        public static StationCreateStationQueueItem CreateUsingTrackToken(string trackToken, string musicType, Action<Exception, Station> callback) {
          return 
            new StationCreateStationQueueItem() {
              trackToken = trackToken, 
              musicType = musicType,
              Callback = callback
            };
        }

        public static StationCreateStationQueueItem CreateUsingStationToken(string stationToken, Action<Exception, Station> callback) {
          return 
            new StationCreateStationQueueItem() {
              stationToken = stationToken,
              Callback = callback
            };
        }

        public override void Run() {
          var request = new StationCreateStationRequest();

          SessionHelper.AddSyncTimeToRequest(request);
          request.UserAuthToken = SessionHelper.UserAuthToken;

          // A missing track token is sent as an empty string, while the other seeds stay null when
          // unset. For example, CreateUsingMusicToken yields an empty TrackToken, MusicToken set,
          // and null MusicType and StationToken.
          request.TrackToken = this.trackToken == null ? String.Empty : this.trackToken;
          request.MusicToken = this.musicToken;
          request.MusicType = this.musicType;
          request.StationToken = this.stationToken;

          // A null response and a null Result both map to a null Station, and the exception is
          // passed through.
          Action<Exception, StationCreateStationResponse> requestCallback = (exception, response) => {
            if (response != null && response.Result != null) {
              this.Callback(exception, response.Result.AsStation());
            } else {
              this.Callback(exception, null);
            }
          };

          var uri = string.Format("station.createStation&partner_id={0}&auth_token={1}&user_id={2}",
            SessionHelper.PartnerId, System.Net.HttpUtility.UrlEncode(SessionHelper.UserAuthToken), SessionHelper.UserId);

          RequestHelper.ExecuteRequest(request, uri, requestCallback, false, true);
        }
    }
}
