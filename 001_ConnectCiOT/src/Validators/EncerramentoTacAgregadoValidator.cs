/*
 * Checks the closing of a TAC-Agregado operation: it requires the 16-digit operation code and at
 * least one trip, and each trip is validated by ValidarViagem into the same CiotValidationResult.
 * All problems are collected; only a null input returns early.
 */
using ConnectCiOT.Inputs;
using ConnectCiOT.Utils;

namespace ConnectCiOT.Validators
{
    /// <summary>
    /// Validador exclusivo do encerramento do operacional TAC Agregado.
    /// Regras aplicadas:
    /// - Campos obrigatórios específicos para o encerramento (CodigoIdentificacaoOperacao, Viagens[], QtdViagens).
    /// - CodigoIdentificacaoOperacao deve ter exatamente 16 dígitos (CIOT completo).
    /// - Obrigatoriedade de pelo menos UMA viagem (OrigemDestino) informada.
    /// - Para cada viagem: valida origem, destino e distância percorrida maior que zero.
    /// - QtdViagens obrigatório e maior ou igual a 1 em cada viagem informada.
    /// </summary>
    public static class EncerramentoTacAgregadoValidator
    {
        public static CiotValidationResult Validar(EncerrarTacAgregadoInput input)
        {
            var result = new CiotValidationResult();

            if (input == null)
            {
                result.AdicionarErro("Dados do encerramento de TAC-Agregado não informados.");
                return result;
            }

            if (string.IsNullOrWhiteSpace(input.CodigoIdentificacaoOperacao))
            {
                result.AdicionarErro("Código de identificação da operação é obrigatório.");
            }
            else
            {
                // Non-digit characters are ignored in the count, so '1234.5678.9012.3456' passes
                // while 15 digits fail. The else branch guarantees a non-blank value, so
                // SomenteNumeros returns a string and Length can be read.
                int digitos = ConnectCiOT.Utils.CiotUtils.SomenteNumeros(input.CodigoIdentificacaoOperacao).Length;
                if (digitos != 16)
                    result.AdicionarErro("Código de identificação da operação deve ter 16 dígitos (CIOT com dígito verificador).");
            }

            if (input.Viagens == null || input.Viagens.Count == 0)
            {
                result.AdicionarErro("Ao menos uma viagem (OrigemDestino + QtdViagens) deve ser informada no encerramento de TAC-Agregado.");
            }
            else
            {
                // Trip numbers in messages are 1-based: the first list entry is reported as
                // 'Viagem 1'.
                for (int i = 0; i < input.Viagens.Count; i++)
                    ValidarViagem(input.Viagens[i], i + 1, result);
            }

            return result;
        }

        /// <summary>
        /// Uses the same origin/destination rule as the Carga Fracionada validator: a municipality
        /// code, a non-blank CEP or a full latitude/longitude pair. Distance must be given and
        /// positive, and QtdViagens is checked in addition.
        /// </summary>
        private static void ValidarViagem(OrigemDestinoInput od, int indice, CiotValidationResult result)
        {
            // A null trip stops after one message, so its fields are never read.
            if (od == null)
            {
                result.AdicionarErro($"Viagem {indice}: dados não informados.");
                return;
            }

            bool temOrigem = od.CodigoMunicipioOrigem != null ||
                             !string.IsNullOrWhiteSpace(od.CepOrigem) ||
                             (od.LatitudeOrigem != null && od.LongitudeOrigem != null);

            bool temDestino = od.CodigoMunicipioDestino != null ||
                              !string.IsNullOrWhiteSpace(od.CepDestino) ||
                              (od.LatitudeDestino != null && od.LongitudeDestino != null);

            if (!temOrigem)
                result.AdicionarErro($"Viagem {indice}: origem é obrigatória.");
            if (!temDestino)
                result.AdicionarErro($"Viagem {indice}: destino é obrigatório.");

            if (od.DistanciaPercorrida == null || od.DistanciaPercorrida <= 0)
                result.AdicionarErro($"Viagem {indice}: distância percorrida deve ser maior que zero.");

            // A null QtdViagens and 0 both fail; 1 is the lowest accepted value.
            if (od.QtdViagens == null || od.QtdViagens < 1)
                result.AdicionarErro($"Viagem {indice}: QtdViagens deve ser maior ou igual a 1.");
        }
    }
}
