// Stand-in for the phone's System.Windows.Style: styles are not applied (nothing is drawn).
namespace System.Windows
{
    public class Style
    {
    }
}
