/*
 * Carries only the operation code, with no cargo or route data.
 */
namespace ConnectCiOT.Models
{
    public class EncerramentoCargaFracionadaRequest
    {
        public string CodigoIdentificacaoOperacao { get; set; }
    }
}
