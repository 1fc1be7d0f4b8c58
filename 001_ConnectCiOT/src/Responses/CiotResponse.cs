/*
 * Holds the result of one CIOT request as plain settable properties. CiotService fills one for
 * validation failures with both success flags false, the error text in Erro and the environment
 * name.
 */
namespace ConnectCiOT.Responses
{
    public class CiotResponse
    {
        public bool SucessoHttp { get; set; }
        public bool SucessoNegocio { get; set; }

        public int StatusHttp { get; set; }

        public string JsonRequest { get; set; }

        public string JsonResponse { get; set; }

        public string Mensagem { get; set; }

        public string Erro { get; set; }

        public string Url { get; set; }

        public string Ambiente { get; set; }

        public string CodigoAntt { get; set; }

        public string MensagemAntt { get; set; }
    }
}
