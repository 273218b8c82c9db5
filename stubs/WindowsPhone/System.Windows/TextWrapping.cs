// Stand-in for the phone's System.Windows.TextWrapping.
namespace System.Windows
{
    public enum TextWrapping
    {
        NoWrap,
        Wrap,
    }
}
