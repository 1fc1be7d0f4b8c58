/*
 * Holds the API URL, product and request timeout, which defaults to 10 seconds.
 */
namespace ConnectLicenciamento.Client.Configuration
{
    public class LicencaOptions
    {
        public string ApiUrl { get; set; }
        public string Produto { get; set; }
        public int TimeoutSegundos { get; set; } = 10;
    }
}
