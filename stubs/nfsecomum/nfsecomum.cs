using nfsetipos;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Schema;

// Stand-in for the integrator's nfsecomum library: the plug-in interface and the helpers a
// plug-in calls (log, XML signing, schema validation and the fixed replies).
namespace nfsecomum
{
    /// <summary>
    /// The operations the integrator calls on an NFS-e plug-in.
    /// </summary>
    public interface IPluginSolucao
    {
        void Versao(ref string versao);
        void RetornaURLs(ref string producao, ref string homologacao);
        void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta);
        void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
    }

    public static class Log
    {
        /// <summary>
        /// Appends the line, after the date and time, to integrador.log in the program's folder.
        /// </summary>
        public static void WriteLine(string linha)
        {
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "integrador.log"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + linha + Environment.NewLine);
        }
    }

    public static class AssinadorXml
    {
        /// <summary>
        /// Signs every element named tag with an enveloped RSA-SHA1 signature. The reference is
        /// "#" plus the element's atributoId attribute, or "" (the whole document) when atributoId
        /// is null. The Signature goes into the element named tagDestino, or into the signed
        /// element's parent when tagDestino is null.
        /// </summary>
        public static void AssinaXML(X509Certificate2 certificado, string tag, string atributoId, string tagDestino, ref XmlDocument doc)
        {
            foreach (XmlElement elemento in doc.GetElementsByTagName(tag, "*"))
            {
                SignedXml assinatura = new SignedXml(doc);
                assinatura.SigningKey = certificado.PrivateKey;
                assinatura.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
                assinatura.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
                Reference referencia = new Reference(atributoId == null ? "" : "#" + elemento.GetAttribute(atributoId));
                referencia.DigestMethod = SignedXml.XmlDsigSHA1Url;
                referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                referencia.AddTransform(new XmlDsigC14NTransform());
                assinatura.AddReference(referencia);
                assinatura.KeyInfo = new KeyInfo();
                assinatura.KeyInfo.AddClause(new KeyInfoX509Data(certificado));
                assinatura.ComputeSignature();
                XmlNode destino = tagDestino == null ? elemento.ParentNode : doc.GetElementsByTagName(tagDestino, "*")[0];
                destino.AppendChild(doc.ImportNode(assinatura.GetXml(), true));
            }
        }
    }

    public static class ValidadorXml
    {
        /// <summary>
        /// Validates doc against the schema file found beside the calling plug-in's assembly, and
        /// throws one exception listing every error.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ValidaXML(string ns, string arquivoXsd, XmlDocument doc)
        {
            string pasta = Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetCallingAssembly().CodeBase).LocalPath);
            doc.Schemas = new XmlSchemaSet();
            doc.Schemas.Add(ns, Path.Combine(pasta, arquivoXsd));
            StringBuilder erros = new StringBuilder();
            doc.Validate((sender, e) => erros.AppendLine(e.Message));
            if (erros.Length > 0)
                throw new Exception("XML invalido segundo " + arquivoXsd + ":" + Environment.NewLine + erros);
        }
    }

    public static class Rotinas
    {
        /// <summary>
        /// The standard reply for an operation that the city's web service does not offer.
        /// </summary>
        public static string OperacaoNaoImplementada(string operacao)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><" + operacao + "Resposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                "<ListaMensagemRetorno><MensagemRetorno><Codigo>E999</Codigo>" +
                "<Mensagem>Operação " + operacao + " não disponível para este município.</Mensagem>" +
                "<Correcao>Use as operações oferecidas pelo município.</Correcao></MensagemRetorno></ListaMensagemRetorno>" +
                "</" + operacao + "Resposta>";
        }
    }
}
