// Stand-in for the phone's System.Windows.Controls.PasswordBox: it holds the password typed into it.
namespace System.Windows.Controls
{
    public class PasswordBox : Control
    {
        public string Password { get; set; }
    }
}
