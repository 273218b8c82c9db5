// Replacement for the Microsoft.AppStudio.Phone library's AudioAgentServices (outside code, not served):
// holds the action factory it is given (none: the agent uses its own) and makes no service of its own,
// so the agent makes its own error reporter, audio data and event service, and there is nothing to close.
using System.Collections.Generic;
using Microsoft.AppStudio.Phone.Audio.BackgroundAgent.Events;
using Microsoft.AppStudio.Phone.Audio.Data;
using Microsoft.AppStudio.Phone.BackgroundErrors;

namespace Microsoft.AppStudio.Phone.Audio.BackgroundAgent.Services
{
    public class AudioAgentServices : IAudioAgentServices
    {
        public AudioAgentServices(IActionFactory actionFactory)
        {
            this.ActionFactory = actionFactory;
        }

        public IBackgroundErrorReporter BackgroundErrors { get; }

        public IAudioData AudioData { get; }

        public IActionFactory ActionFactory { get; }

        public IEnumerable<IAudioEventListener> AudioEventListeners { get; }

        public void Close()
        {
        }
    }
}
