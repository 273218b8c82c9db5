// Stand-in for the phone toolkit's Microsoft.Phone.Controls.TurnstileTransition.
namespace Microsoft.Phone.Controls
{
    public class TurnstileTransition
    {
        public TurnstileTransitionMode Mode { get; set; }
    }
}
