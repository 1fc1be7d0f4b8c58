/*
 * Holds the same identifiers as the fleet query, without the plate list.
 */
namespace ConnectCiOT.Models
{
    public class ConsultarSituacaoTransportadorRequest
    {
        public string CpfCnpjInteressado { get; set; }
        public string CpfCnpjTransportador { get; set; }
        public string RNTRCTransportador { get; set; }
    }
}
