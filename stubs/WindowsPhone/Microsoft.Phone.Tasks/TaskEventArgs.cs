// Stand-in for the phone's Microsoft.Phone.Tasks.TaskEventArgs.
using System;

namespace Microsoft.Phone.Tasks
{
    public class TaskEventArgs : EventArgs
    {
        public Exception Error { get; protected set; }
    }
}
