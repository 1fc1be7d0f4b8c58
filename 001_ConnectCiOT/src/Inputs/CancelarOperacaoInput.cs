/*
 * Carries an operation code and a cancellation reason as two plain strings.
 */
namespace ConnectCiOT.Inputs
{
    public class CancelarOperacaoInput
    {
        public string CodigoIdentificacaoOperacao { get; set; }
        public string MotivoCancelamento { get; set; }
    }
}
