/*
 * Translates the program's common NFS-e requests and replies to and from one provider's web
 * service. Each public operation follows the same path: it converts the common request into the
 * provider's serializable type, serializes it to text, signs it when a certificate is given,
 * checks it against the schema, and sends it through the production or the test proxy depending on
 * Ambiente. The provider's reply is then deserialized, converted back into the common type and
 * serialized into the caller's ref resposta string. Cancellation instead builds its reply as text
 * from the raw answer and the caller's request. The lot send stores the returned protocol in
 * instance state, and the synchronous send reads it to poll for the result. A static constructor
 * installs a process-wide server certificate check before any instance is used.
 */
using nfsecomum;
using nfsetipos;
using plugins.proxy_desenvolveCidade_homologacao;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace plugins
{
    /// <summary>
    /// Implements IPluginSolucao for one provider. Every operation reports its outcome through a
    /// ref parameter and returns nothing. The protocolo field carries state from one call to the
    /// next, so one instance remembers what its last lot send returned.
    /// </summary>
    public class plugin_desenvolve_cidade : IPluginSolucao
    {
	    /// <summary>
	    /// Version value that Versao hands back to the caller. VERSAO is a separate label used only
	    /// in log lines.
	    /// </summary>
	    private const string VERSAONOVA = "7";
	    /// <summary>
	    /// Label appended to the first log line of each operation, so log entries show which plugin
	    /// text produced them.
	    /// </summary>
	    private const string VERSAO = "v717/03/2021";
	    /// <summary>
	    /// Target namespace passed to ValidadorXml, together with the schema file name, for each
	    /// schema check made before a request is sent.
	    /// </summary>
	    private const string NAMESPACE = "http://www.abrasf.org.br/nfse.xsd";
	    /// <summary>
	    /// Written by MontaRetCancelamento with the NFS-e number exactly as the caller sent it in
	    /// the cancellation request, before VerificaNumeroNfseParam is applied.
	    /// </summary>
	    private String gsNumeroNota = "";
        /// <summary>
        /// Protocol from the last lot send whose reply carried one. ConverteEnviarLoteRpsResposta
        /// sets it. BeltaroEnviarLoteRpsSincrono clears it before sending and reads it afterwards,
        /// and there null means the provider returned no protocol.
        /// </summary>
        private string protocolo;

        /// <summary>
        /// Runs once, before the first instance is created or any static member is used.
        /// ServicePointManager is process-wide, so from then on the callback applies to every HTTPS
        /// connection the process opens, not only to this plugin's calls.
        /// </summary>
        static plugin_desenvolve_cidade()
        {
            // The assignment replaces any callback set earlier in the process, and any later
            // assignment elsewhere replaces this one in turn.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = ValidaCertificado;
        }
        #region Dados

        /// <summary>
        /// Reports the plugin version through the ref parameter. The value is VERSAONOVA, not the
        /// longer log label.
        /// </summary>
        public void Versao(ref string versao)
        {
            // Any value the caller passed in is overwritten.
            versao = VERSAONOVA;
        }

        /// <summary>
        /// Supplies fixed service addresses through the two ref parameters. The test address uses
        /// plain http, so when a caller passes it on as url, the https check in each operation adds
        /// no client certificate. The production address uses https and gets the certificate.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "https://MUNICIPIO.desenvolvecidade.com.br/nfsd/IntegracaoNfsd";
            homologacao = "http://187.18.59.22:10042/nfsd/IntegracaoNfsd";
        }

        #endregion

        #region Funcoes auxiliares

        /// <summary>
        /// Registered once as the server certificate validation callback. Accepts the server
        /// certificate only when there are no SSL policy errors. The certificate name is logged
        /// first either way.
        /// </summary>
        private static bool ValidaCertificado(object sender, X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            Log.WriteLine("Validando certificado: " + certificate.GetName());
            // Any policy error returns false: a name mismatch, a chain error or no certificate
            // from the server. The .NET HTTP stack then aborts the connection, and the exception
            // surfaces from the web service call in whichever operation was running.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Decides whether an NFS-e number from the provider is passed through unchanged or
        /// replaced. ConverteNfse and MontaRetCancelamento both send their numbers through here, so
        /// query replies and cancellation replies make the same per-taxpayer choice, keyed on the
        /// CPF or CNPJ text.
        /// </summary>
        private string VerificaNumeroNfseParam(string psCnpj, string psNumeroNfse)
        {
            // The parameter check is looked up by the given CPF or CNPJ, so two taxpayers served
            // by the same instance can get different treatment of their numbers.
            if (Funcoes.FunGenericas.CarregaParamNumeroNotaPrefeitura(psCnpj))
            {
                // When the check is true, the number is returned exactly as it arrived.
                return psNumeroNfse;
            }
            else
            {
                // Otherwise retornaNumeroNfse produces the returned text from the original number.
                return Funcoes.FunGenericas.retornaNumeroNfse(psNumeroNfse);
            }
        }

        #endregion
        #region BeltaroEnviarLoteRps
        /// <summary>
        /// Sends a lot of RPS and puts the provider's answer, in common EnviarLoteRpsResposta form,
        /// into resposta. Signing comes before validation here, unlike the queries. As a side
        /// effect, a Protocolo item in the reply is stored in protocolo, which
        /// BeltaroEnviarLoteRpsSincrono relies on.
        /// </summary>
        public void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_desenvolve_cidade BeltaroEnviarLoteRps " + VERSAO);
            // Conversion reads envio.EnviarLoteRpsEnvio.LoteRps and each listed RPS. A missing
            // lot, or a list shorter than QuantidadeRps, throws here, before anything is sent or
            // signed.
            nfse_desenvolve_cidade.EnviarLoteRpsEnvio nfeEnvio = ConverteEnviarLoteRpsEnvio(envio.EnviarLoteRpsEnvio);
            // 512000 is only the starting capacity of the MemoryStream. The stream grows for
            // larger lots, and Length reports the bytes actually written, not the capacity.
            Stream stm = new MemoryStream(512000);
            XmlSerializer ser = new XmlSerializer(typeof(nfse_desenvolve_cidade.EnviarLoteRpsEnvio));
            // The provider type's XML attributes decide element names and namespace. Optional
            // elements appear only where the conversion set their Specified flags.
            ser.Serialize(stm, nfeEnvio);
            // The stream is rewound so everything the serializer wrote can be read back, and the
            // bytes are decoded as UTF-8 to get the request text that is logged, parsed and later
            // sent.
            stm.Seek(0, SeekOrigin.Begin);
            Byte[] buf = new Byte[stm.Length];
            stm.Read(buf, 0, (int)stm.Length);
            string xmlEnvio = Encoding.UTF8.GetString(buf);
            // The unsigned converted request is logged before signing, so a failure in signing or
            // validation still leaves the request text in the log.
            Log.WriteLine("ENVIO convertido" + Environment.NewLine + xmlEnvio);

            XmlDocument doc = new XmlDocument();
            // The text is parsed into an XmlDocument because AssinadorXml changes the document in
            // place through its ref parameter, and ValidadorXml also needs a document.
            doc.LoadXml(xmlEnvio);

            if (certificado != null)
            {
                // Version and expiry are logged before signing, so an expired certificate can be
                // spotted in the log when the provider later rejects the signature.
                Log.WriteLine($"certificado versao:{certificado.Version}");
                Log.WriteLine("certificado expira:" + certificado.GetExpirationDateString());
                // Every InfDeclaracaoPrestacaoServico element and then the lot element are signed
                // in this document, using their Id attributes. The declarations go first so the
                // lot's digest covers their signatures. Both calls must run before validation so
                // the schema check sees the Signature elements that will be sent. With no
                // certificate, the unsigned document is validated and sent.
                AssinadorXml.AssinaXML(certificado, "InfDeclaracaoPrestacaoServico", "Id", null, ref doc);
                AssinadorXml.AssinaXML(certificado, "LoteRps", "Id", null, ref doc);
            }
            // The text that is sent is taken from the document after signing. With no certificate,
            // it is the parsed unsigned request as written back out by OuterXml.
            xmlEnvio = doc.OuterXml;
            // The log shows the exact text handed to the proxy, signatures included.
            Log.WriteLine("ENVIO assinado" + Environment.NewLine + xmlEnvio);

            // Validation runs on the signed document, after both signature calls. What happens on
            // a schema error is decided inside ValidadorXml, before any network call.
            ValidadorXml.ValidaXML(NAMESPACE, "nfse_desenvolve_cidade.xsd", doc);

            string xmlRet = "";

            // Ambiente must equal "p" exactly, with case, to use the production proxy. Any other
            // value, including "P", goes to the test proxy. A null Ambiente throws
            // NullReferenceException from Equals.
            if (envio.Ambiente.Equals("p"))
            {
                proxy_desenvolveCidade_producao.IntegracaoNfsdService ws = new proxy_desenvolveCidade_producao.IntegracaoNfsdService();
                // The proxy's built-in address is replaced with the caller's url. Ambiente
                // therefore picks only the proxy class, and the endpoint actually called always
                // comes from url.
                ws.Url = url;

                // The certificate is attached only when url starts with the lower-case text
                // "https". A url written with an upper-case scheme gets no client certificate.
                if (url.StartsWith("https"))
                {
                    ws.ClientCertificates.Add(certificado);
                }

                // The request is passed as a string and the reply comes back as a string, so all
                // XML parsing and building on both sides happens in this class.
                xmlRet = ws.enviarLoteRpsEnvio(xmlEnvio);
            }
            else
            {
                // The test proxy type comes from the using directive at the top, which is why it
                // needs no namespace prefix here.
                IntegracaoNfsdService ws = new proxy_desenvolveCidade_homologacao.IntegracaoNfsdService();
                ws.Url = url;

                if (url.StartsWith("https"))
                {
                    ws.ClientCertificates.Add(certificado);
                }

                // Same call as in the production branch. The two proxies differ only in their
                // generated class, and both expose the same operation names.
                xmlRet = ws.enviarLoteRpsEnvio(xmlEnvio);
            }
            
            // The raw reply is logged before deserializing, so it stays available when
            // deserialization throws.
            Log.WriteLine("RESPOSTA" + Environment.NewLine + xmlRet);

            // The reply text is re-encoded as UTF-8 into a fresh stream so XmlSerializer can read
            // it. The stream is rewound before reading.
            stm = new MemoryStream(512000);
            buf = System.Text.Encoding.UTF8.GetBytes(xmlRet);
            stm.Write(buf, 0, buf.Length);
            stm.Seek(0, SeekOrigin.Begin);

            XmlSerializer deser = new XmlSerializer(typeof(nfse_desenvolve_cidade.EnviarLoteRpsResposta));
            // Deserialize throws InvalidOperationException when the reply's root element or
            // namespace does not match the provider's EnviarLoteRpsResposta. An empty or
            // unexpected reply therefore ends the call with an exception, and resposta keeps
            // whatever the caller passed in.
            nfse_desenvolve_cidade.EnviarLoteRpsResposta retDes = (nfse_desenvolve_cidade.EnviarLoteRpsResposta)deser.Deserialize(stm);

            // Conversion also fills protocolo when the reply carries a Protocolo item. This is the
            // only place BeltaroEnviarLoteRpsSincrono gets its protocol from.
            EnviarLoteRpsResposta nfeRet = ConverteEnviarLoteRpsResposta(retDes);

            stm = new MemoryStream(512000);
            // The converted reply is serialized with the common type's serializer and read back as
            // text. That string, not the provider's raw reply, is what the caller receives.
            ser = new XmlSerializer(typeof(EnviarLoteRpsResposta));
            ser.Serialize(stm, nfeRet);
            stm.Seek(0, SeekOrigin.Begin);
            buf = new Byte[stm.Length];
            stm.Read(buf, 0, (int)stm.Length);
            resposta = System.Text.Encoding.UTF8.GetString(buf);
        }

        /// <summary>
        /// Sends the lot, then polls its situation by the protocol received, up to tentativas
        /// times, intervalo milliseconds apart. Once the provider reports the lot processed (NFS-e
        /// list or messages), resposta becomes the converted lot query. Otherwise, or when the send
        /// was refused, resposta stays the send's reply.
        /// </summary>
        public void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
            Log.WriteLine("plugin_desenvolve_cidade BeltaroEnviarLoteRpsSincrono " + VERSAO);
            // protocolo is cleared first, so a value left by an earlier send on the same instance
            // cannot start polling for the wrong lot.
            protocolo = null;
            // The send fills resposta with the converted send reply. That stays the final answer
            // unless the polling below finds a processed lot.
            BeltaroEnviarLoteRps(envio, url, certificado, ref resposta);
            // No protocol means the reply carried none, for example when it held only an error
            // list, so there is nothing to poll for.
            if (protocolo == null)
                return;

            // The query reuses the lot's environment, the protocol just received and the lot's
            // provider identification.
            BeltaroConsultarLoteRpsEnvio consulta = new BeltaroConsultarLoteRpsEnvio();
            consulta.Ambiente = envio.Ambiente;
            consulta.ConsultarLoteRpsEnvio = new ConsultarLoteRpsEnvio();
            consulta.ConsultarLoteRpsEnvio.Protocolo = protocolo;
            consulta.ConsultarLoteRpsEnvio.Prestador = new tcIdentificacaoPrestador();
            // The common CpfCnpj object of the lot is assigned by reference, not copied.
            // ConverteConsultarLoteRpsEnvio maps it to the provider's type later, when the full
            // query is built.
            consulta.ConsultarLoteRpsEnvio.Prestador.CpfCnpj = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj;
            consulta.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal = envio.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;
            // Each attempt first sleeps intervalo milliseconds, then queries. With tentativas 5
            // and intervalo 2000, the first query runs after about 2 s and the fifth after about
            // 10 s plus the time of the calls. With tentativas 0 or less, no query runs and
            // resposta stays the send reply.
            for (int i = 0; i < tentativas; i++)
            {
                // Sleep blocks the calling thread. An intervalo of -1 means Timeout.Infinite and
                // never returns, and any other negative value throws ArgumentOutOfRangeException.
                System.Threading.Thread.Sleep(intervalo);
                // The situation query returns the raw reply text. It is neither signed nor
                // validated, so it is a lighter check than the full lot query used once the lot is
                // processed.
                string situacao = ConsultarSituacaoLoteRps(consulta, url, certificado);
                // A plain substring test on the raw reply. "MensagemRetorno" also matches inside
                // ListaMensagemRetorno and ListaMensagemRetornoLote, so any error list ends
                // polling just as an invoice list does. A reply containing neither text leads to
                // the next attempt.
                if (situacao.Contains("ListaNfse") || situacao.Contains("MensagemRetorno"))
                {
                    // The full lot query is signed and validated, and its converted reply
                    // overwrites resposta. The return skips the remaining attempts.
                    BeltaroConsultarLoteRps(consulta, url, certificado, ref resposta);
                    return;
                }
            }
        }
        #endregion

        #region BeltaroConsultarLoteRps
        /// <summary>
        /// Queries a lot by protocol and puts the converted reply into resposta. Unlike the lot
        /// send, the request is validated before it is signed, and only the Protocolo element is
        /// signed.
        /// </summary>
        public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_desenvolve_cidade BeltaroConsultarLoteRps " + VERSAO);
            // The source request must have a Prestador with a CpfCnpj, because the conversion
            // reads both unconditionally.
            nfse_desenvolve_cidade.ConsultarLoteRpsEnvio nfeEnvio = ConverteConsultarLoteRpsEnvio(envio.ConsultarLoteRpsEnvio);
            Stream stm = new MemoryStream(512000);
            XmlSerializer ser = new XmlSerializer(typeof(nfse_desenvolve_cidade.ConsultarLoteRpsEnvio));
            ser.Serialize(stm, nfeEnvio);
            stm.Seek(0, SeekOrigin.Begin);
            Byte[] buf = new Byte[stm.Length];
            stm.Read(buf, 0, (int)stm.Length);
            string xml = Encoding.UTF8.GetString(buf);
            // The log line uses the same wording as the lot send, so the two operations are told
            // apart by the first log line that names the method.
            Log.WriteLine("ENVIO convertido" + Environment.NewLine + xml);

            XmlDocument doc = new XmlDocument();
            // The document is built from the serialized text, so the schema check sees exactly
            // what the serializer produced.
            doc.LoadXml(xml);

            // Validation here sees the unsigned request.
            ValidadorXml.ValidaXML(NAMESPACE, "nfse_desenvolve_cidade.xsd", doc);

            // Reloading the serialized text replaces the document's content with the unsigned
            // request again before signing starts.
            doc.LoadXml(xml);
            if (certificado != null)
            {
                // Certificate details are logged only when there is a certificate to sign with.
                Log.WriteLine($"certificado versao: {certificado.Version}");
                Log.WriteLine("certificado expira: " + certificado.GetExpirationDateString());
                // Only the Protocolo element is signed, and null is given for the Id attribute
                // argument, whereas the lot send signs by the Id attribute.
                AssinadorXml.AssinaXML(certificado, "Protocolo", null, null, ref doc);
            }
            // The sent text is taken from the document after signing. With no certificate, it is
            // the reloaded unsigned request.
            xml = doc.OuterXml;
            Log.WriteLine($"ENVIO assinado{Environment.NewLine}{xml}");
            string xmlRet = "";

            // Same environment rule as the lot send: only an exact "p" selects the production
            // proxy.
            if (envio.Ambiente.Equals("p"))
            {
                proxy_desenvolveCidade_producao.IntegracaoNfsdService ws = new proxy_desenvolveCidade_producao.IntegracaoNfsdService();
                ws.Url = url;

                if (url.StartsWith("https"))
                {
                    // The certificate is attached for https endpoints only, as in every operation.
                    ws.ClientCertificates.Add(certificado);
                }

                xmlRet = ws.consultarLoteRpsEnvio(xml);
            }
            else
            {

                IntegracaoNfsdService ws = new proxy_desenvolveCidade_homologacao.IntegracaoNfsdService();
                ws.Url = url;

                if (url.StartsWith("https"))
                {
                    ws.ClientCertificates.Add(certificado);
                }

                // The test proxy exposes the same query operation, called with the same text.
                xmlRet = ws.consultarLoteRpsEnvio(xml);
            }

            // The raw reply is logged before deserializing, so it is kept even if the reply type
            // does not match.
            Log.WriteLine("RESPOSTA" + Environment.NewLine + xmlRet);

            stm = new MemoryStream(512000);
            buf = System.Text.Encoding.UTF8.GetBytes(xmlRet);
            stm.Write(buf, 0, buf.Length);
            stm.Seek(0, SeekOrigin.Begin);

            XmlSerializer deser = new XmlSerializer(typeof(nfse_desenvolve_cidade.ConsultarLoteRpsResposta));
            // The reply must deserialize as the provider's ConsultarLoteRpsResposta. Its single
            // Item then decides the common reply's Situacao.
            nfse_desenvolve_cidade.ConsultarLoteRpsResposta retDes = (nfse_desenvolve_cidade.ConsultarLoteRpsResposta)deser.Deserialize(stm);

            // Situacao is set only for an error list or an invoice list. Any other item type
            // leaves the reply without Situacao and Item.
            ConsultarLoteRpsResposta nfeRet = ConverteConsultarLoteRpsResposta(retDes);

            // A fresh stream is used for the common reply, so no bytes of the provider reply
            // remain in what is read back.
            stm = new MemoryStream(512000);
            ser = new XmlSerializer(typeof(ConsultarLoteRpsResposta));
            ser.Serialize(stm, nfeRet);
            stm.Seek(0, SeekOrigin.Begin);
            buf = new Byte[stm.Length];
            stm.Read(buf, 0, (int)stm.Length);
            // Unlike the RPS query, the converted reply is not logged here, only the raw one.
            resposta = System.Text.Encoding.UTF8.GetString(buf);

        }
        #endregion

        #region BeltaroConsultarNfseRps
        /// <summary>
        /// Queries one NFS-e by its RPS identification. It follows the same validate-then-sign
        /// order as the lot query, but the signed element is Prestador.
        /// </summary>
        public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_desenvolve_cidade BeltaroConsultarNfseRps " + VERSAO);
            // The source request must carry Prestador with CpfCnpj and IdentificacaoRps, because
            // the conversion reads all of them unconditionally.
            nfse_desenvolve_cidade.ConsultarNfseRpsEnvio nfeEnvio = ConverteConsultarNfseRpsEnvio(envio.ConsultarNfseRpsEnvio);
            Stream stm = new MemoryStream(512000);
            XmlSerializer ser = new XmlSerializer(typeof(nfse_desenvolve_cidade.ConsultarNfseRpsEnvio));
            ser.Serialize(stm, nfeEnvio);
            stm.Seek(0, SeekOrigin.Begin);
            Byte[] buf = new Byte[stm.Length];
            stm.Read(buf, 0, (int)stm.Length);
            string xml = Encoding.UTF8.GetString(buf);
            Log.WriteLine("ENVIO convertido" + Environment.NewLine + xml);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            // The schema check runs on the unsigned query.
            ValidadorXml.ValidaXML(NAMESPACE, "nfse_desenvolve_cidade.xsd", doc);

            // The document is reset to the unsigned text before signing, as in the lot query.
            doc.LoadXml(xml);
            if (certificado != null)
            {
                Log.WriteLine($"certificado versao: {certificado.Version}");
                Log.WriteLine("certificado expira: " + certificado.GetExpirationDateString());
                // Prestador is signed with null as the Id attribute argument.
                AssinadorXml.AssinaXML(certificado, "Prestador", null, null, ref doc);
            }
            // Without a certificate, the unsigned request is what is sent.
            xml = doc.OuterXml;
            Log.WriteLine($"ENVIO assinado{Environment.NewLine}{xml}");
            string xmlRet = "";

            // Only an exact "p" selects the production proxy, and a null Ambiente throws.
            if (envio.Ambiente.Equals("p"))
            {
                proxy_desenvolveCidade_producao.IntegracaoNfsdService ws = new proxy_desenvolveCidade_producao.IntegracaoNfsdService();
                ws.Url = url;

                if (url.StartsWith("https"))
                {
                    ws.ClientCertificates.Add(certificado);
                }

                // The reply comes back as a string and is handled below.
                xmlRet = ws.consultarNfseRpsEnvio(xml);
            }
            else
            {

                IntegracaoNfsdService ws = new proxy_desenvolveCidade_homologacao.IntegracaoNfsdService();
                ws.Url = url;

                if (url.StartsWith("https"))
                {
                    ws.ClientCertificates.Add(certificado);
                }

                xmlRet = ws.consultarNfseRpsEnvio(xml);
            }

            // The raw reply is logged before anything can throw during deserialization.
            Log.WriteLine("RESPOSTA" + Environment.NewLine + xmlRet);

            stm = new MemoryStream(512000);
            buf = System.Text.Encoding.UTF8.GetBytes(xmlRet);
            stm.Write(buf, 0, buf.Length);
            stm.Seek(0, SeekOrigin.Begin);

            XmlSerializer deser = new XmlSerializer(typeof(nfse_desenvolve_cidade.ConsultarNfseRpsResposta));
            nfse_desenvolve_cidade.ConsultarNfseRpsResposta retDes = (nfse_desenvolve_cidade.ConsultarNfseRpsResposta)deser.Deserialize(stm);
            // The provider reply carries either a message list or one CompNfse, and the conversion
            // maps whichever it is.
            ConsultarNfseRpsResposta nfeRet = ConverteConsultarNfseRpsResposta(retDes);

            stm = new MemoryStream(512000);
            ser = new XmlSerializer(typeof(ConsultarNfseRpsResposta));
            ser.Serialize(stm, nfeRet);
            stm.Seek(0, SeekOrigin.Begin);
            buf = new Byte[stm.Length];
            stm.Read(buf, 0, (int)stm.Length);
            resposta = System.Text.Encoding.UTF8.GetString(buf);
            // The converted reply is logged after the raw one, so the log shows both forms of the
            // same answer.
            Log.WriteLine("RESPOSTA convertida" + Environment.NewLine + resposta);
        }
        #endregion

        #region BeltaroConsultarNfse
        /// <summary>
        /// Sends no request. resposta is filled by Rotinas.OperacaoNaoImplementada with the
        /// operation name, and the other parameters are not read.
        /// </summary>
        public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_desenvolve_cidade BeltaroConsultarNfse " + VERSAO);
            resposta = Rotinas.OperacaoNaoImplementada("ConsultarNfse");
        }
        #endregion

        #region BeltaroCancelarNfse
        /// <summary>
        /// Cancels one NFS-e. Unlike the queries, the request is signed first, by the Id of
        /// InfPedidoCancelamento, and then validated. The reply is not deserialized:
        /// ConverteCancelarNfseRespostaOrig builds the common reply text from the raw XML and the
        /// caller's request.
        /// </summary>
        public void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_desenvolve_cidade BeltaroCancelarNfse " + VERSAO);
            // The source must carry Pedido, InfPedidoCancelamento and IdentificacaoNfse with
            // CpfCnpj, because all of them are read without null checks.
            nfse_desenvolve_cidade.CancelarNfseEnvio nfeEnvio = ConverteCancelarNfseEnvio(envio.CancelarNfseEnvio);
            Stream stm = new MemoryStream(512000);
            XmlSerializer ser = new XmlSerializer(typeof(nfse_desenvolve_cidade.CancelarNfseEnvio));
            ser.Serialize(stm, nfeEnvio);
            stm.Seek(0, SeekOrigin.Begin);
            Byte[] buf = new Byte[stm.Length];
            stm.Read(buf, 0, (int)stm.Length);
            string xml = Encoding.UTF8.GetString(buf);
            Log.WriteLine("ENVIO convertido" + Environment.NewLine + xml);

            XmlDocument doc = new XmlDocument();
            // The parsed document is the one both signed and validated.
            doc.LoadXml(xml);

            if (certificado != null)
            {
                // InfPedidoCancelamento is signed by its Id attribute, which
                // ConverteCancelarNfseEnvio copied from the caller's request.
                AssinadorXml.AssinaXML(certificado, "InfPedidoCancelamento", "Id", null, ref doc);
                // xml is replaced only when a signature was added. Without a certificate, the
                // originally serialized text is sent, and the parsed document matches it.
                xml = doc.OuterXml;
            }
            // The log is labelled as signed even when no certificate was given. In that case it
            // shows the unsigned text.
            Log.WriteLine("ENVIO assinado" + Environment.NewLine + xml);

            // The signed document is what gets validated, so the Signature element is present
            // during the schema check.
            ValidadorXml.ValidaXML(NAMESPACE, "nfse_desenvolve_cidade.xsd", doc);

            string xmlRet = "";

            // The same environment rule applies: only an exact "p" goes to production.
            if (envio.Ambiente.Equals("p"))
            {
                proxy_desenvolveCidade_producao.IntegracaoNfsdService ws = new proxy_desenvolveCidade_producao.IntegracaoNfsdService();
                ws.Url = url;

                if (url.StartsWith("https"))
                {
                    ws.ClientCertificates.Add(certificado);
                }

                // The cancellation goes through the same proxy class as the other operations.
                xmlRet = ws.cancelarNfseEnvio(xml);
            }
            else
            {

                IntegracaoNfsdService ws = new proxy_desenvolveCidade_homologacao.IntegracaoNfsdService();
                ws.Url = url;

                if (url.StartsWith("https"))
                {
                    ws.ClientCertificates.Add(certificado);
                }

                xmlRet = ws.cancelarNfseEnvio(xml);
            }

            // The raw reply is logged here because the conversion below does not log it and may
            // replace it with a fixed error reply.
            Log.WriteLine("RESPOSTA" + Environment.NewLine + xmlRet);

            // The request is passed along because a successful reply is rebuilt from the caller's
            // own cancellation data, not from the values in the provider's answer.
            resposta = ConverteCancelarNfseRespostaOrig(xmlRet,envio);
            // The log shows the text finally returned, whichever branch of the conversion produced
            // it.
            Log.WriteLine("RESPOSTA convertida" + Environment.NewLine + resposta);
        }
        #endregion

        #region ConsultarSituacaoLoteRps
        /// <summary>
        /// Builds a reduced lot query for polling. Only InscricaoMunicipal and Protocolo are
        /// copied, so no CpfCnpj element is written. The request is neither validated nor signed,
        /// and the raw reply string is returned unconverted for the substring test in
        /// BeltaroEnviarLoteRpsSincrono.
        /// </summary>
        private string ConsultarSituacaoLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado)
        {
            nfse_desenvolve_cidade.ConsultarLoteRpsEnvio nfeEnvio = new nfse_desenvolve_cidade.ConsultarLoteRpsEnvio();
            nfeEnvio.Prestador = new nfse_desenvolve_cidade.tcIdentificacaoPrestador();
            // envio.ConsultarLoteRpsEnvio.Prestador must be set. The synchronous send always
            // builds one before calling here.
            nfeEnvio.Prestador.InscricaoMunicipal = envio.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;
            nfeEnvio.Protocolo = envio.ConsultarLoteRpsEnvio.Protocolo;

            // Serialized the same way as the other requests, into a stream read back from the
            // start.
            Stream stm = new MemoryStream(512000);
            XmlSerializer ser = new XmlSerializer(typeof(nfse_desenvolve_cidade.ConsultarLoteRpsEnvio));
            ser.Serialize(stm, nfeEnvio);
            stm.Seek(0, SeekOrigin.Begin);
            Byte[] buf = new Byte[stm.Length];
            stm.Read(buf, 0, (int)stm.Length);
            string xml = Encoding.UTF8.GetString(buf);
            // The polling log label differs from the full query's, so repeated situation checks
            // can be told apart from the final query.
            Log.WriteLine("ENVIO CONSULTA SITUACAO" + Environment.NewLine + xml);

            string xmlRet = "";

            // Only an exact "p" selects production. The Ambiente here is the one copied from the
            // original send.
            if (envio.Ambiente.Equals("p"))
            {
                proxy_desenvolveCidade_producao.IntegracaoNfsdService ws = new proxy_desenvolveCidade_producao.IntegracaoNfsdService();
                ws.Url = url;

                if (url.StartsWith("https"))
                {
                    ws.ClientCertificates.Add(certificado);
                }

                // The same provider operation as the full lot query, called with the reduced,
                // unsigned request.
                xmlRet = ws.consultarLoteRpsEnvio(xml);
            }
            else
            {

                IntegracaoNfsdService ws = new proxy_desenvolveCidade_homologacao.IntegracaoNfsdService();
                ws.Url = url;

                if (url.StartsWith("https"))
                {
                    ws.ClientCertificates.Add(certificado);
                }

                xmlRet = ws.consultarLoteRpsEnvio(xml);
            }

            // Each polling attempt logs its raw reply, so a lot that never reaches a processed
            // state leaves one entry per attempt.
            Log.WriteLine("RESPOSTA CONSULTA SITUACAO" + Environment.NewLine + xmlRet);

            // Returns the raw text so the caller can test it without deserializing. A reply of
            // unexpected shape therefore does not throw here.
            return xmlRet;
        }
        #endregion

        #region ConverteRetorno
        /// <summary>
        /// Maps the common send request onto the provider's serializable types field by field. Each
        /// RPS gets fresh provider objects. Optional values are written only when their Specified
        /// flag is set, except for the amounts, which are always written.
        /// </summary>
        private nfse_desenvolve_cidade.EnviarLoteRpsEnvio ConverteEnviarLoteRpsEnvio(nfsetipos.EnviarLoteRpsEnvio orig)
        {
            nfse_desenvolve_cidade.EnviarLoteRpsEnvio dest = new nfse_desenvolve_cidade.EnviarLoteRpsEnvio();
            dest.LoteRps = new nfse_desenvolve_cidade.tcLoteRps();
            // The lot version attribute is fixed at 2.03, whatever the source declares.
            dest.LoteRps.versao = "2.03";
            // The lot Id is copied because BeltaroEnviarLoteRps signs the LoteRps element by this
            // Id attribute.
            dest.LoteRps.Id = orig.LoteRps.Id;
            dest.LoteRps.NumeroLote = orig.LoteRps.NumeroLote;
            dest.LoteRps.QuantidadeRps = orig.LoteRps.QuantidadeRps;
            dest.LoteRps.InscricaoMunicipal = orig.LoteRps.InscricaoMunicipal;
            dest.LoteRps.CpfCnpj = new nfse_desenvolve_cidade.tcCpfCnpj();
            // Any choice other than Cpf maps to Cnpj, so the two enums only need to agree on Cpf.
            dest.LoteRps.CpfCnpj.ItemElementName = orig.LoteRps.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? nfse_desenvolve_cidade.ItemChoiceType.Cpf : nfse_desenvolve_cidade.ItemChoiceType.Cnpj;
            dest.LoteRps.CpfCnpj.Item = orig.LoteRps.CpfCnpj.Item;
            // The array length is QuantidadeRps, not the length of the source list. With
            // QuantidadeRps 3 and four source RPS, only the first three are converted. With
            // QuantidadeRps 3 and two source RPS, the third pass throws IndexOutOfRangeException.
            dest.LoteRps.ListaRps = new nfse_desenvolve_cidade.tcDeclaracaoPrestacaoServico[dest.LoteRps.QuantidadeRps];
            for (int i = 0; i < dest.LoteRps.QuantidadeRps; i++)
            {
                // Declaration, information block and RPS objects are created before the aliases
                // below, so the aliases point into dest.
                dest.LoteRps.ListaRps[i] = new nfse_desenvolve_cidade.tcDeclaracaoPrestacaoServico();
                dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico = new nfse_desenvolve_cidade.tcInfDeclaracaoPrestacaoServico();
                dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Rps = new nfse_desenvolve_cidade.tcInfRps();
                // Short aliases for the current source and destination declaration and RPS. Writes
                // through the destination aliases land in dest.
                nfsetipos.tcInfDeclaracaoPrestacaoServico infOrig = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                nfse_desenvolve_cidade.tcInfDeclaracaoPrestacaoServico infDest = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                nfsetipos.tcInfRps infOrigRps = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Rps;
                nfse_desenvolve_cidade.tcInfRps infDestRps = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Rps;
                // Competence is copied as is, before the service object is created.
                infDest.Competencia = infOrig.Competencia;
                dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Servico = new nfse_desenvolve_cidade.tcDadosServico();
                // The regime is written only for values above zero. A value of 0 leaves the
                // Specified flag false, so the serializer omits the element. The flag is also set
                // on the source object, and the caller's request keeps that change after the call.
                if (infOrig.RegimeEspecialTributacao > 0)
                {
                    infOrig.RegimeEspecialTributacaoSpecified = true;
                    infDest.RegimeEspecialTributacaoSpecified = infOrig.RegimeEspecialTributacaoSpecified;
                    infDest.RegimeEspecialTributacao = infOrig.RegimeEspecialTributacao;
                }
                // Simples Nacional and incentive flags are always copied, with no Specified check.
                infDest.OptanteSimplesNacional = infOrig.OptanteSimplesNacional;
                infDest.IncentivoFiscal = infOrig.IncentivoFiscal;
                // Each declaration keeps its own Id. The signing of InfDeclaracaoPrestacaoServico
                // uses this Id attribute.
                infDest.Id = infOrig.Id;

                // The RPS identification, emission date, status and Id are copied unchanged.
                infDestRps.IdentificacaoRps = new nfse_desenvolve_cidade.tcIdentificacaoRps();
                infDestRps.IdentificacaoRps.Numero = infOrigRps.IdentificacaoRps.Numero;
                infDestRps.IdentificacaoRps.Serie = infOrigRps.IdentificacaoRps.Serie;
                infDestRps.IdentificacaoRps.Tipo = infOrigRps.IdentificacaoRps.Tipo;
                infDestRps.DataEmissao = infOrigRps.DataEmissao;
                infDestRps.Status = infOrigRps.Status;
                infDestRps.Id = infOrigRps.Id;
                // The replaced-RPS block is built only when the source has one, so a null
                // RpsSubstituido writes no element.
                if (infOrigRps.RpsSubstituido != null)
                {
                    infDestRps.RpsSubstituido = new nfse_desenvolve_cidade.tcIdentificacaoRps();
                    infDestRps.RpsSubstituido.Numero = infOrigRps.RpsSubstituido.Numero;
                    infDestRps.RpsSubstituido.Serie = infOrigRps.RpsSubstituido.Serie;
                    infDestRps.RpsSubstituido.Tipo = infOrigRps.RpsSubstituido.Tipo;
                }

                // The service object was created earlier in the loop, so servDest refers to the
                // instance placed inside dest.
                nfse_desenvolve_cidade.tcDadosServico servDest = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Servico;
                servDest.Valores = new nfse_desenvolve_cidade.tcValoresDeclaracaoServico();
                // Source service data, including Valores, must be present. Both are read without
                // null checks.
                nfsetipos.tcDadosServico servOrig = infOrig.Servico;
                // ISS exigibility and retention are always copied.
                servDest.ExigibilidadeISS = servOrig.ExigibilidadeISS;
                servDest.IssRetido = servOrig.IssRetido;
                // CNAE is copied only when flagged in the source, so an unflagged CNAE is omitted
                // even if it has a value.
                if (servOrig.CodigoCnaeSpecified)
                {

                    servDest.CodigoCnaeSpecified = servOrig.CodigoCnaeSpecified;
                    servDest.CodigoCnae = servOrig.CodigoCnae;
                }

                // Converts the service list code text into the provider's enum. The text must be
                // two two-digit groups joined by a dot: "01.01" gives Item0101 and "14.05" gives
                // Item1405. A value that matches no case, such as "1.01" or a code with
                // surrounding spaces, leaves the enum at its default value.
                switch (servOrig.ItemListaServico)
                {
                    case "01.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0101;
                        break;
                    case "01.02":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0102;
                        break;
                    case "01.03":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0103;
                        break;
                    case "01.04":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0104;
                        break;
                    case "01.05":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0105;
                        break;
                    case "01.06":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0106;
                        break;
                    case "01.07":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0107;
                        break;
                    case "01.08":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0108;
                        break;
                    case "02.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0201;
                        break;
                    case "03.02":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0302;
                        break;
                    case "03.03":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0303;
                        break;
                    case "03.04":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0304;
                        break;
                    case "03.05":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0305;
                        break;
                    case "04.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0401;
                        break;
                    case "04.02":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0402;
                        break;
                    case "04.03":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0403;
                        break;
                    case "04.04":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0404;
                        break;
                    case "04.05":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0405;
                        break;
                    case "04.06":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0406;
                        break;
                    case "04.07":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0407;
                        break;
                    case "04.08":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0408;
                        break;
                    case "04.09":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0409;
                        break;
                    case "04.10":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0410;
                        break;
                    case "04.11":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0411;
                        break;
                    case "04.12":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0412;
                        break;
                    case "04.13":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0413;
                        break;
                    case "04.14":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0414;
                        break;
                    case "04.15":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0415;
                        break;
                    case "04.16":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0416;
                        break;
                    case "04.17":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0417;
                        break;
                    case "04.18":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0418;
                        break;
                    case "04.19":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0419;
                        break;
                    case "04.20":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0420;
                        break;
                    case "04.21":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0421;
                        break;
                    case "04.22":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0422;
                        break;
                    case "04.23":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0423;
                        break;
                    case "05.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0501;
                        break;
                    case "05.02":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0502;
                        break;
                    case "05.03":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0503;
                        break;
                    case "05.04":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0504;
                        break;
                    case "05.05":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0505;
                        break;
                    case "05.06":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0506;
                        break;
                    case "05.07":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0507;
                        break;
                    case "05.08":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0508;
                        break;
                    case "05.09":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0509;
                        break;
                    case "06.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0601;
                        break;
                    case "06.02":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0602;
                        break;
                    case "06.03":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0603;
                        break;
                    case "06.04":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0604;
                        break;
                    case "07.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0701;
                        break;
                    case "07.02":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0702;
                        break;
                    case "07.03":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0703;
                        break;
                    case "07.04":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0704;
                        break;
                    case "07.05":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0705;
                        break;
                    case "07.06":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0706;
                        break;
                    case "07.07":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0707;
                        break;
                    case "07.08":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0708;
                        break;
                    case "07.09":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0709;
                        break;
                    case "07.10":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0710;
                        break;
                    case "07.11":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0711;
                        break;
                    case "07.12":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0712;
                        break;
                    case "07.13":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0713;
                        break;
                    case "07.16":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0716;
                        break;
                    case "07.17":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0717;
                        break;
                    case "07.18":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0718;
                        break;
                    case "07.19":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0719;
                        break;
                    case "07.20":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0720;
                        break;
                    case "07.21":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0721;
                        break;
                    case "07.22":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0722;
                        break;
                    case "08.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0801;
                        break;
                    case "08.02":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0802;
                        break;
                    case "09.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0901;
                        break;
                    case "09.02":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0902;
                        break;
                    case "09.03":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item0903;
                        break;
                    case "10.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1001;
                        break;
                    case "10.02":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1002;
                        break;
                    case "10.03":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1003;
                        break;
                    case "10.04":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1004;
                        break;
                    case "10.05":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1005;
                        break;
                    case "10.06":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1006;
                        break;
                    case "10.07":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1007;
                        break;
                    case "10.08":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1008;
                        break;
                    case "10.09":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1009;
                        break;
                    case "10.10":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1010;
                        break;
                    case "11.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1101;
                        break;
                    case "11.02":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1102;
                        break;
                    case "11.03":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1103;
                        break;
                    case "11.04":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1104;
                        break;
                    case "12.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1201;
                        break;
                    case "12.02":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1202;
                        break;
                    case "12.03":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1203;
                        break;
                    case "12.04":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1204;
                        break;
                    case "12.05":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1205;
                        break;
                    case "12.06":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1206;
                        break;
                    case "12.07":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1207;
                        break;
                    case "12.08":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1208;
                        break;
                    case "12.09":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1209;
                        break;
                    case "12.10":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1210;
                        break;
                    case "12.11":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1211;
                        break;
                    case "12.12":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1212;
                        break;
                    case "12.13":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1213;
                        break;
                    case "12.14":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1214;
                        break;
                    case "12.15":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1215;
                        break;
                    case "12.16":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1216;
                        break;
                    case "12.17":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1217;
                        break;
                    case "13.02":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1302;
                        break;
                    case "13.03":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1303;
                        break;
                    case "13.04":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1304;
                        break;
                    case "13.05":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1305;
                        break;
                    case "14.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1401;
                        break;
                    case "14.02":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1402;
                        break;
                    case "14.03":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1403;
                        break;
                    case "14.04":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1404;
                        break;
                    case "14.05":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1405;
                        break;
                    case "14.06":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1406;
                        break;
                    case "14.07":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1407;
                        break;
                    case "14.08":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1408;
                        break;
                    case "14.09":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1409;
                        break;
                    case "14.10":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1410;
                        break;
                    case "14.11":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1411;
                        break;
                    case "14.12":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1412;
                        break;
                    case "14.13":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1413;
                        break;
                    case "15.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1501;
                        break;
                    case "15.02":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1502;
                        break;
                    case "15.03":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1503;
                        break;
                    case "15.04":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1504;
                        break;
                    case "15.05":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1505;
                        break;
                    case "15.06":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1506;
                        break;
                    case "15.07":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1507;
                        break;
                    case "15.08":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1508;
                        break;
                    case "15.09":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1509;
                        break;
                    case "15.10":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1510;
                        break;
                    case "15.11":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1511;
                        break;
                    case "15.12":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1512;
                        break;
                    case "15.13":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1513;
                        break;
                    case "15.14":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1514;
                        break;
                    case "15.15":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1515;
                        break;
                    case "15.16":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1516;
                        break;
                    case "15.17":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1517;
                        break;
                    case "15.18":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1518;
                        break;
                    case "16.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1601;
                        break;
                    case "17.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1701;
                        break;
                    case "17.02":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1702;
                        break;
                    case "17.03":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1703;
                        break;
                    case "17.04":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1704;
                        break;
                    case "17.05":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1705;
                        break;
                    case "17.06":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1706;
                        break;
                    case "17.08":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1708;
                        break;
                    case "17.09":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1709;
                        break;
                    case "17.10":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1710;
                        break;
                    case "17.11":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1711;
                        break;
                    case "17.12":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1712;
                        break;
                    case "17.13":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1713;
                        break;
                    case "17.14":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1714;
                        break;
                    case "17.15":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1715;
                        break;
                    case "17.16":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1716;
                        break;
                    case "17.17":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1717;
                        break;
                    case "17.18":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1718;
                        break;
                    case "17.19":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1719;
                        break;
                    case "17.20":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1720;
                        break;
                    case "17.21":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1721;
                        break;
                    case "17.22":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1722;
                        break;
                    case "17.23":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1723;
                        break;
                    case "17.24":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1724;
                        break;
                    case "18.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1801;
                        break;
                    case "19.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item1901;
                        break;
                    case "20.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item2001;
                        break;
                    case "20.02":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item2002;
                        break;
                    case "20.03":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item2003;
                        break;
                    case "21.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item2101;
                        break;
                    case "22.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item2201;
                        break;
                    case "23.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item2301;
                        break;
                    case "24.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item2401;
                        break;
                    case "25.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item2501;
                        break;
                    case "25.02":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item2502;
                        break;
                    case "25.03":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item2503;
                        break;
                    case "25.04":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item2504;
                        break;
                    case "26.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item2601;
                        break;
                    case "27.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item2701;
                        break;
                    case "28.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item2801;
                        break;
                    case "29.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item2901;
                        break;
                    case "30.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item3001;
                        break;
                    case "31.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item3101;
                        break;
                    case "32.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item3201;
                        break;
                    case "33.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item3301;
                        break;
                    case "34.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item3401;
                        break;
                    case "35.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item3501;
                        break;
                    case "36.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item3601;
                        break;
                    case "37.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item3701;
                        break;
                    case "38.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item3801;
                        break;
                    case "39.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item3901;
                        break;
                    case "40.01":
                        servDest.ItemListaServico = nfse_desenvolve_cidade.tsItemListaServico.Item4001;
                        break;
                }
                // Municipal taxation code, description and municipality code are copied without
                // change.
                servDest.CodigoTributacaoMunicipio = servOrig.CodigoTributacaoMunicipio;
                servDest.Discriminacao = servOrig.Discriminacao;
                servDest.CodigoMunicipio = servOrig.CodigoMunicipio;
                // The country code is copied only when the municipality code equals 9999999. For
                // any other municipality code it is left unset.
                if (servOrig.CodigoMunicipio == 9999999)
                    servDest.CodigoPais = servOrig.CodigoPais;
                // The incidence municipality is copied only when flagged as specified in the
                // source.
                if (servOrig.MunicipioIncidenciaSpecified)
                {
                    servDest.MunicipioIncidenciaSpecified = servOrig.MunicipioIncidenciaSpecified;
                    servDest.MunicipioIncidencia = servOrig.MunicipioIncidencia;
                }
                // The process number is copied as is. A null value simply leaves the element out.
                servDest.NumeroProcesso = servOrig.NumeroProcesso;

                // The service value is always copied. Every other amount and the rate get
                // Specified set to true, so each element is written even when its value is 0: a
                // source with ValorPis 0 still produces a ValorPis element holding 0.
                servDest.Valores.ValorServicos = servOrig.Valores.ValorServicos;
                servDest.Valores.ValorDeducoesSpecified = true;
                servDest.Valores.ValorDeducoes = servOrig.Valores.ValorDeducoes;
                servDest.Valores.ValorPisSpecified = true;
                servDest.Valores.ValorPis = servOrig.Valores.ValorPis;
                servDest.Valores.ValorCofinsSpecified = true;
                servDest.Valores.ValorCofins = servOrig.Valores.ValorCofins;
                servDest.Valores.ValorInssSpecified = true;
                servDest.Valores.ValorInss = servOrig.Valores.ValorInss;
                servDest.Valores.ValorIrSpecified = true;
                servDest.Valores.ValorIr = servOrig.Valores.ValorIr;
                servDest.Valores.ValorCsllSpecified = true;
                servDest.Valores.ValorCsll = servOrig.Valores.ValorCsll;
                servDest.Valores.OutrasRetencoesSpecified = true;
                servDest.Valores.OutrasRetencoes = servOrig.Valores.OutrasRetencoes;
                servDest.Valores.ValorIssSpecified = true;
                servDest.Valores.ValorIss = servOrig.Valores.ValorIss;
                servDest.Valores.AliquotaSpecified = true;
                servDest.Valores.Aliquota = servOrig.Valores.Aliquota;
                servDest.Valores.DescontoIncondicionadoSpecified = true;
                servDest.Valores.DescontoIncondicionado = servOrig.Valores.DescontoIncondicionado;
                servDest.Valores.DescontoCondicionadoSpecified = true;
                servDest.Valores.DescontoCondicionado = servOrig.Valores.DescontoCondicionado;

                // The provider block of each declaration is taken from the lot header, CpfCnpj and
                // InscricaoMunicipal. No provider data held in the RPS itself is read.
                dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Prestador = new nfse_desenvolve_cidade.tcIdentificacaoPrestador();
                nfse_desenvolve_cidade.tcIdentificacaoPrestador prestDest = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Prestador;
                prestDest.CpfCnpj = new nfse_desenvolve_cidade.tcCpfCnpj();
                // Same Cpf-or-Cnpj mapping as the lot header: any value other than Cpf becomes
                // Cnpj.
                prestDest.CpfCnpj.ItemElementName = orig.LoteRps.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? nfse_desenvolve_cidade.ItemChoiceType.Cpf : nfse_desenvolve_cidade.ItemChoiceType.Cnpj;
                prestDest.CpfCnpj.Item = orig.LoteRps.CpfCnpj.Item;
                prestDest.InscricaoMunicipal = orig.LoteRps.InscricaoMunicipal;

                // The taker block is built only when the source has one. Inside it,
                // IdentificacaoTomador and its CpfCnpj are read without checks, so a taker without
                // identification throws NullReferenceException.
                if (infOrig.Tomador != null)
                {
                    dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Tomador = new nfse_desenvolve_cidade.tcDadosTomador();
                    nfse_desenvolve_cidade.tcDadosTomador tomDest = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Tomador;

                    tomDest.IdentificacaoTomador = new nfse_desenvolve_cidade.tcIdentificacaoTomador();
                    tomDest.IdentificacaoTomador.CpfCnpj = new nfse_desenvolve_cidade.tcCpfCnpj();
                    nfsetipos.tcDadosTomador tomOrig = infOrig.Tomador;

                    // The taker's choice is mapped separately from the provider's, so a lot from a
                    // CNPJ provider can carry a CPF taker.
                    tomDest.IdentificacaoTomador.CpfCnpj.ItemElementName = tomOrig.IdentificacaoTomador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? nfse_desenvolve_cidade.ItemChoiceType.Cpf : nfse_desenvolve_cidade.ItemChoiceType.Cnpj;
                    tomDest.IdentificacaoTomador.CpfCnpj.Item = tomOrig.IdentificacaoTomador.CpfCnpj.Item;
                    tomDest.IdentificacaoTomador.InscricaoMunicipal = tomOrig.IdentificacaoTomador.InscricaoMunicipal;
                    // The company name is copied as is. Address and contact below are each
                    // optional.
                    tomDest.RazaoSocial = tomOrig.RazaoSocial;
                    // The address is optional. When it is absent, no Endereco element is written,
                    // and therefore no Uf.
                    if (tomOrig.Endereco != null)
                    {
                        tomDest.Endereco = new nfse_desenvolve_cidade.tcEndereco();
                        tomDest.Endereco.Endereco = tomOrig.Endereco.Endereco;
                        tomDest.Endereco.Numero = tomOrig.Endereco.Numero;
                        tomDest.Endereco.Complemento = tomOrig.Endereco.Complemento;
                        tomDest.Endereco.Bairro = tomOrig.Endereco.Bairro;
                        // The municipality code of the address is copied only when flagged, so an
                        // unflagged code is dropped.
                        if (tomOrig.Endereco.CodigoMunicipioSpecified)
                        {
                            tomDest.Endereco.CodigoMunicipioSpecified = tomOrig.Endereco.CodigoMunicipioSpecified;
                            tomDest.Endereco.CodigoMunicipio = tomOrig.Endereco.CodigoMunicipio;
                        }

                        // UfSpecified is set before the state is known, so a Uf element is written
                        // for every address. State text that matches no case, for example
                        // lower-case "sp", "EX" or null, leaves the enum at its default value.
                        tomDest.Endereco.UfSpecified = true;
                        // Matching is exact and case-sensitive on the two-letter text from the
                        // source.
                        switch (tomOrig.Endereco.Uf)
                        {
                            case "AC":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.AC;
                                break;
                            case "AL":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.AL;
                                break;
                            case "AP":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.AP;
                                break;
                            case "AM":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.AM;
                                break;
                            case "BA":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.BA;
                                break;
                            case "CE":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.CE;
                                break;
                            case "DF":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.DF;
                                break;
                            case "ES":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.ES;
                                break;
                            case "GO":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.GO;
                                break;
                            case "MA":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.MA;
                                break;
                            case "MT":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.MT;
                                break;
                            case "MS":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.MS;
                                break;
                            case "MG":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.MG;
                                break;
                            case "PA":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.PA;
                                break;
                            case "PB":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.PB;
                                break;
                            case "PR":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.PR;
                                break;
                            case "PE":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.PE;
                                break;
                            case "PI":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.PI;
                                break;
                            case "RJ":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.RJ;
                                break;
                            case "RN":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.RN;
                                break;
                            case "RS":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.RS;
                                break;
                            case "RO":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.RO;
                                break;
                            case "RR":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.RR;
                                break;
                            case "SC":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.SC;
                                break;
                            case "SP":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.SP;
                                break;
                            case "SE":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.SE;
                                break;
                            case "TO":
                                tomDest.Endereco.Uf = nfse_desenvolve_cidade.tsUf.TO;
                                break;
                        }

                        // The country code is written only for "EX"; a missing Uf matches no case.
                        if ("EX".Equals(tomOrig.Endereco.Uf))
                            tomDest.Endereco.CodigoPais = tomOrig.Endereco.CodigoPais.ToString();
                        // Cep is copied whether or not the state matched.
                        tomDest.Endereco.Cep = tomOrig.Endereco.Cep;
                    }
                    // The contact block is built only when present, and only phone and e-mail are
                    // copied.
                    if (tomOrig.Contato != null)
                    {
                        tomDest.Contato = new nfse_desenvolve_cidade.tcContato();
                        tomDest.Contato.Telefone = tomOrig.Contato.Telefone;
                        tomDest.Contato.Email = tomOrig.Contato.Email;
                    }
                }
            }
            return dest;
        }

        /// <summary>
        /// Converts the send reply. Items and ItemsElementName are parallel arrays: the name at
        /// index i says what Items[i] holds. The destination arrays get the same length and
        /// positions. NumeroLote, DataRecebimento and Protocolo values are copied by reference, and
        /// a ListaMensagemRetorno is converted into a new common list. An item with any other name
        /// leaves Items[i] null and its name at the enum default. A reply with null Items throws
        /// NullReferenceException.
        /// </summary>
        private EnviarLoteRpsResposta ConverteEnviarLoteRpsResposta(nfse_desenvolve_cidade.EnviarLoteRpsResposta orig)
        {
            EnviarLoteRpsResposta dest = new EnviarLoteRpsResposta();
            // Both destination arrays use the length of Items, so ItemsElementName in the source
            // must be at least as long.
            dest.Items = new object[orig.Items.Length];
            dest.ItemsElementName = new ItemsChoiceType3[orig.Items.Length];
            for (int i = 0; i < orig.Items.Length; i++)
            {
                if(orig.ItemsElementName[i] == nfse_desenvolve_cidade.ItemsChoiceType3.NumeroLote)
                {
                    dest.ItemsElementName[i] = ItemsChoiceType3.NumeroLote;
                    dest.Items[i] = orig.Items[i];
                }
                else if (orig.ItemsElementName[i] == nfse_desenvolve_cidade.ItemsChoiceType3.DataRecebimento)
                {
                    dest.ItemsElementName[i] = ItemsChoiceType3.DataRecebimento;
                    dest.Items[i] = orig.Items[i];
                }
                else if (orig.ItemsElementName[i] == nfse_desenvolve_cidade.ItemsChoiceType3.Protocolo)
                {
                    // The element name is mapped to the common enum and the value is passed
                    // through, so the caller sees the same protocol text that is stored below.
                    dest.ItemsElementName[i] = ItemsChoiceType3.Protocolo;
                    dest.Items[i] = orig.Items[i];
                    // The protocol is kept in instance state for the synchronous send, so it
                    // reflects only the last lot sent through this plugin object.
                    protocolo = orig.Items[i].ToString();
                }
                else if (orig.ItemsElementName[i] == nfse_desenvolve_cidade.ItemsChoiceType3.ListaMensagemRetorno)
                {
                    dest.ItemsElementName[i] = ItemsChoiceType3.ListaMensagemRetorno;
                    dest.Items[i] = new ListaMensagemRetorno();
                    // The message list is converted into the new common object just placed in
                    // Items[i], which the cast then refers to.
                    ConverteListaMensagemRetorno((nfse_desenvolve_cidade.ListaMensagemRetorno)orig.Items[i], (ListaMensagemRetorno)dest.Items[i]);
                }
            }
            return dest;
        }

        /// <summary>
        /// Copies provider identification and protocol for the full lot query. Unlike the polling
        /// request, CpfCnpj is included.
        /// </summary>
        public nfse_desenvolve_cidade.ConsultarLoteRpsEnvio ConverteConsultarLoteRpsEnvio(ConsultarLoteRpsEnvio orig)
        {
            nfse_desenvolve_cidade.ConsultarLoteRpsEnvio dest = new nfse_desenvolve_cidade.ConsultarLoteRpsEnvio();
            dest.Prestador = new nfse_desenvolve_cidade.tcIdentificacaoPrestador();
            dest.Prestador.InscricaoMunicipal = orig.Prestador.InscricaoMunicipal;
            dest.Protocolo = orig.Protocolo;
            dest.Prestador.CpfCnpj = new nfse_desenvolve_cidade.tcCpfCnpj();
            // Any choice other than Cpf maps to Cnpj.
            dest.Prestador.CpfCnpj.ItemElementName = orig.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? nfse_desenvolve_cidade.ItemChoiceType.Cpf : nfse_desenvolve_cidade.ItemChoiceType.Cnpj;
            dest.Prestador.CpfCnpj.Item = orig.Prestador.CpfCnpj.Item;

            return dest;
        }



        /// <summary>
        /// Situacao 3 means an error list (ListaMensagemRetorno or ListaMensagemRetornoLote) was
        /// returned, and 4 means invoices were returned. Any other reply type leaves Situacao and
        /// Item unset.
        /// </summary>
        public ConsultarLoteRpsResposta ConverteConsultarLoteRpsResposta(nfse_desenvolve_cidade.ConsultarLoteRpsResposta orig)
        {
            // The three checks use exact type equality, so a subclass of an expected type matches
            // none of them. A null Item throws NullReferenceException at the first GetType call.
            ConsultarLoteRpsResposta dest = new ConsultarLoteRpsResposta();

            if (orig.Item.GetType() == typeof(nfse_desenvolve_cidade.ListaMensagemRetorno))
            {
                // An error list sets Situacao 3 and copies the messages through
                // ConverteListaMensagemRetorno.
                dest.Situacao = 3;
                dest.Item = new ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_desenvolve_cidade.ListaMensagemRetorno)orig.Item, (ListaMensagemRetorno)dest.Item);
            }
            // Lot messages also set Situacao 3 but keep their RPS identification, through
            // ConverteListaMensagemRetornoLote.
            if (orig.Item.GetType() == typeof(nfse_desenvolve_cidade.ListaMensagemRetornoLote))
            {
                dest.Situacao = 3;
                dest.Item = new ListaMensagemRetornoLote();
                ConverteListaMensagemRetornoLote((nfse_desenvolve_cidade.ListaMensagemRetornoLote)orig.Item, (ListaMensagemRetornoLote)dest.Item);
            }
            // An invoice list sets Situacao 4. The checks are separate ifs, but an Item has only
            // one type, so at most one branch runs.
            if (orig.Item.GetType() == typeof(nfse_desenvolve_cidade.ConsultarLoteRpsRespostaListaNfse))
            {
                dest.Situacao = 4;
                dest.Item = new ConsultarLoteRpsRespostaListaNfse();
                // Every CompNfse of the reply is converted, in the same order.
                nfse_desenvolve_cidade.ConsultarLoteRpsRespostaListaNfse respList = (nfse_desenvolve_cidade.ConsultarLoteRpsRespostaListaNfse)orig.Item;
                // The array is sized to the reply's CompNfse count. A reply whose CompNfse is null
                // throws here.
                tcCompNfse[] compNfes = new tcCompNfse[respList.CompNfse.Length];
                for (int i = 0; i < compNfes.Length; i++)
                {
                    compNfes[i] = new tcCompNfse();
                    compNfes[i].Nfse = new tcNfse();
                    // The version is fixed at 2.03 for each converted NFS-e.
                    compNfes[i].Nfse.versao = "2.03";
                    compNfes[i].Nfse.InfNfse = new tcInfNfse();
                    nfse_desenvolve_cidade.tcInfNfse infNfseOrig = respList.CompNfse[i].Nfse.InfNfse;
                    tcInfNfse infNfseDest = compNfes[i].Nfse.InfNfse;
                    // ConverteNfse fills the new InfNfse in place. Nfse and InfNfse in the reply
                    // must be present for each entry.
                    ConverteNfse(infNfseOrig, infNfseDest);
                }
                ((ConsultarLoteRpsRespostaListaNfse)dest.Item).CompNfse = compNfes; 
            }

            return dest;
        }

        /// <summary>
        /// Builds the RPS query from provider identification and the RPS number, series and type.
        /// IdentificacaoRps must be set in the source, or NullReferenceException is thrown.
        /// </summary>
        public nfse_desenvolve_cidade.ConsultarNfseRpsEnvio ConverteConsultarNfseRpsEnvio(ConsultarNfseRpsEnvio orig)
        {
            nfse_desenvolve_cidade.ConsultarNfseRpsEnvio dest = new nfse_desenvolve_cidade.ConsultarNfseRpsEnvio();
            dest.Prestador = new nfse_desenvolve_cidade.tcIdentificacaoPrestador();
            dest.Prestador.InscricaoMunicipal = orig.Prestador.InscricaoMunicipal;
            dest.Prestador.CpfCnpj = new nfse_desenvolve_cidade.tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = orig.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? nfse_desenvolve_cidade.ItemChoiceType.Cpf : nfse_desenvolve_cidade.ItemChoiceType.Cnpj;
            dest.Prestador.CpfCnpj.Item = orig.Prestador.CpfCnpj.Item;
            dest.IdentificacaoRps = new nfse_desenvolve_cidade.tcIdentificacaoRps();
            dest.IdentificacaoRps.Numero = orig.IdentificacaoRps.Numero;
            dest.IdentificacaoRps.Serie = orig.IdentificacaoRps.Serie;
            dest.IdentificacaoRps.Tipo = orig.IdentificacaoRps.Tipo;

            return dest;
        }

        /// <summary>
        /// Maps the RPS query reply. Unlike the lot query, no Situacao is set and the NFS-e gets no
        /// version attribute. An Item of any other type leaves dest.Item null, and a null Item
        /// throws at GetType.
        /// </summary>
        public ConsultarNfseRpsResposta ConverteConsultarNfseRpsResposta(nfse_desenvolve_cidade.ConsultarNfseRpsResposta orig)
        {
            ConsultarNfseRpsResposta dest = new ConsultarNfseRpsResposta();

            if (orig.Item.GetType() == typeof(nfse_desenvolve_cidade.ListaMensagemRetorno))
            {
                dest.Item = new ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_desenvolve_cidade.ListaMensagemRetorno)orig.Item, (ListaMensagemRetorno)dest.Item);
            }

            // A found NFS-e arrives as one CompNfse, converted into a single common CompNfse
            // rather than an array.
            if (orig.Item.GetType() == typeof(nfse_desenvolve_cidade.tcCompNfse))
            {
                tcCompNfse compNfse = new tcCompNfse();
                compNfse.Nfse = new tcNfse();
                compNfse.Nfse.InfNfse = new tcInfNfse();
                nfse_desenvolve_cidade.tcInfNfse infNfseOrig = ((nfse_desenvolve_cidade.tcCompNfse)orig.Item).Nfse.InfNfse;
                tcInfNfse infNfseDest = compNfse.Nfse.InfNfse;
                ConverteNfse(infNfseOrig, infNfseDest);
                dest.Item = compNfse;
            }
            return dest;
        }

        /// <summary>
        /// Builds the cancellation request from the common one. CodigoCancelamentoSpecified is
        /// forced to true, so the code element is written even when it is 0.
        /// </summary>
        public nfse_desenvolve_cidade.CancelarNfseEnvio ConverteCancelarNfseEnvio(CancelarNfseEnvio orig)
        {
            nfse_desenvolve_cidade.CancelarNfseEnvio dest = new nfse_desenvolve_cidade.CancelarNfseEnvio();
            dest.Pedido = new nfse_desenvolve_cidade.tcPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento = new nfse_desenvolve_cidade.tcInfPedidoCancelamento();
            // The Id is copied because BeltaroCancelarNfse signs InfPedidoCancelamento by that
            // attribute. Without it, the signature has no Id to reference.
            dest.Pedido.InfPedidoCancelamento.Id = orig.Pedido.InfPedidoCancelamento.Id;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new nfse_desenvolve_cidade.tcIdentificacaoNfse();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new nfse_desenvolve_cidade.tcCpfCnpj();
            // Any choice other than Cpf maps to Cnpj.
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? nfse_desenvolve_cidade.ItemChoiceType.Cpf : nfse_desenvolve_cidade.ItemChoiceType.Cnpj;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
            // Municipality code and number are copied unchanged. The number is not passed through
            // VerificaNumeroNfseParam on the way out.
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamentoSpecified = true;
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamento = orig.Pedido.InfPedidoCancelamento.CodigoCancelamento;

            return dest;
        }

        /// <summary>
        /// Converts a typed cancellation reply, copying the document number and its Cpf or Cnpj
        /// choice. The Cancel operation does not use it; it builds its reply from text instead.
        /// </summary>
        public CancelarNfseResposta ConverteCancelarNfseResposta(nfse_desenvolve_cidade.CancelarNfseResposta orig)
        {
            CancelarNfseResposta dest = new CancelarNfseResposta();

            // Exact type checks, as in the other reply conversions. Another Item type leaves
            // dest.Item null.
            if (orig.Item.GetType() == typeof(nfse_desenvolve_cidade.ListaMensagemRetorno))
            {
                dest.Item = new ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_desenvolve_cidade.ListaMensagemRetorno)orig.Item, (ListaMensagemRetorno)dest.Item);
            }

            if (orig.Item.GetType() == typeof(nfse_desenvolve_cidade.tcCancelamentoNfse))
            {
                // The common reply holds an array of cancellations. One entry is built from the
                // single confirmation in the provider reply, with the version fixed at 2.03.
                tcCancelamentoNfse[] lista = new tcCancelamentoNfse[1];
                lista[0] = new tcCancelamentoNfse();
                lista[0].versao = "2.03";
                tcConfirmacaoCancelamento conf = new tcConfirmacaoCancelamento();
                // Confirmation, Pedido, InfPedidoCancelamento and IdentificacaoNfse must all be
                // present in the provider reply, since each is read without checks.
                nfse_desenvolve_cidade.tcConfirmacaoCancelamento confOrig = ((nfse_desenvolve_cidade.tcCancelamentoNfse)orig.Item).Confirmacao;
                conf.Pedido = new tcPedidoCancelamento();
                conf.Pedido.InfPedidoCancelamento = new tcInfPedidoCancelamento();
                conf.Pedido.InfPedidoCancelamento.Id = confOrig.Pedido.InfPedidoCancelamento.Id;
                conf.Pedido.InfPedidoCancelamento.CodigoCancelamento = confOrig.Pedido.InfPedidoCancelamento.CodigoCancelamento;
                conf.Pedido.InfPedidoCancelamento.CodigoCancelamentoSpecified = true;
                conf.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new tcIdentificacaoNfse();
                conf.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new tcCpfCnpj();
                // Here the mapping runs from the provider enum back to the common one. Again, any
                // value other than Cpf becomes Cnpj.
                conf.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = confOrig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName == nfse_desenvolve_cidade.ItemChoiceType.Cpf ? nfsetipos.ItemChoiceType.Cpf : nfsetipos.ItemChoiceType.Cnpj;
                conf.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = confOrig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
                conf.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = confOrig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
                conf.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = confOrig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
                conf.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = confOrig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
                // The confirmation time is taken from the provider reply here, whereas
                // MontaRetCancelamento stamps the local clock.
                conf.DataHora = confOrig.DataHora;
                lista[0].Confirmacao = conf;
                dest.Item = lista;
            }

            return dest;
        }

        /// <summary>
        /// Copies messages one to one, keeping their order. A null or empty source list returns at
        /// once and leaves dest.MensagemRetorno as it was, which is null for the fresh lists the
        /// callers pass in.
        /// </summary>
        private void ConverteListaMensagemRetorno(nfse_desenvolve_cidade.ListaMensagemRetorno orig, ListaMensagemRetorno dest)
        {
            if (orig.MensagemRetorno == null || orig.MensagemRetorno.Length == 0)
                return;
            dest.MensagemRetorno = new tcMensagemRetorno[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new tcMensagemRetorno();
                // Code, message and correction are copied by reference, and null values stay null.
                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
                dest.MensagemRetorno[i].Correcao = orig.MensagemRetorno[i].Correcao;
            }
        }

        /// <summary>
        /// Works like the plain message copy, but each entry also carries the RPS identification,
        /// which every source message must have. No correction text is copied for lot messages.
        /// </summary>
        private void ConverteListaMensagemRetornoLote(nfse_desenvolve_cidade.ListaMensagemRetornoLote orig, ListaMensagemRetornoLote dest)
        {
            if (orig.MensagemRetorno == null || orig.MensagemRetorno.Length == 0)
                return;
            dest.MensagemRetorno = new tcMensagemRetornoLote[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new tcMensagemRetornoLote();
                // A new identification object is created for each message, so the common reply
                // shares no objects with the provider reply.
                dest.MensagemRetorno[i].IdentificacaoRps = new tcIdentificacaoRps();
                dest.MensagemRetorno[i].IdentificacaoRps.Numero = orig.MensagemRetorno[i].IdentificacaoRps.Numero;
                dest.MensagemRetorno[i].IdentificacaoRps.Serie = orig.MensagemRetorno[i].IdentificacaoRps.Serie;
                dest.MensagemRetorno[i].IdentificacaoRps.Tipo = orig.MensagemRetorno[i].IdentificacaoRps.Tipo;
                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
            }
        }

        /// <summary>
        /// Fills the common NFS-e from the provider's. The number goes through
        /// VerificaNumeroNfseParam, keyed on the issuing provider's CpfCnpj text, so
        /// PrestadorServico and its identification must be present. Replaced-NFS-e and extra
        /// information are always cleared. From the declaration, only the RPS identification, RPS
        /// date and status, competence and the two tax flags are carried over. Services, values and
        /// taker are not copied.
        /// </summary>
        private void ConverteNfse(nfse_desenvolve_cidade.tcInfNfse nfseOrig, tcInfNfse nfseDest)
        {
            nfseDest.Id = nfseOrig.Id;
			// For a taxpayer whose parameter check is true, the reply's number is kept. Otherwise
			// the text from retornaNumeroNfse is stored.
			nfseDest.Numero = VerificaNumeroNfseParam(nfseOrig.PrestadorServico.IdentificacaoPrestador.CpfCnpj.Item, nfseOrig.Numero);
            nfseDest.CodigoVerificacao = nfseOrig.CodigoVerificacao;
            nfseDest.DataEmissao = nfseOrig.DataEmissao;
            // Both are set to null explicitly, so nothing the provider reported in those fields
            // reaches the caller.
            nfseDest.NfseSubstituida = null;
            nfseDest.OutrasInformacoes = null;
            nfseDest.DeclaracaoPrestacaoServico = new tcDeclaracaoPrestacaoServico();
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico();
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps = new tcInfRps();
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps = new tcIdentificacaoRps();
            // The RPS identification lets the caller match each returned NFS-e to the RPS it sent.
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero = nfseOrig.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero;
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie = nfseOrig.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie;
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo = nfseOrig.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo;
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.DataEmissao = nfseOrig.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.DataEmissao;
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.Status = nfseOrig.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.Status;
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Competencia = nfseOrig.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Competencia;
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.OptanteSimplesNacional = nfseOrig.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.OptanteSimplesNacional;
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.IncentivoFiscal = nfseOrig.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.IncentivoFiscal;
        }
        /// <summary>
        /// Builds the common cancellation reply as text from the provider's raw reply. Success is
        /// detected by the presence of any element named Numero, in any namespace, and the success
        /// body then comes from the caller's request. Otherwise every MensagemRetorno element is
        /// copied into a ListaMensagemRetorno. Exceptions raised inside the try, including
        /// unparsable reply text, become a fixed one-message reply with code E99 instead of
        /// reaching the caller.
        /// </summary>
        public string ConverteCancelarNfseRespostaOrig(string respPref, BeltaroCancelarNfseEnvio envio)
        {
            string strResposta = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With XmlResolver set to null, LoadXml fetches no external DTDs or entities named
                // in the reply.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(respPref);
                // The "*" namespace argument matches the local name in any namespace, so prefixed
                // and unprefixed Numero elements both count. One is enough.
                XmlNodeList xmlList = xmlDoc.GetElementsByTagName("Numero", "*");
                if (xmlList != null && xmlList.Count > 0)
                {
                    // The envelope declares the common namespace as default, so the
                    // RetCancelamento body written without a prefix falls in that namespace.
                    strResposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + MontaRetCancelamento(respPref, envio) + "</CancelarNfseResposta>";
                }
                else
                {
                    // With no Numero anywhere, messages are gathered from anywhere in the reply.
                    // When none are found, the reply is a ListaMensagemRetorno with no
                    // MensagemRetorno children.
                    XmlNodeList xmlRetorno = xmlDoc.GetElementsByTagName("MensagemRetorno", "*");
                    string strRegistros = "";

                    foreach (XmlNode node in xmlRetorno)
                    {
                        // Children are read by position, so the first three children of each
                        // message are taken as Codigo, Mensagem and Correcao whatever their names.
                        // A missing child becomes an empty string. The text is escaped again
                        // before it is written into the reply XML.
                        string codigo = (node.ChildNodes.Item(0) != null) ? System.Security.SecurityElement.Escape(node.ChildNodes.Item(0).InnerText) : "";
                        // Same rule as for the code: position two of the message's children,
                        // escaped, or an empty string when absent.
                        string mensagem = (node.ChildNodes.Item(1) != null) ? System.Security.SecurityElement.Escape(node.ChildNodes.Item(1).InnerText) : "";
                        string correcao = (node.ChildNodes.Item(2) != null) ? System.Security.SecurityElement.Escape(node.ChildNodes.Item(2).InnerText) : "";
                        // Each message is written with fixed element names in the common
                        // namespace, whatever names or prefixes the provider used.
                        strRegistros = strRegistros + "<MensagemRetorno>"
                            + "<Codigo>" + codigo + "</Codigo>"
                            + "<Mensagem>" + mensagem + "</Mensagem>"
                            + "<Correcao>" + correcao + "</Correcao>"
                            + "</MensagemRetorno>";
                    }
                    // Same envelope as the success branch. Only the body differs.
                    strResposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                        "<ListaMensagemRetorno>" + strRegistros + "</ListaMensagemRetorno>" +
                        "</CancelarNfseResposta>";
                }
            }
            catch
            {
                // The bare catch also covers failures inside MontaRetCancelamento, such as a
                // request without IdentificacaoNfse, as well as parsing errors. Only this fixed
                // line is logged, not the exception.
                Log.WriteLine("Nota com erro 2: catch");
                strResposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                        "<ListaMensagemRetorno>" +
                        "<MensagemRetorno>" +
                        "<Codigo>E99</Codigo>" +
                        "<Mensagem>Erro de exceção no plugin_desenvolve_cidade</Mensagem>" +
                        "<Correcao>Verficiar Log do integrador para identificar erro.</Correcao>" +
                        "</MensagemRetorno>" +
                        "</ListaMensagemRetorno>" +
                        "</CancelarNfseResposta>";
            }

            // Always a complete reply document, even on failure, so BeltaroCancelarNfse always has
            // text to log and return.
            return strResposta;
        }

        /// <summary>
        /// Writes the success body of the cancellation reply from the request, not from the
        /// provider's reply. The confirmation time is the local clock at the moment the reply is
        /// built, written with no time zone offset. The NFS-e number goes through
        /// VerificaNumeroNfseParam, keyed on the request's CpfCnpj text.
        /// </summary>
        private string MontaRetCancelamento(string respPrefeitura, BeltaroCancelarNfseEnvio envio)
        {
            // Number and CpfCnpj come from the caller's request. IdentificacaoNfse and its CpfCnpj
            // must be present, or the exception is caught by the caller's catch.
            string strNumeroNfse = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
            string strCnpj = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            // T is not a custom format specifier, so it is copied literally between date and time.
            // HH gives the 24-hour clock.
            string strDtConfirmacao = System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
			string strNumeroReal = VerificaNumeroNfseParam(strCnpj, strNumeroNfse);
			gsNumeroNota = strNumeroNfse;
            // The reply's CpfCnpj value sits in a Cnpj element regardless of the choice made in
            // the request. CodigoCancelamento is written as the fixed value 2, not copied from the
            // request. The NfseCancelamento version attribute is 2.01.
            return "<RetCancelamento><NfseCancelamento versao=\"2.01\"><Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>" + strNumeroReal + "</Numero><CpfCnpj><Cnpj>" + strCnpj + "</Cnpj></CpfCnpj><InscricaoMunicipal>" +
                envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal + "</InscricaoMunicipal><CodigoMunicipio>" + envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio.ToString() + "</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>2</CodigoCancelamento></InfPedidoCancelamento></Pedido><DataHora>" +
                strDtConfirmacao + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento>";
        }
        #endregion
    }
}
