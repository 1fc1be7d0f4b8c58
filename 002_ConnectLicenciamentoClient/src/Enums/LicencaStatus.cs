/*
 * Statuses that ParseStatus maps server and cached status strings onto.
 */
namespace ConnectLicenciamento.Client.Enums
{
    public enum LicencaStatus
    {
        ATIVO,
        TESTE,
        VENCIDO,
        BLOQUEADO,
        CANCELADO,
        ERRO,
        NAO_ENCONTRADA,
        CONTRATO
    }
}
