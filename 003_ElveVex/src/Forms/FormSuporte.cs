/*
 * Builds a support screen with the data a customer reads out to the support team and buttons that
 * launch the other license dialogs. The CNPJ and machine ID come from SuporteLicencaService once,
 * in the constructor, while status and expiry come from options.Licenca and appear only when the
 * host has set it; none of these values refresh while the form is open. Buttons open the WhatsApp
 * chat, the manual, FormStatusLicenca or FormRenovacao, and each child dialog is modal and
 * disposed when it closes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using ElveVex.Services;
using ElveVex.Utils;

namespace ElveVex.Forms
{
    /// <summary>Tela de suporte: identificação para o atendimento, WhatsApp, manual, status e renovação.</summary>
    [System.ComponentModel.DesignerCategory("Code")]
    internal sealed class FormSuporte : Form
    {
        private readonly SuporteOptions _o;
        private readonly SuporteLicencaService _svc;

        private readonly Button _btnWhatsApp, _btnManual, _btnStatus, _btnRenovar, _btnFechar;

        public FormSuporte(SuporteOptions options)
        {
            _o = options;
            _svc = new SuporteLicencaService(_o);

            Text = "Suporte — " + _o.NomeSistema;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 300);

            Controls.Add(new Label
            {
                AutoSize = false,
                Location = new Point(20, 14),
                Size = new Size(480, 22),
                Font = new Font(Font, FontStyle.Bold),
                Text = _o.NomeSistema + " — versão " + _o.VersaoSistema
            });
            Controls.Add(new Label
            {
                AutoSize = false,
                Location = new Point(20, 40),
                Size = new Size(480, 20),
                Text = "Ao falar com o suporte, informe os dados abaixo."
            });

            // "não configurado" stands in for an empty or whitespace CNPJ.
            var cnpj = _svc.ObterCnpjLicenciado();
            // Starts at 70 and grows 32 per field; with all four fields the last row ends above
            // the buttons at 220.
            int y = 70;
            AddCampo("CNPJ licenciado:", string.IsNullOrWhiteSpace(cnpj) ? "não configurado" : cnpj, ref y);
            AddCampo("ID da máquina:", _svc.ObterMachineId(), ref y);
            // Status and expiry rows appear only when the host has already filled a license
            // snapshot.
            if (_o.Licenca != null)
            {
                AddCampo("Licença:", _o.Licenca.Status, ref y);
                AddCampo("Vencimento:", _o.Licenca.DataVencimento.HasValue ? _o.Licenca.DataVencimento.Value.ToString("dd/MM/yyyy") : "—", ref y);
            }

            _btnWhatsApp = new Button
            {
                Text = "WhatsApp",
                Location = new Point(20, 220),
                Size = new Size(115, 28),
                BackColor = Color.FromArgb(37, 211, 102),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                UseVisualStyleBackColor = false,
                Enabled = _o.WhatsApp.Valido()
            };
            _btnWhatsApp.FlatAppearance.BorderColor = Color.FromArgb(20, 120, 60);
            // The chat address is built from the E.164 form of the number.
            _btnWhatsApp.Click += (s, e) => AbrirEndereco("https://wa.me/" + _o.WhatsApp.NumeroE164());
            Controls.Add(_btnWhatsApp);

            _btnManual = new Button
            {
                Text = "Manual",
                Location = new Point(145, 220),
                Size = new Size(115, 28),
                Visible = !string.IsNullOrWhiteSpace(_o.ManualUrl)
            };
            _btnManual.Click += (s, e) => AbrirEndereco(_o.ManualUrl);
            Controls.Add(_btnManual);

            _btnStatus = new Button { Text = "Status da licença", Location = new Point(20, 258), Size = new Size(140, 28) };
            _btnStatus.Click += (s, e) =>
            {
                using (var f = new FormStatusLicenca(_o)) f.ShowDialog(this);
            };
            Controls.Add(_btnStatus);

            _btnRenovar = new Button
            {
                Text = "Renovar licença",
                Location = new Point(170, 258),
                Size = new Size(140, 28),
                BackColor = Color.FromArgb(11, 28, 64),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                UseVisualStyleBackColor = false
            };
            _btnRenovar.Click += (s, e) =>
            {
                // The renewal result is ignored here, so the fields above keep their values from
                // when this form opened.
                using (var f = new FormRenovacao(_o)) f.ShowDialog(this);
            };
            Controls.Add(_btnRenovar);

            _btnFechar = new Button { Text = "Fechar", Location = new Point(385, 258), Size = new Size(115, 28) };
            _btnFechar.Click += (s, e) => Close();
            Controls.Add(_btnFechar);
            CancelButton = _btnFechar;
        }

        private void AddCampo(string rotulo, string valor, ref int y)
        {
            Controls.Add(new Label { AutoSize = true, Location = new Point(20, y + 3), Text = rotulo });
            // Somente leitura, para o cliente poder selecionar e copiar o valor.
            Controls.Add(new TextBox { Location = new Point(150, y), Size = new Size(350, 23), ReadOnly = true, Text = valor ?? string.Empty });
            y += 32;
        }

        private void AbrirEndereco(string url)
        {
            try
            {
                // The address goes to Process.Start for the system to open; any failure is logged
                // and shown to the user together with the address.
                Process.Start(url);
            }
            catch (Exception ex)
            {
                SuporteLog.Erro("FormSuporte.Abrir " + url, ex);
                MessageBox.Show(this, "Não foi possível abrir " + url + Environment.NewLine + ex.Message,
                    "Suporte", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
