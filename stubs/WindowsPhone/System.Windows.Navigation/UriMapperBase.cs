// Stand-in for the phone's System.Windows.Navigation.UriMapperBase: the frame maps each URI through it.
namespace System.Windows.Navigation
{
    public abstract class UriMapperBase
    {
        public abstract Uri MapUri(Uri uri);
    }
}
