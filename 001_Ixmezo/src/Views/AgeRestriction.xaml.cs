/*
 * Code-behind for the age restriction page; it builds the page's XAML content and exposes the
 * relative URI used to navigate there.
 */
using System;
using System.Windows;

namespace Ixmezo.Views
{
    public partial class AgeRestriction : IxmezoApplicationPage
    {
        public AgeRestriction()
            : base()
        {
            InitializeComponent();
        }

        public static Uri Path
        {
            get { return new Uri("/Views/AgeRestriction.xaml", UriKind.Relative); }
        }
    }
}
