/*
 * Gathers a declaration's fields in plain types: TipoOperacao as an int, every date as a string,
 * RNTRC spelled in capitals, and vehicle, route and payment lists that start empty.
 */
using System.Collections.Generic;

namespace ConnectCiOT.Models
{
    public class DeclaracaoOperacaoTransporteRequest
    {
        public string IdOperacaoTransporte { get; set; }
        /// <summary>
        /// This is an int here, whereas the input classes hold the TipoOperacaoCiot enum.
        /// </summary>
        public int TipoOperacao { get; set; }
        public string CpfCnpjContratado { get; set; }
        public string RNTRCContratado { get; set; }
        public string CpfCnpjContratante { get; set; }
        public string RNTRCContratante { get; set; }
        public string CpfCnpjDestinatario { get; set; }
        public decimal ValorFrete { get; set; }
        /// <summary>
        /// The dates are strings, and nothing in this class fixes their format.
        /// </summary>
        public string DataDeclaracao { get; set; }
        public List<VeiculoCiot> Veiculos { get; set; } = new List<VeiculoCiot>();
        public List<OrigemDestinoCiot> OrigemDestino { get; set; } = new List<OrigemDestinoCiot>();
        public List<InfPagamentoCiot> InfPagamento { get; set; } = new List<InfPagamentoCiot>();
        public bool IndContingencia { get; set; }
        public string JustificativaContingencia { get; set; }
        public string DataInicioViagem { get; set; }
        public string DataFimViagem { get; set; }
        /// <summary>
        /// DadosCarga and InfIndicadoresOperacionais have no initializer, so they stay null until
        /// assigned.
        /// </summary>
        public DadosCargaCiot DadosCarga { get; set; }
        public InfIndicadoresOperacionaisCiot InfIndicadoresOperacionais { get; set; }
    }
}
