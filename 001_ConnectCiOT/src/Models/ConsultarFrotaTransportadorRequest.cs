/*
 * Matches ConsultarTransportadorInput field for field, except for the RNTRCTransportador spelling;
 * Placas starts as an empty list.
 */
using System.Collections.Generic;

namespace ConnectCiOT.Models
{
    public class ConsultarFrotaTransportadorRequest
    {
        public string CpfCnpjInteressado { get; set; }
        public string CpfCnpjTransportador { get; set; }
        public string RNTRCTransportador { get; set; }
        public List<string> Placas { get; set; } = new List<string>();
    }
}
