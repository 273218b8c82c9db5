// Stand-in for the phone's System.Windows.Controls.Control: no template is applied (nothing is drawn), so
// a control has no template parts.
namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        private bool templateApplied;

        protected object DefaultStyleKey { get; set; }

        public bool Focus()
        {
            return true;
        }

        public bool ApplyTemplate()
        {
            if (this.templateApplied)
            {
                return false;
            }

            this.templateApplied = true;
            this.OnApplyTemplate();
            return true;
        }

        public virtual void OnApplyTemplate()
        {
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            return null;
        }
    }
}
