/*
 * Holds an operation code and the declaration year as an int.
 */
namespace ConnectCiOT.Inputs
{
    public class ConsultarOperacaoInput
    {
        public string CodigoIdentificacaoOperacao { get; set; }
        public int AnoDeclaracao { get; set; }
    }
}
