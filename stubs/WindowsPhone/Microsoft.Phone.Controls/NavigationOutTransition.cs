// Stand-in for the phone toolkit's Microsoft.Phone.Controls.NavigationOutTransition.
namespace Microsoft.Phone.Controls
{
    public class NavigationOutTransition
    {
        public TurnstileTransition Backward { get; set; }

        public TurnstileTransition Forward { get; set; }
    }
}
