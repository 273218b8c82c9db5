/*
 * Queue item that sends a caller-built quick mix request. Run stamps it with the session sync time
 * and user auth token, then sends user.setQuickMix with partner id, URL-encoded user token and
 * user id in the query. The response, possibly null, is forwarded to the callback.
 */
using RalroZa.Helpers;
using RalroZa.Models;
using System;

namespace RalroZa.WorkerQueue.WorkerQueueItems
{
	public class UserSetQuickMixQueueItem : WorkerQueueItem
	{
		private UserSetQuickMixRequest request;

		public UserSetQuickMixQueueItem(Action<Exception, UserSetQuickMixResponse> callback, UserSetQuickMixRequest request)
		{
			this.Callback = callback;
			this.request = request;
		}

		public Action<Exception, UserSetQuickMixResponse> Callback { get; set; }

		public override void Run()
		{
			// Session values are read when Run executes, not at construction, so the latest stored
			// sync time and token are used.
			SessionHelper.AddSyncTimeToRequest(request);
			request.UserAuthToken = SessionHelper.UserAuthToken;

			//Sets up the parameter Actions to send to Execute Request
			Action<Exception, UserSetQuickMixResponse> sendUserSetQuickMixAction = (exception, response) =>
			{
				if (response != null)
				{
					this.Callback(exception, response);
				}
				else
				{
					this.Callback(exception, null);
				}
			};

			string methodName = string.Format("user.setQuickMix&partner_id={0}&auth_token={1}&user_id={2}", SessionHelper.PartnerId, HttpUtility.UrlEncode(SessionHelper.UserAuthToken), SessionHelper.UserId);

			RequestHelper.ExecuteRequest(request, methodName, sendUserSetQuickMixAction);
		}
	}
}
