/*
 * Reads one request file, deserializes it into the matching request type, pairs it with the
 * environment code and hands it to the plug-in through IPluginSolucao, which fills the reply
 * string that is then printed. Endpoint, environment code, certificate, password and retry
 * settings come from environment variables with defaults, so the command line carries only the
 * operation and the file.
 */
using nfsecomum;
using nfsetipos;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;

// The integrator's part and no more: reads a standard request file, wraps it with Ambiente, calls
// plugin_desenvolve_cidade through IPluginSolucao and prints the reply.
namespace exemplo
{
    public class Programa
    {
        public static int Main(string[] args)
        {
            // Only versao runs without a file; any other word needs args[1], so enviar alone
            // prints usage and exits 1, while an unknown word given with a file reaches the
            // default case.
            if (args.Length < 1 || (args[0] != "versao" && args.Length < 2))
            {
                Console.Error.WriteLine("uso: exemplo.exe versao | enviar | enviar-sincrono | consultar-lote | consultar-rps | consultar-nfse | cancelar ARQUIVO.xml");
                return 1;
            }
            IPluginSolucao plugin = new plugins.plugin_desenvolve_cidade();
            string url = Configuracao("NFSD_URL", "http://127.0.0.1:8090/nfsd/IntegracaoNfsd");
            string ambiente = Configuracao("NFSD_AMBIENTE", "h");
            string arquivoCertificado = Configuracao("NFSD_CERTIFICADO", "");
            // An unset NFSD_CERTIFICADO gives a null certificate for every call; otherwise the
            // file is opened with NFSD_SENHA, empty when unset, and a bad path or password throws
            // here, before any operation, versao included.
            X509Certificate2 certificado = arquivoCertificado == "" ? null : new X509Certificate2(arquivoCertificado, Configuracao("NFSD_SENHA", ""));
            string resposta = "";

            switch (args[0])
            {
                case "versao":
                    string versao = "", producao = "", homologacao = "";
                    plugin.Versao(ref versao);
                    plugin.RetornaURLs(ref producao, ref homologacao);
                    resposta = "Versao: " + versao + Environment.NewLine + "Producao: " + producao + Environment.NewLine + "Homologacao: " + homologacao;
                    break;
                case "enviar":
                    plugin.BeltaroEnviarLoteRps(new BeltaroEnviarLoteRpsEnvio { EnviarLoteRpsEnvio = Le<EnviarLoteRpsEnvio>(args[1]), Ambiente = ambiente }, url, certificado, ref resposta);
                    break;
                case "enviar-sincrono":
                    // int.Parse throws FormatException on a non-numeric NFSD_TENTATIVAS or
                    // NFSD_INTERVALO; both values go to the plug-in as they stand.
                    plugin.BeltaroEnviarLoteRpsSincrono(new BeltaroEnviarLoteRpsEnvio { EnviarLoteRpsEnvio = Le<EnviarLoteRpsEnvio>(args[1]), Ambiente = ambiente }, url, certificado,
                        int.Parse(Configuracao("NFSD_TENTATIVAS", "5")), int.Parse(Configuracao("NFSD_INTERVALO", "1000")), ref resposta);
                    break;
                case "consultar-lote":
                    plugin.BeltaroConsultarLoteRps(new BeltaroConsultarLoteRpsEnvio { ConsultarLoteRpsEnvio = Le<ConsultarLoteRpsEnvio>(args[1]), Ambiente = ambiente }, url, certificado, ref resposta);
                    break;
                case "consultar-rps":
                    plugin.BeltaroConsultarNfseRps(new BeltaroConsultarNfseRpsEnvio { ConsultarNfseRpsEnvio = Le<ConsultarNfseRpsEnvio>(args[1]), Ambiente = ambiente }, url, certificado, ref resposta);
                    break;
                case "consultar-nfse":
                    plugin.BeltaroConsultarNfse(new BeltaroConsultarNfseEnvio { ConsultarNfseEnvio = Le<ConsultarNfseEnvio>(args[1]), Ambiente = ambiente }, url, certificado, ref resposta);
                    break;
                case "cancelar":
                    plugin.BeltaroCancelarNfse(new BeltaroCancelarNfseEnvio { CancelarNfseEnvio = Le<CancelarNfseEnvio>(args[1]), Ambiente = ambiente }, url, certificado, ref resposta);
                    break;
                default:
                    Console.Error.WriteLine("operação desconhecida: " + args[0]);
                    return 1;
            }
            Console.WriteLine(resposta);
            return 0;
        }

        private static string Configuracao(string variavel, string padrao)
        {
            // The default applies only when the variable is not set at all.
            return Environment.GetEnvironmentVariable(variavel) ?? padrao;
        }

        /// <summary>
        /// XmlSerializer needs the file's root element to match T's root name and namespace, or
        /// Deserialize throws InvalidOperationException; using closes the file either way.
        /// </summary>
        private static T Le<T>(string arquivo)
        {
            using (FileStream stm = File.OpenRead(arquivo))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stm);
            }
        }
    }
}
