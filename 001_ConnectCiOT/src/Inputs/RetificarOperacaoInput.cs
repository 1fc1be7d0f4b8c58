/*
 * Holds rectification data. ValorFrete and DataFimViagem are nullable, so an unassigned value
 * stays null instead of becoming 0 or DateTime.MinValue. OrigemDestino starts empty.
 */
using System;
using System.Collections.Generic;
using ConnectCiOT.Enums;

namespace ConnectCiOT.Inputs
{
    public class RetificarOperacaoInput
    {
        public string CodigoIdentificacaoOperacao { get; set; }
        public TipoOperacaoCiot TipoOperacao { get; set; }
        public decimal? ValorFrete { get; set; }
        public DateTime? DataFimViagem { get; set; }
        public DadosCargaInput DadosCarga { get; set; }
        public List<OrigemDestinoInput> OrigemDestino { get; set; } = new List<OrigemDestinoInput>();
    }
}
