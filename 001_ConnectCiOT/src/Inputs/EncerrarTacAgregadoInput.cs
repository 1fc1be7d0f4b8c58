/*
 * Collects the operation code and a list of trip entries, which chained AdicionarViagem calls
 * fill.
 */
using System.Collections.Generic;

namespace ConnectCiOT.Inputs
{
    public class EncerrarTacAgregadoInput
    {
        public string CodigoIdentificacaoOperacao { get; set; }
        public List<OrigemDestinoInput> Viagens { get; set; } = new List<OrigemDestinoInput>();

        /// <summary>
        /// Appends one OrigemDestinoInput per call, with QtdViagens set. For example,
        /// AdicionarViagem(o, d, 120, 3) adds an entry with DistanciaPercorrida 120 and QtdViagens
        /// 3.
        /// </summary>
        public EncerrarTacAgregadoInput AdicionarViagem(int codigoMunicipioOrigem, int codigoMunicipioDestino, int distanciaKm, int qtdViagens)
        {
            Viagens.Add(new OrigemDestinoInput
            {
                CodigoMunicipioOrigem = codigoMunicipioOrigem,
                CodigoMunicipioDestino = codigoMunicipioDestino,
                DistanciaPercorrida = distanciaKm,
                QtdViagens = qtdViagens
            });
            return this;
        }
    }
}
