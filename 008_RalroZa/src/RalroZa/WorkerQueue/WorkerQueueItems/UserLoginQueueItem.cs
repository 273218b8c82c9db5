/*
 * Queue item that logs a user in after partner login. The caller builds the login request. When
 * the base class reports success, the sync time and session partner auth token are added and
 * auth.userLogin is sent, with its response delivered directly to the callback.
 */
using RalroZa.Helpers;
using RalroZa.Models;
using System;

namespace RalroZa.WorkerQueue.WorkerQueueItems
{
	public class UserLoginQueueItem : WorkerQueueItemAfterPartnerLogin
	{
		public UserLoginQueueItem(UserLoginRequest request, Action<Exception, UserLoginResponse> callback)
		{
			this.Request = request;
			this.Callback = callback;
		}

		public UserLoginRequest Request { get; private set; }
		public Action<Exception, UserLoginResponse> Callback { get; private set; }

		//The partner login actions differ from here.
		public override void RunAfterPartnerLogin(Exception possibleException)
		{
			if (possibleException == null)
			{
				//Finish filling out request
				SessionHelper.AddSyncTimeToRequest(Request);
				Request.PartnerAuthToken = SessionHelper.PartnerAuthToken;

				string encodedPartnerAuthToken = HttpUtility.UrlEncode(Request.PartnerAuthToken);

				// Unlike the station and user-setting calls, this query carries only the partner
				// id and the URL-encoded partner token, with no user id.
				string methodName = string.Format("auth.userLogin&partner_id={0}&auth_token={1}", 
					SessionHelper.PartnerId, encodedPartnerAuthToken);

				//Finally excute the request to log in.
				RequestHelper.ExecuteRequest(Request, methodName, Callback, true, true);
			}
			else
			{
				// Partner login failed, so the login request is never sent and the callback gets a
				// null response.
				this.Callback.Invoke(possibleException, null);
			}
		}

	}
}
