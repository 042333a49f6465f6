/*
 * Tests the plug-in through IPluginSolucao against a local ServidorNfsd.Servidor, one server per
 * test on a port picked when the test starts. Requests come from XML samples in the exemplo
 * folder, sometimes changed in a field or two. They go through the plug-in, which fills a ref
 * string with the response XML, and that string is deserialized into the nfsetipos response types
 * before the checks. Tests that need a note first send enviar_lote.xml and then query or cancel
 * it. Two tests call the response converters directly, without the server.
 */
using nfsecomum;
using nfsetipos;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using Xunit;

namespace tests
{
    /// <summary>
    /// Drives the plug-in as the integrator does (through IPluginSolucao, with the test
    /// certificate) against the stand-in web service, started for each test on a free port.
    /// </summary>
    public class TestesPlugin : IDisposable
    {
        /// <summary>
        /// Folder of the test assembly, where the certificate file and the exemplo samples are
        /// looked for.
        /// </summary>
        private static readonly string pasta = AppDomain.CurrentDomain.BaseDirectory;
        private readonly IPluginSolucao plugin = new plugins.plugin_desenvolve_cidade();
        private readonly X509Certificate2 certificado = new X509Certificate2(Path.Combine(pasta, "certificado_teste.pfx"), "teste123");
        /// <summary>
        /// xUnit builds a new TestesPlugin for every test, so each test gets its own server and
        /// URL.
        /// </summary>
        private readonly ServidorNfsd.Servidor servidor;
        private readonly string url;

        public TestesPlugin()
        {
            // Binding port 0 makes the system choose a free port; the listener is stopped at once
            // so that the server can bind that port itself.
            TcpListener sonda = new TcpListener(IPAddress.Loopback, 0);
            sonda.Start();
            int porta = ((IPEndPoint)sonda.LocalEndpoint).Port;
            sonda.Stop();
            servidor = new ServidorNfsd.Servidor(porta);
            servidor.Iniciar();
            url = "http://127.0.0.1:" + porta + "/nfsd/IntegracaoNfsd";
        }

        /// <summary>
        /// xUnit calls this after each test, which stops that test's server.
        /// </summary>
        public void Dispose()
        {
            servidor.Parar();
            // Environment variables belong to the whole process, so the value set by
            // NumeroDaNfseSegueOParametroPorCnpj is cleared here to keep it out of later tests.
            Environment.SetEnvironmentVariable("NFSE_NUMERO_NOTA_PREFEITURA", null);
        }

        /// <summary>
        /// Deserializes a sample file from exemplo into T; tests change the returned object before
        /// sending it.
        /// </summary>
        private static T Le<T>(string arquivo)
        {
            using (FileStream stm = File.OpenRead(Path.Combine(pasta, "exemplo", arquivo)))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stm);
        }

