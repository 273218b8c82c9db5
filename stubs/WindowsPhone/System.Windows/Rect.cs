// Stand-in for the phone's System.Windows.Rect.
namespace System.Windows
{
    public struct Rect
    {
        /// <summary>
        /// A negative width or height is kept here; the phone's Rect throws.
        /// </summary>
        public Rect(double x, double y, double width, double height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
