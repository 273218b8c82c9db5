// Stand-in for the phone's System.Windows.PropertyPath.
namespace System.Windows
{
    /// <summary>
    /// Keeps the constructor's argument unchanged as its internal path.
    /// </summary>
    public class PropertyPath
    {
        public PropertyPath(object parameter)
        {
            this.Path = parameter;
        }

        internal object Path { get; private set; }
    }
}
