/*
 * Snapshot of the last non-ERRO online validation. LicencaCacheService writes it as JSON, and it
 * is read back to judge offline use within DiasOffline days.
 */
using System;

namespace ConnectLicenciamento.Client.Models
{
    public class LicencaCache
    {
        public string Cnpj { get; set; }
        public string Produto { get; set; }
        public string Status { get; set; }
        public bool Liberado { get; set; }
        public DateTime? DataVencimento { get; set; }
        public int DiasOffline { get; set; }
        public DateTime? DataUltimaValidacaoOnline { get; set; }
        public string Mensagem { get; set; }
    }
}
