// Stand-in for the phone's System.Windows.Data.Binding: bindings are kept but not evaluated.
namespace System.Windows.Data
{
    public class Binding
    {
        public Binding(string path)
        {
            this.Path = path;
        }

        public string Path { get; private set; }

        public object Source { get; set; }
    }
}
