/*
 * Same four operations and wire format as the homologacao proxy, under its own namespace so both
 * IntegracaoNfsdService classes compile side by side; which one is used, and with which Url, is up
 * to the code that creates it. Invoke is synchronous and blocks until the reply arrives or the
 * instance's Timeout passes.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;

// Client proxy of the Desenvolve Cidade web service (producao), written as wsdl.exe writes it:
// SOAP 1.1, document/literal wrapped, each operation sending and returning the XML as a string.
namespace plugins.proxy_desenvolveCidade_producao
{
    [WebServiceBinding(Name = "IntegracaoNfsdPortBinding", Namespace = "http://ws.integracao.nfsd.desenvolve/")]
    public partial class IntegracaoNfsdService : SoapHttpClientProtocol
    {
        /// <summary>
        /// As in every method here, the attribute fixes the wrapper's request and response
        /// namespace; changing RequestNamespace changes the element the server matches.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = "http://ws.integracao.nfsd.desenvolve/", ResponseNamespace = "http://ws.integracao.nfsd.desenvolve/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return", Form = XmlSchemaForm.Unqualified)]
        public string enviarLoteRpsEnvio([XmlElement(Form = XmlSchemaForm.Unqualified)] string xml)
        {
            // Returns the inner reply document as text; a fault raises SoapException instead of
            // returning.
            return (string)Invoke("enviarLoteRpsEnvio", new object[] { xml })[0];
        }

        [SoapDocumentMethod("", RequestNamespace = "http://ws.integracao.nfsd.desenvolve/", ResponseNamespace = "http://ws.integracao.nfsd.desenvolve/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return", Form = XmlSchemaForm.Unqualified)]
        public string consultarLoteRpsEnvio([XmlElement(Form = XmlSchemaForm.Unqualified)] string xml)
        {
            return (string)Invoke("consultarLoteRpsEnvio", new object[] { xml })[0];
        }

        [SoapDocumentMethod("", RequestNamespace = "http://ws.integracao.nfsd.desenvolve/", ResponseNamespace = "http://ws.integracao.nfsd.desenvolve/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return", Form = XmlSchemaForm.Unqualified)]
        public string consultarNfseRpsEnvio([XmlElement(Form = XmlSchemaForm.Unqualified)] string xml)
        {
            return (string)Invoke("consultarNfseRpsEnvio", new object[] { xml })[0];
        }

        [SoapDocumentMethod("", RequestNamespace = "http://ws.integracao.nfsd.desenvolve/", ResponseNamespace = "http://ws.integracao.nfsd.desenvolve/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return", Form = XmlSchemaForm.Unqualified)]
        public string cancelarNfseEnvio([XmlElement(Form = XmlSchemaForm.Unqualified)] string xml)
        {
            // Like the others, passes its xml argument as the only element of the request wrapper.
            return (string)Invoke("cancelarNfseEnvio", new object[] { xml })[0];
        }
    }
}
