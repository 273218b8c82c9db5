/*
 * Queue item that fetches genre station categories for the logged-in user. Run builds a fresh
 * request from session state, adding the sync time and the user auth token. It sends the request
 * through RequestHelper and forwards only the Categories collection to the caller's callback.
 */
using RalroZa.Helpers;
using RalroZa.Models;
using System;
using System.Collections.Generic;

namespace RalroZa.WorkerQueue.WorkerQueueItems
{
	public class StationGetGenreStationsQueueItem : WorkerQueueItem
	{
		public StationGetGenreStationsQueueItem(Action<Exception, IEnumerable<Category>> callback)
		{
			this.Callback = callback;
		}

		public Action<Exception, IEnumerable<Category>> Callback { get; set; }

		public override void Run()
		{
			StationGetGenreStationsRequest request = new StationGetGenreStationsRequest();
			SessionHelper.AddSyncTimeToRequest(request);
			request.UserAuthToken = SessionHelper.UserAuthToken;

			//Sets up the parameter Actions to send to Execute Request
			Action<Exception, StationGetGenreStationsResponse> sendStationGetGenreStationsAction = (exception, response) =>
			{
				// A missing response, Result or Categories gives null rather than throwing. The
				// exception is passed on in both branches, so callers must check both arguments.
				if (response != null &&
					response.Result != null &&
					response.Result.Categories != null)
				{
					this.Callback(exception, response.Result.Categories);
				}
				else
				{
					this.Callback(exception, null);
				}
			};

			// The auth token is URL-encoded because it goes into the query string; partner id and
			// user id are inserted as they are.
			string methodName = string.Format("station.getGenreStations&partner_id={0}&auth_token={1}&user_id={2}", SessionHelper.PartnerId, HttpUtility.UrlEncode(SessionHelper.UserAuthToken), SessionHelper.UserId);

			RequestHelper.ExecuteRequest(request, methodName, sendStationGetGenreStationsAction);
		}
	}
}
