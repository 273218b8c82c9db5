// Stand-in for the phone's Microsoft.Phone.BackgroundAudio.PlayState: the background player's states.
namespace Microsoft.Phone.BackgroundAudio
{
    public enum PlayState
    {
        Unknown,
        Stopped,
        Paused,
        Playing,
        BufferingStarted,
        BufferingStopped,
        TrackReady,
        TrackEnded,
        Rewinding,
        FastForwarding,
        Shutdown,
        Error
    }
}
