/*
 * Code-behind for a phone page whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Ixmezo.Views
{
    public partial class Styles : PhoneApplicationPage
    {
        public Styles()
        {
            InitializeComponent();
        }
    }
}
