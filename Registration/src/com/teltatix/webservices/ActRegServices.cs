/*
 * Client proxy for a SOAP registration service. ActRegServices sends SubmitRegData either
 * synchronously or as a Begin/End pair. When the CSLACredentialsValue field is set, the framework
 * adds a CSLACredentials header to the request. The constructor reads the endpoint from
 * configuration and falls back to a default.
 */
namespace Registration.com.teltatix.webservices {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ActRegServicesSoap", Namespace="http://sbd.teltatix.com/ActRegServices")]
    public class ActRegServices : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <summary>
        /// The framework finds this field by the name given in SoapHeaderAttribute; it must be set
        /// before the call for the header to be sent.
        /// </summary>
        public CSLACredentials CSLACredentialsValue;
        
        public ActRegServices() {
            // The ActRegServicesUrl setting in the config file picks the endpoint; without it the
            // default endpoint is used. Callers can still change Url before invoking.
            this.Url = System.Configuration.ConfigurationManager.AppSettings["ActRegServicesUrl"]
                ?? "https://webservices.teltatix.example/actnoactregwebservice/default.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("CSLACredentialsValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sbd.teltatix.com/ActRegServices/SubmitRegData", RequestNamespace="http://sbd.teltatix.com/ActRegServices", ResponseNamespace="http://sbd.teltatix.com/ActRegServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SubmitRegData(string xml, string strSerialNumber) {
            // Invoke sends the arguments in this order as the wrapped request elements; results[0]
            // holds the service's string return value.
            object[] results = this.Invoke("SubmitRegData", new object[] {
                        xml,
                        strSerialNumber});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSubmitRegData(string xml, string strSerialNumber, System.AsyncCallback callback, object asyncState) {
            // Starts the same request without blocking; the returned IAsyncResult must be passed
            // to EndSubmitRegData to get the result.
            return this.BeginInvoke("SubmitRegData", new object[] {
                        xml,
                        strSerialNumber}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndSubmitRegData(System.IAsyncResult asyncResult) {
            // EndInvoke blocks until the call finishes and rethrows any failure from the request.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sbd.teltatix.com/ActRegServices")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://sbd.teltatix.com/ActRegServices", IsNullable=false)]
    public class CSLACredentials : System.Web.Services.Protocols.SoapHeader {
        
        /// <remarks/>
        public string UserName;
        
        /// <remarks/>
        public string Password;
    }
}
