namespace Ixmezo.Analytics {
    using System.Xml.Serialization;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.tritondigital.com/lt-listener-1.0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.tritondigital.com/lt-listener-1.0", IsNullable=true)]
    public class listener {
        
        private string listenerIdField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string listenerId {
            get {
                return this.listenerIdField;
            }
            set {
                this.listenerIdField = value;
            }
        }
    }
}
