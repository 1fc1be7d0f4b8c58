/*
 * Host settings shared by Suporte, SuporteLicencaService and SuporteApiClient; Suporte's
 * Normalizar checks Produto and ApiUrl and fills missing name, contact and version in place.
 */
using System;

namespace ElveVex
{
    /// <summary>Configuração fornecida pelo host para o módulo de suporte.</summary>
    public sealed class SuporteOptions
    {
        public string NomeSistema { get; set; }
        public string Produto { get; set; }
        public string ApiUrl { get; set; }
        public string ManualUrl { get; set; }
        public Func<string> ObterCnpj { get; set; }
        public Version VersaoSistema { get; set; }
        public LicencaSnapshot Licenca { get; set; }
        public string PastaDadosApp { get; set; }
        public Action LimparDadosLocais { get; set; }
        public ContatoSuporte WhatsApp { get; set; } = new ContatoSuporte();
        public int TimeoutSegundos { get; set; } = 15;

        internal string ObterCnpjSeguro()
        {
            try
            {
                // Returns null when no delegate is set or it throws, so a faulty host callback
                // cannot break a CNPJ lookup.
                return ObterCnpj == null ? null : ObterCnpj();
            }
            catch
            {
                return null;
            }
        }
    }
}
