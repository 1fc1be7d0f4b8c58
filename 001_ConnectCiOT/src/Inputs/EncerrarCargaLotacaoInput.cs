/*
 * Holds the operation code and a decimal PesoCarga, which is zero when unset.
 */
namespace ConnectCiOT.Inputs
{
    public class EncerrarCargaLotacaoInput
    {
        public string CodigoIdentificacaoOperacao { get; set; }
        public decimal PesoCarga { get; set; }
    }
}
