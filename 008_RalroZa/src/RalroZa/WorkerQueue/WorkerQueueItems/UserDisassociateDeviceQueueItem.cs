using RalroZa.Helpers;
using RalroZa.Models;
using System;

namespace RalroZa.WorkerQueue.WorkerQueueItems
{
	/// <summary>
	/// Reuses the parent's request and callback and only sends a different method name.
	/// </summary>
	public class UserDisassociateDeviceQueueItem : UserAssociateDeviceQueueItem
	{
		// all the hard work is in the parent, we just change
		//the methodName we send
		public UserDisassociateDeviceQueueItem(string deviceId, Action<Exception, UserAssociateDeviceResponse> callback)
			: base(deviceId, callback)
		{

		}

		/// <summary>
		/// Both tokens are set on the body, but the query string carries the encoded user token.
		/// </summary>
		public override void Run()
		{
			SessionHelper.AddSyncTimeToRequest(Request);
			Request.UserAuthToken = SessionHelper.UserAuthToken;
			Request.PartnerAuthToken = SessionHelper.PartnerAuthToken;

			string encodedUserAuthToken = HttpUtility.UrlEncode(Request.UserAuthToken);

			string methodName = string.Format("device.disassociateDevice&partner_id={0}&user_id={1}&auth_token={2}", 
				SessionHelper.PartnerId, SessionHelper.UserId, encodedUserAuthToken);

			//Finally excute the request to disassociate the device.
			RequestHelper.ExecuteRequest(Request, methodName, this.Callback, true, true);
		}
	}
}
