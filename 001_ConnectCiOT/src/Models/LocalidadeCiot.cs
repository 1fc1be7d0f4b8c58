/*
 * Holds location fields for both origin and destination, each as code, CEP and coordinates, all
 * nullable. Unlike OrigemDestinoInput, it has no distance or trip count.
 */
namespace ConnectCiOT.Models
{
    public class LocalidadeCiot
    {
        public int? CodigoMunicipioOrigem { get; set; }
        public string CepOrigem { get; set; }
        public decimal? LatitudeOrigem { get; set; }
        public decimal? LongitudeOrigem { get; set; }
        public int? CodigoMunicipioDestino { get; set; }
        public string CepDestino { get; set; }
        public decimal? LatitudeDestino { get; set; }
        public decimal? LongitudeDestino { get; set; }
    }
}
