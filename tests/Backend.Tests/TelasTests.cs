/*
 * Opens the ElveVex screens through the Suporte entry points, with null as the first argument, and
 * drives them from a WinForms timer whose ticks keep arriving while the dialogs run. Each test
 * gives a list of steps; Operar calls the current step with the visible top form until that step
 * returns true, then closes the remaining forms and confirms any message box that appears while
 * closing. Controls are found by type and text, so changing a button caption or label wording
 * breaks these tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ElveVex;
using ElveVex.Services;
using Xunit;
using WinForms = System.Windows.Forms;

namespace Backend.Tests
{
    /// <summary>As telas de ElveVex abertas pelos pontos de entrada de Suporte, como um host as abre, operadas por um timer.</summary>
    [Collection("DadosLocais")]
    public class TelasTests : IClassFixture<LicenciamentoServidor>
    {
        private readonly SuporteOptions _opcoes;

        /// <summary>
        /// The options come from the service tests with no host CNPJ, so each screen starts as it
        /// would for an unregistered company.
        /// </summary>
        public TelasTests(LicenciamentoServidor servidor)
        {
            DadosLocais.Apagar("cadastro_BackendTeste.json");
            DadosLocais.Apagar("licenca_cache.json");
            _opcoes = SuporteLicencaServiceTests.Opcoes(servidor.Raiz);
            _opcoes.NomeSistema = "Sistema Teste";
        }

        /// <summary>
        /// Abre a tela e, a cada 100 ms, dá o passo atual na janela do topo; um passo devolve true quando terminou.
        /// Ao fim dos passos, ou em 20 s, fecha as janelas uma a uma; uma confirmação aberta ao fechar recebe o primeiro botão.
        /// </summary>
        private static void Operar(Action abrir, params Func<WinForms.Form, bool>[] passos)
        {
            // The steps run inside Tick while abrir is executing; passo, fim and falha are shared
            // with the code after abrir and are checked only once it returns.
            int passo = 0;
            bool fim = false;
            var limite = DateTime.Now.AddSeconds(20);
            Exception falha = null;
            using (var timer = new WinForms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // OpenForms keeps opening order, so the last visible form is the topmost
                    // dialog, such as a message box over the main screen.
                    var topo = WinForms.Application.OpenForms.Cast<WinForms.Form>().LastOrDefault(f => f.Visible);
                    if (topo == null) return;
                    if (!fim)
                    {
                        try
                        {
                            if (passos[passo](topo)) passo++;
                        }
                        catch (Exception ex) { falha = ex; }
                        // Once fim is set, later ticks stop calling steps and close forms instead.
                        // This happens the same way when all steps finish, when a step throws, and
                        // when the 20-second limit passes.
                        fim = passo == passos.Length || falha != null || DateTime.Now > limite;
                    }
                    else if (!Confirmar(topo))
                    {
                        topo.BeginInvoke((Action)topo.Close);
                    }
                };
                timer.Start();
                abrir();
            }
            // The exception from the failing step is kept as the inner exception, and a timeout
            // shows up as the assertion naming the step that was reached.
            if (falha != null) throw new Exception("Falha no passo " + passo, falha);
            Assert.True(passo == passos.Length, "A tela parou no passo " + passo);
        }

        /// <summary>Responde a um MessageBox com o primeiro botão (Sim/OK).</summary>
        private static bool Confirmar(WinForms.Form f)
        {
            // A form whose type is named MessageBoxForm is treated as a message box, and its first
            // Button in Controls order is clicked.
            var botao = f.GetType().Name == "MessageBoxForm" ? Controle<WinForms.Button>(f, b => true) : null;
            if (botao != null) f.BeginInvoke((Action)botao.PerformClick);
            return botao != null;
        }

        /// <summary>
        /// Searches only the direct children of pai, so controls nested inside panels are not
        /// found.
        /// </summary>
        private static T Controle<T>(WinForms.Control pai, Func<T, bool> filtro) where T : WinForms.Control =>
            pai.Controls.OfType<T>().FirstOrDefault(filtro);

        private static bool Mostra(WinForms.Form f, string trecho) => Controle<WinForms.Label>(f, l => l.Text.Contains(trecho)) != null;

        /// <summary>O clique sai do Tick, para que um diálogo aberto por ele não pare o timer.</summary>
        private static bool Clicar(WinForms.Form f, string texto)
        {
            var botao = Controle<WinForms.Button>(f, b => b.Text == texto && b.Visible && b.Enabled);
            if (botao == null) return false;
            f.BeginInvoke((Action)botao.PerformClick);
            return true;
        }

        [Fact]
        public void Cadastrar_SalvaEOfereceRenovacao()
        {
            var cadastrado = true;
            // The first step fills the four text boxes in Controls order and submits. The second
            // waits for the visible renewal button and the expired-licence label, since the server
            // answers VENCIDO. Suporte.Cadastrar returns false here even though the cadastro is
            // saved.
            Operar(() => cadastrado = Suporte.Cadastrar(null, _opcoes),
                f =>
                {
                    var campos = f.Controls.OfType<WinForms.TextBox>().ToList();
                    campos[0].Text = "11.222.333/0001-81";
                    campos[1].Text = "Empresa Teste Ltda";
                    campos[2].Text = "a@b.com";
                    campos[3].Text = "(11) 91234-5678";
                    return Clicar(f, "Cadastrar e ativar teste");
                },
                f => Controle<WinForms.Button>(f, b => b.Text == "Renovar agora" && b.Visible) != null && Mostra(f, "licença deste CNPJ está vencida"));

            Assert.False(cadastrado);
            Assert.Equal("11222333000181", new CadastroStore().Ler(SuporteLicencaServiceTests.Produto).Cnpj);
            Assert.False(Suporte.PrecisaCadastro(_opcoes));
        }

        [Fact]
        public void CadastrarObrigatorio_SairEncerra()
        {
            ResultadoCadastro r = null;
            // Choosing to leave opens a confirmation titled Cadastro obrigatório, which the second
            // step accepts. The result then reports DesejaSair, and no cadastro file is written.
            Operar(() => r = Suporte.CadastrarObrigatorio(null, _opcoes),
                f => Clicar(f, "Sair do sistema"),
                f => f.Text == "Cadastro obrigatório" && Confirmar(f));

            Assert.True(r.DesejaSair);
            Assert.False(r.Cadastrado);
            Assert.False(File.Exists(SuporteLicencaServiceTests.Cadastro));
        }

        [Fact]
        public void AbrirRenovacao_PixGeradoEPagamentoNaoConfirmado()
        {
            new SuporteLicencaService(_opcoes).CadastrarAsync(SuporteLicencaServiceTests.Empresa(), CancellationToken.None).Wait();
            // Clicking Gerar Pix with no plan selected shows a warning. Selecting index 1 of the
            // three-plan list then yields a Pix code ending in 139.90, and checking payment
            // reports it as not yet confirmed.
            Operar(() => Suporte.AbrirRenovacao(null, _opcoes),
                f => Mostra(f, "Selecione um plano e clique em Gerar Pix.") && Clicar(f, "Gerar Pix"),
                f => Mostra(f, "Selecione um plano antes de gerar o Pix."),
                f =>
                {
                    Controle<WinForms.ListBox>(f, l => l.Items.Count == 3).SelectedIndex = 1;
                    return Clicar(f, "Gerar Pix");
                },
                f => Controle<WinForms.TextBox>(f, t => t.Text.StartsWith("PIX-LOCAL-COBRANCA-") && t.Text.EndsWith("-VALOR-139.90")) != null
                     && Clicar(f, "Já paguei, verificar"),
                f => Mostra(f, "Pagamento ainda não confirmado"));
        }

        [Fact]
        public void AbrirStatus_MostraARecusaECortesia()
        {
            new SuporteLicencaService(_opcoes).CadastrarAsync(SuporteLicencaServiceTests.Empresa(), CancellationToken.None).Wait();
            // The status screen shows the registered CNPJ as digits, with VENCIDO from an ONLINE
            // check, and asking for cortesia shows the server's refusal text.
            Operar(() => Suporte.AbrirStatus(null, _opcoes),
                f => Mostra(f, "VENCIDO") && Mostra(f, "11222333000181") && Mostra(f, "ONLINE") && Clicar(f, "Solicitar cortesia"),
                f => Mostra(f, "Cortesia não disponível para este CNPJ."));
        }

        [Fact]
        public void Abrir_IdentificacaoEContatos()
        {
            // The host supplies a CNPJ with no cadastro, and WhatsApp is enabled. The first step
            // checks that the screen shows that CNPJ and the machine id, enables WhatsApp and
            // hides Manual. Its status button then opens a form whose title starts with Status da
            // licença.
            _opcoes.ObterCnpj = () => "11444777000161";
            _opcoes.WhatsApp = new ContatoSuporte { Habilitado = true, Ddd = "11", Numero = "912345678" };
            Operar(() => Suporte.Abrir(null, _opcoes),
                f => Controle<WinForms.TextBox>(f, t => t.Text == "11444777000161") != null
                     && Controle<WinForms.TextBox>(f, t => t.Text == new SuporteLicencaService(_opcoes).ObterMachineId()) != null
                     && Controle<WinForms.Button>(f, b => b.Text == "WhatsApp").Enabled
                     && !Controle<WinForms.Button>(f, b => b.Text == "Manual").Visible
                     && Clicar(f, "Status da licença"),
                f => f.Text.StartsWith("Status da licença") && Mostra(f, "NAO_ENCONTRADA"));
        }
    }
}
