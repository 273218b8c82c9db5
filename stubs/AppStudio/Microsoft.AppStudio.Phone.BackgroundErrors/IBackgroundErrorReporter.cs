// Replacement for the Microsoft.AppStudio.Phone library's IBackgroundErrorReporter (outside code, not served).
using System;

namespace Microsoft.AppStudio.Phone.BackgroundErrors
{
    public interface IBackgroundErrorReporter
    {
        void ReportError(Exception error);

        void Close();
    }
}
