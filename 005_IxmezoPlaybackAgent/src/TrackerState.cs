/*
 * Defines four tracker states, with None as the zero default value.
 */
namespace Ixmezo.PlaybackAgent
{
    public enum TrackerState
    {
        None = 0,
        Burst,
        PlaybackStarted,
        PlaybackStopped
    } ;
}
