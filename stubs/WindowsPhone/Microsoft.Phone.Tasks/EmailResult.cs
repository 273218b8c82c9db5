// Stand-in for the phone's Microsoft.Phone.Tasks.EmailResult.
namespace Microsoft.Phone.Tasks
{
    public class EmailResult : TaskEventArgs
    {
        internal EmailResult(string email)
        {
            this.Email = email;
        }

        /// <summary>
        /// The phone's result also gives DisplayName.
        /// </summary>
        public string Email { get; private set; }
    }
}
