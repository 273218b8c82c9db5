// Stand-in for the phone's System.Windows.Interop.Content: the screen of a plain WVGA device.
namespace System.Windows.Interop
{
    public class Content
    {
        /// <summary>100 for WVGA (480x800), 160 for WXGA, 150 for 720p.</summary>
        public int ScaleFactor
        {
            get { return 100; }
        }
    }
}
