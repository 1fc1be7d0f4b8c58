/*
 * Drives SuporteLicencaService and the static Suporte entry points the way the screens call them,
 * against the licensing server process. RegrasSuporteTests adds rule checks that need no server.
 * Each SuporteLicencaServiceTests instance first deletes the saved cadastro and the licence cache,
 * so every test starts with no registered company. ObterCnpj on SuporteOptions supplies the host's
 * CNPJ, and the tests show that a saved cadastro takes precedence over it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElveVex;
using ElveVex.Services;
using ElveVex.Utils;
using Xunit;

namespace Backend.Tests
{
    /// <summary>SuporteLicencaService como as telas o chamam, contra o stand-in de licenciamento.</summary>
    [Collection("DadosLocais")]
    public class SuporteLicencaServiceTests : IClassFixture<LicenciamentoServidor>
    {
        /// <summary>
        /// The product name is hyphenated, while the cadastro file checked through Cadastro is
        /// named without the hyphen.
        /// </summary>
        public const string Produto = "Backend-Teste";
        public static readonly string Cadastro = Path.Combine(DadosLocais.Licenciamento, "cadastro_BackendTeste.json");
        private readonly LicenciamentoServidor _servidor;

        public SuporteLicencaServiceTests(LicenciamentoServidor servidor)
        {
            _servidor = servidor;
            DadosLocais.Apagar("cadastro_BackendTeste.json");
            DadosLocais.Apagar("licenca_cache.json");
        }

        /// <summary>
        /// ObterCnpj returns cnpjDoHost, which is null by default, so Servico() with no argument
        /// models a host that knows no CNPJ.
        /// </summary>
        public static SuporteOptions Opcoes(string apiUrl, string cnpjDoHost = null) =>
            new SuporteOptions { Produto = Produto, ApiUrl = apiUrl, ObterCnpj = () => cnpjDoHost };

        private SuporteLicencaService Servico(string cnpjDoHost = null) => new SuporteLicencaService(Opcoes(_servidor.Raiz, cnpjDoHost));

        /// <summary>
        /// Defaults to a CNPJ that the Validacoes tests accept. RazaoSocial carries spaces, which
        /// are trimmed before saving.
        /// </summary>
        public static CadastroLicenciado Empresa(string cnpj = "11.222.333/0001-81") =>
            new CadastroLicenciado { Cnpj = cnpj, RazaoSocial = " Empresa Teste Ltda ", Email = "a@b.com", Telefone = "1133334444" };

        [Fact]
        public async Task Cadastrar_SalvaSoQuandoOServidorAceita()
        {
            // Three paths. A 13-digit CNPJ is refused locally with a message. An unreachable URL
            // fails and writes no cadastro file. Only the server's acceptance saves the cadastro,
            // with the CNPJ as digits and the name trimmed, and the reply reports VENCIDO and not
            // Liberado.
            var curto = await Servico().CadastrarAsync(Empresa("11.222.333/0001-8"), CancellationToken.None);
            Assert.False(curto.Sucesso);
            Assert.Equal("Informe um CNPJ válido (14 dígitos).", curto.Erro);

            var semServidor = await new SuporteLicencaService(Opcoes(Servidor.UrlSemServidor())).CadastrarAsync(Empresa(), CancellationToken.None);
            Assert.False(semServidor.Sucesso);
            Assert.StartsWith("Não foi possível conectar para cadastrar", semServidor.Erro);
            Assert.False(File.Exists(Cadastro));

            var r = await Servico().CadastrarAsync(Empresa(), CancellationToken.None);
            Assert.True(r.Sucesso);
            Assert.False(r.Liberado);
            Assert.Equal("VENCIDO", r.Status);
            Assert.Equal(Produto, r.Produto);
            var salvo = new CadastroStore().Ler(Produto);
            Assert.Equal("11222333000181", salvo.Cnpj);
            Assert.Equal("Empresa Teste Ltda", salvo.RazaoSocial);
        }

        [Fact]
        public async Task ObterCnpjEValidar()
        {
            // With no cadastro, ObterCnpjLicenciado returns null both when the host supplies no
            // CNPJ and when ObterCnpj throws.
            Assert.Null(Servico().ObterCnpjLicenciado());
            Assert.Null(new SuporteLicencaService(new SuporteOptions { Produto = Produto, ObterCnpj = () => throw new InvalidOperationException() }).ObterCnpjLicenciado());

            // With no CNPJ at all, ValidarAsync answers NAO_CONFIGURADO with origin LOCAL, and the
            // result still carries a machine id.
            var semCnpj = await Servico().ValidarAsync();
            Assert.Equal("NAO_CONFIGURADO", semCnpj.Status);
            Assert.Equal("LOCAL", semCnpj.OrigemValidacao);
            Assert.False(string.IsNullOrWhiteSpace(semCnpj.MachineId));

            var doHost = await Servico("11444777000161").ValidarAsync();
            Assert.Equal("NAO_ENCONTRADA", doHost.Status);
            Assert.Equal("ONLINE", doHost.OrigemValidacao);
            Assert.Equal("11444777000161", doHost.Cnpj);

            // Once a company is registered, its CNPJ wins over the host's 11444777000161, and
            // validation then returns that company's VENCIDO status.
            await Servico().CadastrarAsync(Empresa(), CancellationToken.None);
            var svc = Servico("11444777000161");
            Assert.Equal("11222333000181", svc.ObterCnpjLicenciado());
            var cadastrado = await svc.ValidarAsync();
            Assert.Equal("VENCIDO", cadastrado.Status);
            Assert.False(cadastrado.LicencaValida);
        }

        [Fact]
        public async Task PlanosCobrancaECortesia()
        {
            // GerarCobrancaAsync takes a plan number. Here 2 gives a PENDENTE charge of 139.90 due
            // in 3 days, and 99 is unknown to the server.
            var planos = await Servico().ListarPlanosAsync(CancellationToken.None);
            Assert.Equal(new[] { "Mensal", "Trimestral", "Anual" }, planos.Select(p => p.Nome));
            Assert.Equal(49.90m, planos[0].Saas);
            Assert.Equal(365, planos[2].Dias);

            // A charge with no CNPJ fails with a message, and cortesia for a host CNPJ the server
            // has not registered is refused with an error that names that CNPJ.
            var semCnpj = await Servico().GerarCobrancaAsync(2, CancellationToken.None);
            Assert.False(semCnpj.Sucesso);
            Assert.StartsWith("CNPJ não configurado.", semCnpj.Erro);

            var naoCadastrado = await Servico("11444777000161").CortesiaAsync(CancellationToken.None);
            Assert.Equal("CNPJ 11444777000161 não cadastrado.", naoCadastrado.Erro);

            await Servico().CadastrarAsync(Empresa(), CancellationToken.None);
            var cobranca = await Servico().GerarCobrancaAsync(2, CancellationToken.None);
            Assert.True(cobranca.Sucesso, cobranca.Erro);
            Assert.Equal("PENDENTE", cobranca.StatusCobranca);
            Assert.Equal(139.90m, cobranca.ValorCobranca);
            Assert.Equal(DateTime.Today.AddDays(3), cobranca.VencimentoBoleto);
            Assert.Contains("COBRANCA-" + cobranca.CobrancaId + "-VALOR-139.90", cobranca.PixCodigo);

            var planoInexistente = await Servico().GerarCobrancaAsync(99, CancellationToken.None);
            Assert.Equal("Plano não encontrado.", planoInexistente.Erro);

            // A refused cortesia is not an error: Erro stays null, Sucesso is false, and the
            // reason comes in Mensagem.
            var cortesia = await Servico().CortesiaAsync(CancellationToken.None);
            Assert.Null(cortesia.Erro);
            Assert.False(cortesia.Sucesso);
            Assert.Equal("Cortesia não disponível para este CNPJ.", cortesia.Mensagem);
        }

        [Fact]
        public async Task TrocarEmpresa_ApagaCadastroECacheEAvisaOHost()
        {
            var chamado = false;
            var opcoes = Opcoes(_servidor.Raiz);
            // TrocarEmpresa calls this host hook and deletes the cadastro and the licence cache.
            // It returns false when the hook throws, rather than letting the exception escape.
            opcoes.LimparDadosLocais = () => chamado = true;
            var svc = new SuporteLicencaService(opcoes);
            await svc.CadastrarAsync(Empresa(), CancellationToken.None);
            await svc.ValidarAsync();
            Assert.True(File.Exists(Cadastro));
            Assert.True(File.Exists(Path.Combine(DadosLocais.Licenciamento, "licenca_cache.json")));

            Assert.True(svc.TrocarEmpresa());
            Assert.True(chamado);
            Assert.False(File.Exists(Cadastro));
            Assert.False(File.Exists(Path.Combine(DadosLocais.Licenciamento, "licenca_cache.json")));
            Assert.Null(svc.ObterCnpjLicenciado());

            opcoes.LimparDadosLocais = () => throw new IOException();
            Assert.False(svc.TrocarEmpresa());
        }

        [Fact]
        public void Suporte_PrecisaCadastro()
        {
            // PrecisaCadastro rejects null options, a missing Produto and a blank ApiUrl. It
            // returns true only while no CNPJ is known, and the call leaves NomeSistema equal to
            // Produto and VersaoSistema set.
            Assert.Throws<ArgumentNullException>(() => Suporte.PrecisaCadastro(null));
            Assert.Throws<ArgumentException>(() => Suporte.PrecisaCadastro(new SuporteOptions { ApiUrl = "http://x" }));
            Assert.Throws<ArgumentException>(() => Suporte.PrecisaCadastro(new SuporteOptions { Produto = Produto, ApiUrl = " " }));

            var opcoes = Opcoes(_servidor.Raiz);
            Assert.True(Suporte.PrecisaCadastro(opcoes));
            // Suporte.ObterCnpjLicenciado returns an empty string in the case where the service
            // method returns null.
            Assert.Equal(string.Empty, Suporte.ObterCnpjLicenciado(opcoes));
            Assert.Equal(Produto, opcoes.NomeSistema);
            Assert.NotNull(opcoes.VersaoSistema);

            opcoes.ObterCnpj = () => "11444777000161";
            Assert.False(Suporte.PrecisaCadastro(opcoes));
            Assert.Equal("11444777000161", Suporte.ObterCnpjLicenciado(opcoes));

            // Num domínio sem assembly de entrada, a versão vem do assembly do host que chamou.
            var dominio = AppDomain.CreateDomain("HostSemEntrada", null, AppDomain.CurrentDomain.SetupInformation);
            // DoCallBack runs the static method inside the new domain. The version string it
            // stores with SetData is read back here with GetData before the domain is unloaded.
            dominio.DoCallBack(VersaoSemAssemblyDeEntrada);
            Assert.Equal(typeof(SuporteLicencaServiceTests).Assembly.GetName().Version.ToString(), dominio.GetData("versao"));
            AppDomain.Unload(dominio);
        }

        private static void VersaoSemAssemblyDeEntrada()
        {
            // ApiUrl only has to be present for PrecisaCadastro to accept the options, because the
            // callback reads nothing but VersaoSistema afterwards.
            var opcoes = new SuporteOptions { Produto = Produto, ApiUrl = "http://127.0.0.1:1", ObterCnpj = () => "11444777000161" };
            Suporte.PrecisaCadastro(opcoes);
            AppDomain.CurrentDomain.SetData("versao", opcoes.VersaoSistema.ToString());
        }
    }

    public class RegrasSuporteTests
    {
        /// <summary>
        /// A null diasAteVencer produces a snapshot with no expiry date.
        /// </summary>
        private static LicencaSnapshot Snap(string status, int? diasAteVencer) =>
            new LicencaSnapshot { Status = status, DataVencimento = diasAteVencer.HasValue ? DateTime.Today.AddDays(diasAteVencer.Value) : (DateTime?)null };

        [Fact]
        public void RenovacaoConcluida_Ramos()
        {
            // Worked cases. A status that becomes ativo, in any letter case, counts even with the
            // same date; a later expiry counts even with the same status; and a missing earlier
            // snapshot counts. ATIVO to ativo with the same date does not count, nor does a null
            // new snapshot or a move to NAO_ENCONTRADA without a date.
            Assert.False(SuporteLicencaService.RenovacaoConcluida(Snap("VENCIDO", -1), null));
            Assert.False(SuporteLicencaService.RenovacaoConcluida(Snap("VENCIDO", -1), Snap("VENCIDO", -1)));
            Assert.False(SuporteLicencaService.RenovacaoConcluida(Snap("ATIVO", 5), Snap("ativo", 5)));
            Assert.False(SuporteLicencaService.RenovacaoConcluida(Snap("VENCIDO", -1), Snap("NAO_ENCONTRADA", null)));
            Assert.True(SuporteLicencaService.RenovacaoConcluida(Snap("VENCIDO", -1), Snap("ativo", -1)));
            Assert.True(SuporteLicencaService.RenovacaoConcluida(Snap("ATIVO", 5), Snap("ATIVO", 35)));
            Assert.True(SuporteLicencaService.RenovacaoConcluida(Snap("VENCIDO", -1), Snap("VENCIDO", 29)));
            Assert.True(SuporteLicencaService.RenovacaoConcluida(null, Snap("TESTE", 7)));
        }

        [Fact]
        public void Validacoes_CnpjEmailTelefone()
        {
            // Only the first CNPJ has correct check digits. Changing either check digit, repeating
            // one digit 14 times, or dropping to 13 digits fails.
            Assert.True(Validacoes.CnpjValido("11.222.333/0001-81"));
            Assert.False(Validacoes.CnpjValido("11.222.333/0001-82"));
            Assert.False(Validacoes.CnpjValido("11.222.333/0001-91"));
            Assert.False(Validacoes.CnpjValido("11111111111111"));
            Assert.False(Validacoes.CnpjValido("1122233300018"));

            Assert.True(Validacoes.EmailValido(" contato@empresa.com.br "));
            Assert.False(Validacoes.EmailValido("contato@empresa"));
            Assert.False(Validacoes.EmailValido("con tato@empresa.com"));

            // Phones pass with an area code plus eight digits, or plus nine digits starting with
            // 9. A nine-digit number starting with 8, or a number with no area code, fails.
            Assert.True(Validacoes.TelefoneValido("(11) 3333-4444"));
            Assert.True(Validacoes.TelefoneValido("(11) 91234-5678"));
            Assert.False(Validacoes.TelefoneValido("(11) 81234-5678"));
            Assert.False(Validacoes.TelefoneValido("333-4444"));
        }
    }
}
