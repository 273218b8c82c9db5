/*
 * Queue item that creates a user account once partner login has finished. The base class runs
 * partner login and then calls RunAfterPartnerLogin. On success, the caller-built request receives
 * the sync time and partner auth token and is sent as user.createUser, with the response going
 * straight to the callback.
 */
using RalroZa.Helpers;
using RalroZa.Models;
using System;

namespace RalroZa.WorkerQueue.WorkerQueueItems
{
	public class UserCreateUserQueueItem : WorkerQueueItemAfterPartnerLogin
	{
		public UserCreateUserQueueItem(UserCreateUserRequest request, Action<Exception, UserCreateUserResponse> callback)
		{
			this.Request = request;
			this.Callback = callback;
		}

		public UserCreateUserRequest Request { get; private set; }
		public Action<Exception, UserCreateUserResponse> Callback { get; private set; }

		//The partner login actions differ from here.
		public override void RunAfterPartnerLogin(Exception possibleException)
		{
			// Null means partner login succeeded and the session partner values are already set;
			// anything else means it failed.
			if (possibleException == null)
			{
				//Finish filling out request
				SessionHelper.AddSyncTimeToRequest(Request);
				Request.PartnerAuthToken = SessionHelper.PartnerAuthToken;

				string encodedPartnerAuthToken = HttpUtility.UrlEncode(Request.PartnerAuthToken);

				string methodName = string.Format("user.createUser&partner_id={0}&auth_token={1}", SessionHelper.PartnerId, encodedPartnerAuthToken);

				//Finally excute the request to create the user.
				RequestHelper.ExecuteRequest(Request, methodName, Callback, true, true);
			}
			else
			{
				// Partner login failed, so no request is sent and the failure is reported with a
				// null response.
				this.Callback.Invoke(possibleException, null);
			}
		}

	}
}
