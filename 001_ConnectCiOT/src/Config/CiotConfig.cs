/*
 * Groups the settings as settable properties: only Ambiente, which defaults to Homologacao, and
 * TimeoutSegundos, which defaults to 120, start with values, and every string property starts
 * null.
 */
using ConnectCiOT.Enums;

namespace ConnectCiOT.Config
{
    public class CiotConfig
    {
        public AmbienteCiot Ambiente { get; set; } = AmbienteCiot.Homologacao;
        public string CaminhoCertificado { get; set; }
        public string SenhaCertificado { get; set; }
        public string CnpjInteressado { get; set; }
        public string RntrcInteressado { get; set; }
        public int TimeoutSegundos { get; set; } = 120;
        public string BaseUrlPersonalizada { get; set; }
    }
}
