/*
 * Wraps the operation code together with a nested cargo object whose PesoTotalCarga is a string,
 * unlike the decimal PesoCarga in the input.
 */
namespace ConnectCiOT.Models
{
    public class EncerramentoCargaLotacaoRequest
    {
        public string CodigoIdentificacaoOperacao { get; set; }
        public DadosCargaEncerramentoCiot DadosCarga { get; set; }
    }

    public class DadosCargaEncerramentoCiot
    {
        public string PesoTotalCarga { get; set; }
    }
}
