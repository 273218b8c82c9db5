/*
 * Queue item that loads a single station by its token. Run stamps the request with the session
 * sync time and user auth token, then sends station.getStation. The result is converted with
 * AsStation before the callback; a null response or Result gives a null station alongside the
 * exception.
 */
using RalroZa.Helpers;
using RalroZa.Models;
using System;

namespace RalroZa.WorkerQueue.WorkerQueueItems
{
	public class StationGetStationQueueItem : WorkerQueueItem
	{
		public StationGetStationQueueItem(string stationToken, Action<Exception, Station> callback)
		{
			this.stationToken = stationToken;
			this.Callback = callback;
		}

		private string stationToken;
		public Action<Exception, Station> Callback { get; set; }

		public override void Run()
		{
			StationGetStationRequest request = new StationGetStationRequest();
			SessionHelper.AddSyncTimeToRequest(request);
			request.UserAuthToken = SessionHelper.UserAuthToken;

			request.StationToken = this.stationToken;

			//Sets up the Actions to send to Execute Request
			Action<Exception, StationGetStationResponse> sendStationGetStationAction = (exception, response) =>
			{
				if (response != null &&
					response.Result != null)
				{
					// Result is converted rather than passed through, so callers receive a Station
					// model instead of the raw response result.
					this.Callback.Invoke(exception, response.Result.AsStation());
				}
				else
				{
					this.Callback.Invoke(exception, null);
				}
			};

			string methodName = string.Format("station.getStation&partner_id={0}&auth_token={1}&user_id={2}", SessionHelper.PartnerId, HttpUtility.UrlEncode(SessionHelper.UserAuthToken), SessionHelper.UserId);

			RequestHelper.ExecuteRequest(request, methodName, sendStationGetStationAction);
		}
	}
}
