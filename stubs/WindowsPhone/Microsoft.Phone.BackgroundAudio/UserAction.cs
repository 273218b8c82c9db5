// Stand-in for the phone's Microsoft.Phone.BackgroundAudio.UserAction: what the user asked the background
// player for, handed to the audio agent.
namespace Microsoft.Phone.BackgroundAudio
{
    public enum UserAction
    {
        Stop,
        Pause,
        Play,
        SkipNext,
        SkipPrevious,
        FastForward,
        Rewind,
        Seek
    }
}
