/*
 * Has the same shape as DadosCargaInput, except that the list is named ContratantesCargFrac; it
 * also starts empty.
 */
using System.Collections.Generic;

namespace ConnectCiOT.Models
{
    public class DadosCargaCiot
    {
        public string CodigoNaturezaCarga { get; set; }
        public decimal? PesoCarga { get; set; }
        public string CodigoTipoCarga { get; set; }
        public List<string> ContratantesCargFrac { get; set; } = new List<string>();
    }
}
