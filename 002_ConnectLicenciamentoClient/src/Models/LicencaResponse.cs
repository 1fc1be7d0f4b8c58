/*
 * Body deserialized from the validation endpoint; LicencaApiClient also builds one with Status
 * "ERRO" for each local or transport failure.
 */
using System;

namespace ConnectLicenciamento.Client.Models
{
    public class LicencaResponse
    {
        public bool Liberado { get; set; }
        public string Status { get; set; }
        public string Produto { get; set; }
        public DateTime? DataVencimento { get; set; }
        public int DiasOffline { get; set; }
        public string Mensagem { get; set; }
    }
}
