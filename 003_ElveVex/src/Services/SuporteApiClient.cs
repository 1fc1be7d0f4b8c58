/*
 * Sends licensing requests over one HttpClient per instance: a GET for the product's plans and
 * JSON POSTs for self-service billing, customer registration and courtesy licenses. The
 * constructor derives a base address from the configured validation URL, and each endpoint path is
 * appended to it. A blank base makes each call return an empty list or an error object without
 * sending a request. Except for the plan list, which throws, failures come back as result objects
 * whose Erro prefers the server's "mensagem" field. SuporteLicencaService opens one instance per
 * operation and disposes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElveVex.Models;
using ElveVex.Utils;
using Newtonsoft.Json;

namespace ElveVex.Services
{
    /// <summary>Cliente HTTP para os endpoints de Cadastro (POST /api/clientes) e Cortesia (POST /api/licenca/cortesia).</summary>
    public sealed class SuporteApiClient : IDisposable
    {
        private readonly HttpClient _http;
        private readonly string _baseUrl;

        public SuporteApiClient(string apiUrl, int timeoutSegundos)
        {
            _baseUrl = DerivarBase(apiUrl);
            // A zero or negative timeout falls back to 15 seconds. An elapsed timeout surfaces as
            // TaskCanceledException, which the OperationCanceledException handlers below report as
            // a time-limit error.
            _http = new HttpClient { Timeout = TimeSpan.FromSeconds(timeoutSegundos > 0 ? timeoutSegundos : 15) };
            _http.DefaultRequestHeaders.Accept.ParseAdd("application/json");
        }

        public async Task<IReadOnlyList<PlanoInfo>> ListarPlanosAsync(string produto, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(_baseUrl))
                return new List<PlanoInfo>();

            // A null produto becomes an empty path segment; other values are escaped so they stay
            // one segment.
            var url = _baseUrl + "/api/produtos/" + Uri.EscapeDataString(produto ?? string.Empty) + "/planos";
            using (var resp = await _http.GetAsync(url, ct).ConfigureAwait(false))
            {
                // The body is read before the status check so the error log carries the server's
                // response text.
                var body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!resp.IsSuccessStatusCode)
                {
                    SuporteLog.Erro("ListarPlanos HTTP " + (int)resp.StatusCode + ": " + body);
                    // Unlike the POST methods, this has no try block, so HTTP errors, network
                    // failures and cancellation all reach the caller as exceptions.
                    throw new HttpRequestException("Falha HTTP " + (int)resp.StatusCode + " ao listar planos.");
                }
                // A literal JSON null body yields an empty list rather than null.
                return JsonConvert.DeserializeObject<List<PlanoInfo>>(body) ?? new List<PlanoInfo>();
            }
        }

        public async Task<CobrancaInfo> GerarCobrancaAutosservicoAsync(string cnpj, string produto, int planoId, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(_baseUrl))
                return new CobrancaInfo { Sucesso = false, Erro = "URL da API de licenciamento não configurada." };

            var url = _baseUrl + "/api/cobrancas/autosservico";
            var payload = new { cnpj = cnpj, produto = produto, planoId = planoId };
            var json = JsonConvert.SerializeObject(payload);

            try
            {
                using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
                using (var resp = await _http.PostAsync(url, content, ct).ConfigureAwait(false))
                {
                    var body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!resp.IsSuccessStatusCode)
                    {
                        // Example: a 400 body {"mensagem":"Plano inexistente"} gives that text as
                        // Erro. A non-JSON or message-less body gives "Falha HTTP 400 ao gerar a
                        // cobrança.".
                        var msgErro = ExtrairMensagem(body) ?? ("Falha HTTP " + (int)resp.StatusCode + " ao gerar a cobrança.");
                        SuporteLog.Erro("GerarCobranca HTTP " + (int)resp.StatusCode + ": " + body);
                        return new CobrancaInfo { Sucesso = false, Erro = msgErro };
                    }
                    var info = JsonConvert.DeserializeObject<CobrancaInfo>(body);
                    if (info == null) return new CobrancaInfo { Sucesso = false, Erro = "Resposta vazia/ inválida da API." };
                    // Forced true for any 2xx reply that deserializes, overriding whatever the
                    // body said.
                    info.Sucesso = true;
                    return info;
                }
            }
            catch (OperationCanceledException)
            {
                return new CobrancaInfo { Sucesso = false, Erro = "Tempo limite excedido ao gerar a cobrança." };
            }
            catch (Exception ex)
            {
                SuporteLog.Erro("GerarCobranca", ex);
                return new CobrancaInfo { Sucesso = false, Erro = "Não foi possível gerar a cobrança: " + ex.Message };
            }
        }

        public async Task<CadastroResultado> CadastrarAsync(object payload, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(_baseUrl))
                return new CadastroResultado { Sucesso = false, Erro = "URL da API de licenciamento não configurada." };

            var url = _baseUrl + "/api/clientes";
            // The payload is serialized as given, so its property names become the JSON field
            // names.
            var json = JsonConvert.SerializeObject(payload);

            try
            {
                using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
                using (var resp = await _http.PostAsync(url, content, ct).ConfigureAwait(false))
                {
                    var body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!resp.IsSuccessStatusCode)
                    {
                        SuporteLog.Erro("Cadastrar HTTP " + (int)resp.StatusCode + ": " + body);
                        return new CadastroResultado
                        {
                            Sucesso = false,
                            Erro = ExtrairMensagem(body) ?? ("Falha HTTP " + (int)resp.StatusCode + " no cadastro.")
                        };
                    }
                    var r = JsonConvert.DeserializeObject<CadastroResultado>(body);
                    if (r == null) return new CadastroResultado { Sucesso = false, Erro = "Resposta vazia/inválida da API." };
                    r.Sucesso = true;
                    return r;
                }
            }
            catch (OperationCanceledException)
            {
                return new CadastroResultado { Sucesso = false, Erro = "Tempo de conexão esgotado no cadastro." };
            }
            catch (Exception ex)
            {
                SuporteLog.Erro("Cadastrar", ex);
                return new CadastroResultado { Sucesso = false, Erro = "Não foi possível conectar para cadastrar: " + ex.Message };
            }
        }

        public async Task<CortesiaInfo> CortesiaAsync(string cnpj, string produto, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(_baseUrl))
                return new CortesiaInfo { Erro = "URL da API de licenciamento não configurada." };

            var url = _baseUrl + "/api/licenca/cortesia";
            var payload = new { cnpj = cnpj, produto = produto };
            var json = JsonConvert.SerializeObject(payload);

            try
            {
                using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
                using (var resp = await _http.PostAsync(url, content, ct).ConfigureAwait(false))
                {
                    var body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!resp.IsSuccessStatusCode)
                    {
                        SuporteLog.Erro("Cortesia HTTP " + (int)resp.StatusCode + ": " + body);
                        return new CortesiaInfo { Erro = ExtrairMensagem(body) ?? ("Falha HTTP " + (int)resp.StatusCode + " na cortesia.") };
                    }
                    // No Sucesso flag is set here: success is whatever the deserialized
                    // CortesiaInfo carries, and every failure path is signalled only through Erro.
                    return JsonConvert.DeserializeObject<CortesiaInfo>(body) ?? new CortesiaInfo { Erro = "Resposta vazia/inválida da API." };
                }
            }
            catch (OperationCanceledException)
            {
                return new CortesiaInfo { Erro = "Tempo de conexão esgotado na cortesia." };
            }
            catch (Exception ex)
            {
                SuporteLog.Erro("Cortesia", ex);
                return new CortesiaInfo { Erro = "Não foi possível conectar para a cortesia: " + ex.Message };
            }
        }

        /// <summary>
        /// Returns the top-level "mensagem" value of a JSON object body. It returns null for empty
        /// bodies, non-object bodies and objects without that case-sensitive key, and swallows
        /// parse errors so the caller falls back to its generic HTTP text.
        /// </summary>
        private static string ExtrairMensagem(string body)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(body)) return null;
                var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(body);
                if (dic != null && dic.ContainsKey("mensagem") && dic["mensagem"] != null)
                    return dic["mensagem"].ToString();
            }
            catch { }
            return null;
        }

        /// <summary>
        /// O endpoint validar é...V2/api/licenca/validar; Cliente/Cortesia são /api/clientes etc.
        /// Deriva a base removendo o sufixo conhecido.
        /// </summary>
        private static string DerivarBase(string apiUrl)
        {
            if (string.IsNullOrWhiteSpace(apiUrl)) return apiUrl;
            var u = apiUrl.Trim().TrimEnd('/');
            const string sufixo = "/api/licenca/validar";
            // Example: ".../V2/api/licenca/validar/" loses the trailing slash, matches the suffix
            // case-insensitively and is cut to ".../V2". A URL without the suffix only loses its
            // trailing slashes, and anything after the first match is dropped.
            var idx = u.IndexOf(sufixo, StringComparison.OrdinalIgnoreCase);
            if (idx >= 0) u = u.Substring(0, idx);
            return u.TrimEnd('/');
        }

        public void Dispose()
        {
            // Releases the owned HttpClient; requests through this instance then fail with
            // ObjectDisposedException.
            if (_http != null) _http.Dispose();
        }
    }
}
