// Stand-in for the phone's Microsoft.Phone.BackgroundAudio.EnabledPlayerControls: the controls the
// phone offers for a track.
using System;

namespace Microsoft.Phone.BackgroundAudio
{
    [Flags]
    public enum EnabledPlayerControls
    {
        SkipNext = 1,
        Pause = 8
    }
}
