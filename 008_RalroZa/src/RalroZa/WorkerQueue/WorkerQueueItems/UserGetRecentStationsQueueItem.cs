/*
 * Reads the per-user recent stations list from isolated storage, with no network call even though
 * the request is stamped with the sync time and user auth token. The callback gets the list on
 * success. It gets null with no exception when the file is missing or reads as null. It gets null
 * with the exception when reading throws.
 */
using Microsoft.AppStudio.Phone;
using RalroZa.Helpers;
using RalroZa.Models;
using System;
using System.Collections.Generic;

namespace RalroZa.WorkerQueue.WorkerQueueItems
{
	public class UserGetRecentStationsQueueItem : WorkerQueueItem
	{
		public UserGetRecentStationsQueueItem(string userId, Action<Exception, IEnumerable<Station>> callback)
		{
			this.Callback = callback;
			this.Request = new UserGetRecentStationsRequest(userId);
		}
		public Action<Exception, IEnumerable<Station>> Callback { get; set; }
		public UserGetRecentStationsRequest Request { get; private set; }

		public override void Run()
		{
			SessionHelper.AddSyncTimeToRequest(Request);
			Request.UserAuthToken = SessionHelper.UserAuthToken;

			try
			{
				string fileName = string.Format("{0}_RecentStations", this.Request.UserId);
				// A missing file is not treated as an error; the caller simply receives a null
				// list.
				if (IsolatedStorageService.Instance.FileExists(fileName))
				{
					List<Station> recentStations = IsolatedStorageService.Instance.Read<List<Station>>(fileName);
					if (recentStations != null)
					{
						this.Callback(null, recentStations);
					}
					else
					{
						this.Callback(null, null);  // serialization failed or something unexpected
					}
				}
				else
				{
					this.Callback(null, null);
				}
			}
			catch (Exception exception)
			{
				// Any failure while reading storage is reported with a null list rather than
				// thrown from Run.
				this.Callback(exception, null);
			}
		}
	}
}
