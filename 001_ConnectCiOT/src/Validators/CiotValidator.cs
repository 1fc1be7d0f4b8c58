/*
 * Checks the input of each CIOT operation and returns a CiotValidationResult that gathers every
 * broken rule instead of stopping at the first. Each public method works on a fresh result, adds
 * one message per failed rule, and returns early only when the input itself is null.
 * ValidarDeclaracao checks the common fields, then passes legs, cargo data, operational indicators
 * and payments to private helpers that write into the same result, with some rules depending on
 * TipoOperacao. ValidarConsultaFrota reuses the transporter query checks and adds a rule on
 * plates.
 */
using ConnectCiOT.Enums;
using ConnectCiOT.Inputs;
using System;

namespace ConnectCiOT.Validators
{
    public static class CiotValidator
    {
        public static CiotValidationResult ValidarConsultaFrota(
            ConsultarTransportadorInput input)
        {
            // The transporter checks run first so both sets of errors land in one result. For a
            // null input, that result already holds the missing-data message and is returned as
            // is, which also keeps input.Placas from being read on null.
            var result = ValidarConsultaTransportador(input);

            if (input == null)
                return result;

            // A null list and an empty list fail the same way. The plates themselves are not
            // inspected.
            if (input.Placas == null || input.Placas.Count == 0)
                result.AdicionarErro("Ao menos uma placa deve ser informada.");

            return result;
        }

        public static CiotValidationResult ValidarConsultaTransportador(
            ConsultarTransportadorInput input)
        {
            var result = new CiotValidationResult();

            if (input == null)
            {
                result.AdicionarErro(
                    "Os dados da consulta do transportador não foram informados.");
                return result;
            }

            // The three required fields are checked independently, so every missing one is
            // reported in the same result.
            if (string.IsNullOrWhiteSpace(input.CpfCnpjInteressado))
                result.AdicionarErro(
                    "CPF/CNPJ do interessado é obrigatório.");

            if (string.IsNullOrWhiteSpace(input.CpfCnpjTransportador))
                result.AdicionarErro(
                    "CPF/CNPJ do transportador é obrigatório.");

            if (string.IsNullOrWhiteSpace(input.RntrcTransportador))
                result.AdicionarErro(
                    "RNTRC do transportador é obrigatório.");

            return result;
        }

