// Stand-in for the phone's Windows.Phone.System.UserProfile.LockScreenManager: whether the app provides the lock
// screen, and the phone's question to the user that makes it so.
using global::System;
using global::System.Threading.Tasks;

namespace Windows.Phone.System.UserProfile
{
    public static class LockScreenManager
    {
        /// <summary>Set by the user's answer, or by the user choosing another provider in the phone's settings.</summary>
        public static bool IsProvidedByCurrentApplication { get; set; }

        /// <summary>What the user answers when asked (a test sets it).</summary>
        public static LockScreenRequestResult UserAnswer { get; set; } = LockScreenRequestResult.Granted;

        public static Task<LockScreenRequestResult> RequestAccessAsync()
        {
            if (IsProvidedByCurrentApplication)
            {
                return Task.FromResult(LockScreenRequestResult.Granted);
            }

            Console.WriteLine("Lock screen: the user is asked to let the app set the lock screen, and answers " + UserAnswer);
            IsProvidedByCurrentApplication = UserAnswer == LockScreenRequestResult.Granted;
            return Task.FromResult(UserAnswer);
        }
    }
}
