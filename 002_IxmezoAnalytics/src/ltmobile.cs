namespace Ixmezo.Analytics {
    using System.Xml.Serialization;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("lt-mobile", Namespace="http://schemas.tritondigital.com/lt-mobile-1.0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.tritondigital.com/lt-mobile-1.0", IsNullable=false)]
    public class ltmobile {
        
        private object itemField;
        
        /// <remarks/>
        [XmlElement("session-response", typeof(sessionresponse))]
        [XmlElement("session-start", typeof(sessionstart))]
        [XmlElement("burst", typeof(burst))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
}
