using System;
using System.Linq;

// Stand-in for the integrator's Funcoes library: the per-CNPJ NFS-e number setting and the
// integrator's form of an NFS-e number.
namespace Funcoes
{
    public static class FunGenericas
    {
        /// <summary>
        /// True when the integrator's setting NFSE_NUMERO_NOTA_PREFEITURA (CNPJs separated by ";"
        /// or ",") lists psCnpj: the city hall's number is then kept as it is.
        /// </summary>
        public static bool CarregaParamNumeroNotaPrefeitura(string psCnpj)
        {
            string parametro = Environment.GetEnvironmentVariable("NFSE_NUMERO_NOTA_PREFEITURA") ?? "";
            return parametro.Split(';', ',').Select(c => c.Trim()).Contains(psCnpj);
        }

        /// <summary>
        /// A 15-digit number that starts with its year (202600000000123) loses the year and the
        /// leading zeros (123). Any other number only loses its leading zeros.
        /// </summary>
        public static string retornaNumeroNfse(string psNumeroNfse)
        {
            int ano;
            if (psNumeroNfse.Length == 15 && int.TryParse(psNumeroNfse.Substring(0, 4), out ano) && ano >= 2000 && ano <= DateTime.Now.Year)
                return psNumeroNfse.Substring(4).TrimStart('0');
            return psNumeroNfse.TrimStart('0');
        }
    }
}
