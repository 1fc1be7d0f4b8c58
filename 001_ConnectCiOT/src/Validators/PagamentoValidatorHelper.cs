/*
 * Appends payment errors to a caller-owned CiotValidationResult, one payment per call. The checks
 * branch on the numeric TipoPagamento: types 1 to 4 need institution, agency and account with no
 * PIX data; type 5 forbids all of them; type 6 needs both PIX fields and forbids account data. An
 * installment flag adds its own requirements.
 */
using ConnectCiOT.Inputs;

namespace ConnectCiOT.Validators
{
    /// <summary>
    /// Regras compartilhadas de validação de pagamentos entre os operacionais.
    /// </summary>
    public static class PagamentoValidatorHelper
    {
        /// <summary>
        /// Default overload used by Carga Fracionada; it accepts type 5.
        /// </summary>
        public static void Validar(PagamentoInput pag, CiotValidationResult result)
        {
            Validar(pag, result, permitirTipoOutros: true);
        }

        /// <summary>
        /// permitirTipoOutros only changes whether type 5 itself is an error; the field exclusions
        /// for type 5 apply either way.
        /// </summary>
        public static void Validar(PagamentoInput pag, CiotValidationResult result, bool permitirTipoOutros)
        {
            // The message has no index, so with several payments the caller cannot tell which one
            // was null.
            if (pag == null)
            {
                result.AdicionarErro("Dados de pagamento não informados.");
                return;
            }

            // Zero or negative types get this error and then match none of the branches below;
            // values above 6 pass through only the generic checks.
            if (pag.TipoPagamento <= 0)
                result.AdicionarErro("Tipo de pagamento é obrigatório.");

            if (string.IsNullOrWhiteSpace(pag.CpfCnpjCreditado))
                result.AdicionarErro("CPF/CNPJ creditado é obrigatório.");

            // Each missing field and each stray PIX field adds its own message, so a type 3
            // payment with only CPF/CNPJ set yields three errors.
            if (pag.TipoPagamento == 1 ||
                pag.TipoPagamento == 2 ||
                pag.TipoPagamento == 3 ||
                pag.TipoPagamento == 4)
            {
                if (string.IsNullOrWhiteSpace(pag.CodigoInstituicaoFinanceira))
                    result.AdicionarErro("Código da instituição financeira é obrigatório para o tipo de pagamento informado.");

                if (string.IsNullOrWhiteSpace(pag.NumeroAgencia))
                    result.AdicionarErro("Número da agência é obrigatório para o tipo de pagamento informado.");

                if (string.IsNullOrWhiteSpace(pag.NumeroConta))
                    result.AdicionarErro("Número da conta/cartão é obrigatório para o tipo de pagamento informado.");

                if (!string.IsNullOrWhiteSpace(pag.ChavePix))
                    result.AdicionarErro("Chave PIX não deve ser informada para este tipo de pagamento.");

                if (!string.IsNullOrWhiteSpace(pag.IdentificadorPix))
                    result.AdicionarErro("Identificador PIX não deve ser informado para este tipo de pagamento.");
            }

            // Type 5 reports each filled bank or PIX field separately, plus a type error when
            // permitirTipoOutros is false.
            if (pag.TipoPagamento == 5)
            {
                if (!permitirTipoOutros)
                    result.AdicionarErro("Tipo de pagamento 'Outros' (5) não é permitido para transportador TAC ou equiparado.");

                if (!string.IsNullOrWhiteSpace(pag.CodigoInstituicaoFinanceira))
                    result.AdicionarErro("Código da instituição financeira não deve ser informado para tipo de pagamento Outros.");

                if (!string.IsNullOrWhiteSpace(pag.NumeroAgencia))
                    result.AdicionarErro("Número da agência não deve ser informado para tipo de pagamento Outros.");

                if (!string.IsNullOrWhiteSpace(pag.NumeroConta))
                    result.AdicionarErro("Número da conta não deve ser informado para tipo de pagamento Outros.");

                if (!string.IsNullOrWhiteSpace(pag.ChavePix))
                    result.AdicionarErro("Chave PIX não deve ser informada para tipo de pagamento Outros.");

                if (!string.IsNullOrWhiteSpace(pag.IdentificadorPix))
                    result.AdicionarErro("Identificador PIX não deve ser informado para tipo de pagamento Outros.");
            }

            // Type 6 requires both ChavePix and IdentificadorPix; giving only one of them still
            // produces an error.
            if (pag.TipoPagamento == 6)
            {
                if (string.IsNullOrWhiteSpace(pag.ChavePix))
                    result.AdicionarErro("Chave PIX é obrigatória quando o tipo de pagamento for PIX.");

                if (string.IsNullOrWhiteSpace(pag.IdentificadorPix))
                    result.AdicionarErro("Identificador PIX é obrigatório quando o tipo de pagamento for PIX.");

                if (!string.IsNullOrWhiteSpace(pag.CodigoInstituicaoFinanceira))
                    result.AdicionarErro("Código da instituição financeira não deve ser informado para pagamento PIX.");

                if (!string.IsNullOrWhiteSpace(pag.NumeroAgencia))
                    result.AdicionarErro("Número da agência não deve ser informado para pagamento PIX.");

                if (!string.IsNullOrWhiteSpace(pag.NumeroConta))
                    result.AdicionarErro("Número da conta não deve ser informado para pagamento PIX.");
            }

            // IndPagamento is compared as the exact string "1"; any other value, including null,
            // skips the installment checks.
            if (pag.IndPagamento == "1")
            {
                if (string.IsNullOrWhiteSpace(pag.NumeroParcela))
                    result.AdicionarErro("Número da parcela é obrigatório quando o pagamento for a prazo.");

                if (string.IsNullOrWhiteSpace(pag.DataVencimento))
                    result.AdicionarErro("Data de vencimento é obrigatória quando o pagamento for a prazo.");

                // A null ValorParcela and 0 both fail; only a positive value passes.
                if (!pag.ValorParcela.HasValue || pag.ValorParcela.Value <= 0)
                    result.AdicionarErro("Valor da parcela é obrigatório quando o pagamento for a prazo.");
            }
        }
    }
}
