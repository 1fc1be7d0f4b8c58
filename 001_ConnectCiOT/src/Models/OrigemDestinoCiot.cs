/*
 * Nests origin and destination as separate LocalidadeCiot objects, while distance and trip count
 * stay flat.
 */
namespace ConnectCiOT.Models
{
    public class OrigemDestinoCiot
    {
        public LocalidadeCiot Origem { get; set; }
        public LocalidadeCiot Destino { get; set; }
        public int? DistanciaPercorrida { get; set; }
        public int? QtdViagens { get; set; }
    }
}
