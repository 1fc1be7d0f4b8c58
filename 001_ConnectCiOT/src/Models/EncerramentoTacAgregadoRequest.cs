/*
 * Holds the operation code and a list of nested OrigemDestinoCiot entries, which starts empty.
 */
using System.Collections.Generic;

namespace ConnectCiOT.Models
{
    public class EncerramentoTacAgregadoRequest
    {
        public string CodigoIdentificacaoOperacao { get; set; }
        public List<OrigemDestinoCiot> OrigemDestino { get; set; } = new List<OrigemDestinoCiot>();
    }
}