        private static T Des<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }

        /// <summary>
        /// All helpers pass Ambiente "h"; the plug-in writes the service's reply into resposta,
        /// which is then read as EnviarLoteRpsResposta.
        /// </summary>
        private EnviarLoteRpsResposta Envia(EnviarLoteRpsEnvio lote)
        {
            string resposta = "";
            plugin.BeltaroEnviarLoteRps(new BeltaroEnviarLoteRpsEnvio { EnviarLoteRpsEnvio = lote, Ambiente = "h" }, url, certificado, ref resposta);
            return Des<EnviarLoteRpsResposta>(resposta);
        }

        /// <summary>
        /// Items and ItemsElementName are parallel arrays, so the Protocolo value sits at the same
        /// index as its name. If the reply has no Protocolo, IndexOf gives -1 and the indexing
        /// throws.
        /// </summary>
        private static string Protocolo(EnviarLoteRpsResposta resposta)
        {
            return (string)resposta.Items[Array.IndexOf(resposta.ItemsElementName, ItemsChoiceType3.Protocolo)];
        }

        /// <summary>
        /// Reads the query sample and overwrites only its Protocolo, so the prestador comes from
        /// consultar_lote.xml.
        /// </summary>
        private ConsultarLoteRpsResposta ConsultaLote(string protocolo)
        {
            ConsultarLoteRpsEnvio consulta = Le<ConsultarLoteRpsEnvio>("consultar_lote.xml");
            consulta.Protocolo = protocolo;
            string resposta = "";
            plugin.BeltaroConsultarLoteRps(new BeltaroConsultarLoteRpsEnvio { ConsultarLoteRpsEnvio = consulta, Ambiente = "h" }, url, certificado, ref resposta);
            return Des<ConsultarLoteRpsResposta>(resposta);
        }

        /// <summary>
        /// Same as ConsultaLote, but replaces the RPS number in consultar_rps.xml.
        /// </summary>
        private ConsultarNfseRpsResposta ConsultaRps(string numero)
        {
            ConsultarNfseRpsEnvio consulta = Le<ConsultarNfseRpsEnvio>("consultar_rps.xml");
            consulta.IdentificacaoRps.Numero = numero;
            string resposta = "";
            plugin.BeltaroConsultarNfseRps(new BeltaroConsultarNfseRpsEnvio { ConsultarNfseRpsEnvio = consulta, Ambiente = "h" }, url, certificado, ref resposta);
            return Des<ConsultarNfseRpsResposta>(resposta);
        }

        private string Cancela()
        {
            string resposta = "";
            plugin.BeltaroCancelarNfse(new BeltaroCancelarNfseEnvio { CancelarNfseEnvio = Le<CancelarNfseEnvio>("cancelar.xml"), Ambiente = "h" }, url, certificado, ref resposta);
            return resposta;
        }

        /// <summary>
        /// Follows each note back to the RPS it came from, keeping the order of the reply.
        /// </summary>
        private static string[] NumerosRps(tcCompNfse[] notas)
        {
            return notas.Select(n => n.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero).ToArray();
        }

        [Fact]
        public void LoteSemDiscriminacaoEhRecusadoPeloEsquemaAntesDoEnvio()
        {
            EnviarLoteRpsEnvio lote = Le<EnviarLoteRpsEnvio>("enviar_lote.xml");
            foreach (tcDeclaracaoPrestacaoServico rps in lote.LoteRps.ListaRps)
                rps.InfDeclaracaoPrestacaoServico.Servico.Discriminacao = null;

            Exception erro = Assert.ThrowsAny<Exception>(() => Envia(lote));

            Assert.Contains("nfse_desenvolve_cidade.xsd", erro.Message);
            Assert.Contains("Discriminacao", erro.Message);
            // Sending the untouched lote after that still gets lote number "1" back and not E88
            // (see LoteRepetidoEhRecusado). This shows the invalid lote never reached the server.
            Assert.Equal("1", Envia(Le<EnviarLoteRpsEnvio>("enviar_lote.xml")).Items[0]);
        }

        [Fact]
        public void VersaoEUrls()
        {
            string versao = "", producao = "", homologacao = "";
            plugin.Versao(ref versao);
            plugin.RetornaURLs(ref producao, ref homologacao);

            Assert.Equal("7", versao);
            Assert.EndsWith("/nfsd/IntegracaoNfsd", producao);
            Assert.EndsWith("/nfsd/IntegracaoNfsd", homologacao);
        }

        [Fact]
        public void EnviarLoteDevolveNumeroDataEProtocolo()
        {
            EnviarLoteRpsResposta resposta = Envia(Le<EnviarLoteRpsEnvio>("enviar_lote.xml"));

            Assert.Equal(new[] { ItemsChoiceType3.NumeroLote, ItemsChoiceType3.DataRecebimento, ItemsChoiceType3.Protocolo }, resposta.ItemsElementName);
            Assert.Equal("1", resposta.Items[0]);
            Assert.False(string.IsNullOrEmpty(Protocolo(resposta)));

            EnviarLoteRpsEnvio tomadorSemUf = Le<EnviarLoteRpsEnvio>("enviar_lote.xml");
            // A new lote number keeps this second send from being refused as a repeat of lote 1.
            tomadorSemUf.LoteRps.NumeroLote = "2";
            tomadorSemUf.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Tomador.Endereco.Uf = null;
            Assert.False(string.IsNullOrEmpty(Protocolo(Envia(tomadorSemUf))));
        }

        [Fact]
        public void ConsultarLoteDevolveTodasAsNfseDoLote()
        {
            // Sends the sample lote and queries it by the protocol that came back.
            ConsultarLoteRpsResposta resposta = ConsultaLote(Protocolo(Envia(Le<EnviarLoteRpsEnvio>("enviar_lote.xml"))));

            // Situacao 4 with a ListaNfse: both RPS of the sample, "1" and "2", are expected back
            // as notes numbered "1" and "2".
            Assert.Equal(4, resposta.Situacao);
            tcCompNfse[] notas = ((ConsultarLoteRpsRespostaListaNfse)resposta.Item).CompNfse;
            Assert.Equal(new[] { "1", "2" }, NumerosRps(notas));
            Assert.Equal(new[] { "1", "2" }, notas.Select(n => n.Nfse.InfNfse.Numero));
        }

        [Fact]
        public void ConsultarNfseRpsDevolveANotaDoRps()
        {
            Envia(Le<EnviarLoteRpsEnvio>("enviar_lote.xml"));

            // Asks for RPS "2" of the lote just sent and expects note "2", with a verification
            // code.
            tcInfNfse nfse = ((tcCompNfse)ConsultaRps("2").Item).Nfse.InfNfse;

            Assert.Equal("2", nfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero);
            Assert.Equal("2", nfse.Numero);
            Assert.False(string.IsNullOrEmpty(nfse.CodigoVerificacao));
        }

        [Fact]
        public void CancelarNfseDevolveAConfirmacao()
        {
            Envia(Le<EnviarLoteRpsEnvio>("enviar_lote.xml"));

            // Cancels the note named in cancelar.xml after the lote has issued it.
            string resposta = Cancela();

            // The test checks the raw XML string, so it also fixes the element order and the
            // absence of whitespace in the confirmation.
            Assert.Contains("<Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>1</Numero><CpfCnpj><Cnpj>11222333000181</Cnpj>", resposta);
        }

        [Fact]
        public void ConsultarNfseNaoEhOferecidaParaOMunicipio()
        {
            string resposta = "";
            // The reply must be exactly the text Rotinas.OperacaoNaoImplementada gives for
            // "ConsultarNfse".
            plugin.BeltaroConsultarNfse(new BeltaroConsultarNfseEnvio { ConsultarNfseEnvio = Le<ConsultarNfseEnvio>("consultar_nfse.xml"), Ambiente = "h" }, url, certificado, ref resposta);

            Assert.Equal(Rotinas.OperacaoNaoImplementada("ConsultarNfse"), resposta);
        }

        [Fact]
        public void LoteRepetidoEhRecusado()
        {
            Envia(Le<EnviarLoteRpsEnvio>("enviar_lote.xml"));

            // The same lote number sent a second time is expected to get only a
            // ListaMensagemRetorno, with code E88 and no protocol.
            EnviarLoteRpsResposta resposta = Envia(Le<EnviarLoteRpsEnvio>("enviar_lote.xml"));

            Assert.Equal(ItemsChoiceType3.ListaMensagemRetorno, resposta.ItemsElementName.Single());
            Assert.Equal("E88", ((ListaMensagemRetorno)resposta.Items[0]).MensagemRetorno[0].Codigo);
        }

        [Fact]
        public void RpsJaEmitidoDevolveOsErrosDoLoteNaConsulta()
        {
            Envia(Le<EnviarLoteRpsEnvio>("enviar_lote.xml"));
            // Same RPS numbers as the first lote but lote number 2. The send itself is expected to
            // give a protocol, and the refusal only shows up in the query.
            EnviarLoteRpsEnvio outroLote = Le<EnviarLoteRpsEnvio>("enviar_lote.xml");
            outroLote.LoteRps.NumeroLote = "2";

            ConsultarLoteRpsResposta resposta = ConsultaLote(Protocolo(Envia(outroLote)));

            // Situacao 3 with a ListaMensagemRetornoLote is expected: one E10 per RPS, tied to RPS
            // numbers "1" and "2".
            Assert.Equal(3, resposta.Situacao);
            tcMensagemRetornoLote[] erros = ((ListaMensagemRetornoLote)resposta.Item).MensagemRetorno;
            Assert.Equal(new[] { "1", "2" }, erros.Select(e => e.IdentificacaoRps.Numero));
            Assert.All(erros, e => Assert.Equal("E10", e.Codigo));
        }

        [Fact]
        public void ProtocoloDesconhecidoDaSituacao3ComAMensagem()
        {
            // No lote was sent in this test, so protocol "999" is unknown. The expected reply is
            // Situacao 3 with the general ListaMensagemRetorno (E86), not the per-RPS list.
            ConsultarLoteRpsResposta resposta = ConsultaLote("999");

            Assert.Equal(3, resposta.Situacao);
            Assert.Equal("E86", ((ListaMensagemRetorno)resposta.Item).MensagemRetorno[0].Codigo);
        }

        [Fact]
        public void RpsSemNfseDevolveMensagem()
        {
            // Nothing was sent, so RPS "7" has no note and E4 is expected.
            Assert.Equal("E4", ((ListaMensagemRetorno)ConsultaRps("7").Item).MensagemRetorno[0].Codigo);
        }

        [Fact]
        public void SegundoCancelamentoDaMesmaNotaEhRecusado()
        {
            Envia(Le<EnviarLoteRpsEnvio>("enviar_lote.xml"));
            Cancela();

            // The first cancellation succeeds, and the second for the same note is expected to
            // return E79 with no confirmation.
            string resposta = Cancela();

            Assert.Contains("<ListaMensagemRetorno><MensagemRetorno><Codigo>E79</Codigo>", resposta);
            Assert.DoesNotContain("Confirmacao", resposta);
        }

        [Fact]
        public void RespostaDeCancelamentoIlegivelDaE99EMensagensSaemComoXmlValido()
        {
            // Calls the converter directly, with no server and an envio that has no Ambiente.
            plugins.plugin_desenvolve_cidade conversor = new plugins.plugin_desenvolve_cidade();
            BeltaroCancelarNfseEnvio envio = new BeltaroCancelarNfseEnvio { CancelarNfseEnvio = Le<CancelarNfseEnvio>("cancelar.xml") };

            // Text that is not the expected XML is turned into a message list with code E99
            // instead of an exception.
            string resposta = conversor.ConverteCancelarNfseRespostaOrig("<html>502 Bad Gateway", envio);
            Assert.Contains("<Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_desenvolve_cidade</Mensagem>", resposta);

            // The service's message has escaped &, < and >. Deserializing the converted reply must
            // give back the plain characters, so the output has to be escaped again.
            resposta = conversor.ConverteCancelarNfseRespostaOrig("<ListaMensagemRetorno><MensagemRetorno><Codigo>E12</Codigo><Mensagem>Prestador &amp; tomador &lt;iguais&gt;</Mensagem><Correcao>Corrija</Correcao></MensagemRetorno></ListaMensagemRetorno>", envio);
            Assert.Equal("Prestador & tomador <iguais>", ((ListaMensagemRetorno)Des<CancelarNfseResposta>(resposta).Item).MensagemRetorno[0].Mensagem);
        }

        [Fact]
        public void NumeroDaNfseSegueOParametroPorCnpj()
        {
            Envia(Le<EnviarLoteRpsEnvio>("enviar_lote.xml"));
            // Without the variable, the note keeps the number "1".
            Assert.Equal("1", ((tcCompNfse)ConsultaRps("1").Item).Nfse.InfNfse.Numero);

            // A semicolon-separated list of CNPJs. The note was issued before the variable was
            // set, so the different number must come from reading the variable at query time.
            Environment.SetEnvironmentVariable("NFSE_NUMERO_NOTA_PREFEITURA", "99888777000166;11222333000181");

            Assert.Equal("202600000000001", ((tcCompNfse)ConsultaRps("1").Item).Nfse.InfNfse.Numero);
        }

        [Fact]
        public void EnviarSincronoDevolveAsNfseDoLote()
        {
            string resposta = "";
            // Uses its own sample, whose RPS are 3 and 4. The reply is expected in the form of a
            // lote query (ConsultarLoteRpsResposta) with Situacao 4, not an EnviarLoteRpsResposta.
            plugin.BeltaroEnviarLoteRpsSincrono(new BeltaroEnviarLoteRpsEnvio { EnviarLoteRpsEnvio = Le<EnviarLoteRpsEnvio>("enviar_lote_sincrono.xml"), Ambiente = "h" }, url, certificado, 3, 10, ref resposta);

            ConsultarLoteRpsResposta lote = Des<ConsultarLoteRpsResposta>(resposta);
            Assert.Equal(4, lote.Situacao);
            Assert.Equal(new[] { "3", "4" }, NumerosRps(((ConsultarLoteRpsRespostaListaNfse)lote.Item).CompNfse));
        }

        [Fact]
        public void EnviarSincronoDeLoteRecusadoDevolveARespostaDoEnvio()
        {
            BeltaroEnviarLoteRpsEnvio envio = new BeltaroEnviarLoteRpsEnvio { EnviarLoteRpsEnvio = Le<EnviarLoteRpsEnvio>("enviar_lote.xml"), Ambiente = "h" };
            string resposta = "";
            // The first send takes lote number 1.
            plugin.BeltaroEnviarLoteRpsSincrono(envio, url, certificado, 3, 10, ref resposta);

            // Resending the same envio is refused as a repeat. In that case the result is the send
            // reply with E88 instead of a lote query.
            plugin.BeltaroEnviarLoteRpsSincrono(envio, url, certificado, 3, 10, ref resposta);

            Assert.Equal("E88", ((ListaMensagemRetorno)Des<EnviarLoteRpsResposta>(resposta).Items[0]).MensagemRetorno[0].Codigo);
        }

        [Fact]
        public void ConverteCancelarNfseRespostaTipada()
        {
            plugins.plugin_desenvolve_cidade conversor = new plugins.plugin_desenvolve_cidade();
            // The plug-in's own nfse_desenvolve_cidade types, read from hand-written XML: one
            // confirmation given with a Cpf and one message list.
            plugins.nfse_desenvolve_cidade.CancelarNfseResposta confirmacao = Des<plugins.nfse_desenvolve_cidade.CancelarNfseResposta>(
                "<CancelarNfseResposta xmlns='http://www.abrasf.org.br/nfse.xsd'><RetCancelamento><Confirmacao><Pedido><InfPedidoCancelamento Id='c1'><IdentificacaoNfse>"
                + "<Numero>202600000000001</Numero><CpfCnpj><Cpf>12345678909</Cpf></CpfCnpj><CodigoMunicipio>4118204</CodigoMunicipio></IdentificacaoNfse>"
                + "<CodigoCancelamento>1</CodigoCancelamento></InfPedidoCancelamento></Pedido><DataHora>2026-12-14T10:00:00</DataHora></Confirmacao></RetCancelamento></CancelarNfseResposta>");
            plugins.nfse_desenvolve_cidade.CancelarNfseResposta mensagens = Des<plugins.nfse_desenvolve_cidade.CancelarNfseResposta>(
                "<CancelarNfseResposta xmlns='http://www.abrasf.org.br/nfse.xsd'><ListaMensagemRetorno><MensagemRetorno><Codigo>E79</Codigo><Mensagem>Cancelada</Mensagem></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>");

            tcConfirmacaoCancelamento convertida = ((tcCancelamentoNfse[])conversor.ConverteCancelarNfseResposta(confirmacao).Item)[0].Confirmacao;
            ListaMensagemRetorno lista = (ListaMensagemRetorno)conversor.ConverteCancelarNfseResposta(mensagens).Item;

            // The Cpf choice must survive the conversion into tcCpfCnpj, and the long note number
            // must come through as it was.
            Assert.Equal(ItemChoiceType.Cpf, convertida.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName);
            Assert.Equal("12345678909", convertida.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item);
            Assert.Equal("202600000000001", convertida.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
            Assert.Equal(new DateTime(2026, 12, 14, 10, 0, 0), convertida.DataHora);
            Assert.Equal("E79", lista.MensagemRetorno.Single().Codigo);
        }
    }
}
