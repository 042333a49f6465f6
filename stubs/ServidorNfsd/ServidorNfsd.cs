/*
 * Answers the four operations the proxies call from state kept in memory for one run, one request
 * at a time; the protocols, note numbers, verification codes and error codes it returns are
 * produced here and tell nothing of what the real service returns.
 */
using plugins.nfse_desenvolve_cidade;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

// Stand-in for the Desenvolve Cidade city hall's NFS-e web service: an HttpListener on
// http://127.0.0.1:PORTA/nfsd/IntegracaoNfsd answering the four SOAP operations the plug-in calls,
// from what it was sent, kept in memory while it runs. It reads and writes the provider documents
// with the plug-in's own nfse_desenvolve_cidade classes.
namespace ServidorNfsd
{
    public class Servidor
    {
        private const string NAMESPACE_SERVICO = "http://ws.integracao.nfsd.desenvolve/";
        private readonly HttpListener ouvinte = new HttpListener();
        private readonly HashSet<string> lotesRecebidos = new HashSet<string>();
        // Protocolo -> the lot's ListaNfse, or its ListaMensagemRetornoLote when it had errors.
        private readonly Dictionary<string, object> lotes = new Dictionary<string, object>();
        private readonly Dictionary<string, tcCompNfse> notasPorRps = new Dictionary<string, tcCompNfse>();
        private readonly Dictionary<string, tcCompNfse> notasPorNumero = new Dictionary<string, tcCompNfse>();
        private readonly HashSet<string> notasCanceladas = new HashSet<string>();
        private long sequenciaNfse;
        private long sequenciaProtocolo;

        public Servidor(int porta)
        {
            ouvinte.Prefixes.Add("http://127.0.0.1:" + porta + "/nfsd/IntegracaoNfsd/");
        }

