/*
 * Queue item that reads the user's explicit content filter setting. Run stamps a fresh request
 * with the session sync time and user auth token. It then sends user.getExplicitContentFilter and
 * passes the whole response object to the callback.
 */
using RalroZa.Helpers;
using RalroZa.Models;
using System;

namespace RalroZa.WorkerQueue.WorkerQueueItems
{
	public class UserGetExplicitContentFilterQueueItem : WorkerQueueItem
	{
		public UserGetExplicitContentFilterQueueItem(Action<Exception, UserGetExplicitContentFilterResponse> callback)
		{
			this.Callback = callback;
		}

		public Action<Exception, UserGetExplicitContentFilterResponse> Callback { get; set; }

		public override void Run()
		{
			UserGetExplicitContentFilterRequest request = new UserGetExplicitContentFilterRequest();
			SessionHelper.AddSyncTimeToRequest(request);
			request.UserAuthToken = SessionHelper.UserAuthToken;

			//Sets up the parameter Actions to send to Execute Request
			Action<Exception, UserGetExplicitContentFilterResponse> sendUserGetExplicitContentFilterAction = (exception, response) =>
			{
				// Both branches pass the response exactly as RequestHelper delivered it, null
				// included, together with the exception.
				if (response != null)
				{
					this.Callback(exception, response);
				}
				else
				{
					this.Callback(exception, null);
				}
			};

			string methodName = string.Format("user.getExplicitContentFilter&partner_id={0}&auth_token={1}&user_id={2}", SessionHelper.PartnerId, HttpUtility.UrlEncode(SessionHelper.UserAuthToken), SessionHelper.UserId);

			RequestHelper.ExecuteRequest(request, methodName, sendUserGetExplicitContentFilterAction);
		}
	}
}
