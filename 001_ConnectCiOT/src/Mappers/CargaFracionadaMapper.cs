/*
 * Builds a transport-operation declaration request from a fractional-cargo input. Party
 * identifiers are reduced to digits or passed through the CiotUtils RNTRC normaliser, and dates
 * become fixed-format strings. Each optional part is appended only when the input has it:
 * vehicles, origin/destination legs, cargo data with its extra contracting parties, and payments.
 * A null list on the input leaves the matching request member as the request type created it, so
 * only a null input itself makes the method throw.
 */
using ConnectCiOT.Inputs;
using ConnectCiOT.Models;
using ConnectCiOT.Utils;
using System;

namespace ConnectCiOT.Mappers
{
    public static class CargaFracionadaMapper
    {
        /// <summary>
        /// Only the null check guards this method; a blank or malformed required field is copied
        /// through as given.
        /// </summary>
        public static DeclaracaoOperacaoTransporteRequest Mapear(
            CargaFracionadaInput input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            // TipoOperacao is fixed at 2 whatever the input says. DataDeclaracao falls back to the
            // local clock when absent and is written to the second, with a literal T and no
            // offset. DataFimViagem stays null when not supplied, while DataInicioViagem is always
            // formatted as a date without time.
            var request = new DeclaracaoOperacaoTransporteRequest
            {
                IdOperacaoTransporte = input.IdOperacaoTransporte,
                TipoOperacao = 2,
                CpfCnpjContratado = CiotUtils.SomenteNumeros(input.CpfCnpjContratado),
                RNTRCContratado = CiotUtils.NormalizarRntrc(input.RntrcContratado),
                CpfCnpjContratante = CiotUtils.SomenteNumeros(input.CpfCnpjContratante),
                RNTRCContratante = CiotUtils.NormalizarRntrc(input.RntrcContratante),
                CpfCnpjDestinatario = CiotUtils.SomenteNumeros(input.CpfCnpjDestinatario),
                ValorFrete = input.ValorFrete,
                DataDeclaracao =
                    (input.DataDeclaracao ?? DateTime.Now)
                        .ToString("yyyy-MM-ddTHH:mm:ss"),
                IndContingencia = input.IndContingencia,
                JustificativaContingencia = input.JustificativaContingencia,
                DataInicioViagem = input.DataInicioViagem.ToString("yyyy-MM-dd"),
                DataFimViagem =
                    input.DataFimViagem?.ToString("yyyy-MM-dd")
            };

            if (input.Veiculos != null)
            {
                foreach (var v in input.Veiculos)
                {
                    // Vehicles whose plate is null, empty or whitespace are dropped without an
                    // error, so the request can hold fewer vehicles than the input.
                    if (string.IsNullOrWhiteSpace(v.Placa))
                        continue;

                    request.Veiculos.Add(new VeiculoCiot
                    {
                        Placa = CiotUtils.NormalizarPlaca(v.Placa),
                        RNTRC = CiotUtils.NormalizarRntrc(v.Rntrc),
                        NumeroEixos = v.NumeroEixos
                    });
                }
            }

            if (input.OrigemDestino != null)
            {
                foreach (var od in input.OrigemDestino)
                {
                    // Each leg becomes one origin/destination pair. CEPs are reduced to digits,
                    // while municipality codes, coordinates, distance and trip count are copied
                    // unchanged. Legs keep input order and duplicates are not removed.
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

            if (input.DadosCarga != null)
            {
                // Cargo data is created only when the input has it; otherwise request.DadosCarga
                // is not assigned here.
                request.DadosCarga = new DadosCargaCiot
                {
                    CodigoNaturezaCarga = input.DadosCarga.CodigoNaturezaCarga,
                    PesoCarga = input.DadosCarga.PesoCarga,
                    CodigoTipoCarga = input.DadosCarga.CodigoTipoCarga
                };

                if (input.DadosCarga.ContratantesCargaFracionada != null)
                {
                    foreach (var cpf in input.DadosCarga.ContratantesCargaFracionada)
                    {
                        // Blank entries are skipped and the rest are stored digit-only, so a
                        // punctuated document and its bare digits become the same string.
                        // Duplicates are kept.
                        if (!string.IsNullOrWhiteSpace(cpf))
                        {
                            request.DadosCarga.ContratantesCargFrac.Add(
                                CiotUtils.SomenteNumeros(cpf));
                        }
                    }
                }
            }

            if (input.Pagamentos != null)
            {
                foreach (var pag in input.Pagamentos)
                {
                    // Only the credited CPF/CNPJ is reduced to digits. Bank, PIX, installment and
                    // due-date fields are copied verbatim, with no check that they suit the
                    // payment type.
                    request.InfPagamento.Add(new InfPagamentoCiot
                    {
                        TipoPagamento = pag.TipoPagamento,
                        CodigoInstituicaoFinanceira = pag.CodigoInstituicaoFinanceira,
                        NumeroAgencia = pag.NumeroAgencia,
                        NumeroConta = pag.NumeroConta,
                        ChavePix = pag.ChavePix,
                        CpfCnpjCreditado = CiotUtils.SomenteNumeros(pag.CpfCnpjCreditado),
                        CodigoPagamento = pag.CodigoPagamento,
                        IdentificadorPix = pag.IdentificadorPix,
                        IndPagamento = pag.IndPagamento,
                        NumeroParcela = pag.NumeroParcela,
                        DataVencimento = pag.DataVencimento,
                        ValorParcela = pag.ValorParcela
                    });
                }
            }

            return request;
        }
    }
}