        public static CiotValidationResult ValidarDeclaracao(
            DeclararOperacaoInput input)
        {
            var result = new CiotValidationResult();

            if (input == null)
            {
                result.AdicionarErro(
                    "Os dados da declaração não foram informados.");
                return result;
            }

            // -------------------------
            // CAMPOS OBRIGATÓRIOS
            // -------------------------
            if (string.IsNullOrWhiteSpace(input.IdOperacaoTransporte))
                result.AdicionarErro(
                    "IdOperacaoTransporte é obrigatório.");

            if (string.IsNullOrWhiteSpace(input.CpfCnpjContratado))
                result.AdicionarErro(
                    "CPF/CNPJ do contratado é obrigatório.");

            if (string.IsNullOrWhiteSpace(input.RntrcContratado))
                result.AdicionarErro(
                    "RNTRC do contratado é obrigatório.");

            if (string.IsNullOrWhiteSpace(input.CpfCnpjContratante))
                result.AdicionarErro(
                    "CPF/CNPJ do contratante é obrigatório.");

            // Every operation type except TacAgregado needs a destinatario; for TacAgregado a
            // blank one passes, matching the TacAgregado mapper, which sends it as null.
            if (input.TipoOperacao != TipoOperacaoCiot.TacAgregado &&
                string.IsNullOrWhiteSpace(
                    input.CpfCnpjDestinatario))
            {
                result.AdicionarErro(
                    "CPF/CNPJ do destinatário é obrigatório.");
            }

            // Zero and negative freight both fail; there is no upper bound.
            if (input.ValorFrete <= 0)
                result.AdicionarErro(
                    "Valor do frete deve ser maior que zero.");

            // A DateTime that was never assigned equals default(DateTime), so this catches a
            // missing start date. Any other date, past or future, passes.
            if (input.DataInicioViagem == default(DateTime))
                result.AdicionarErro(
                    "Data de início da viagem é obrigatória.");

            // Together with the next check, this requires the justification to be present exactly
            // when IndContingencia is true. True with blank text fails here; false with any text
            // fails below.
            if (input.IndContingencia &&
                string.IsNullOrWhiteSpace(
                    input.JustificativaContingencia))
                result.AdicionarErro(
                    "Justificativa de contingência é obrigatória quando IndContingencia for true.");

            if (!input.IndContingencia &&
                !string.IsNullOrWhiteSpace(
                    input.JustificativaContingencia))
                result.AdicionarErro(
                    "Justificativa de contingência não deve ser informada quando IndContingencia for false.");

            // A null list and an empty list give the same single message, and no per-leg checks
            // run in that case.
            if (input.OrigemDestino == null ||
                input.OrigemDestino.Count == 0)
                result.AdicionarErro(
                    "Ao menos uma origem/destino deve ser informada.");
            else
            {
                for (int i = 0; i < input.OrigemDestino.Count; i++)
                {
                    // Legs are numbered from 1 in messages, so problems in the first leg read
                    // "OrigemDestino 1".
                    ValidarOrigemDestino(
                        input.OrigemDestino[i],
                        i + 1,
                        result);
                }
            }

            if (input.DadosCarga == null)
            {
                result.AdicionarErro(
                    "Dados da carga são obrigatórios.");
            }
            else
            {
                // The cargo helper receives the whole input, because its rules read TipoOperacao
                // and the operation's contratante as well as the cargo data.
                ValidarDadosCarga(input, result);
            }

            // -------------------------
            // INDICADORES OPERACIONAIS: carga lotação
            // -------------------------
            if (input.TipoOperacao ==
                TipoOperacaoCiot.CargaLotacao)
            {
                // Operational indicators are required and inspected only for CargaLotacao; for any
                // other type they are ignored, even when present.
                ValidarIndicadoresOperacionais(input, result);
            }

            // -------------------------
            // PAGAMENTOS
            // -------------------------
            if (input.Pagamentos == null ||
                input.Pagamentos.Count == 0)
            {
                result.AdicionarErro(
                    "Ao menos uma informação de pagamento deve ser informada.");
            }
            else
            {
                // Each payment is checked on its own, and a null entry is reported by the helper,
                // so it does not stop the rest. Payment messages carry no index, so two payments
                // with the same fault produce identical lines.
                foreach (var pag in input.Pagamentos)
                {
                    ValidarPagamento(pag, result);
                }
            }

            // -------------------------
            // VEÍCULOS
            // -------------------------
            if (input.Veiculos == null ||
                input.Veiculos.Count == 0)
            {
                result.AdicionarErro(
                    "Ao menos um veículo deve ser informado.");
            }
            else
            {
                for (int i = 0; i < input.Veiculos.Count; i++)
                {
                    var v = input.Veiculos[i];

                    // A null vehicle gets one message and skips the field checks, which would
                    // otherwise read its members.
                    if (v == null)
                    {
                        result.AdicionarErro(
                            $"Veículo {i + 1}: dados não informados.");
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(v.Placa))
                        result.AdicionarErro(
                            $"Veículo {i + 1}: placa é obrigatória.");

                    // NumeroEixos is checked for presence only; a non-numeric value passes.
                    if (string.IsNullOrWhiteSpace(v.NumeroEixos))
                        result.AdicionarErro(
                            $"Veículo {i + 1}: número de eixos é obrigatório.");
                }
            }

            return result;
        }

