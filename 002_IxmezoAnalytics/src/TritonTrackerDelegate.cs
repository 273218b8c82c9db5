/*
 * Keeps the tracker state string in memory and in isolated storage. Saves update both, and reads
 * go to the file only while the cached copy is null or empty.
 */
using Microsoft.AppStudio.Phone;
using System;

namespace Ixmezo.Analytics
{
    public class TritonTrackerDelegate : ITritonTrackerDelegate
    {
        private const string TrackerStateFileName = "TrackerState.txt";
        private const string TrackerStateTempFileName = "TrackerState.tmp.txt";

        private string state;

        public void SaveState(string state)
        {
            this.state = state;

            // The new state is written to a temp file first and the old file is deleted only
            // afterwards, so the destination name is free for the move.
            IsolatedStorageService.Instance.Write<string>(state, TrackerStateTempFileName);
            if (IsolatedStorageService.Instance.FileExists(TrackerStateFileName))
            {
                IsolatedStorageService.Instance.DeleteFile(TrackerStateFileName);
            }
            IsolatedStorageService.Instance.MoveFile(TrackerStateTempFileName, TrackerStateFileName);

        }

        public string GetState()
        {
            // An empty string also counts as missing, so a saved empty state is read again from
            // the file on every call.
            if (String.IsNullOrEmpty(state))
            {
                state = IsolatedStorageService.Instance.Read<string>(TrackerStateFileName);
            }

            return state;
        }
    }
}
