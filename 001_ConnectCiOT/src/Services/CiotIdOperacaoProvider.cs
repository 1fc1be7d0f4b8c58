using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using ConnectCiOT.Config;
using ConnectCiOT.Enums;

namespace ConnectCiOT.Services
{
    /// <summary>
    /// Provedor do número da operação de transporte (IdOperacaoTransporte).
    ///
    /// A geração é feita por uma DLL `GeradorCIOTShared.dll` que existe em duas pastas:
    ///   GeradorCIOT\Homologacao\GeradorCIOTShared.dll
    ///   GeradorCIOT\Producao\GeradorCIOTShared.dll
    ///
    /// O provedor lê a propriedade `CiotConfig.Ambiente` e resolve a DLL automaticamente
    /// na primeira chamada, carregando por reflexão — sem referência de compilação.
    /// </summary>
    public class CiotIdOperacaoProvider
    {
        public const string PastaHomologacao = "GeradorCIOT\\Homologacao";
        public const string PastaProducao    = "GeradorCIOT\\Producao";

        private const string TipoQualificado = "GeradorCIOTShared.GeradorCIOTService_v3";
        private const string NomeMetodo       = "GerarCIOT";
        private const string NomeDll          = "GeradorCIOTShared.dll";

        private readonly CiotConfig _config;

        private static readonly object _lock = new object();

        // Cache de métodos resolvidos POR AMBIENTE, compartilhado no processo.
        private static readonly ConcurrentDictionary<AmbienteCiot, MetodoCache> _cache
            = new ConcurrentDictionary<AmbienteCiot, MetodoCache>();

        private sealed class MetodoCache
        {
            public MetodoCache(Type tipo, MethodInfo metodo, string caminhoDll)
            {
                Tipo       = tipo;
                Metodo     = metodo;
                CaminhoDll = caminhoDll;
            }

            public Type       Tipo       { get; }
            public MethodInfo Metodo     { get; }
            public string     CaminhoDll { get; }
        }

        public CiotIdOperacaoProvider(CiotConfig config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
        }

        // -----------------------------------------------------------------
        // Gerar
        // -----------------------------------------------------------------
        public string Gerar(string cpfCnpj)
        {
            if (string.IsNullOrWhiteSpace(cpfCnpj))
                throw new ArgumentException(
                    "CPF/CNPJ é obrigatório para gerar o IdOperacaoTransporte.", nameof(cpfCnpj));

            // Resolving the DLL can throw FileNotFoundException, TypeLoadException or
            // MissingMethodException; these are outside the try below and reach the caller
            // unwrapped.
            var info = ObterCache(_config.Ambiente);

            try
            {
                // A new instance is created on every call, so the generator type must have a
                // public parameterless constructor.
                var instancia = Activator.CreateInstance(info.Tipo);
                var resultado = info.Metodo.Invoke(instancia, new object[] { cpfCnpj });

                return resultado == null ? string.Empty : resultado.ToString();
            }
            catch (TargetInvocationException ex)
            {
                // Reflection wraps whatever the generator throws; this unwraps it so the message
                // shows the real cause together with the environment.
                var inner = ex.InnerException ?? ex;
                throw new Exception(
                    $"Falha ao gerar IdOperacaoTransporte ({_config.Ambiente}): {inner.Message}", inner);
            }
        }

        // -----------------------------------------------------------------
        // Cache lazy por ambiente
        // -----------------------------------------------------------------
        private CiotIdOperacaoProvider.MetodoCache ObterCache(AmbienteCiot ambiente)
        {
            // This read happens without the lock, while writes happen inside it;
            // ConcurrentDictionary keeps a read consistent while another thread writes.
            if (_cache.TryGetValue(ambiente, out var existente))
                return existente;

            lock (_lock)
            {
                // This is checked again under the lock so that two threads arriving together load
                // and store the assembly only once.
                if (_cache.TryGetValue(ambiente, out existente))
                    return existente;

                string caminhoDll = ResolverCaminhoDll(ambiente);

                if (!File.Exists(caminhoDll))
                {
                    throw new FileNotFoundException(
                        $"GeradorCIOTShared.dll não encontrada para o ambiente " +
                        $"{ambiente}. Caminho esperado: {caminhoDll}",
                        caminhoDll);
                }

                var assembly = Assembly.LoadFrom(caminhoDll);
                // Passing throwOnError true makes a missing type throw here instead of returning
                // null.
                var tipo     = assembly.GetType(TipoQualificado, throwOnError: true);
                // GetMethod by name alone throws AmbiguousMatchException if there are overloads.
                // The call in Gerar passes a single string argument.
                var metodo   = tipo.GetMethod(NomeMetodo);

                if (metodo == null)
                    throw new MissingMethodException(TipoQualificado, NomeMetodo);

                var novoCache = new CiotIdOperacaoProvider.MetodoCache(tipo, metodo, caminhoDll);
                // Failures are not cached, so a missing DLL is searched for again on the next
                // call.
                _cache[ambiente] = novoCache;
                return novoCache;
            }
        }

        // -----------------------------------------------------------------
        // Caminho da DLL por ambiente
        // -----------------------------------------------------------------
        public static string ResolverCaminhoDll(AmbienteCiot ambiente)
        {
            string raiz = AppDomain.CurrentDomain.BaseDirectory ?? string.Empty;
            // Any environment other than Producao uses the Homologacao folder.
            string subpasta = ambiente == AmbienteCiot.Producao
                ? PastaProducao
                : PastaHomologacao;

            // 1) Subpasta específica do ambiente (caminho canônico)
            string dllNaSubpasta = Path.Combine(raiz, subpasta, NomeDll);
            if (File.Exists(dllNaSubpasta))
                return dllNaSubpasta;

            // 2) Fallback: DLL solta na raiz
            string dllNaRaiz = Path.Combine(raiz, NomeDll);
            if (File.Exists(dllNaRaiz))
                return dllNaRaiz;

            // Retorna o path preferido para reportar claramente qual DLL falta
            return dllNaSubpasta;
        }
    }
}