        private static void ValidarOrigemDestino(
            OrigemDestinoInput od,
            int indice,
            CiotValidationResult result)
        {
            // A null leg gets a single message and none of the side or distance checks.
            if (od == null)
            {
                result.AdicionarErro(
                    $"OrigemDestino {indice}: dados não informados.");
                return;
            }

            // A side counts as given if any one locator is present: a municipality code, a
            // non-blank CEP, or both coordinates. A latitude without its longitude, with no code
            // or CEP, still leaves that side missing.
            bool origemInformada =
                od.CodigoMunicipioOrigem != null ||
                !string.IsNullOrWhiteSpace(od.CepOrigem) ||
                (od.LatitudeOrigem != null &&
                 od.LongitudeOrigem != null);

            bool destinoInformado =
                od.CodigoMunicipioDestino != null ||
                !string.IsNullOrWhiteSpace(od.CepDestino) ||
                (od.LatitudeDestino != null &&
                 od.LongitudeDestino != null);

            if (!origemInformada)
                result.AdicionarErro(
                    $"OrigemDestino {indice}: origem é obrigatória.");

            if (!destinoInformado)
                result.AdicionarErro(
                    $"OrigemDestino {indice}: destino é obrigatório.");

            // The explicit null test is needed because a lifted comparison of null with 0 is
            // false, so a missing distance would otherwise pass.
            if (od.DistanciaPercorrida == null ||
                od.DistanciaPercorrida <= 0)
            {
                result.AdicionarErro(
                    $"OrigemDestino {indice}: distância percorrida deve ser maior que zero.");
            }
        }

        /// <summary>
        /// Called only after ValidarDeclaracao has seen DadosCarga is not null, so carga is
        /// dereferenced without a check.
        /// </summary>
        private static void ValidarDadosCarga(
            DeclararOperacaoInput input,
            CiotValidationResult result)
        {
            var carga = input.DadosCarga;

            if (string.IsNullOrWhiteSpace(
                carga.CodigoNaturezaCarga))
                result.AdicionarErro(
                    "Código da natureza da carga é obrigatório.");

            // A null weight and a non-positive weight share one message; the null test matters for
            // the same lifted-comparison reason as distance.
            if (carga.PesoCarga == null ||
                carga.PesoCarga <= 0)
                result.AdicionarErro(
                    "Peso da carga deve ser maior que zero.");

            if (string.IsNullOrWhiteSpace(
                carga.CodigoTipoCarga))
                result.AdicionarErro(
                    "Código do tipo de carga é obrigatório.");

            if (input.TipoOperacao ==
                TipoOperacaoCiot.CargaFracionada)
            {
                // For CargaFracionada, the list of contracting parties is required, and none of
                // them may be the operation's own contratante.
                if (carga.ContratantesCargaFracionada == null ||
                    carga.ContratantesCargaFracionada.Count == 0)
                {
                    result.AdicionarErro(
                        "Contratantes da carga fracionada são obrigatórios para TipoOperacao = Carga Fracionada.");
                }
                else
                {
                    foreach (
                        var cpf in carga.ContratantesCargaFracionada)
                    {
                        // Both sides are reduced to digits before comparing, so "12.345" and
                        // "12345" count as the same party. Each matching entry adds its own copy
                        // of the message.
                        if (ConnectCiOT.Utils
                            .CiotUtils.SomenteNumeros(cpf)
                            ==
                            ConnectCiOT.Utils
                            .CiotUtils.SomenteNumeros(
                                input.CpfCnpjContratante))
                        {
                            result.AdicionarErro(
                                "Contratante da carga fracionada não pode ser igual ao contratante da operação.");
                        }
                    }
                }
            }
        }

        private static void ValidarIndicadoresOperacionais(
            DeclararOperacaoInput input,
            CiotValidationResult result)
        {
            // A missing indicators object yields one message and returns, instead of three
            // per-field messages.
            if (input.IndicadoresOperacionais == null)
            {
                result.AdicionarErro(
                    "Indicadores operacionais são obrigatórios para operação carga lotação.");
                return;
            }

            // Each of the three indicators is checked for null only; their values are not
            // constrained.
            if (input.IndicadoresOperacionais.IndAltoDesempenho == null)
            {
                result.AdicionarErro(
                    "Indicador Alto Desempenho é obrigatório para carga lotação.");
            }

            if (input.IndicadoresOperacionais.IndRetornoVazio == null)
            {
                result.AdicionarErro(
                    "Indicador Retorno Vazio é obrigatório para carga lotação.");
            }

            if (input.IndicadoresOperacionais.ComposicaoVeicular == null)
            {
                result.AdicionarErro(
                    "Indicador Composição Veicular é obrigatório para carga lotação.");
            }
        }

