/*
 * Payload posted as camel-case JSON to the validation endpoint, carrying CNPJ, product, version,
 * machine name, Windows user and installation ID.
 */
namespace ConnectLicenciamento.Client.Models
{
    public class LicencaRequest
    {
        public string Cnpj { get; set; }
        public string Produto { get; set; }
        public string Versao { get; set; }
        public string NomeMaquina { get; set; }
        public string UsuarioWindows { get; set; }
        public string HashInstalacao { get; set; }
    }
}
