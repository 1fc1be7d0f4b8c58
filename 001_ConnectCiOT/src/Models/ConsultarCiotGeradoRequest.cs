/*
 * Mirrors ConsultarOperacaoInput, except that AnoDeclaracao is a string, not an int.
 */
namespace ConnectCiOT.Models
{
    public class ConsultarCiotGeradoRequest
    {
        public string CodigoIdentificacaoOperacao { get; set; }
        public string AnoDeclaracao { get; set; }
    }
}
