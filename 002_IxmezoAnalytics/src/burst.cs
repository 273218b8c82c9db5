namespace Ixmezo.Analytics {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.tritondigital.com/lt-mobile-1.0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.tritondigital.com/lt-mobile-1.0", IsNullable=true)]
    public class burst {
        private string listenerIdField;
        
        private string sessionIdField;
        
        private long endTimeField;
        
        private bool endTimeSpecifiedField;
        
        private ping[] pingField;
        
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string sessionId {
            get {
                return this.sessionIdField;
            }
            set {
                this.sessionIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long endTime {
            get {
                return this.endTimeField;
            }
            set {
                this.endTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public virtual bool endTimeSpecified {
            get {
                return this.endTimeSpecifiedField;
            }
            set {
                this.endTimeSpecifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ping")]
        public ping[] ping {
            get {
                return this.pingField;
            }
            set {
                this.pingField = value;
            }
        }
    }
}
