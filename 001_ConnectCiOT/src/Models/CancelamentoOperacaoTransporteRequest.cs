/*
 * Holds the same two strings as CancelarOperacaoInput: the operation code and the reason.
 */
namespace ConnectCiOT.Models
{
    public class CancelamentoOperacaoTransporteRequest
    {
        public string CodigoIdentificacaoOperacao { get; set; }
        public string MotivoCancelamento { get; set; }
    }
}
