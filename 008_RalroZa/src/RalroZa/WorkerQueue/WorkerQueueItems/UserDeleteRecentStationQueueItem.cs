/*
 * Removes one station from the per-user recent stations list kept in isolated storage. No network
 * call is made, although the request object still gets the sync time and user auth token. The list
 * is read, filtered by station token and written back. The callback then receives null on success
 * or the caught exception.
 */
using Microsoft.AppStudio.Phone;
using RalroZa.Helpers;
using RalroZa.Models;
using System;
using System.Collections.Generic;

namespace RalroZa.WorkerQueue.WorkerQueueItems
{
	public class UserDeleteRecentStationQueueItem : WorkerQueueItem
	{
		public UserDeleteRecentStationQueueItem(string userId, string stationToken, Action<Exception> callback)
		{
			this.Callback = callback;
			this.Request = new UserDeleteRecentStationRequest(userId, stationToken);
		}
		public Action<Exception> Callback { get; set; }
		public UserDeleteRecentStationRequest Request { get; private set; }

		public override void Run()
		{
			SessionHelper.AddSyncTimeToRequest(Request);
			Request.UserAuthToken = SessionHelper.UserAuthToken;

			try
			{
				// The storage file is named per user; for example, user id 42 gives
				// 42_RecentStations.
				string fileName = string.Format("{0}_RecentStations", this.Request.UserId);
				List<Station> oldRecentStations = IsolatedStorageService.Instance.Read<List<Station>>(fileName);
				List<Station> newRecentStations = new List<Station>();
				//Every station except the one being deleted is kept in the new list.
				if (!string.IsNullOrEmpty(this.Request.StationToken) && oldRecentStations != null)
				{
					foreach (Station station in oldRecentStations)
					{
						// Every station whose token matches is dropped, duplicates included.
						if (this.Request.StationToken != station.StationToken)
						{
							newRecentStations.Add(station);
						}
					}
				}
				// Written even when nothing matched: with an empty station token or no stored
				// list, an empty list replaces the file.
				IsolatedStorageService.Instance.Write<List<Station>>(newRecentStations, fileName);

				this.Callback(null);
			}
			catch (Exception exception)
			{
				// Storage read or write failures go to the callback instead of propagating out of
				// Run.
				this.Callback(exception);
			}
		}
	}
}
