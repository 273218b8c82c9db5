/*
 * Request body for the email-password call: PartnerAuthToken serializes as partnerAuthToken and
 * UserName as username, and the user name is set at construction.
 */
using Newtonsoft.Json;

namespace RalroZa.Models
{
	public class UserEmailPasswordRequest : BaseRequest
	{
		public UserEmailPasswordRequest(string userName)
		{
			this.UserName = userName;
		}

		[JsonProperty(PropertyName = "partnerAuthToken")]
		public string PartnerAuthToken { get; set; }

		[JsonProperty(PropertyName = "username")]
		public string UserName { get; set; }
	}
}