        public static CiotValidationResult
            ValidarEncerramentoCargaLotacao(
                EncerrarCargaLotacaoInput input)
        {
            var result = new CiotValidationResult();

            if (input == null)
            {
                result.AdicionarErro(
                    "Dados do encerramento não informados.");
                return result;
            }

            if (string.IsNullOrWhiteSpace(
                input.CodigoIdentificacaoOperacao))
            {
                result.AdicionarErro(
                    "Código de identificação da operação é obrigatório.");
            }

            // Zero or negative weight fails. Nothing else about the closing, such as trips, is
            // checked here.
            if (input.PesoCarga <= 0)
            {
                result.AdicionarErro(
                    "Peso da carga deve ser maior que zero.");
            }

            return result;
        }

        public static CiotValidationResult
            ValidarCancelamento(
                CancelarOperacaoInput input)
        {
            var result = new CiotValidationResult();

            if (input == null)
            {
                result.AdicionarErro(
                    "Os dados de cancelamento não foram informados.");
                return result;
            }

            // The code and the reason are both required and are reported independently.
            if (string.IsNullOrWhiteSpace(
                input.CodigoIdentificacaoOperacao))
            {
                result.AdicionarErro(
                    "Código de identificação da operação é obrigatório.");
            }

            if (string.IsNullOrWhiteSpace(
                input.MotivoCancelamento))
            {
                result.AdicionarErro(
                    "Motivo do cancelamento é obrigatório.");
            }

            return result;
        }

        public static CiotValidationResult
            ValidarConsulta(
                ConsultarOperacaoInput input)
        {
            var result = new CiotValidationResult();

            if (input == null)
            {
                result.AdicionarErro(
                    "Os dados da consulta não foram informados.");
                return result;
            }

            if (string.IsNullOrWhiteSpace(
                input.CodigoIdentificacaoOperacao))
            {
                result.AdicionarErro(
                    "Código de identificação da operação é obrigatório.");
            }

            // Any positive year passes; zero or negative is treated as not supplied.
            if (input.AnoDeclaracao <= 0)
            {
                result.AdicionarErro(
                    "Ano da declaração é obrigatório.");
            }

            return result;
        }

