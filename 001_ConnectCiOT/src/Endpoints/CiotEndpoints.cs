/*
 * Maps the environment enum to the service base address and holds the relative operation paths
 * that CiotHttpClient.MontarUrl appends to it. The operation names are fixed strings and do not
 * change with the environment.
 */
using ConnectCiOT.Enums;

namespace ConnectCiOT.Endpoints
{
    public static class CiotEndpoints
    {
        /// <summary>
        /// Only Producao selects the production host; Homologacao and any other value fall to the
        /// homologation host.
        /// </summary>
        public static string ObterBaseUrl(AmbienteCiot ambiente)
        {
            return ambiente == AmbienteCiot.Producao
                ? "https://appservices.antt.gov.br/pefServices/api"
                : "https://appservices-hml.antt.gov.br/pefServices/api";
        }

        public static string DeclaracaoOperacaoTransporte => "DeclaracaoOperacaoTransporte";

        public static string EncerramentoOperacaoTransporte =>
            "EncerramentoOperacaoTransporte";

        public static string CancelamentoOperacaoTransporte =>
            "CancelamentoOperacaoTransporte";

        public static string RetificacaoOperacaoTransporte =>
            "RetificacaoOperacaoTransporte";

        public static string ConsultarCiotGerado =>
            "ConsultarCIOTGerado";

        public static string ConsultarSituacaoTransportador =>
            "ConsultarSituacaoTransportador";

        public static string ConsultarFrotaTransportador =>
            "ConsultarFrotaTransportador";
    }
}
