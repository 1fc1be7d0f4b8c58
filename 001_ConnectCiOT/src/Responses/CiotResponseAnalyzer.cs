/*
 * Decides whether an ANTT response counts as business success and writes the verdict, the
 * extracted code and message, and an error text back onto the CiotResponse it receives. Analisar
 * resets SucessoNegocio and then runs three steps in a fixed order: it reads Codigo and a message
 * from the JSON body, judges success from the HTTP flag, the body text and the code list, and
 * builds Erro on failure. The class keeps no state of its own beyond the read-only code list, and
 * it leaves a null response untouched.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ConnectCiOT.Responses
{
    /// <summary>
    /// Interpreta a resposta HTTP/JSON da ANTT e define se houve SUCESSO DE NEGÓCIO.
    /// </summary>
    public static class CiotResponseAnalyzer
    {
        /// <summary>
        /// Matching is exact and case-sensitive. A numeric Codigo of 110 becomes "110" through
        /// ToString and matches, but " 110" or "0110" does not.
        /// </summary>
        private static readonly string[] CodigosSucesso = new[] { "110", "111", "200", "201" };

        public static void Analisar(CiotResponse response)
        {
            if (response == null)
            {
                return;
            }

            // Não confie apenas em HTTP 200.
            // Marca como falso por padrão e só marca sucesso quando encontrar evidência real.
            response.SucessoNegocio = false;

            // The order is required: DefinirSucessoNegocio reads the CodigoAntt set here, and
            // MontarErroAmigavel branches on the SucessoNegocio set next.
            ExtrairCamposAntt(response);
            DefinirSucessoNegocio(response);
            MontarErroAmigavel(response);
        }

        private static void ExtrairCamposAntt(CiotResponse response)
        {
            if (string.IsNullOrWhiteSpace(response.JsonResponse))
            {
                return;
            }

            try
            {
                // Parse throws on text that is not JSON, and indexing by a string key throws when
                // the root is an array or a plain value. The catch below absorbs both, leaving
                // CodigoAntt and MensagemAntt as they were.
                var token = JToken.Parse(response.JsonResponse);

                // CodigoAntt is overwritten on every parsed object and becomes null when Codigo is
                // absent, unlike MensagemAntt below.
                response.CodigoAntt = ExtrairPrimeiroValor(token["Codigo"]);

                // JObject keys are case-sensitive, so both spellings are tried and the first
                // non-null value wins. An empty-string Mensagem counts as non-null, so it stops
                // the chain and then fails the blank check.
                var mensagem =
                    ExtrairPrimeiroValor(token["Mensagem"]) ??
                    ExtrairPrimeiroValor(token["Descricao"]) ??
                    ExtrairPrimeiroValor(token["mensagem"]) ??
                    ExtrairPrimeiroValor(token["descricao"]);

                if (!string.IsNullOrWhiteSpace(mensagem))
                {
                    response.MensagemAntt = mensagem;
                }
            }
            catch
            {
                // Se não vier JSON válido, mantém a resposta bruta.
            }
        }

        private static void DefinirSucessoNegocio(CiotResponse response)
        {
            // Se o HTTP já falhou, não existe sucesso de negócio.
            if (!response.SucessoHttp)
            {
                response.SucessoNegocio = false;
                return;
            }

            if (string.IsNullOrWhiteSpace(response.JsonResponse))
            {
                response.SucessoNegocio = false;
                return;
            }

            // Caso típico de HTTP 200 com rejeição de negócio no texto.
            if (response.JsonResponse.IndexOf("Rejeição", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // This check runs before the code list, so
                // {"Codigo":"200","Mensagem":"Rejeição..."} ends as false even though the code is
                // listed.
                response.SucessoNegocio = false;
                return;
            }

            // Caso típico de sucesso da ANTT.
            if (!string.IsNullOrWhiteSpace(response.CodigoAntt) &&
                CodigosSucesso.Contains(response.CodigoAntt))
            {
                response.SucessoNegocio = true;
            }
            else
            {
                response.SucessoNegocio = false;
            }
        }

        private static void MontarErroAmigavel(CiotResponse response)
        {
            if (response.SucessoNegocio)
            {
                return;
            }

            // Se já foi montado antes com contexto, não sobrescreve.
            if (!string.IsNullOrWhiteSpace(response.Erro) &&
                response.Erro.IndexOf("Ambiente:", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // The "Ambiente:" marker is added only when Ambiente is non-blank, so a second
                // Analisar call on the same response keeps the first text. Without the marker, the
                // text is rebuilt and the old Erro can reappear as Detalhe.
                return;
            }

            var sb = new StringBuilder();

            if (response.SucessoHttp)
            {
                sb.Append("ANTT retornou erro de negócio.");
            }
            else
            {
                sb.Append("Falha na chamada à ANTT.");
            }

            if (!string.IsNullOrWhiteSpace(response.Ambiente))
            {
                sb.Append(" Ambiente: ").Append(response.Ambiente).Append('.');
            }

            if (response.StatusHttp > 0)
            {
                sb.Append(" HTTP: ").Append(response.StatusHttp).Append('.');
            }

            if (!string.IsNullOrWhiteSpace(response.CodigoAntt))
            {
                sb.Append(" Código: ").Append(response.CodigoAntt).Append('.');
            }

            // Only one detail is added: MensagemAntt first, otherwise the previous Erro, otherwise
            // Mensagem.
            if (!string.IsNullOrWhiteSpace(response.MensagemAntt))
            {
                sb.Append(" Mensagem: ").Append(response.MensagemAntt).Append('.');
            }
            else if (!string.IsNullOrWhiteSpace(response.Erro))
            {
                sb.Append(" Detalhe: ").Append(response.Erro).Append('.');
            }
            else if (!string.IsNullOrWhiteSpace(response.Mensagem))
            {
                sb.Append(" Mensagem: ").Append(response.Mensagem).Append('.');
            }

            if (!string.IsNullOrWhiteSpace(response.Url))
            {
                sb.Append(" URL: ").Append(response.Url).Append('.');
            }

            // Example: SucessoHttp true, StatusHttp 200, CodigoAntt "999", MensagemAntt "x" and a
            // blank Ambiente and Url give "ANTT retornou erro de negócio. HTTP: 200. Código: 999.
            // Mensagem: x.".
            response.Erro = sb.ToString();
        }

        /// <summary>
        /// Returns null for a missing or JSON-null token or an empty array, and the first element
        /// for an array. Otherwise it returns ToString, which gives string values without quotes
        /// and objects as JSON text.
        /// </summary>
        private static string ExtrairPrimeiroValor(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }

            if (token.Type == JTokenType.Array)
            {
                var array = (JArray)token;
                if (array.Count == 0)
                {
                    return null;
                }

                var primeiro = array[0];
                return primeiro == null ? null : primeiro.ToString();
            }

            return token.ToString();
        }
    }
}
