/*
 * Checks a Carga Fracionada declaration and gathers every rule violation into one
 * CiotValidationResult rather than stopping at the first. Validar runs the top-level field checks,
 * then hands each route to ValidarOrigemDestino, the cargo block to ValidarDadosCarga and each
 * payment to PagamentoValidatorHelper, all appending to the same result. Only a null input ends
 * the check early.
 */
using ConnectCiOT.Inputs;

namespace ConnectCiOT.Validators
{
    /// <summary>
    /// Validador exclusivo da implantação do operacional Carga Fracionada
    /// </summary>
    public static class CargaFracionadaValidator
    {
        public static CiotValidationResult Validar(CargaFracionadaInput input)
        {
            var result = new CiotValidationResult();

            if (input == null)
            {
                result.AdicionarErro("Os dados da declaração de Carga Fracionada não foram informados.");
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

            if (string.IsNullOrWhiteSpace(input.CpfCnpjDestinatario))
                result.AdicionarErro("CPF/CNPJ do destinatário é obrigatório para Carga Fracionada.");

            if (input.ValorFrete <= 0)
                result.AdicionarErro("Valor do frete deve ser maior que zero.");

            // DataInicioViagem is compared to default, so an unset start date is flagged here and
            // the range check below is skipped.
            if (input.DataInicioViagem == default)
                result.AdicionarErro("Data de início da viagem é obrigatória.");

            // The range is counted in whole calendar days because both sides are cut to Date: a
            // start at 23:00 and an end at 01:00 the next day gives 1. An end 91 days after the
            // start exceeds 90, and an end before the start gives a negative count. A null end
            // date skips both checks.
            if (input.DataInicioViagem != default && input.DataFimViagem != null)
            {
                double dias = (input.DataFimViagem.Value.Date - input.DataInicioViagem.Date).TotalDays;
                if (dias > 90)
                    result.AdicionarErro("O intervalo entre a data de início e a data de fim da viagem não pode ser superior a 90 dias (Carga Fracionada).");
                if (dias < 0)
                    result.AdicionarErro("A data prevista para término da viagem deve ser maior ou igual à data de início da viagem.");
            }

            // Together, these two contingency checks require the justification exactly when
            // IndContingencia is true.
            if (input.IndContingencia && string.IsNullOrWhiteSpace(input.JustificativaContingencia))
                result.AdicionarErro("Justificativa de contingência é obrigatória quando IndContingencia for true.");

            if (!input.IndContingencia && !string.IsNullOrWhiteSpace(input.JustificativaContingencia))
                result.AdicionarErro("Justificativa de contingência não deve ser informada quando IndContingencia for false.");

            if (input.OrigemDestino == null || input.OrigemDestino.Count == 0)
            {
                result.AdicionarErro("Ao menos uma origem/destino deve ser informada para Carga Fracionada.");
            }
            else
            {
                // Indices passed on are 1-based so messages match the position a user sees, e.g.
                // the first route is reported as 'OrigemDestino 1'.
                for (int i = 0; i < input.OrigemDestino.Count; i++)
                    ValidarOrigemDestino(input.OrigemDestino[i], i + 1, result);
            }

            if (input.DadosCarga == null)
            {
                result.AdicionarErro("Dados da carga são obrigatórios para Carga Fracionada.");
            }
            else
            {
                // ValidarDadosCarga takes the whole input, not just DadosCarga, because it
                // compares entries against CpfCnpjContratante. The null check above is what lets
                // it read DadosCarga without guarding.
                ValidarDadosCarga(input, result);
            }

            if (input.Pagamentos == null || input.Pagamentos.Count == 0)
            {
                result.AdicionarErro("Ao menos uma informação de pagamento deve ser informada.");
            }
            else
            {
                // The two-argument overload allows payment type 5 ('Outros'), unlike the
                // TAC-Agregado validator.
                foreach (var pag in input.Pagamentos)
                    PagamentoValidatorHelper.Validar(pag, result);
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
                    // A null vehicle adds one message and skips its field checks, so the loop
                    // never dereferences it.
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

                // The count limit is checked after the per-vehicle loop, so six vehicles yield any
                // per-item errors plus this one.
                if (input.Veiculos.Count > 5)
                    result.AdicionarErro("É permitido informar até 5 veículos por declaração.");
            }

            return result;
        }

        /// <summary>
        /// Origin and destination each count as present if any one of three forms is given: a
        /// municipality code, a non-blank CEP, or both latitude and longitude; a latitude without a
        /// longitude does not count. Distance is mandatory here and must be positive.
        /// </summary>
        private static void ValidarOrigemDestino(OrigemDestinoInput od, int indice, CiotValidationResult result)
        {
            if (od == null)
            {
                result.AdicionarErro($"OrigemDestino {indice}: dados não informados.");
                return;
            }

            bool temOrigem = od.CodigoMunicipioOrigem != null ||
                             !string.IsNullOrWhiteSpace(od.CepOrigem) ||
                             (od.LatitudeOrigem != null && od.LongitudeOrigem != null);

            bool temDestino = od.CodigoMunicipioDestino != null ||
                              !string.IsNullOrWhiteSpace(od.CepDestino) ||
                              (od.LatitudeDestino != null && od.LongitudeDestino != null);

            if (!temOrigem)
                result.AdicionarErro($"OrigemDestino {indice}: origem é obrigatória.");

            if (!temDestino)
                result.AdicionarErro($"OrigemDestino {indice}: destino é obrigatório.");

            if (od.DistanciaPercorrida == null || od.DistanciaPercorrida <= 0)
                result.AdicionarErro($"OrigemDestino {indice}: distância percorrida deve ser maior que zero.");
        }

        private static void ValidarDadosCarga(CargaFracionadaInput input, CiotValidationResult result)
        {
            var carga = input.DadosCarga;

            if (string.IsNullOrWhiteSpace(carga.CodigoNaturezaCarga))
                result.AdicionarErro("Código da natureza da carga é obrigatório.");

            if (carga.PesoCarga == null || carga.PesoCarga <= 0)
                result.AdicionarErro("Peso da carga deve ser maior que zero.");

            if (string.IsNullOrWhiteSpace(carga.CodigoTipoCarga))
                result.AdicionarErro("Código do tipo de carga é obrigatório.");

            if (carga.ContratantesCargaFracionada == null || carga.ContratantesCargaFracionada.Count == 0)
            {
                result.AdicionarErro("Contratantes da carga fracionada são obrigatórios para Carga Fracionada.");
            }
            else
            {
                // Both sides go through SomenteNumeros so formatting does not hide a match:
                // '12.345.678/0001-90' and '12345678000190' compare equal.
                string somenteDigitos(string cpf) =>
                    ConnectCiOT.Utils.CiotUtils.SomenteNumeros(cpf);

                // A null or blank CpfCnpjContratante stays unchanged here and never equals a
                // digits-only entry, so no duplicate error is raised in that case; its absence is
                // reported by Validar.
                var contratanteOperacao = somenteDigitos(input.CpfCnpjContratante);

                for (int i = 0; i < carga.ContratantesCargaFracionada.Count; i++)
                {
                    var cpf = carga.ContratantesCargaFracionada[i];
                    if (string.IsNullOrWhiteSpace(cpf))
                    {
                        result.AdicionarErro($"ContratantesCargaFracionada {i + 1}: valor não informado.");
                        continue;
                    }

                    var numeros = somenteDigitos(cpf);
                    // Each matching entry adds the same message, so two equal entries produce it
                    // twice.
                    if (numeros == contratanteOperacao)
                        result.AdicionarErro("Contratante da carga fracionada não pode ser igual ao contratante da operação.");
                }
            }
        }
    }
}
