/*
 * Holds the same three strings as VeiculoInput, with RNTRC spelled in capitals.
 */
namespace ConnectCiOT.Models
{
    public class VeiculoCiot
    {
        public string Placa { get; set; }
        public string RNTRC { get; set; }
        public string NumeroEixos { get; set; }
    }
}
