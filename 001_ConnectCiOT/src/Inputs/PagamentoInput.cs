/*
 * Holds one payment entry. The builders set TipoPagamento to 2 with the bank fields or to 6 with
 * the Pix fields, IndPagamento starts as "0", and the parcel fields stay null unless assigned.
 */
namespace ConnectCiOT.Inputs
{
    public class PagamentoInput
    {
        public int TipoPagamento { get; set; }
        public string CodigoInstituicaoFinanceira { get; set; }
        public string NumeroAgencia { get; set; }
        public string NumeroConta { get; set; }
        public string ChavePix { get; set; }
        public string IdentificadorPix { get; set; }
        public string CpfCnpjCreditado { get; set; }
        public string CodigoPagamento { get; set; }
        public string NumeroParcela { get; set; }
        public string DataVencimento { get; set; }
        public decimal? ValorParcela { get; set; }
        public string IndPagamento { get; set; } = "0";
    }
}
