/*
 * Exercises LicencaService.ValidarLicencaAsync two ways: against the licensing server process from
 * LicenciamentoServidor, and against a URL nobody listens on, where the result must come from a
 * cache file written just before. xUnit builds a new instance per test, so the constructor's
 * deletion of licenca_cache.json keeps caches from carrying over between tests.
 */
using System;
using System.Threading.Tasks;
using ConnectLicenciamento.Client.Configuration;
using ConnectLicenciamento.Client.Enums;
using ConnectLicenciamento.Client.Models;
using ConnectLicenciamento.Client.Services;
using Xunit;

namespace Backend.Tests
{
    /// <summary>LicencaService.ValidarLicencaAsync: online contra o stand-in, e as regras do cache offline.</summary>
    [Collection("DadosLocais")]
    public class LicencaServiceTests : IClassFixture<LicenciamentoServidor>
    {
        private const string Produto = "BackendTeste";
        /// <summary>
        /// The CNPJ is passed punctuated. The server's message echoes it as digits only, while the
        /// saved cache keeps it in the form it was passed.
        /// </summary>
        private const string Cnpj = "11.444.777/0001-61";
        private readonly LicenciamentoServidor _servidor;

        public LicencaServiceTests(LicenciamentoServidor servidor)
        {
            _servidor = servidor;
            DadosLocais.Apagar("licenca_cache.json");
        }

        private static async Task<LicencaResultado> Validar(string apiUrl)
        {
            using (var svc = new LicencaService(new LicencaOptions { ApiUrl = apiUrl, Produto = Produto }))
                return await svc.ValidarLicencaAsync(Cnpj, "1.0.0.0");
        }

        /// <summary>
        /// Saves the given cache through LicencaCacheService and then validates against a fresh
        /// free port, so no server answers and the outcome depends on the saved cache.
        /// </summary>
        private static Task<LicencaResultado> ValidarOffline(LicencaCache cache)
        {
            new LicencaCacheService().Salvar(cache);
            return Validar(Servidor.UrlSemServidor());
        }

        /// <summary>
        /// The defaults describe a cache the offline rules accept: offline use allowed for 3 days,
        /// last online check 1 day ago, expiry in 10 days, and the CNPJ as digits. Produto is
        /// padded and lower case while the service uses BackendTeste, and this default cache is
        /// still accepted.
        /// </summary>
        private static LicencaCache Cache(int diasOffline = 3, int diasDesdeOnline = 1, int diasAteVencer = 10, string cnpj = "11444777000161") =>
            new LicencaCache
            {
                Cnpj = cnpj,
                Produto = " backendteste ",
                Status = "ATIVO",
                Liberado = true,
                DataVencimento = DateTime.Today.AddDays(diasAteVencer),
                DiasOffline = diasOffline,
                DataUltimaValidacaoOnline = DateTime.Now.AddDays(-diasDesdeOnline),
                Mensagem = "Licença ativa"
            };

        [Fact]
        public async Task Online_UsaOStatusDoServidorEGravaOCache()
        {
            var r = await Validar(_servidor.Raiz);
            Assert.Equal(LicencaStatus.NAO_ENCONTRADA, r.Status);
            Assert.Equal("ONLINE", r.OrigemValidacao);
            Assert.False(r.LicencaValida);
            Assert.True(r.PodeAbrirSistema);
            Assert.Equal("Nenhuma licença encontrada para o CNPJ 11444777000161.", r.Mensagem);

            var cache = new LicencaCacheService().Carregar();
            Assert.Equal(Cnpj, cache.Cnpj);
            Assert.Equal(Produto, cache.Produto);
            Assert.Equal("NAO_ENCONTRADA", cache.Status);
            Assert.Equal(0, cache.DiasOffline);
            Assert.True(cache.DataUltimaValidacaoOnline > DateTime.Now.AddMinutes(-1));
        }

        [Fact]
        public async Task Offline_CacheDoMesmoCnpjDentroDoPrazo()
        {
            var r = await ValidarOffline(Cache());
            Assert.Equal(LicencaStatus.ATIVO, r.Status);
            Assert.Equal("CACHE", r.OrigemValidacao);
            Assert.True(r.LicencaValida);
            Assert.Equal("Licença ativa (validado via cache local/offline)", r.Mensagem);
        }

        [Fact]
        public async Task Offline_RegrasQueRecusamOCache()
        {
            // Each case changes one default. Expiry yesterday gives VENCIDO, and DiasOffline 0
            // gives ERRO. A last online check 4 days ago against a 3-day limit also gives ERRO. A
            // cache for another CNPJ is not used at all, so OrigemValidacao is ERRO rather than
            // CACHE, and PodeAbrirSistema stays true.
            var vencida = await ValidarOffline(Cache(diasAteVencer: -1));
            Assert.Equal(LicencaStatus.VENCIDO, vencida.Status);
            Assert.Equal("CACHE", vencida.OrigemValidacao);
            Assert.StartsWith("Licença vencida em " + DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy"), vencida.Mensagem);

            var semOffline = await ValidarOffline(Cache(diasOffline: 0));
            Assert.Equal(LicencaStatus.ERRO, semOffline.Status);
            Assert.Equal("CACHE", semOffline.OrigemValidacao);
            Assert.StartsWith("Sem conexão com a API e uso offline não habilitado", semOffline.Mensagem);

            var expirado = await ValidarOffline(Cache(diasOffline: 3, diasDesdeOnline: 4));
            Assert.Equal(LicencaStatus.ERRO, expirado.Status);
            Assert.StartsWith("Período máximo de uso offline (3 dia(s)) excedido.", expirado.Mensagem);

            var outroCnpj = await ValidarOffline(Cache(cnpj: "11222333000181"));
            Assert.Equal(LicencaStatus.ERRO, outroCnpj.Status);
            Assert.Equal("ERRO", outroCnpj.OrigemValidacao);
            Assert.False(outroCnpj.LicencaValida);
            Assert.True(outroCnpj.PodeAbrirSistema);
            Assert.StartsWith("Não foi possível conectar à API de licenciamento", outroCnpj.Mensagem);
        }
    }
}