        // =========================
        // MÉTODO AUXILIAR
        // =========================
        private static void ValidarPagamento(
            PagamentoInput pag,
            CiotValidationResult result)
        {
            // A null payment yields one message, and no type or installment rules run for it.
            if (pag == null)
            {
                result.AdicionarErro(
                    "Dados de pagamento não informados.");
                return;
            }

            // Zero or negative is treated as missing. A positive type outside 1 to 6 passes this
            // check but matches none of the type-specific blocks below, so only the
            // credited-document and installment rules apply to it.
            if (pag.TipoPagamento <= 0)
            {
                result.AdicionarErro(
                    "Tipo de pagamento é obrigatório.");
            }

            if (string.IsNullOrWhiteSpace(pag.CpfCnpjCreditado))
            {
                result.AdicionarErro(
                    "CPF/CNPJ creditado é obrigatório.");
            }

            // Regras por TipoPagamento
            if (pag.TipoPagamento == 1 ||
                pag.TipoPagamento == 2 ||
                pag.TipoPagamento == 3 ||
                pag.TipoPagamento == 4)
            {
                // Types 1 to 4 require institution, agency and account, and forbid both PIX
                // fields.
                if (string.IsNullOrWhiteSpace(
                    pag.CodigoInstituicaoFinanceira))
                {
                    result.AdicionarErro(
                        "Código da instituição financeira é obrigatório para o tipo de pagamento informado.");
                }

                if (string.IsNullOrWhiteSpace(
                    pag.NumeroAgencia))
                {
                    result.AdicionarErro(
                        "Número da agência é obrigatório para o tipo de pagamento informado.");
                }

                if (string.IsNullOrWhiteSpace(
                    pag.NumeroConta))
                {
                    result.AdicionarErro(
                        "Número da conta/cartão é obrigatório para o tipo de pagamento informado.");
                }

                if (!string.IsNullOrWhiteSpace(
                    pag.ChavePix))
                {
                    result.AdicionarErro(
                        "Chave PIX não deve ser informada para este tipo de pagamento.");
                }

                if (!string.IsNullOrWhiteSpace(
                    pag.IdentificadorPix))
                {
                    result.AdicionarErro(
                        "Identificador PIX não deve ser informado para este tipo de pagamento.");
                }
            }

            if (pag.TipoPagamento == 6)
            {
                // Type 6, which the messages call PIX, is the mirror case: both PIX fields are
                // required and all three bank fields are forbidden.
                if (string.IsNullOrWhiteSpace(
                    pag.ChavePix))
                {
                    result.AdicionarErro(
                        "Chave PIX é obrigatória quando o tipo de pagamento for PIX.");
                }

                if (string.IsNullOrWhiteSpace(
                    pag.IdentificadorPix))
                {
                    result.AdicionarErro(
                        "Identificador PIX é obrigatório quando o tipo de pagamento for PIX.");
                }

                if (!string.IsNullOrWhiteSpace(
                    pag.CodigoInstituicaoFinanceira))
                {
                    result.AdicionarErro(
                        "Código da instituição financeira não deve ser informado para pagamento PIX.");
                }

                if (!string.IsNullOrWhiteSpace(
                    pag.NumeroAgencia))
                {
                    result.AdicionarErro(
                        "Número da agência não deve ser informado para pagamento PIX.");
                }

                if (!string.IsNullOrWhiteSpace(
                    pag.NumeroConta))
                {
                    result.AdicionarErro(
                        "Número da conta não deve ser informado para pagamento PIX.");
                }
            }

            if (pag.TipoPagamento == 5)
            {
                // Type 5, called Outros in the messages, forbids all five bank and PIX fields and
                // requires none of them.
                if (!string.IsNullOrWhiteSpace(
                    pag.CodigoInstituicaoFinanceira))
                {
                    result.AdicionarErro(
                        "Código da instituição financeira não deve ser informado para tipo de pagamento Outros.");
                }

                if (!string.IsNullOrWhiteSpace(
                    pag.NumeroAgencia))
                {
                    result.AdicionarErro(
                        "Número da agência não deve ser informado para tipo de pagamento Outros.");
                }

                if (!string.IsNullOrWhiteSpace(
                    pag.NumeroConta))
                {
                    result.AdicionarErro(
                        "Número da conta não deve ser informado para tipo de pagamento Outros.");
                }

                if (!string.IsNullOrWhiteSpace(pag.ChavePix))
                {
                    result.AdicionarErro(
                        "Chave PIX não deve ser informada para tipo de pagamento Outros.");
                }

                if (!string.IsNullOrWhiteSpace(pag.IdentificadorPix))
                {
                    result.AdicionarErro(
                        "Identificador PIX não deve ser informado para tipo de pagamento Outros.");
                }
            }

            // Regras gerais
            if (pag.IndPagamento == "1")
            {
                // Installment rules apply only when IndPagamento is exactly the string "1"; any
                // other value, including null, skips them. NumeroParcela and DataVencimento are
                // checked for presence only, not format.
                if (string.IsNullOrWhiteSpace(
                    pag.NumeroParcela))
                {
                    result.AdicionarErro(
                        "Número da parcela é obrigatório quando o pagamento for a prazo.");
                }

                if (string.IsNullOrWhiteSpace(
                    pag.DataVencimento))
                {
                    result.AdicionarErro(
                        "Data de vencimento é obrigatória quando o pagamento for a prazo.");
                }

                // A null installment value and a non-positive one fail together, as with weight
                // and distance.
                if (pag.ValorParcela == null ||
                    pag.ValorParcela <= 0)
                {
                    result.AdicionarErro(
                        "Valor da parcela é obrigatório quando o pagamento for a prazo.");
                }
            }
        }
    }
}
