// Stand-in for the phone toolkit's Microsoft.Phone.Controls.PhoneTextBox.
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class PhoneTextBox : TextBox
    {
    }
}
