// Replacement for the Microsoft.AppStudio.Phone library's IAudioAgentServices (outside code, not served):
// the services an audio agent process shares; a null one is left for the agent to make.
using System.Collections.Generic;
using Microsoft.AppStudio.Phone.Audio.BackgroundAgent.Events;
using Microsoft.AppStudio.Phone.Audio.Data;
using Microsoft.AppStudio.Phone.BackgroundErrors;

namespace Microsoft.AppStudio.Phone.Audio.BackgroundAgent.Services
{
    public interface IAudioAgentServices
    {
        IBackgroundErrorReporter BackgroundErrors { get; }

        IAudioData AudioData { get; }

        IActionFactory ActionFactory { get; }

        IEnumerable<IAudioEventListener> AudioEventListeners { get; }

        void Close();
    }
}
