/*
 * Enumerates three transport operation kinds with fixed numeric values from 1.
 */
namespace ConnectCiOT.Enums
{
    public enum TipoOperacaoCiot
    {
        CargaLotacao = 1,
        CargaFracionada = 2,
        TacAgregado = 3
    }
}
