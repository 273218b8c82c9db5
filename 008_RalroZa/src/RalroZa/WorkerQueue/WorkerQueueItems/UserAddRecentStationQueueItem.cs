/*
 * Work item that moves a station to the front of a per-user recent-stations list kept in isolated
 * storage, with no network call. Run reads the list stored under the user id's file name, writes
 * back a new list with the station first and any earlier entry with the same token removed, then
 * reports success or the caught exception.
 */
namespace RalroZa.WorkerQueue.WorkerQueueItems {
    using System;
    using System.Collections.Generic;
    using Helpers;
    using Microsoft.AppStudio.Phone;
    using Models;

    public class UserAddRecentStationQueueItem : WorkerQueueItem 
    {
        public UserAddRecentStationQueueItem(string userId, Station station, Action<Exception> callback) {
            this.Callback = callback;
            Request = new UserAddRecentStationRequest(userId, station);
        }

        public Action<Exception> Callback { get; set; }

        public UserAddRecentStationRequest Request { get; private set; }

        public override void Run() {
            SessionHelper.AddSyncTimeToRequest(Request);

            Request.UserAuthToken = SessionHelper.UserAuthToken;

            try {
                var fileName = string.Format("{0}_RecentStations", Request.UserId);

                var recentStations = IsolatedStorageService.Instance.Read<List<Station>>(fileName);
                var updatedStations = new List<Station>();
                if (Request.Station != null) {
                    updatedStations.Add(Request.Station);
                }
                if (recentStations != null) {
                    foreach (var item in recentStations) {
                        // Example: stored tokens A, B, C with station B give B, A, C; a null
                        // station rewrites the list unchanged.
                        if (Request.Station == null || Request.Station.StationToken != item.StationToken) {
                            updatedStations.Add(item);
                        }
                    }
                }
                IsolatedStorageService.Instance.Write(updatedStations, fileName);
                Callback(null);
            } catch (Exception exception) {
                this.Callback(exception);
            }
        }
    }
}
