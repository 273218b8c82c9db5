namespace Ixmezo.Analytics {
    using System.Xml.Serialization;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("lt-listener", Namespace="http://schemas.tritondigital.com/lt-listener-1.0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.tritondigital.com/lt-listener-1.0", IsNullable=false)]
    public class ltlistener {
        private listener listenerField;
        
        /// <remarks/>
        public listener listener {
            get {
                return this.listenerField;
            }
            set {
                this.listenerField = value;
            }
        }
    }
}
