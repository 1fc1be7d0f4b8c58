/*
 * Builds a rectification request that carries only the values the caller chose to change on an
 * existing operation. The operation code is always set, digits only. Freight value and end date
 * are assigned only when supplied, and origin/destination legs only when at least one is given.
 * Cargo data is included when supplied, except for TacAgregado, where it is silently left out.
 * Anything not supplied is not assigned here, so it keeps the request type's own value.
 */
using ConnectCiOT.Enums;
using ConnectCiOT.Inputs;
using ConnectCiOT.Models;
using ConnectCiOT.Utils;
using System;
using System.Collections.Generic;

namespace ConnectCiOT.Mappers
{
    public static class RetificacaoMapper
    {
        public static RetificacaoOperacaoTransporteRequest Mapear(
            RetificarOperacaoInput input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            var request = new RetificacaoOperacaoTransporteRequest
            {
                CodigoIdentificacaoOperacao =
                    CiotUtils.SomenteNumeros(
                        input.CodigoIdentificacaoOperacao)
            };

            // =====================================================
            // CAMPOS OPCIONAIS
            // =====================================================
            if (input.ValorFrete.HasValue)
            {
                // An absent freight is left unassigned instead of being sent as zero.
                request.ValorFrete = input.ValorFrete.Value;
            }

            if (input.DataFimViagem.HasValue)
            {
                // Only the date part is sent, as yyyy-MM-dd; any time of day on the input is
                // dropped.
                request.DataFimViagem =
                    input.DataFimViagem.Value.ToString("yyyy-MM-dd");
            }

            // =====================================================
            // ORIGEM / DESTINO
            // =====================================================
            if (input.OrigemDestino != null &&
                input.OrigemDestino.Count > 0)
            {
                // A fresh list replaces whatever the request held. It is created only when there
                // is at least one leg, so an empty input list leaves OrigemDestino untouched
                // rather than assigning an empty list.
                request.OrigemDestino =
                    new List<OrigemDestinoCiot>();

                foreach (var od in input.OrigemDestino)
                {
                    request.OrigemDestino.Add(
                        new OrigemDestinoCiot
                        {
                            Origem = new LocalidadeCiot
                            {
                                CodigoMunicipioOrigem =
                                    od.CodigoMunicipioOrigem,

                                CepOrigem =
                                    CiotUtils.SomenteNumeros(
                                        od.CepOrigem),

                                LatitudeOrigem =
                                    od.LatitudeOrigem,

                                LongitudeOrigem =
                                    od.LongitudeOrigem
                            },

                            Destino = new LocalidadeCiot
                            {
                                CodigoMunicipioDestino =
                                    od.CodigoMunicipioDestino,

                                CepDestino =
                                    CiotUtils.SomenteNumeros(
                                        od.CepDestino),

                                LatitudeDestino =
                                    od.LatitudeDestino,

                                LongitudeDestino =
                                    od.LongitudeDestino
                            },

                            DistanciaPercorrida =
                                od.DistanciaPercorrida,

                            QtdViagens =
                                od.QtdViagens
                        });

                }
            }

            // =====================================================
            // DADOS DA CARGA
            // =====================================================
            if (input.DadosCarga != null &&
                input.TipoOperacao != TipoOperacaoCiot.TacAgregado)
            {
                // Only nature code, weight and type code are copied. Unlike the fractional-cargo
                // declaration mapper, contracting parties are not carried into the rectification.
                request.DadosCarga = new DadosCargaCiot
                {
                    CodigoNaturezaCarga =
                        input.DadosCarga.CodigoNaturezaCarga,

                    PesoCarga =
                        input.DadosCarga.PesoCarga,

                    CodigoTipoCarga =
                        input.DadosCarga.CodigoTipoCarga
                };
            }

            return request;
        }
    }
}
