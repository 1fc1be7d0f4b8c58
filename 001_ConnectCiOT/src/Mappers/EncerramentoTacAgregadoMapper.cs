/*
 * Builds the closing request for a TacAgregado operation from an operation code and a list of
 * trips. The code keeps only its digits, and each trip becomes one origin/destination pair with
 * digit-only CEPs. Nothing else is set on the request. A null trip list leaves OrigemDestino as
 * the request type created it.
 */
using ConnectCiOT.Inputs;
using ConnectCiOT.Models;
using ConnectCiOT.Utils;
using System;

namespace ConnectCiOT.Mappers
{
    public static class EncerramentoTacAgregadoMapper
    {
        public static EncerramentoTacAgregadoRequest Mapear(
            EncerrarTacAgregadoInput input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            // Only the digits of the operation code are kept, so separators in a formatted code
            // never reach the request.
            var request = new EncerramentoTacAgregadoRequest
            {
                CodigoIdentificacaoOperacao =
                    CiotUtils.SomenteNumeros(input.CodigoIdentificacaoOperacao),
            };

            if (input.Viagens != null)
            {
                // Trips are added in input order. Distance, trip count and coordinates pass
                // through without range checks.
                foreach (var od in input.Viagens)
                {
                    request.OrigemDestino.Add(new OrigemDestinoCiot
                    {
                        Origem = new LocalidadeCiot
                        {
                            CodigoMunicipioOrigem = od.CodigoMunicipioOrigem,
                            CepOrigem = CiotUtils.SomenteNumeros(od.CepOrigem),
                            LatitudeOrigem = od.LatitudeOrigem,
                            LongitudeOrigem = od.LongitudeOrigem
                        },
                        Destino = new LocalidadeCiot
                        {
                            CodigoMunicipioDestino = od.CodigoMunicipioDestino,
                            CepDestino = CiotUtils.SomenteNumeros(od.CepDestino),
                            LatitudeDestino = od.LatitudeDestino,
                            LongitudeDestino = od.LongitudeDestino
                        },
                        DistanciaPercorrida = od.DistanciaPercorrida,
                        QtdViagens = od.QtdViagens
                    });
                }
            }

            return request;
        }
    }
}
