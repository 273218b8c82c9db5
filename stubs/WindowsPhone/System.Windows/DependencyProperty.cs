// Stand-in for the phone's System.Windows.DependencyProperty: a property's name, types and metadata.
namespace System.Windows
{
    public class DependencyProperty
    {
        private DependencyProperty(string name, Type propertyType, PropertyMetadata metadata)
        {
            this.Name = name;
            this.Metadata = metadata;
            this.DefaultValue = metadata != null && metadata.DefaultValue != null ? metadata.DefaultValue
                : propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null;
        }

        internal string Name { get; private set; }

        internal PropertyMetadata Metadata { get; private set; }

        internal object DefaultValue { get; private set; }

        /// <summary>
        /// ownerType is unused here; the phone's Register ties the property to that owner type.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, propertyType, typeMetadata);
        }
    }
}
