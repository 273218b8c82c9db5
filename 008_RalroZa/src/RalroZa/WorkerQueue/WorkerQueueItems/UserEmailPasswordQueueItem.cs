/*
 * Queue item that asks the server to email a password for a user name, after partner login. The
 * request is created from the user name at construction. Once the base class reports partner
 * login, the sync time and partner auth token are added. Then user.emailPassword is sent, and the
 * response passes straight to the callback.
 */
using RalroZa.Helpers;
using RalroZa.Models;
using System;

namespace RalroZa.WorkerQueue.WorkerQueueItems
{
	public class UserEmailPasswordQueueItem : WorkerQueueItemAfterPartnerLogin
	{
		public UserEmailPasswordQueueItem(string userName, Action<Exception, UserEmailPasswordResponse> callback)
		{
			this.Callback = callback;
			this.Request = new UserEmailPasswordRequest(userName);
		}

		public Action<Exception, UserEmailPasswordResponse> Callback { get; set; }
		protected UserEmailPasswordRequest Request { get; set; }

		public override void RunAfterPartnerLogin(Exception possibleException)
		{
			// Null means the base class finished partner login and stored the partner id and token
			// in the session.
			if (possibleException == null)
			{
				//Finish filling out request
				SessionHelper.AddSyncTimeToRequest(this.Request);
				this.Request.PartnerAuthToken = SessionHelper.PartnerAuthToken;

				string encodedPartnerAuthToken = HttpUtility.UrlEncode(this.Request.PartnerAuthToken);

				string methodName = string.Format("user.emailPassword&partner_id={0}&user_id={1}&auth_token={2}", SessionHelper.PartnerId, SessionHelper.UserId, encodedPartnerAuthToken);

				//Finally excute the request to email the password.
				RequestHelper.ExecuteRequest(this.Request, methodName, this.Callback, true, true);
			}
			else
			{
				// Partner login failed, so the failure is reported with a null response and
				// nothing is sent.
				this.Callback.Invoke(possibleException, null);
			}
		}
	}
}
