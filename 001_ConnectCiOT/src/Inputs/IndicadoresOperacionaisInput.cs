/*
 * Holds three nullable flags, so each one can be true, false or left unset.
 */
namespace ConnectCiOT.Inputs
{
    public class IndicadoresOperacionaisInput
    {
        public bool? IndAltoDesempenho { get; set; }
        public bool? IndRetornoVazio { get; set; }
        public bool? ComposicaoVeicular { get; set; }
    }
}
