/*
 * Checks a correction request. Validar first rejects Carga Lotação outright, then checks the
 * operation code, any freight value and any route entries given. It finally dispatches on
 * TipoOperacao to ValidarTacAgregado or ValidarCargaFracionada, all writing into one
 * CiotValidationResult.
 */
using ConnectCiOT.Enums;
using ConnectCiOT.Inputs;

namespace ConnectCiOT.Validators
{
    /// <summary>
    /// Validador exclusivo do operacional de retificação de CIOT.
    /// Regras aplicadas:
    /// - Nunca é possível retificar CIOT do tipo Carga Lotação (regra B121).
    /// - Campos obrigatórios: CodigoIdentificacaoOperacao (16 dígitos) + tipo da operação original.
    /// - Para TAC-Agregado: exige DataFimViagem e OrigemDestino; DadosCarga não deve ser informado.
    /// - Para Carga Fracionada: exige pelo menos um campo a retificar (ValorFrete, DataFimViagem, OrigemDestino ou DadosCarga).
    /// </summary>
    public static class RetificacaoValidator
    {
        public static CiotValidationResult Validar(RetificarOperacaoInput input)
        {
            var result = new CiotValidationResult();

            if (input == null)
            {
                result.AdicionarErro("Os dados da retificação não foram informados.");
                return result;
            }

            // Returns at once, so a Carga Lotação request reports only this error even if the code
            // is also missing.
            if (input.TipoOperacao == TipoOperacaoCiot.CargaLotacao)
            {
                result.AdicionarErro("Não é permitido realizar retificação para operações do tipo Carga Lotação (regra B121).");
                return result;
            }

            if (string.IsNullOrWhiteSpace(input.CodigoIdentificacaoOperacao))
            {
                result.AdicionarErro("Código de identificação da operação é obrigatório.");
            }
            else
            {
                // Digits are counted after dropping punctuation, so a formatted 16-digit code is
                // accepted.
                int digitos = ConnectCiOT.Utils.CiotUtils.SomenteNumeros(input.CodigoIdentificacaoOperacao).Length;
                if (digitos != 16)
                    result.AdicionarErro("Código de identificação da operação deve ter 16 dígitos (CIOT com dígito verificador).");
            }

            // ValorFrete is optional: null skips the check, while 0 or a negative value is an
            // error.
            if (input.ValorFrete.HasValue)
            {
                if (input.ValorFrete.Value <= 0)
                    result.AdicionarErro("Valor do frete, quando informado na retificação, deve ser maior que zero.");
            }

            // Routes are checked only when present; requiring them is left to the per-type
            // methods, so an empty list is fine for Carga Fracionada.
            if (input.OrigemDestino != null && input.OrigemDestino.Count > 0)
            {
                for (int i = 0; i < input.OrigemDestino.Count; i++)
                    ValidarOrigemDestino(input.OrigemDestino[i], i + 1, result, input.TipoOperacao);
            }

            // Any type other than these two gets an unsupported-type error (Carga Lotação was
            // already excluded above), and the common checks above still run for it.
            if (input.TipoOperacao == TipoOperacaoCiot.TacAgregado)
            {
                ValidarTacAgregado(input, result);
            }
            else if (input.TipoOperacao == TipoOperacaoCiot.CargaFracionada)
            {
                ValidarCargaFracionada(input, result);
            }
            else
            {
                result.AdicionarErro("TipoOperacao informado não é suportado para retificação.");
            }

            return result;
        }

        /// <summary>
        /// Only checks presence here, because each OrigemDestino entry has already been validated
        /// by Validar. An empty list counts as missing.
        /// </summary>
        private static void ValidarTacAgregado(RetificarOperacaoInput input, CiotValidationResult result)
        {
            // - DataFimViagem obrigatória ("Data de Término da Viagem").
            // - OrigemDestino obrigatória (ao menos uma).
            if (input.DataFimViagem == null)
                result.AdicionarErro("DataFimViagem é obrigatória na retificação de TAC-Agregado.");
            if (input.OrigemDestino == null || input.OrigemDestino.Count == 0)
                result.AdicionarErro("OrigemDestino é obrigatório na retificação de TAC-Agregado.");
            if (input.DadosCarga != null)
                result.AdicionarErro("DadosCarga não deve ser informado na retificação de TAC-Agregado.");
        }

        /// <summary>
        /// A ValorFrete of 0 still counts as a given field here, even though Validar has already
        /// reported it as invalid; an empty OrigemDestino list does not count.
        /// </summary>
        private static void ValidarCargaFracionada(RetificarOperacaoInput input, CiotValidationResult result)
        {
            // - Não tem campos obrigatórios além do código + tipo da operação.
            // - Pelo menos UM campo deve ser informado.
            bool algumCampo = input.ValorFrete != null
                           || input.DataFimViagem != null
                           || (input.OrigemDestino != null && input.OrigemDestino.Count > 0)
                           || input.DadosCarga != null;

            if (!algumCampo)
                result.AdicionarErro("Informe ao menos um campo a retificar (ValorFrete, DataFimViagem, OrigemDestino ou DadosCarga).");

            if (input.DadosCarga != null)
            {
                // PesoCarga is optional in a correction: null passes and only a value of 0 or less
                // is rejected.
                if (input.DadosCarga.PesoCarga != null && input.DadosCarga.PesoCarga <= 0)
                    result.AdicionarErro("Peso da carga, quando informado na retificação, deve ser maior que zero.");
            }
        }

        /// <summary>
        /// Unlike the declaration validators, distance is optional here: null passes and only 0 or
        /// a negative value is an error. Origin and destination stay mandatory for each entry
        /// given.
        /// </summary>
        private static void ValidarOrigemDestino(OrigemDestinoInput od, int indice, CiotValidationResult result, TipoOperacaoCiot tipo)
        {
            if (od == null)
            {
                result.AdicionarErro($"OrigemDestino {indice}: dados não informados.");
                return;
            }

            // A point counts as present with a municipality code, a non-blank CEP or both
            // coordinates; a lone latitude is not enough.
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

            if (od.DistanciaPercorrida != null && od.DistanciaPercorrida <= 0)
                result.AdicionarErro($"OrigemDestino {indice}: distância percorrida, quando informada, deve ser maior que zero.");
        }
    }
}
