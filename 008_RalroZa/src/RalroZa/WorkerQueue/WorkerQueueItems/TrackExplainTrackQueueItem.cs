/*
 * Queue item that fetches the FocusTrait explanations for one track. The track token is fixed at
 * construction. Run adds the session sync time and user auth token, sends track.explainTrack
 * through RequestHelper, and unwraps Result.Explanations for the callback.
 */
using RalroZa.Helpers;
using RalroZa.Models;
using System;
using System.Collections.Generic;

namespace RalroZa.WorkerQueue.WorkerQueueItems
{
	public class TrackExplainTrackQueueItem : WorkerQueueItem
	{
		public TrackExplainTrackQueueItem(string trackToken, Action<Exception, IEnumerable<FocusTrait>> callback)
		{
			this.trackToken = trackToken;
			this.Callback = callback;
		}

		public Action<Exception, IEnumerable<FocusTrait>> Callback { get; set; }
		private readonly string trackToken;

		public override void Run()
		{
			TrackExplainTrackRequest request = new TrackExplainTrackRequest();
			SessionHelper.AddSyncTimeToRequest(request);
			request.UserAuthToken = SessionHelper.UserAuthToken;
			request.TrackToken = this.trackToken;

			//Sets up the Actions to send to Execute Request
			Action<Exception, TrackExplainTrackResponse> sendTrackExplainTrackAction = (exception, response) =>
			{
				// A missing response, Result or Explanations yields null rather than an empty
				// list, so callers need a null check as well as an exception check.
				if (response != null &&
					response.Result != null &&
					response.Result.Explanations != null)
				{
					this.Callback.Invoke(exception, response.Result.Explanations);
				}
				else
				{
					this.Callback.Invoke(exception, null);
				}
			};

			string methodName = string.Format("track.explainTrack&partner_id={0}&auth_token={1}&user_id={2}", SessionHelper.PartnerId, HttpUtility.UrlEncode(SessionHelper.UserAuthToken), SessionHelper.UserId);


			RequestHelper.ExecuteRequest(request, methodName, sendTrackExplainTrackAction);
		}
	}
}
