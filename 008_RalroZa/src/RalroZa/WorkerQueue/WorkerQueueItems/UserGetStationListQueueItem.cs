/*
 * Queue item that fetches the user's station list from the server in the requested order. Sort
 * field and order default to dateCreated and desc. They are copied onto a fresh request together
 * with the session sync time and user auth token. The response's Stations collection goes to the
 * callback, or null when any level is missing.
 */
using RalroZa.Helpers;
using RalroZa.Models;
using System;
using System.Collections.Generic;

namespace RalroZa.WorkerQueue.WorkerQueueItems
{
	public class UserGetStationListQueueItem : WorkerQueueItem
	{

		/// <summary>
		/// Receives a list from user.getStationList
		/// </summary>
		/// <param name="sortField">can be non/A-Z/lastPlayed/dateCreated</param>
		/// <param name="sortOrder">can be asc/desc/</param>
		public UserGetStationListQueueItem(Action<Exception, IEnumerable<Station>> callback, 
			string sortField = "dateCreated", string sortOrder = "desc")
		{
			this.Callback = callback;
			this.SortField = sortField;
			this.SortOrder = sortOrder;
		}
		/// <summary>
		/// Values are sent unchecked; the options listed in the constructor summary are not
		/// enforced here.
		/// </summary>
		public string SortField { get; set; }
		public string SortOrder { get; set; }
		public Action<Exception, IEnumerable<Station>> Callback { get; set; }

		public override void Run()
		{
			UserGetStationListRequest request = new UserGetStationListRequest();
			SessionHelper.AddSyncTimeToRequest(request);
			request.UserAuthToken = SessionHelper.UserAuthToken;
			// Copied when Run executes, so changes to SortField or SortOrder after construction
			// still take effect if made before the item runs.
			request.SortField = this.SortField;
			request.SortOrder = this.SortOrder;


			//Sets up the parameter Actions to send to Execute Request
			Action<Exception, UserGetStationListResponse> sendUserGetStationListAction = (exception, response) =>
			{
				if (response != null && response.Result != null && response.Result.Stations != null)
				{
					this.Callback(exception, response.Result.Stations);
				}
				else
				{
					this.Callback(exception, null);
				}
			};

			string methodName = string.Format("user.getStationList&partner_id={0}&auth_token={1}&user_id={2}", SessionHelper.PartnerId, HttpUtility.UrlEncode(SessionHelper.UserAuthToken), SessionHelper.UserId);

			RequestHelper.ExecuteRequest(request, methodName, sendUserGetStationListAction);
		}
	}
}
