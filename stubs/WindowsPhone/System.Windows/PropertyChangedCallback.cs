// Stand-in for the phone's System.Windows.PropertyChangedCallback.
namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);
}
