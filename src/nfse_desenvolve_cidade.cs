/*
 * Maps the request and reply documents of the NFS-e service onto classes that XmlSerializer reads
 * and writes, all in the ABRASF namespace: the four requests (send lot, query lot, query by RPS,
 * cancel), their replies, and the nested blocks they share. With no Order set, elements are
 * written in the order the fields are declared, so reordering fields changes the XML. Optional
 * value-type elements are paired with an ignored ...Specified flag, Cpf/Cnpj uses a choice
 * identifier, and replies whose body varies hold it in an object Item or Items.
 */
using System;
using System.Xml.Serialization;

// The provider's XML types (ABRASF 2.03 layout of the Desenvolve Cidade web service), written as
// xsd.exe writes them from nfse_desenvolve_cidade.xsd, with only the members the plug-in uses.
namespace plugins.nfse_desenvolve_cidade
{
    /// <summary>
    /// Root of the lot request: XmlRoot gives it this element name in the ABRASF namespace, and a
    /// document whose root has another name or namespace makes the server's Le&lt;T&gt; throw
    /// InvalidOperationException.
    /// </summary>
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcLoteRps
    {
        /// <summary>
        /// Held as text, so the number is carried as written; the server joins this text with the
        /// CNPJ to tell a lot sent twice from a new one.
        /// </summary>
        [XmlElement(DataType = "nonNegativeInteger")]
        public string NumeroLote;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// A plain int with no Specified flag, so it is always written, as 0 when never set.
        /// </summary>
        public int QuantidadeRps;
        /// <summary>
        /// Written as a ListaRps wrapper with one Rps child per entry; with IsNullable = false a
        /// null entry is left out rather than written as xsi:nil, an empty array writes an empty
        /// ListaRps, and a null array writes none.
        /// </summary>
        [XmlArrayItem("Rps", IsNullable = false)]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
        /// <summary>
        /// Id and versao become attributes of LoteRps, and a null string leaves its attribute out;
        /// an XML signature names the element it signs by this Id after a # in its Reference URI.
        /// </summary>
        [XmlAttribute]
        public string Id;
        [XmlAttribute(DataType = "token")]
        public string versao;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcCpfCnpj
    {
        /// <summary>
        /// One text value written under the element name ItemElementName selects. Deserialize sets
        /// ItemElementName from the element it found; on write it must be set, and since Cnpj is
        /// the enum's value 0, a new tcCpfCnpj writes a Cnpj element unless changed to Cpf.
        /// </summary>
        [XmlElement("Cnpj", typeof(string))]
        [XmlElement("Cpf", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    /// <summary>
    /// Drives only the choice above; its member names must match the XmlElement names there, and
    /// IncludeInSchema = false keeps it out of exported schemas.
    /// </summary>
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd", IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        Cnpj,
        Cpf,
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        /// <summary>
        /// DataType date writes only the yyyy-MM-dd part and drops the time; as a value type, an
        /// unset Competencia is written as DateTime.MinValue's date, not omitted.
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime Competencia;
        public tcDadosServico Servico;
        public tcIdentificacaoPrestador Prestador;
        public tcDadosTomador Tomador;
        /// <summary>
        /// Written only when RegimeEspecialTributacaoSpecified is true, and Deserialize sets that
        /// flag when the element is present; OptanteSimplesNacional and IncentivoFiscal have no
        /// flag, so they always go out, as 0 when unset.
        /// </summary>
        public sbyte RegimeEspecialTributacao;
        [XmlIgnore]
        public bool RegimeEspecialTributacaoSpecified;
        public sbyte OptanteSimplesNacional;
        public sbyte IncentivoFiscal;
        [XmlAttribute]
        public string Id;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        /// <summary>
        /// Date only, like Competencia; the server puts the year of this value in front of the
        /// NFS-e number it issues.
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime DataEmissao;
        public sbyte Status;
        /// <summary>
        /// A null RpsSubstituido leaves the element out, while Status, a value type, is always
        /// written.
        /// </summary>
        public tcIdentificacaoRps RpsSubstituido;
        [XmlAttribute]
        public string Id;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcIdentificacaoRps
    {
        [XmlElement(DataType = "nonNegativeInteger")]
        public string Numero;
        public string Serie;
        /// <summary>
        /// The server keys a note by CNPJ, Numero, Serie and Tipo joined with |, so a later query
        /// finds it only when all three match what was sent; Tipo is written as its number, e.g. 1.
        /// </summary>
        public sbyte Tipo;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public sbyte IssRetido;
        /// <summary>
        /// No Specified flag, so it is always written; an unset field holds 0, the first member,
        /// and writes 01.01.
        /// </summary>
        public tsItemListaServico ItemListaServico;
        /// <summary>
        /// CodigoCnae, like MunicipioIncidencia below, is written only with its Specified flag set;
        /// CodigoMunicipio and ExigibilidadeISS always are.
        /// </summary>
        public int CodigoCnae;
        [XmlIgnore]
        public bool CodigoCnaeSpecified;
        public string CodigoTributacaoMunicipio;
        public string Discriminacao;
        public int CodigoMunicipio;
        public string CodigoPais;
        public sbyte ExigibilidadeISS;
        public int MunicipioIncidencia;
        [XmlIgnore]
        public bool MunicipioIncidenciaSpecified;
        public string NumeroProcesso;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcValoresDeclaracaoServico
    {
        /// <summary>
        /// The only value here without a Specified flag, so it is always written. Decimals are
        /// written in invariant form with the scale they carry: 150.5m gives 150.5 and 150.50m
        /// gives 150.50.
        /// </summary>
        public decimal ValorServicos;
        /// <summary>
        /// Each optional value goes out only with its flag set, so ValorDeducoes = 0 without
        /// ValorDeducoesSpecified still leaves the element out; on reading, the flag tells a sent 0
        /// from an absent element.
        /// </summary>
        public decimal ValorDeducoes;
        [XmlIgnore]
        public bool ValorDeducoesSpecified;
        public decimal ValorPis;
        [XmlIgnore]
        public bool ValorPisSpecified;
        public decimal ValorCofins;
        [XmlIgnore]
        public bool ValorCofinsSpecified;
        public decimal ValorInss;
        [XmlIgnore]
        public bool ValorInssSpecified;
        public decimal ValorIr;
        [XmlIgnore]
        public bool ValorIrSpecified;
        public decimal ValorCsll;
        [XmlIgnore]
        public bool ValorCsllSpecified;
        public decimal OutrasRetencoes;
        [XmlIgnore]
        public bool OutrasRetencoesSpecified;
        public decimal ValorIss;
        [XmlIgnore]
        public bool ValorIssSpecified;
        public decimal Aliquota;
        [XmlIgnore]
        public bool AliquotaSpecified;
        public decimal DescontoIncondicionado;
        [XmlIgnore]
        public bool DescontoIncondicionadoSpecified;
        public decimal DescontoCondicionado;
        [XmlIgnore]
        public bool DescontoCondicionadoSpecified;
    }

    /// <summary>
    /// XmlEnum sets the XML text of each member, so documents carry codes like 14.01 while member
    /// names drop the dot; reading any text not listed makes Deserialize throw.
    /// </summary>
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public enum tsItemListaServico
    {
        [XmlEnum("01.01")] Item0101,
        [XmlEnum("01.02")] Item0102,
        [XmlEnum("01.03")] Item0103,
        [XmlEnum("01.04")] Item0104,
        [XmlEnum("01.05")] Item0105,
        [XmlEnum("01.06")] Item0106,
        [XmlEnum("01.07")] Item0107,
        [XmlEnum("01.08")] Item0108,
        [XmlEnum("02.01")] Item0201,
        [XmlEnum("03.02")] Item0302,
        [XmlEnum("03.03")] Item0303,
        [XmlEnum("03.04")] Item0304,
        [XmlEnum("03.05")] Item0305,
        [XmlEnum("04.01")] Item0401,
        [XmlEnum("04.02")] Item0402,
        [XmlEnum("04.03")] Item0403,
        [XmlEnum("04.04")] Item0404,
        [XmlEnum("04.05")] Item0405,
        [XmlEnum("04.06")] Item0406,
        [XmlEnum("04.07")] Item0407,
        [XmlEnum("04.08")] Item0408,
        [XmlEnum("04.09")] Item0409,
        [XmlEnum("04.10")] Item0410,
        [XmlEnum("04.11")] Item0411,
        [XmlEnum("04.12")] Item0412,
        [XmlEnum("04.13")] Item0413,
        [XmlEnum("04.14")] Item0414,
        [XmlEnum("04.15")] Item0415,
        [XmlEnum("04.16")] Item0416,
        [XmlEnum("04.17")] Item0417,
        [XmlEnum("04.18")] Item0418,
        [XmlEnum("04.19")] Item0419,
        [XmlEnum("04.20")] Item0420,
        [XmlEnum("04.21")] Item0421,
        [XmlEnum("04.22")] Item0422,
        [XmlEnum("04.23")] Item0423,
        [XmlEnum("05.01")] Item0501,
        [XmlEnum("05.02")] Item0502,
        [XmlEnum("05.03")] Item0503,
        [XmlEnum("05.04")] Item0504,
        [XmlEnum("05.05")] Item0505,
        [XmlEnum("05.06")] Item0506,
        [XmlEnum("05.07")] Item0507,
        [XmlEnum("05.08")] Item0508,
        [XmlEnum("05.09")] Item0509,
        [XmlEnum("06.01")] Item0601,
        [XmlEnum("06.02")] Item0602,
        [XmlEnum("06.03")] Item0603,
        [XmlEnum("06.04")] Item0604,
        [XmlEnum("07.01")] Item0701,
        [XmlEnum("07.02")] Item0702,
        [XmlEnum("07.03")] Item0703,
        [XmlEnum("07.04")] Item0704,
        [XmlEnum("07.05")] Item0705,
        [XmlEnum("07.06")] Item0706,
        [XmlEnum("07.07")] Item0707,
        [XmlEnum("07.08")] Item0708,
        [XmlEnum("07.09")] Item0709,
        [XmlEnum("07.10")] Item0710,
        [XmlEnum("07.11")] Item0711,
        [XmlEnum("07.12")] Item0712,
        [XmlEnum("07.13")] Item0713,
        [XmlEnum("07.16")] Item0716,
        [XmlEnum("07.17")] Item0717,
        [XmlEnum("07.18")] Item0718,
        [XmlEnum("07.19")] Item0719,
        [XmlEnum("07.20")] Item0720,
        [XmlEnum("07.21")] Item0721,
        [XmlEnum("07.22")] Item0722,
        [XmlEnum("08.01")] Item0801,
        [XmlEnum("08.02")] Item0802,
        [XmlEnum("09.01")] Item0901,
        [XmlEnum("09.02")] Item0902,
        [XmlEnum("09.03")] Item0903,
        [XmlEnum("10.01")] Item1001,
        [XmlEnum("10.02")] Item1002,
        [XmlEnum("10.03")] Item1003,
        [XmlEnum("10.04")] Item1004,
        [XmlEnum("10.05")] Item1005,
        [XmlEnum("10.06")] Item1006,
        [XmlEnum("10.07")] Item1007,
        [XmlEnum("10.08")] Item1008,
        [XmlEnum("10.09")] Item1009,
        [XmlEnum("10.10")] Item1010,
        [XmlEnum("11.01")] Item1101,
        [XmlEnum("11.02")] Item1102,
        [XmlEnum("11.03")] Item1103,
        [XmlEnum("11.04")] Item1104,
        [XmlEnum("12.01")] Item1201,
        [XmlEnum("12.02")] Item1202,
        [XmlEnum("12.03")] Item1203,
        [XmlEnum("12.04")] Item1204,
        [XmlEnum("12.05")] Item1205,
        [XmlEnum("12.06")] Item1206,
        [XmlEnum("12.07")] Item1207,
        [XmlEnum("12.08")] Item1208,
        [XmlEnum("12.09")] Item1209,
        [XmlEnum("12.10")] Item1210,
        [XmlEnum("12.11")] Item1211,
        [XmlEnum("12.12")] Item1212,
        [XmlEnum("12.13")] Item1213,
        [XmlEnum("12.14")] Item1214,
        [XmlEnum("12.15")] Item1215,
        [XmlEnum("12.16")] Item1216,
        [XmlEnum("12.17")] Item1217,
        [XmlEnum("13.02")] Item1302,
        [XmlEnum("13.03")] Item1303,
        [XmlEnum("13.04")] Item1304,
        [XmlEnum("13.05")] Item1305,
        [XmlEnum("14.01")] Item1401,
        [XmlEnum("14.02")] Item1402,
        [XmlEnum("14.03")] Item1403,
        [XmlEnum("14.04")] Item1404,
        [XmlEnum("14.05")] Item1405,
        [XmlEnum("14.06")] Item1406,
        [XmlEnum("14.07")] Item1407,
        [XmlEnum("14.08")] Item1408,
        [XmlEnum("14.09")] Item1409,
        [XmlEnum("14.10")] Item1410,
        [XmlEnum("14.11")] Item1411,
        [XmlEnum("14.12")] Item1412,
        [XmlEnum("14.13")] Item1413,
        [XmlEnum("15.01")] Item1501,
        [XmlEnum("15.02")] Item1502,
        [XmlEnum("15.03")] Item1503,
        [XmlEnum("15.04")] Item1504,
        [XmlEnum("15.05")] Item1505,
        [XmlEnum("15.06")] Item1506,
        [XmlEnum("15.07")] Item1507,
        [XmlEnum("15.08")] Item1508,
        [XmlEnum("15.09")] Item1509,
        [XmlEnum("15.10")] Item1510,
        [XmlEnum("15.11")] Item1511,
        [XmlEnum("15.12")] Item1512,
        [XmlEnum("15.13")] Item1513,
        [XmlEnum("15.14")] Item1514,
        [XmlEnum("15.15")] Item1515,
        [XmlEnum("15.16")] Item1516,
        [XmlEnum("15.17")] Item1517,
        [XmlEnum("15.18")] Item1518,
        [XmlEnum("16.01")] Item1601,
        [XmlEnum("17.01")] Item1701,
        [XmlEnum("17.02")] Item1702,
        [XmlEnum("17.03")] Item1703,
        [XmlEnum("17.04")] Item1704,
        [XmlEnum("17.05")] Item1705,
        [XmlEnum("17.06")] Item1706,
        [XmlEnum("17.08")] Item1708,
        [XmlEnum("17.09")] Item1709,
        [XmlEnum("17.10")] Item1710,
        [XmlEnum("17.11")] Item1711,
        [XmlEnum("17.12")] Item1712,
        [XmlEnum("17.13")] Item1713,
        [XmlEnum("17.14")] Item1714,
        [XmlEnum("17.15")] Item1715,
        [XmlEnum("17.16")] Item1716,
        [XmlEnum("17.17")] Item1717,
        [XmlEnum("17.18")] Item1718,
        [XmlEnum("17.19")] Item1719,
        [XmlEnum("17.20")] Item1720,
        [XmlEnum("17.21")] Item1721,
        [XmlEnum("17.22")] Item1722,
        [XmlEnum("17.23")] Item1723,
        [XmlEnum("17.24")] Item1724,
        [XmlEnum("18.01")] Item1801,
        [XmlEnum("19.01")] Item1901,
        [XmlEnum("20.01")] Item2001,
        [XmlEnum("20.02")] Item2002,
        [XmlEnum("20.03")] Item2003,
        [XmlEnum("21.01")] Item2101,
        [XmlEnum("22.01")] Item2201,
        [XmlEnum("23.01")] Item2301,
        [XmlEnum("24.01")] Item2401,
        [XmlEnum("25.01")] Item2501,
        [XmlEnum("25.02")] Item2502,
        [XmlEnum("25.03")] Item2503,
        [XmlEnum("25.04")] Item2504,
        [XmlEnum("26.01")] Item2601,
        [XmlEnum("27.01")] Item2701,
        [XmlEnum("28.01")] Item2801,
        [XmlEnum("29.01")] Item2901,
        [XmlEnum("30.01")] Item3001,
        [XmlEnum("31.01")] Item3101,
        [XmlEnum("32.01")] Item3201,
        [XmlEnum("33.01")] Item3301,
        [XmlEnum("34.01")] Item3401,
        [XmlEnum("35.01")] Item3501,
        [XmlEnum("36.01")] Item3601,
        [XmlEnum("37.01")] Item3701,
        [XmlEnum("38.01")] Item3801,
        [XmlEnum("39.01")] Item3901,
        [XmlEnum("40.01")] Item4001
    }

    /// <summary>
    /// Shared by the query requests, the declaration and the issued note; the server copies the
    /// declaration's Prestador object into PrestadorServico unchanged.
    /// </summary>
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcIdentificacaoPrestador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcDadosTomador
    {
        /// <summary>
        /// Each part is optional: a null IdentificacaoTomador, RazaoSocial, Endereco or Contato
        /// leaves that element out.
        /// </summary>
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcEndereco
    {
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public int CodigoMunicipio;
        /// <summary>
        /// CodigoMunicipio and Uf are value types, so only their Specified flags decide whether the
        /// elements are written.
        /// </summary>
        [XmlIgnore]
        public bool CodigoMunicipioSpecified;
        public tsUf Uf;
        [XmlIgnore]
        public bool UfSpecified;
        public string CodigoPais;
        public string Cep;
    }

    /// <summary>
    /// No XmlEnum here, so each member is written by its own name, such as SP, and any other text
    /// read makes Deserialize throw.
    /// </summary>
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public enum tsUf
    {
        AC, AL, AP, AM, BA, CE, DF, ES, GO, MA, MT, MS, MG, PA,
        PB, PR, PE, PI, RJ, RN, RS, RO, RR, SC, SP, SE, TO,
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcContato
    {
        public string Telefone;
        public string Email;
    }

    /// <summary>
    /// A flat sequence of elements: Items[i] is written under ItemsElementName[i], so both arrays
    /// need the same length and each value the type its name declares (DateTime,
    /// ListaMensagemRetorno, or string for NumeroLote and Protocolo). The server fills either
    /// NumeroLote, DataRecebimento and Protocolo, or ListaMensagemRetorno alone.
    /// </summary>
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class EnviarLoteRpsResposta
    {
        /// <summary>
        /// DataRecebimento has no date DataType, so it is written as a full dateTime with its time.
        /// </summary>
        [XmlElement("DataRecebimento", typeof(DateTime))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("NumeroLote", typeof(string), DataType = "nonNegativeInteger")]
        [XmlElement("Protocolo", typeof(string))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items;
        [XmlIgnore]
        public ItemsChoiceType3[] ItemsElementName;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd", IncludeInSchema = false)]
    public enum ItemsChoiceType3
    {
        DataRecebimento,
        ListaMensagemRetorno,
        NumeroLote,
        Protocolo,
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class ListaMensagemRetorno
    {
        /// <summary>
        /// XmlElement on the array puts the MensagemRetorno elements directly inside
        /// ListaMensagemRetorno, one per entry, with no extra wrapper.
        /// </summary>
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetorno[] MensagemRetorno;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcMensagemRetorno
    {
        public string Codigo;
        public string Mensagem;
        public string Correcao;
    }

    /// <summary>
    /// Error list of a processed lot: each message carries the IdentificacaoRps it refers to and no
    /// Correcao.
    /// </summary>
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class ListaMensagemRetornoLote
    {
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetornoLote[] MensagemRetorno;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcMensagemRetornoLote
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public string Codigo;
        public string Mensagem;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        /// <summary>
        /// The server looks the lot up by exact text, so the protocol must be sent back as
        /// returned, leading zeros included: the first lot of a server run gets 000000000000001.
        /// </summary>
        public string Protocolo;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class ConsultarLoteRpsResposta
    {
        /// <summary>
        /// Holds one of three types; with no choice identifier the element name comes from Item's
        /// runtime type on write and the type from the element name on read, so each type maps to
        /// one name. A null Item writes an empty reply.
        /// </summary>
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("ListaMensagemRetornoLote", typeof(ListaMensagemRetornoLote))]
        [XmlElement("ListaNfse", typeof(ConsultarLoteRpsRespostaListaNfse))]
        public object Item;
    }

    /// <summary>
    /// AnonymousType gives ListaNfse no named schema type of its own; only the CompNfse list inside
    /// is defined.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarLoteRpsRespostaListaNfse
    {
        [XmlElement("CompNfse")]
        public tcCompNfse[] CompNfse;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcCompNfse
    {
        public tcNfse Nfse;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcNfse
    {
        public tcInfNfse InfNfse;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcInfNfse
    {
        /// <summary>
        /// The server builds it as the RPS year followed by an 11-digit counter, so counter 7
        /// appends 00000000007.
        /// </summary>
        [XmlElement(DataType = "nonNegativeInteger")]
        public string Numero;
        public string CodigoVerificacao;
        /// <summary>
        /// Unlike the RPS's DataEmissao this has no date DataType, so the time of issue is kept.
        /// </summary>
        public DateTime DataEmissao;
        public tcDadosPrestador PrestadorServico;
        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
        [XmlAttribute]
        public string Id;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcDadosPrestador
    {
        public tcIdentificacaoPrestador IdentificacaoPrestador;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class ConsultarNfseRpsEnvio
    {
        /// <summary>
        /// IdentificacaoRps together with Prestador.CpfCnpj.Item forms the key the server finds the
        /// note by.
        /// </summary>
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPrestador Prestador;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class ConsultarNfseRpsResposta
    {
        /// <summary>
        /// CompNfse when the RPS was converted, ListaMensagemRetorno otherwise; the element name
        /// follows Item's runtime type.
        /// </summary>
        [XmlElement("CompNfse", typeof(tcCompNfse))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse;
        public sbyte CodigoCancelamento;
        [XmlIgnore]
        public bool CodigoCancelamentoSpecified;
        [XmlAttribute]
        public string Id;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcIdentificacaoNfse
    {
        [XmlElement(DataType = "nonNegativeInteger")]
        public string Numero;
        /// <summary>
        /// The server finds the note by CpfCnpj.Item and Numero alone; InscricaoMunicipal and
        /// CodigoMunicipio take no part in that lookup.
        /// </summary>
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int CodigoMunicipio;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class CancelarNfseResposta
    {
        /// <summary>
        /// The element name RetCancelamento maps to tcCancelamentoNfse, so that class name never
        /// appears in the XML.
        /// </summary>
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("RetCancelamento", typeof(tcCancelamentoNfse))]
        public object Item;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcCancelamentoNfse
    {
        public tcConfirmacaoCancelamento Confirmacao;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcConfirmacaoCancelamento
    {
        /// <summary>
        /// The server echoes the request's Pedido here, and DataHora, with no date DataType,
        /// carries the full time of cancellation.
        /// </summary>
        public tcPedidoCancelamento Pedido;
        public DateTime DataHora;
    }
}
