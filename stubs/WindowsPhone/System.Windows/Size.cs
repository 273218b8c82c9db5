// Stand-in for the phone's System.Windows.Size.
namespace System.Windows
{
    public struct Size
    {
        /// <summary>
        /// A negative width or height is kept here; the phone's Size throws.
        /// </summary>
        public Size(double width, double height)
        {
            this.Width = width;
            this.Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
