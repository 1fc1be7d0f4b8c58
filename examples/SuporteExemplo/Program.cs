/*
 * Minimal WinForms host around ElveVex.Suporte. Main takes the API address from the first argument
 * or a local default. FormPrincipal builds one SuporteOptions shared by every button, validates
 * the license on load through LicencaService and stores the result in options.Licenca, where the
 * support dialogs can read it. Each button calls one entry point and then refreshes the
 * registration line.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ConnectLicenciamento.Client.Configuration;
using ConnectLicenciamento.Client.Services;
using ElveVex;
using ElveVex.Utils;

namespace SuporteExemplo
{
    /// <summary>Host mínimo: valida a licença ao abrir e chama cada ponto de entrada de ElveVex.Suporte.</summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new FormPrincipal(args.Length > 0 ? args[0] : "http://127.0.0.1:5090"));
        }
    }

    [System.ComponentModel.DesignerCategory("Code")]
    internal sealed class FormPrincipal : Form
    {
        private readonly SuporteOptions _options;
        private readonly Label _lblLicenca, _lblCadastro;

        public FormPrincipal(string apiUrl)
        {
            // Sends ElveVex log output to the console.
            SuporteLog.Sink = Console.WriteLine;
            _options = new SuporteOptions
            {
                Produto = "SuporteExemplo",
                NomeSistema = "Sistema Exemplo",
                ApiUrl = apiUrl,
                ManualUrl = "https://example.com/manual",
                WhatsApp = new ContatoSuporte { Habilitado = true, Ddd = "11", Numero = "912345678" },
                LimparDadosLocais = () => Console.WriteLine("LimparDadosLocais chamado: o host apaga aqui os seus dados locais.")
            };

            Text = "Host de exemplo — ElveVex";
            ClientSize = new Size(560, 250);
            _lblLicenca = new Label { AutoSize = false, Location = new Point(20, 14), Size = new Size(520, 60), Text = "Validando licença…" };
            Controls.Add(_lblLicenca);
            _lblCadastro = new Label { AutoSize = false, Location = new Point(20, 80), Size = new Size(520, 40) };
            Controls.Add(_lblCadastro);

            // AddBotao refreshes the registration line after each action, so changes made inside
            // the modal dialogs show up right away.
            AddBotao("Cadastrar", 20, 130, () => Suporte.Cadastrar(this, _options));
            AddBotao("CadastrarObrigatorio", 200, 130, () =>
            {
                var r = Suporte.CadastrarObrigatorio(this, _options);
                MessageBox.Show(this, "Cadastrado: " + r.Cadastrado + Environment.NewLine + "DesejaSair: " + r.DesejaSair, "ResultadoCadastro");
                // Closing the main form ends Application.Run and with it the program.
                if (r.DesejaSair) Close();
            });
            AddBotao("AbrirStatus", 380, 130, () => Suporte.AbrirStatus(this, _options));
            AddBotao("AbrirRenovacao", 20, 172, () => Suporte.AbrirRenovacao(this, _options));
            AddBotao("Abrir", 200, 172, () => Suporte.Abrir(this, _options));

            Load += async (s, e) =>
            {
                // Shown before the first await, so the registration line is filled while
                // validation is still pending.
                AtualizarCadastro();
                // A decisão sobre a licença é da biblioteca; o host só mostra o resultado.
                using (var svc = new LicencaService(new LicencaOptions { ApiUrl = apiUrl, Produto = _options.Produto }))
                {
                    var cnpj = Suporte.ObterCnpjLicenciado(_options);
                    // The CNPJ comes from Suporte's own storage and the host's product version
                    // goes with it.
                    var r = await svc.ValidarLicencaAsync(cnpj, Application.ProductVersion);
                    // Copied into the snapshot that FormRenovacao and FormSuporte read; Status
                    // keeps only the enum's name.
                    _options.Licenca = new LicencaSnapshot
                    {
                        Produto = _options.Produto, Cnpj = cnpj, Status = r.Status.ToString(), ModoTeste = r.ModoTeste,
                        LicencaValida = r.LicencaValida, DataVencimento = r.DataVencimento, OrigemValidacao = r.OrigemValidacao, Mensagem = r.Mensagem
                    };
                    _lblLicenca.Text = "Licença: " + r.Status + Environment.NewLine + r.Mensagem;
                }
            };
        }

        private void AddBotao(string texto, int x, int y, Action acao)
        {
            var b = new Button { Text = texto, Location = new Point(x, y), Size = new Size(170, 30) };
            // The action runs first, then the registration line is read again.
            b.Click += (s, e) => { acao(); AtualizarCadastro(); };
            Controls.Add(b);
        }

        private void AtualizarCadastro()
        {
            _lblCadastro.Text = "PrecisaCadastro: " + Suporte.PrecisaCadastro(_options) +
                "    CNPJ licenciado: " + Suporte.ObterCnpjLicenciado(_options);
        }
    }
}
