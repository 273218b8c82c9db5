/*
 * Queue item that sends a caller-built request to change the explicit content filter setting. Run
 * adds the session sync time and user auth token to that request. It then sends
 * user.setExplicitContentFilter and passes the response, or null, to the callback.
 */
using RalroZa.Helpers;
using RalroZa.Models;
using System;

namespace RalroZa.WorkerQueue.WorkerQueueItems
{
	public class UserSetExplicitContentFilterQueueItem : WorkerQueueItem
	{
		/// <summary>
		/// Held from construction but filled with session values only when Run executes, so it
		/// carries the token current at run time.
		/// </summary>
		private UserSetExplicitContentFilterRequest request;

		public UserSetExplicitContentFilterQueueItem(Action<Exception, UserSetExplicitContentFilterResponse> callback, UserSetExplicitContentFilterRequest request)
		{
			this.Callback = callback;
			this.request = request;
		}

		public Action<Exception, UserSetExplicitContentFilterResponse> Callback { get; set; }

		public override void Run()
		{
			SessionHelper.AddSyncTimeToRequest(request);
			request.UserAuthToken = SessionHelper.UserAuthToken;

			//Sets up the parameter Actions to send to Execute Request
			Action<Exception, UserSetExplicitContentFilterResponse> sendUserSetExplicitContentFilterAction = (exception, response) =>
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

			string methodName = string.Format("user.setExplicitContentFilter&partner_id={0}&auth_token={1}&user_id={2}", SessionHelper.PartnerId, HttpUtility.UrlEncode(SessionHelper.UserAuthToken), SessionHelper.UserId);

			RequestHelper.ExecuteRequest(request, methodName, sendUserSetExplicitContentFilterAction);
		}
	}
}
