/*
 * Posts a LicencaRequest to the validation endpoint and turns every outcome into a
 * LicencaResponse, so ValidarAsync itself returns rather than throws. The endpoint is built once
 * in the constructor. A blank URL stays blank and makes each call return an error response without
 * any network traffic. Failed HTTP codes, null JSON, timeouts and other exceptions all become
 * ErroResponse with Status "ERRO", which LicencaService takes as the cue to fall back to the
 * cache. One HttpClient lives as long as the instance and is released by Dispose.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ConnectLicenciamento.Client.Models;

namespace ConnectLicenciamento.Client.Services
{
    public class LicencaApiClient : IDisposable
    {
        private readonly HttpClient _httpClient;
        private readonly string _endpoint;

        private const string ValidarPath = "/api/licenca/validar";

        public LicencaApiClient(string apiUrl, int timeoutSegundos)
        {
            _endpoint = BuildEndpoint(apiUrl);

            // A zero or negative value falls back to 10 seconds; for example, TimeoutSegundos = -5
            // gives HttpClient.Timeout of 10 s.
            int timeout = timeoutSegundos > 0 ? timeoutSegundos : 10;
            _httpClient = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(timeout)
            };
            _httpClient.DefaultRequestHeaders.Accept.ParseAdd("application/json");
        }

        public async Task<LicencaResponse> ValidarAsync(LicencaRequest request)
        {
            if (string.IsNullOrWhiteSpace(_endpoint))
            {
                return ErroResponse(request?.Produto, "URL da API de licenciamento não configurada.");
            }

            try
            {
                string json = JsonHelper.Serialize(request);
                using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response = await _httpClient.PostAsync(_endpoint, content).ConfigureAwait(false))
                {
                    // The body is read before the status check, but only a successful response
                    // uses it.
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    if (!response.IsSuccessStatusCode)
                    {
                        return ErroResponse(request?.Produto, "Falha HTTP " + (int)response.StatusCode + " ao validar a licença.");
                    }

                    LicencaResponse resultado = JsonHelper.Deserialize<LicencaResponse>(body);
                    if (resultado == null)
                    {
                        return ErroResponse(request?.Produto, "Resposta vazia ou inválida da API de licenciamento.");
                    }
                    // If the server omits the product, the requested one is filled in so later
                    // steps still have it.
                    if (string.IsNullOrEmpty(resultado.Produto))
                    {
                        resultado.Produto = request?.Produto;
                    }
                    return resultado;
                }
            }
            catch (OperationCanceledException)
            {
                // HttpClient reports its own timeout as TaskCanceledException, a subclass of
                // OperationCanceledException, so timeouts end up here.
                return ErroResponse(request?.Produto, "Tempo limite excedido ao comunicar com a API de licenciamento.");
            }
            catch (HttpRequestException ex)
            {
                return ErroResponse(request?.Produto, "Não foi possível conectar à API de licenciamento (internet/API indisponível): " + ex.Message);
            }
            catch (Exception ex)
            {
                return ErroResponse(request?.Produto, "Erro inesperado na comunicação com a API: " + ex.Message);
            }
        }

        private static string BuildEndpoint(string apiUrl)
        {
            // A null or blank URL is returned unchanged, and ValidarAsync later reports it as not
            // configured.
            if (string.IsNullOrWhiteSpace(apiUrl))
            {
                return apiUrl;
            }

            string baseUrl = apiUrl.Trim().TrimEnd('/');
            // A URL that already contains the validation path, in any case, is used as is.
            // Otherwise trailing slashes are stripped and the path is appended once, so a base
            // ending in "/" does not produce "//api".
            if (baseUrl.IndexOf(ValidarPath, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return baseUrl;
            }

            return baseUrl + ValidarPath;
        }

        private static LicencaResponse ErroResponse(string produto, string mensagem)
        {
            return new LicencaResponse
            {
                Liberado = false,
                Status = "ERRO",
                Produto = produto,
                DataVencimento = null,
                DiasOffline = 0,
                Mensagem = mensagem
            };
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
