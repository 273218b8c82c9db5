namespace Ixmezo.Analytics {
    using System.Xml.Serialization;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.tritondigital.com/lt-mobile-1.0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.tritondigital.com/lt-mobile-1.0", IsNullable=true)]
    public class ping {
        private long timestampField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long timestamp {
            get {
                return this.timestampField;
            }
            set {
                this.timestampField = value;
            }
        }
    }
}
