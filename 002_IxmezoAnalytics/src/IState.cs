/*
 * Describes a state object that holds shared data, a communicator and a clock, and reacts to
 * playback starting or stopping and to burst opportunities.
 */
using System.Threading.Tasks;


using Microsoft.AppStudio.Phone;

namespace Ixmezo.Analytics
{
    interface IState
    {
        StateData Data { get; set; }
        ICommunicator Communicator { get; set; }
        ITimeTracker Timer { get; set; }
        Task NotifyPlaybackStarted();
        Task NotifyPlaybackStopped();
        Task NotifyBurstOpportunity();
    }
}