        public static void Main(string[] args)
        {
            new Servidor(int.Parse(args[0])).Iniciar();
            Console.WriteLine("ServidorNfsd ouvindo em http://127.0.0.1:" + args[0] + "/nfsd/IntegracaoNfsd");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening; requests are answered one at a time on a background thread.
        /// </summary>
        public void Iniciar()
        {
            ouvinte.Start();
            Thread atendimento = new Thread(() =>
            {
                while (ouvinte.IsListening)
                {
                    HttpListenerContext contexto;
                    try { contexto = ouvinte.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    Atende(contexto);
                }
            });
            atendimento.IsBackground = true;
            atendimento.Start();
        }

        public void Parar()
        {
            ouvinte.Close();
        }

        private void Atende(HttpListenerContext contexto)
        {
            string corpo;
            int status = 200;
            try
            {
                XmlDocument envelope = new XmlDocument();
                envelope.Load(contexto.Request.InputStream);
                XmlElement operacao = (XmlElement)envelope.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
                string xml = operacao.GetElementsByTagName("xml")[0].InnerText;
                ListaMensagemRetorno assinaturaInvalida = ConfereAssinaturas(xml);
                object retorno;
                switch (operacao.LocalName)
                {
                    case "enviarLoteRpsEnvio":
                        retorno = assinaturaInvalida == null ? EnviarLote(Le<EnviarLoteRpsEnvio>(xml)) : RecusaLote(assinaturaInvalida);
                        break;
                    case "consultarLoteRpsEnvio":
                        retorno = assinaturaInvalida == null ? ConsultarLote(Le<ConsultarLoteRpsEnvio>(xml)) : new ConsultarLoteRpsResposta { Item = assinaturaInvalida };
                        break;
                    case "consultarNfseRpsEnvio":
                        retorno = assinaturaInvalida == null ? ConsultarNfseRps(Le<ConsultarNfseRpsEnvio>(xml)) : new ConsultarNfseRpsResposta { Item = assinaturaInvalida };
                        break;
                    case "cancelarNfseEnvio":
                        retorno = assinaturaInvalida == null ? Cancelar(Le<CancelarNfseEnvio>(xml)) : new CancelarNfseResposta { Item = assinaturaInvalida };
                        break;
                    default:
                        throw new InvalidOperationException("Operação desconhecida: " + operacao.LocalName);
                }
                corpo = "<ns2:" + operacao.LocalName + "Response xmlns:ns2=\"" + NAMESPACE_SERVICO + "\"><return>"
                    + System.Security.SecurityElement.Escape(Escreve(retorno)) + "</return></ns2:" + operacao.LocalName + "Response>";
            }
            catch (Exception ex)
            {
                status = 500;
                corpo = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>"
                    + System.Security.SecurityElement.Escape(ex.Message) + "</faultstring></soap:Fault>";
            }
            byte[] resposta = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + corpo + "</soap:Body></soap:Envelope>");
            contexto.Response.StatusCode = status;
            contexto.Response.ContentType = "text/xml; charset=utf-8";
            contexto.Response.ContentLength64 = resposta.Length;
            contexto.Response.OutputStream.Write(resposta, 0, resposta.Length);
            contexto.Response.Close();
        }

        private EnviarLoteRpsResposta EnviarLote(EnviarLoteRpsEnvio envio)
        {
            tcLoteRps lote = envio.LoteRps;
            string cnpj = lote.CpfCnpj.Item;
            if (!lotesRecebidos.Add(cnpj + "|" + lote.NumeroLote))
            {
                return RecusaLote(Mensagem("E88", "Lote " + lote.NumeroLote + " já recebido para este prestador."));
            }
            EnviarLoteRpsResposta resposta = new EnviarLoteRpsResposta();
            string protocolo = (++sequenciaProtocolo).ToString("D15");

            List<tcMensagemRetornoLote> erros = new List<tcMensagemRetornoLote>();
            foreach (tcDeclaracaoPrestacaoServico rps in lote.ListaRps)
            {
                tcIdentificacaoRps identificacao = rps.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps;
                if (notasPorRps.ContainsKey(ChaveRps(cnpj, identificacao)))
                {
                    tcMensagemRetornoLote erro = new tcMensagemRetornoLote();
                    erro.IdentificacaoRps = identificacao;
                    erro.Codigo = "E10";
                    erro.Mensagem = "RPS " + identificacao.Numero + " série " + identificacao.Serie + " já convertido em NFS-e.";
                    erros.Add(erro);
                }
            }
            if (erros.Count > 0)
            {
                ListaMensagemRetornoLote listaErros = new ListaMensagemRetornoLote();
                listaErros.MensagemRetorno = erros.ToArray();
                lotes[protocolo] = listaErros;
            }
            else
            {
                ConsultarLoteRpsRespostaListaNfse listaNfse = new ConsultarLoteRpsRespostaListaNfse();
                listaNfse.CompNfse = new tcCompNfse[lote.ListaRps.Length];
                for (int i = 0; i < lote.ListaRps.Length; i++)
                {
                    listaNfse.CompNfse[i] = GeraNfse(cnpj, lote.ListaRps[i]);
                }
                lotes[protocolo] = listaNfse;
            }

            resposta.Items = new object[] { lote.NumeroLote, DateTime.Now, protocolo };
            resposta.ItemsElementName = new ItemsChoiceType3[] { ItemsChoiceType3.NumeroLote, ItemsChoiceType3.DataRecebimento, ItemsChoiceType3.Protocolo };
            return resposta;
        }

        private static EnviarLoteRpsResposta RecusaLote(ListaMensagemRetorno erros)
        {
            EnviarLoteRpsResposta resposta = new EnviarLoteRpsResposta();
            resposta.Items = new object[] { erros };
            resposta.ItemsElementName = new ItemsChoiceType3[] { ItemsChoiceType3.ListaMensagemRetorno };
            return resposta;
        }

        /// <summary>
        /// Checks every ds:Signature in the document against the certificate in its KeyInfo.
        /// Returns the error list for the first one that fails, or null when all verify (or there
        /// are none).
        /// </summary>
        private static ListaMensagemRetorno ConfereAssinaturas(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            doc.LoadXml(xml);
            foreach (XmlElement elemento in doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl))
            {
                SignedXml assinatura = new SignedXml(doc);
                assinatura.LoadXml(elemento);
                if (!assinatura.CheckSignature())
                {
                    string referencia = ((Reference)assinatura.SignedInfo.References[0]).Uri;
                    return Mensagem("E160", "Assinatura digital inválida (referência \"" + referencia + "\").");
                }
            }
            return null;
        }

