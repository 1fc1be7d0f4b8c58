/*
 * Maps a TacAgregado input into the same declaration request type the fractional-cargo mapper
 * fills, with TipoOperacao fixed at 3. Parties, vehicles and payments are normalised the same way.
 * The destinatario and the start date are forced to null, and the end date is always formatted.
 * The last step clears origin/destination, cargo data and operational indicators, so vehicles and
 * payments are the only collections the request carries.
 */
using ConnectCiOT.Inputs;
using ConnectCiOT.Models;
using ConnectCiOT.Utils;
using System;

namespace ConnectCiOT.Mappers
{
    public static class TacAgregadoMapper
    {
        public static DeclaracaoOperacaoTransporteRequest Mapear(
            TacAgregadoInput input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            // Destinatario and DataInicioViagem are nulled explicitly. DataFimViagem is formatted
            // with no null-conditional, unlike the fractional-cargo mapper, which makes the end
            // date the only trip date in this request.
            var request = new DeclaracaoOperacaoTransporteRequest
            {
                IdOperacaoTransporte = input.IdOperacaoTransporte,
                TipoOperacao = 3,
                CpfCnpjContratado = CiotUtils.SomenteNumeros(input.CpfCnpjContratado),
                RNTRCContratado = CiotUtils.NormalizarRntrc(input.RntrcContratado),
                CpfCnpjContratante = CiotUtils.SomenteNumeros(input.CpfCnpjContratante),
                RNTRCContratante = CiotUtils.NormalizarRntrc(input.RntrcContratante),

                CpfCnpjDestinatario = null,

                ValorFrete = input.ValorFrete,

                DataDeclaracao =
                    (input.DataDeclaracao ?? DateTime.Now)
                        .ToString("yyyy-MM-ddTHH:mm:ss"),

                IndContingencia = input.IndContingencia,
                JustificativaContingencia = input.JustificativaContingencia,

                DataInicioViagem = null,

                DataFimViagem = input.DataFimViagem.ToString("yyyy-MM-dd")
            };

            if (input.Veiculos != null)
            {
                foreach (var v in input.Veiculos)
                {
                    // Blank plates are skipped silently, as in the fractional-cargo mapper.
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

            if (input.Pagamentos != null)
            {
                foreach (var pag in input.Pagamentos)
                {
                    // Payment fields pass through unchanged except the credited CPF/CNPJ, which is
                    // reduced to digits.
                    request.InfPagamento.Add(new InfPagamentoCiot
                    {
                        TipoPagamento = pag.TipoPagamento,
                        CodigoInstituicaoFinanceira =
                            pag.CodigoInstituicaoFinanceira,
                        NumeroAgencia = pag.NumeroAgencia,
                        NumeroConta = pag.NumeroConta,
                        ChavePix = pag.ChavePix,
                        CpfCnpjCreditado =
                            CiotUtils.SomenteNumeros(pag.CpfCnpjCreditado),
                        CodigoPagamento = pag.CodigoPagamento,
                        IdentificadorPix = pag.IdentificadorPix,
                        IndPagamento = pag.IndPagamento,
                        NumeroParcela = pag.NumeroParcela,
                        DataVencimento = pag.DataVencimento,
                        ValorParcela = pag.ValorParcela
                    });
                }
            }

            // Nothing between construction and here touches these three members, so these
            // assignments only clear values the request type itself gave them.
            request.OrigemDestino = null;
            request.DadosCarga = null;
            request.InfIndicadoresOperacionais = null;

            return request;
        }
    }
}
