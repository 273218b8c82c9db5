// Stand-in for the phone's System.Windows.Controls.PasswordBox.
namespace System.Windows.Controls
{
    public class PasswordBox : Control
    {
    }
}
