// Stand-in for the phone toolkit's Microsoft.Phone.Controls.NavigationInTransition.
namespace Microsoft.Phone.Controls
{
    public class NavigationInTransition
    {
        public TurnstileTransition Backward { get; set; }

        public TurnstileTransition Forward { get; set; }
    }
}
