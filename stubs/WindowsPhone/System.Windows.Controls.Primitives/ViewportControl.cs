// Stand-in for the phone's System.Windows.Controls.Primitives.ViewportControl: it keeps the viewport's
// origin and tells of its moves; nothing is manipulated by touch.
namespace System.Windows.Controls.Primitives
{
    public class ViewportControl : ContentControl
    {
        private Rect viewport;

        public event EventHandler<ViewportChangedEventArgs> ViewportChanged;

        public event EventHandler<ManipulationStateChangedEventArgs> ManipulationStateChanged;

        public ManipulationState ManipulationState { get; private set; }

        public ManipulationLockMode ManipulationLockMode { get; set; }

        public Rect Viewport
        {
            get { return this.viewport; }
        }

        public void SetViewportOrigin(Point origin)
        {
            this.viewport = new Rect(origin.X, origin.Y, this.ActualWidth, this.ActualHeight);
            if (this.ViewportChanged != null)
            {
                this.ViewportChanged(this, new ViewportChangedEventArgs());
            }
        }
    }
}
