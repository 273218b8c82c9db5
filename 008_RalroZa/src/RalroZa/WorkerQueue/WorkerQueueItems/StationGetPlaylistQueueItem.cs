/*
 * Queue item that fetches the next set of tracks or ads for one station. The station token and an
 * optional explicit-filter override are captured at construction. Run combines them with the
 * session sync time and user auth token, sends station.getPlaylist through RequestHelper, and
 * hands the Tracks collection to the callback.
 */
using RalroZa.Helpers;
using RalroZa.Models;
using System;
using System.Collections.Generic;

namespace RalroZa.WorkerQueue.WorkerQueueItems
{
	public class StationGetPlaylistQueueItem : WorkerQueueItem
	{
		public StationGetPlaylistQueueItem(string stationToken, bool? forceExplicitSetting, Action<Exception, IEnumerable<BaseTrackOrAd>> callback)
		{
			this.stationToken = stationToken;
			this.forceExplicit = forceExplicitSetting;
			this.Callback = callback;
		}

		public Action<Exception, IEnumerable<BaseTrackOrAd>> Callback { get; set; }
		private readonly string stationToken;
		/// <summary>
		/// Null means no override, so the request's ForceExplicitContentFilterEnabled keeps its
		/// default.
		/// </summary>
		private readonly bool? forceExplicit;

		public override void Run()
		{
			StationGetPlaylistRequest request = new StationGetPlaylistRequest();
			SessionHelper.AddSyncTimeToRequest(request);
			request.UserAuthToken = SessionHelper.UserAuthToken;
			request.StationToken = this.stationToken;

			//Set up the the input Json so we can get the track
			if (this.forceExplicit != null)
			{
				// Copied only when set, so an explicit false is still sent while null leaves the
				// field untouched.
				request.ForceExplicitContentFilterEnabled = this.forceExplicit;
			}

			//Sets up the Actions to send to Execute Request
			Action<Exception, StationGetPlaylistResponse> sendStationGetPlaylistAction = (exception, response) =>
			{
				// If response, Result or Tracks is null, the callback gets null together with
				// whatever exception came back.
				if (response != null &&
					response.Result != null &&
					response.Result.Tracks != null)
				{
					this.Callback.Invoke(exception, response.Result.Tracks);
				}
				else
				{
					this.Callback.Invoke(exception, null);
				}
			};

			string methodName = string.Format("station.getPlaylist&partner_id={0}&auth_token={1}&user_id={2}", SessionHelper.PartnerId, HttpUtility.UrlEncode(SessionHelper.UserAuthToken), SessionHelper.UserId);

			RequestHelper.ExecuteRequest(request, methodName, sendStationGetPlaylistAction);
		}
	}
}
