// Stand-in for the phone's System.Windows.Controls.UserControl: its parts come from its .xaml (stubs/XamlCompiler).
namespace System.Windows.Controls
{
    public class UserControl : FrameworkElement
    {
    }
}
