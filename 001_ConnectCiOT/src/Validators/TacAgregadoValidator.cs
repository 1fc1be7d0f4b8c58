/*
 * Checks a TAC-Agregado declaration, collecting every violation into one CiotValidationResult;
 * only a null input returns early. Besides the required identity fields, it bounds the trip end
 * date relative to the declaration date, enforces the contingency pair, validates payments with
 * type 5 refused, and checks up to five vehicles.
 */
using System;
using ConnectCiOT.Inputs;
using ConnectCiOT.Utils;

namespace ConnectCiOT.Validators
{
    /// <summary>
    /// Valida as regras específicas do TAC Agregado (Implantação).
    /// Regras:
    /// - Intervalo máximo da viagem: 30 dias (data de declaração, ou data atual, até DataFimViagem).
    /// - JustificativaContingencia ausente quando IndContingencia = false.
    /// - JustificativaContingencia presente quando IndContingencia = true.
    /// - Pagamento não pode ser "Outros" (tipo 5) para transportador TAC ou equiparado.
    /// </summary>
    public static class TacAgregadoValidator
    {
        public static CiotValidationResult Validar(TacAgregadoInput input)
        {
            var result = new CiotValidationResult();

            if (input == null)
            {
                result.AdicionarErro("Os dados da declaração de TAC-Agregado não foram informados.");
                return result;
            }

            if (string.IsNullOrWhiteSpace(input.IdOperacaoTransporte))
                result.AdicionarErro("IdOperacaoTransporte é obrigatório.");

            if (string.IsNullOrWhiteSpace(input.CpfCnpjContratado))
                result.AdicionarErro("CPF/CNPJ do contratado é obrigatório.");

            if (string.IsNullOrWhiteSpace(input.RntrcContratado))
                result.AdicionarErro("RNTRC do contratado é obrigatório.");

            if (string.IsNullOrWhiteSpace(input.CpfCnpjContratante))
                result.AdicionarErro("CPF/CNPJ do contratante é obrigatório.");

            if (input.ValorFrete <= 0)
                result.AdicionarErro("Valor do frete deve ser maior que zero.");

            // DataFimViagem is compared to default, so an unset end date gets only this error and
            // skips the range checks.
            if (input.DataFimViagem == default)
            {
                result.AdicionarErro("Data prevista de fim da viagem é obrigatória para TAC-Agregado.");
            }
            else
            {
                // Without DataDeclaracao the range is measured from today's local date, so the
                // same input can pass one day and fail on a later one.
                var hoje = (input.DataDeclaracao ?? DateTime.Now).Date;
                // The range is counted in whole calendar days, since both sides are cut to Date.
                // Declared on day D, an end on D+30 gives 30 and passes, D+31 gives 31 and fails,
                // and D-1 gives -1 and fails. An end on D itself is allowed.
                double dias = (input.DataFimViagem.Date - hoje).TotalDays;

                if (dias > 30)
                    result.AdicionarErro("O intervalo entre a data de início e a data de fim da viagem para TAC-Agregado não pode ser superior a 30 dias.");

                if (dias < 0)
                    result.AdicionarErro("A data prevista para término da viagem deve ser maior ou igual à data atual / data de declaração.");
            }

            // Together, these two checks make the justification required exactly when
            // IndContingencia is true.
            if (input.IndContingencia && string.IsNullOrWhiteSpace(input.JustificativaContingencia))
                result.AdicionarErro("Justificativa de contingência é obrigatória quando IndContingencia for true.");

            if (!input.IndContingencia && !string.IsNullOrWhiteSpace(input.JustificativaContingencia))
                result.AdicionarErro("Justificativa de contingência não deve ser informada quando IndContingencia for false.");

            if (input.Pagamentos == null || input.Pagamentos.Count == 0)
            {
                result.AdicionarErro("Ao menos uma informação de pagamento deve ser informada.");
            }
            else
            {
                // permitirTipoOutros false makes a type 5 payment an error in addition to the
                // usual field checks.
                foreach (var pag in input.Pagamentos)
                    PagamentoValidatorHelper.Validar(pag, result, permitirTipoOutros: false);
            }

            if (input.Veiculos == null || input.Veiculos.Count == 0)
            {
                result.AdicionarErro("Ao menos um veículo deve ser informado.");
            }
            else
            {
                for (int i = 0; i < input.Veiculos.Count; i++)
                {
                    var v = input.Veiculos[i];
                    // A null vehicle gets one message and is skipped, so its fields are never
                    // read.
                    if (v == null)
                    {
                        result.AdicionarErro($"Veículo {i + 1}: dados não informados.");
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(v.Placa))
                        result.AdicionarErro($"Veículo {i + 1}: placa é obrigatória.");
                    if (string.IsNullOrWhiteSpace(v.NumeroEixos))
                        result.AdicionarErro($"Veículo {i + 1}: número de eixos é obrigatório.");
                }

                // The limit is checked after the loop, so a sixth vehicle adds this error on top
                // of any per-vehicle ones.
                if (input.Veiculos.Count > 5)
                    result.AdicionarErro("É permitido informar até 5 veículos por declaração.");
            }

            return result;
        }
    }
}
