// Stand-in for the phone toolkit's Microsoft.Phone.Controls.TurnstileTransitionMode.
namespace Microsoft.Phone.Controls
{
    public enum TurnstileTransitionMode
    {
        ForwardIn,
        ForwardOut,
        BackwardIn,
        BackwardOut,
    }
}
