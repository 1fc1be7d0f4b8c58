/*
 * Holds three nullable flags that match IndicadoresOperacionaisInput one for one.
 */
namespace ConnectCiOT.Models
{
    public class InfIndicadoresOperacionaisCiot
    {
        public bool? IndAltoDesempenho { get; set; }
        public bool? IndRetornoVazio { get; set; }
        public bool? ComposicaoVeicular { get; set; }
    }
}
