/*
 * Has the same fields as PagamentoInput in a different order. Here IndPagamento has no default and
 * starts null, and TipoPagamento is 0 until set.
 */
namespace ConnectCiOT.Models
{
    public class InfPagamentoCiot
    {
        public int TipoPagamento { get; set; }
        public string CodigoInstituicaoFinanceira { get; set; }
        public string NumeroAgencia { get; set; }
        public string NumeroConta { get; set; }
        public string ChavePix { get; set; }
        public string CpfCnpjCreditado { get; set; }
        public string CodigoPagamento { get; set; }
        public string IdentificadorPix { get; set; }
        public string IndPagamento { get; set; }
        public string NumeroParcela { get; set; }
        public string DataVencimento { get; set; }
        public decimal? ValorParcela { get; set; }
    }
}
