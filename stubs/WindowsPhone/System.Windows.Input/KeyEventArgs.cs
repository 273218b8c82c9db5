// Stand-in for the phone's System.Windows.Input.KeyEventArgs.
namespace System.Windows.Input
{
    public class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(Key key)
        {
            this.Key = key;
        }

        public Key Key { get; private set; }
    }
}
