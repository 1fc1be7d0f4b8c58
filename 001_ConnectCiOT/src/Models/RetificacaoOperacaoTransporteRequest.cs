/*
 * Holds rectification fields: a nullable freight value and DataFimViagem as a string. Unlike the
 * other requests, its OrigemDestino list has no initializer and starts null.
 */
using System.Collections.Generic;

namespace ConnectCiOT.Models
{
    public class RetificacaoOperacaoTransporteRequest
    {
        public string CodigoIdentificacaoOperacao { get; set; }
        public decimal? ValorFrete { get; set; }
        public string DataFimViagem { get; set; }
        public List<OrigemDestinoCiot> OrigemDestino { get; set; }
        public DadosCargaCiot DadosCarga { get; set; }
    }
}
