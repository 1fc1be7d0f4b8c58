/*
 * Holds cargo codes, a nullable weight and a contractor CPF/CNPJ list that starts empty and that
 * CargaFracionadaInput.DefinirCarga fills.
 */
using System.Collections.Generic;

namespace ConnectCiOT.Inputs
{
    public class DadosCargaInput
    {
        public string CodigoNaturezaCarga { get; set; }
        public decimal? PesoCarga { get; set; }
        public string CodigoTipoCarga { get; set; }
        public List<string> ContratantesCargaFracionada { get; set; } = new List<string>();
    }
}
