/*
 * Describes one origin–destination pair in which every field is nullable: code, CEP and
 * coordinates for each end, plus distance and trip count. The builders fill only the codes, the
 * distance and QtdViagens.
 */
namespace ConnectCiOT.Inputs
{
    public class OrigemDestinoInput
    {
        public int? CodigoMunicipioOrigem { get; set; }
        public string CepOrigem { get; set; }
        public decimal? LatitudeOrigem { get; set; }
        public decimal? LongitudeOrigem { get; set; }
        public int? CodigoMunicipioDestino { get; set; }
        public string CepDestino { get; set; }
        public decimal? LatitudeDestino { get; set; }
        public decimal? LongitudeDestino { get; set; }
        public int? DistanciaPercorrida { get; set; }
        public int? QtdViagens { get; set; }
    }
}
