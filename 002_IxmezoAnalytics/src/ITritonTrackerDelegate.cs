/*
 * Contract for saving and reading back tracker state as one string.
 */
using System.Runtime.Serialization.Json;



using Microsoft.AppStudio.Phone;

namespace Ixmezo.Analytics
{
    public interface ITritonTrackerDelegate
    {
        void SaveState(string state);
        string GetState();
    }
}
