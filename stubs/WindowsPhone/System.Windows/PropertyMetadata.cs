// Stand-in for the phone's System.Windows.PropertyMetadata: a property's default value and change callback.
namespace System.Windows
{
    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
            : this(defaultValue, null)
        {
        }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
            : this(null, propertyChangedCallback)
        {
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            this.DefaultValue = defaultValue;
            this.PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }

        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }
}
