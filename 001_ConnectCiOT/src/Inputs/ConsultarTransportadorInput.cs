/*
 * Holds the interested party, the transporter's CPF/CNPJ and RNTRC, and a plate list that starts
 * empty.
 */
using System.Collections.Generic;

namespace ConnectCiOT.Inputs
{
    public class ConsultarTransportadorInput
    {
        public string CpfCnpjInteressado { get; set; }
        public string CpfCnpjTransportador { get; set; }
        public string RntrcTransportador { get; set; }
        public List<string> Placas { get; set; } = new List<string>();
    }
}
