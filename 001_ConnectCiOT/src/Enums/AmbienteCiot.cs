/*
 * Picks which host CiotEndpoints.ObterBaseUrl returns: production or homologation.
 */
namespace ConnectCiOT.Enums
{
    public enum AmbienteCiot
    {
        Homologacao = 1,
        Producao = 2
    }
}
