/*
 * Final outcome LicencaService returns: the parsed status, the flags set by MapResultado, and the
 * origin "ONLINE", "CACHE" or "ERRO".
 */
using System;
using ConnectLicenciamento.Client.Enums;

namespace ConnectLicenciamento.Client.Models
{
    public class LicencaResultado
    {
        public bool PodeAbrirSistema { get; set; }
        public bool LicencaValida { get; set; }
        public bool ModoTeste { get; set; }
        public LicencaStatus Status { get; set; }
        public DateTime? DataVencimento { get; set; }
        public string Mensagem { get; set; }
        public string OrigemValidacao { get; set; }
    }
}
