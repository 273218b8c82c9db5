// Stand-in for the phone's System.Windows.Interop.SilverlightHost.
namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        private readonly Content content = new Content();

        public Content Content
        {
            get { return this.content; }
        }
    }
}
