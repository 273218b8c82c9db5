// Replacement for the Microsoft.AppStudio.Phone library's Chronology (outside code, not served):
// whether listeners hear of an event before or after its action ran.
namespace Microsoft.AppStudio.Phone.Audio.BackgroundAgent.Events
{
    public enum Chronology
    {
        Pre,
        Post
    }
}
