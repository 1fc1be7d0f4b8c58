/*
 * Local registration record that CadastroStore saves as JSON; after a successful registration,
 * SuporteLicencaService fills it with a digits-only CNPJ.
 */
using Newtonsoft.Json;

namespace ElveVex
{
    /// <summary>Dados cadastrais do licenciado (local, persistente).</summary>
    public sealed class CadastroLicenciado
    {
        public string Cnpj { get; set; }
        public string RazaoSocial { get; set; }
        public string Email { get; set; }
        public string Telefone { get; set; }
    }
}
