using nfsecomum;
using nfsetipos;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using Xunit;

namespace tests
{
    public class TestesPlugin
    {
        private static readonly string pasta = AppDomain.CurrentDomain.BaseDirectory;
        private readonly IPluginSolucao plugin = new plugins.plugin_desenvolve_cidade();
        private readonly X509Certificate2 certificado = new X509Certificate2(Path.Combine(pasta, "certificado_teste.pfx"), "teste123");

        private static T Le<T>(string arquivo)
        {
            using (FileStream stm = File.OpenRead(Path.Combine(pasta, "exemplo", arquivo)))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stm);
        }

        [Fact]
        public void LoteSemDiscriminacaoEhRecusadoPeloEsquemaAntesDoEnvio()
        {
            EnviarLoteRpsEnvio lote = Le<EnviarLoteRpsEnvio>("enviar_lote.xml");
            foreach (tcDeclaracaoPrestacaoServico rps in lote.LoteRps.ListaRps)
                rps.InfDeclaracaoPrestacaoServico.Servico.Discriminacao = null;
            string resposta = "";

            Exception erro = Assert.ThrowsAny<Exception>(() => plugin.BeltaroEnviarLoteRps(
                new BeltaroEnviarLoteRpsEnvio { EnviarLoteRpsEnvio = lote, Ambiente = "h" }, "http://127.0.0.1:9/nfsd/IntegracaoNfsd", certificado, ref resposta));

            Assert.Contains("nfse_desenvolve_cidade.xsd", erro.Message);
            Assert.Contains("Discriminacao", erro.Message);
            Assert.Equal("", resposta);
        }
    }
}