        /// <summary>
        /// Issues the NFS-e of one declaration: number as the RPS's year + 11-digit sequence, and a
        /// verification code taken from a hash of the note's own data.
        /// </summary>
        private tcCompNfse GeraNfse(string cnpj, tcDeclaracaoPrestacaoServico rps)
        {
            tcInfNfse inf = new tcInfNfse();
            inf.Numero = rps.InfDeclaracaoPrestacaoServico.Rps.DataEmissao.Year + (++sequenciaNfse).ToString("D11");
            inf.Id = "Nfse" + inf.Numero;
            inf.DataEmissao = DateTime.Now;
            inf.PrestadorServico = new tcDadosPrestador();
            inf.PrestadorServico.IdentificacaoPrestador = rps.InfDeclaracaoPrestacaoServico.Prestador;
            inf.DeclaracaoPrestacaoServico = rps;
            string chave = ChaveRps(cnpj, rps.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps);
            using (SHA1 sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(inf.Numero + "|" + chave + "|" + inf.DataEmissao.ToString("o")));
                inf.CodigoVerificacao = BitConverter.ToString(hash, 0, 4).Replace("-", "");
            }
            tcCompNfse comp = new tcCompNfse();
            comp.Nfse = new tcNfse();
            comp.Nfse.InfNfse = inf;
            notasPorRps[chave] = comp;
            notasPorNumero[cnpj + "|" + inf.Numero] = comp;
            return comp;
        }

        private ConsultarLoteRpsResposta ConsultarLote(ConsultarLoteRpsEnvio consulta)
        {
            ConsultarLoteRpsResposta resposta = new ConsultarLoteRpsResposta();
            object item;
            resposta.Item = lotes.TryGetValue(consulta.Protocolo, out item)
                ? item
                : Mensagem("E86", "Protocolo " + consulta.Protocolo + " não encontrado.");
            return resposta;
        }

        private ConsultarNfseRpsResposta ConsultarNfseRps(ConsultarNfseRpsEnvio consulta)
        {
            ConsultarNfseRpsResposta resposta = new ConsultarNfseRpsResposta();
            tcCompNfse comp;
            resposta.Item = notasPorRps.TryGetValue(ChaveRps(consulta.Prestador.CpfCnpj.Item, consulta.IdentificacaoRps), out comp)
                ? (object)comp
                : Mensagem("E4", "RPS " + consulta.IdentificacaoRps.Numero + " não convertido em NFS-e para este prestador.");
            return resposta;
        }

        private CancelarNfseResposta Cancelar(CancelarNfseEnvio envio)
        {
            tcIdentificacaoNfse nfse = envio.Pedido.InfPedidoCancelamento.IdentificacaoNfse;
            string chave = nfse.CpfCnpj.Item + "|" + nfse.Numero;
            CancelarNfseResposta resposta = new CancelarNfseResposta();
            if (!notasPorNumero.ContainsKey(chave))
            {
                resposta.Item = Mensagem("E78", "NFS-e " + nfse.Numero + " não encontrada para este prestador.");
            }
            else if (!notasCanceladas.Add(chave))
            {
                resposta.Item = Mensagem("E79", "NFS-e " + nfse.Numero + " já está cancelada.");
            }
            else
            {
                tcCancelamentoNfse cancelamento = new tcCancelamentoNfse();
                cancelamento.Confirmacao = new tcConfirmacaoCancelamento();
                cancelamento.Confirmacao.Pedido = envio.Pedido;
                cancelamento.Confirmacao.DataHora = DateTime.Now;
                resposta.Item = cancelamento;
            }
            return resposta;
        }

        private static string ChaveRps(string cnpj, tcIdentificacaoRps rps)
        {
            return cnpj + "|" + rps.Numero + "|" + rps.Serie + "|" + rps.Tipo;
        }

        private static ListaMensagemRetorno Mensagem(string codigo, string texto)
        {
            tcMensagemRetorno mensagem = new tcMensagemRetorno();
            mensagem.Codigo = codigo;
            mensagem.Mensagem = texto;
            mensagem.Correcao = "Verifique os dados enviados.";
            ListaMensagemRetorno lista = new ListaMensagemRetorno();
            lista.MensagemRetorno = new tcMensagemRetorno[] { mensagem };
            return lista;
        }

        private static T Le<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }

        private static string Escreve(object documento)
        {
            MemoryStream stm = new MemoryStream();
            new XmlSerializer(documento.GetType()).Serialize(stm, documento);
            return Encoding.UTF8.GetString(stm.ToArray());
        }
    }
}
