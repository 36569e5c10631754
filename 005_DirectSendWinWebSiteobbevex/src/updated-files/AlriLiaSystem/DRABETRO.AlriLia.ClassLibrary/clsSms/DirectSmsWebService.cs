/*
 * A WCF SOAP contract and client proxy for an SMS gateway with two send operations. The client's
 * constructors take the endpoint either from configuration or from an explicit binding and
 * address. Each method forwards straight to the ClientBase channel and returns the gateway's
 * string reply unchanged.
 */
namespace DRABETRO.AlriLia.ClassLibrary.clsSms {
    
    
    /// <summary>
    /// String-based constructors find their endpoint by matching the configuration name
    /// "clsSms.DirectSmsSoap".
    /// </summary>
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://smsgateway.example/SmsService1.x/", ConfigurationName="clsSms.DirectSmsSoap")]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface DirectSmsSoap {
        
        /// <summary>
        /// The Action must match the server's SOAPAction, while ReplyAction "*" accepts a reply
        /// with any action.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://smsgateway.example/SmsService1.x/SendSmsPrivate", ReplyAction="*")]
        [global::System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string SendSmsPrivate(string stran_phone, string stran_callback, string stran_date, string stran_msg);
        
        /// <summary>
        /// SendSms takes guest_no and guest_key on top of the four arguments of SendSmsPrivate.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://smsgateway.example/SmsService1.x/SendSms", ReplyAction="*")]
        [global::System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string SendSms(string stran_phone, string stran_callback, string stran_date, string stran_msg, string guest_no, string guest_key);
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public class DirectSmsSoapClient : System.ServiceModel.ClientBase<DirectSmsSoap>, DirectSmsSoap {
        
        /// <summary>
        /// This reads the endpoint for this contract from the application's configuration.
        /// </summary>
        public DirectSmsSoapClient() {
        }
        
        public DirectSmsSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DirectSmsSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DirectSmsSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// This needs no configuration because the binding and address are given directly.
        /// </summary>
        public DirectSmsSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// SOAP faults and transport errors surface here as exceptions from the channel.
        /// </summary>
        public string SendSmsPrivate(string stran_phone, string stran_callback, string stran_date, string stran_msg) {
            return base.Channel.SendSmsPrivate(stran_phone, stran_callback, stran_date, stran_msg);
        }
        
        public string SendSms(string stran_phone, string stran_callback, string stran_date, string stran_msg, string guest_no, string guest_key) {
            return base.Channel.SendSms(stran_phone, stran_callback, stran_date, stran_msg, guest_no, guest_key);
        }
    }
}
