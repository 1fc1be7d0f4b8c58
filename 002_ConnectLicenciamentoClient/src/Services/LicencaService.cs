/*
 * Decides whether the host program may open and with which licence state, trying the online API
 * first and falling back to a locally cached snapshot. ValidarLicencaAsync builds the request from
 * the options and MachineInfoService. Any response whose parsed status is not ERRO is saved to the
 * cache and mapped with origin ONLINE. Otherwise the cache is used only if its product and CNPJ
 * match, and AvaliarCacheOffline then checks the offline window and the expiry. Every path,
 * exceptions included, yields PodeAbrirSistema = true, so callers must read LicencaValida and
 * Status to restrict anything.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ConnectLicenciamento.Client.Configuration;
using ConnectLicenciamento.Client.Enums;
using ConnectLicenciamento.Client.Models;

namespace ConnectLicenciamento.Client.Services
{
    public class LicencaService : IDisposable
    {
        private readonly LicencaOptions _options;
        private readonly LicencaApiClient _apiClient;
        private readonly LicencaCacheService _cacheService;
        private readonly MachineInfoService _machineInfo;

        /// <summary>
        /// Fails fast on null options or a blank ApiUrl or Produto, so later code can rely on both;
        /// TimeoutSegundos is passed through and corrected inside LicencaApiClient.
        /// </summary>
        public LicencaService(LicencaOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));

            if (string.IsNullOrWhiteSpace(_options.ApiUrl))
            {
                throw new ArgumentException("LicencaOptions.ApiUrl é obrigatório.", nameof(options));
            }
            if (string.IsNullOrWhiteSpace(_options.Produto))
            {
                throw new ArgumentException("LicencaOptions.Produto é obrigatório.", nameof(options));
            }

            _machineInfo = new MachineInfoService();
            _cacheService = new LicencaCacheService();
            _apiClient = new LicencaApiClient(_options.ApiUrl, _options.TimeoutSegundos);
        }

        public async Task<LicencaResultado> ValidarLicencaAsync(string cnpj, string versao)
        {
            try
            {
                // Machine name, user and installation ID are collected on each call;
                // GetInstallationId may create the machine.id file on first run.
                var request = new LicencaRequest
                {
                    Cnpj = cnpj,
                    Produto = _options.Produto,
                    Versao = versao,
                    NomeMaquina = _machineInfo.GetMachineName(),
                    UsuarioWindows = _machineInfo.GetUserName(),
                    HashInstalacao = _machineInfo.GetInstallationId()
                };

                LicencaResponse response = await _apiClient.ValidarAsync(request).ConfigureAwait(false);
                // A null response, or a null, blank or unrecognised status, parses to ERRO and
                // sends control to the cache branch below.
                LicencaStatus statusRecebido = ParseStatus(response?.Status);

                // Resposta online válida: atualiza o cache local e usa o resultado online.
                if (response != null && statusRecebido != LicencaStatus.ERRO)
                {
                    // The cache is written for any non-ERRO status, so a VENCIDO, BLOQUEADO or
                    // NAO_ENCONTRADA answer replaces an earlier ATIVO snapshot.
                    SalvarCache(cnpj, response, statusRecebido);
                    return MapResultado(statusRecebido, response.DataVencimento, response.Mensagem, "ONLINE");
                }

                // Falha de comunicação/erro: tenta validar pela cache local.
                LicencaCache cache = _cacheService.Carregar();
                // A cache saved for another product or CNPJ is ignored, and a mismatch falls
                // through to the plain ERRO result.
                if (CacheCorresponde(cache, cnpj))
                {
                    return AvaliarCacheOffline(cache);
                }

                // With no usable online answer and no matching cache, the system still opens but
                // the licence is marked invalid; the API's error text is kept when present.
                return new LicencaResultado
                {
                    PodeAbrirSistema = true,
                    LicencaValida = false,
                    ModoTeste = false,
                    Status = LicencaStatus.ERRO,
                    DataVencimento = null,
                    Mensagem = response?.Mensagem ?? "Erro de comunicação com a API de licenciamento.",
                    OrigemValidacao = "ERRO"
                };
            }
            catch (Exception ex)
            {
                // Por segurança, o sistema sempre abre mesmo em caso de erro.
                return new LicencaResultado
                {
                    PodeAbrirSistema = true,
                    LicencaValida = false,
                    ModoTeste = false,
                    Status = LicencaStatus.ERRO,
                    DataVencimento = null,
                    Mensagem = "Erro inesperado ao validar a licença: " + ex.Message,
                    OrigemValidacao = "ERRO"
                };
            }
        }

        /// <summary>
        /// Stores the normalized enum name rather than the raw server text, so ParseStatus reads it
        /// back reliably. Produto comes from the options, so CacheCorresponde later compares like
        /// with like. The local timestamp set here is the reference for the offline window.
        /// </summary>
        private void SalvarCache(string cnpj, LicencaResponse response, LicencaStatus status)
        {
            var cache = new LicencaCache
            {
                Cnpj = cnpj,
                Produto = _options.Produto,
                Status = status.ToString(),
                Liberado = response.Liberado,
                DataVencimento = response.DataVencimento,
                DiasOffline = response.DiasOffline,
                DataUltimaValidacaoOnline = DateTime.Now,
                Mensagem = response.Mensagem
            };

            _cacheService.Salvar(cache);
        }

        /// <summary>
        /// Checks run in order and the first failing one decides the result: offline disabled,
        /// window exceeded, missing expiry date, expiry passed. Only after all of them is the
        /// cached status used.
        /// </summary>
        private LicencaResultado AvaliarCacheOffline(LicencaCache cache)
        {
            // Se o produto não permite offline, nunca usamos a cache "no escuro".
            if (cache.DiasOffline <= 0)
            {
                return MapResultado(
                    LicencaStatus.ERRO,
                    cache.DataVencimento,
                    "Sem conexão com a API e uso offline não habilitado para este produto. Conecte-se para validar a licença.",
                    "CACHE");
            }

            // A missing last-online timestamp counts as infinitely old and always exceeds the
            // window. Fractional days count: with DiasOffline = 3, 3.5 days is rejected, while
            // exactly 3.0 or 2.9 days passes.
            double diasDesdeUltimaValidacao = cache.DataUltimaValidacaoOnline.HasValue
                ? (DateTime.Now - cache.DataUltimaValidacaoOnline.Value).TotalDays
                : double.MaxValue;

            if (diasDesdeUltimaValidacao > cache.DiasOffline)
            {
                return MapResultado(
                    LicencaStatus.ERRO,
                    cache.DataVencimento,
                    "Período máximo de uso offline (" + cache.DiasOffline + " dia(s)) excedido. Conecte-se para validar a licença.",
                    "CACHE");
            }

            // Confere o vencimento usando a data/hora local.
            if (!cache.DataVencimento.HasValue)
            {
                return MapResultado(LicencaStatus.ERRO, null, "Cache de licença inválido (sem data de vencimento). Conecte-se para validar a licença.", "CACHE");
            }

            // Only calendar dates are compared, so a licence due today still passes, while one due
            // yesterday becomes VENCIDO.
            if (cache.DataVencimento.Value.Date < DateTime.Now.Date)
            {
                return MapResultado(
                    LicencaStatus.VENCIDO,
                    cache.DataVencimento,
                    "Licença vencida em " + cache.DataVencimento.Value.ToString("dd/MM/yyyy") + ". Conecte-se para renovar/validar.",
                    "CACHE");
            }

            // The cached status is parsed again; an unknown value gives ERRO, and a cached VENCIDO
            // or BLOQUEADO stays invalid even within its dates.
            LicencaStatus statusCache = ParseStatus(cache.Status);
            string mensagem = string.IsNullOrWhiteSpace(cache.Mensagem)
                ? "Validação a partir do cache local (offline)."
                : cache.Mensagem + " (validado via cache local/offline)";

            return MapResultado(statusCache, cache.DataVencimento, mensagem, "CACHE");
        }

        /// <summary>
        /// Sets the three flags from the status: ATIVO and CONTRATO are valid, TESTE is valid in
        /// trial mode, and every other status, including ERRO through default, is invalid.
        /// PodeAbrirSistema is true in every branch.
        /// </summary>
        private static LicencaResultado MapResultado(LicencaStatus status, DateTime? dataVencimento, string mensagem, string origem)
        {
            var resultado = new LicencaResultado
            {
                Status = status,
                DataVencimento = dataVencimento,
                Mensagem = mensagem,
                OrigemValidacao = origem
            };

            switch (status)
            {
                case LicencaStatus.ATIVO:
                    resultado.PodeAbrirSistema = true;
                    resultado.LicencaValida = true;
                    resultado.ModoTeste = false;
                    break;
                case LicencaStatus.CONTRATO:
                    resultado.PodeAbrirSistema = true;
                    resultado.LicencaValida = true;
                    resultado.ModoTeste = false;
                    break;
                case LicencaStatus.TESTE:
                    resultado.PodeAbrirSistema = true;
                    resultado.LicencaValida = true;
                    resultado.ModoTeste = true;
                    break;
                case LicencaStatus.VENCIDO:
                case LicencaStatus.BLOQUEADO:
                case LicencaStatus.CANCELADO:
                    resultado.PodeAbrirSistema = true;
                    resultado.LicencaValida = false;
                    resultado.ModoTeste = false;
                    break;
                case LicencaStatus.NAO_ENCONTRADA:
                    resultado.PodeAbrirSistema = true;
                    resultado.LicencaValida = false;
                    resultado.ModoTeste = false;
                    break;
                default: // ERRO
                    resultado.PodeAbrirSistema = true;
                    resultado.LicencaValida = false;
                    resultado.ModoTeste = false;
                    break;
            }

            return resultado;
        }

        /// <summary>
        /// Normalizes the text by trimming it, upper-casing it invariantly and turning spaces and
        /// hyphens into underscores, then matches Portuguese and English aliases; for example, "not
        /// found" becomes NOT_FOUND and maps to NAO_ENCONTRADA.
        /// </summary>
        private static LicencaStatus ParseStatus(string status)
        {
            if (string.IsNullOrWhiteSpace(status)) return LicencaStatus.ERRO;

            string normalizado = status.Trim().ToUpperInvariant().Replace(" ", "_").Replace("-", "_");

            switch (normalizado)
            {
                case "ATIVO":
                case "ATIVA":
                case "ACTIVE":
                    return LicencaStatus.ATIVO;
                case "CONTRATO":
                case "CONTRACT":
                    return LicencaStatus.CONTRATO;
                case "TESTE":
                case "TRIAL":
                    return LicencaStatus.TESTE;
                case "VENCIDO":
                case "VENCIDA":
                case "EXPIRED":
                    return LicencaStatus.VENCIDO;
                case "BLOQUEADO":
                case "BLOQUEADA":
                case "BLOCKED":
                    return LicencaStatus.BLOQUEADO;
                case "CANCELADO":
                case "CANCELADA":
                case "CANCELED":
                case "CANCELLED":
                    return LicencaStatus.CANCELADO;
                case "NAO_ENCONTRADA":
                case "NAO_ENCONTRADO":
                case "NOT_FOUND":
                case "NOTFOUND":
                    return LicencaStatus.NAO_ENCONTRADA;
                case "ERRO":
                case "ERROR":
                    return LicencaStatus.ERRO;
            }

            // Anything not listed is tried as an enum name, ignoring case, and otherwise becomes
            // ERRO. Enum.TryParse also accepts numeric text, so "1" yields TESTE.
            if (Enum.TryParse(normalizado, true, out LicencaStatus convertido))
            {
                return convertido;
            }

            return LicencaStatus.ERRO;
        }

        /// <summary>
        /// Product names are compared trimmed and case-insensitively, and CNPJs by their digits
        /// only, so formatted and bare forms of the same number match. Two null or digit-free CNPJs
        /// both reduce to empty and count as equal.
        /// </summary>
        private bool CacheCorresponde(LicencaCache cache, string cnpj)
        {
            if (cache == null) return false;

            bool produtoOk = string.Equals((cache.Produto ?? string.Empty).Trim(),
                (_options.Produto ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
            bool cnpjOk = string.Equals(SoDigitos(cache.Cnpj), SoDigitos(cnpj), StringComparison.Ordinal);

            return produtoOk && cnpjOk;
        }

        private static string SoDigitos(string valor)
        {
            if (string.IsNullOrEmpty(valor)) return string.Empty;
            return new string(valor.Where(char.IsDigit).ToArray());
        }

        public void Dispose()
        {
            _apiClient?.Dispose();
        }
    }
}
