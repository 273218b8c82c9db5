/*
 * Response to the email-password call, which counts as null-equivalent whenever its inherited
 * Status is null, empty or whitespace.
 */
using RalroZa.Helpers;

namespace RalroZa.Models
{
	public class UserEmailPasswordResponse : ServerErrorResponse, INullEquivalentAware
	{
		public string PartnerAuthToken { get; set; }

		public bool IsNullEquivalent()
		{
			return string.IsNullOrWhiteSpace(this.Status);
		}
	}
}
