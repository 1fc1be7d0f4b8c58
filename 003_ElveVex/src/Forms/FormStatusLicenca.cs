/*
 * Shows the current license snapshot and offers the actions that change it. AtualizarAsync
 * validates through SuporteLicencaService and writes each snapshot field into a value label; it
 * runs on load and again after a renewal, a courtesy request or a company change. Renovar opens
 * FormRenovacao modally and refreshes only when that dialog reports Renovou. The courtesy button
 * is enabled only while the last refresh found the license invalid, and switching company asks for
 * confirmation before the service clears local data. The CancellationTokenSource feeds only the
 * courtesy request and is cancelled on close.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using ElveVex.Services;
using ElveVex.Utils;

namespace ElveVex.Forms
{
    /// <summary>Situação da licença, com renovação, cortesia e troca de empresa.</summary>
    [System.ComponentModel.DesignerCategory("Code")]
    internal sealed class FormStatusLicenca : Form
    {
        private readonly SuporteOptions _o;
        private readonly SuporteLicencaService _svc;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// Value labels from AddCampo, in display order; _lblStatus is separate and reports the
        /// outcome of the last action, not the snapshot's Mensagem.
        /// </summary>
        private readonly Label _lblProduto, _lblCnpj, _lblSituacao, _lblModoTeste, _lblValida, _lblVencimento, _lblOrigem, _lblMensagem, _lblStatus;
        private readonly TextBox _txtMachineId;
        private readonly Button _btnAtualizar, _btnRenovar, _btnCortesia, _btnTrocar, _btnFechar;

        public FormStatusLicenca(SuporteOptions options)
        {
            _o = options;
            _svc = new SuporteLicencaService(_o);

            Text = "Status da licença — " + _o.NomeSistema;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 400);

            // Running vertical position: each AddCampo moves it down 26 px, so seven fields
            // starting at 16 leave y at 198 for the Machine ID row.
            int y = 16;
            _lblProduto = AddCampo("Produto:", ref y);
            _lblCnpj = AddCampo("CNPJ:", ref y);
            _lblSituacao = AddCampo("Status:", ref y);
            _lblModoTeste = AddCampo("Modo teste:", ref y);
            _lblValida = AddCampo("Licença válida:", ref y);
            _lblVencimento = AddCampo("Vencimento:", ref y);
            _lblOrigem = AddCampo("Origem:", ref y);

            Controls.Add(new Label { AutoSize = true, Location = new Point(20, y + 3), Text = "Machine ID:" });
            // Caixa somente leitura para o cliente copiar o ID e passar ao suporte.
            _txtMachineId = new TextBox { Location = new Point(150, y), Size = new Size(350, 23), ReadOnly = true };
            Controls.Add(_txtMachineId);
            // Moves to 226 for the Mensagem row; _lblStatus sits 54 px lower still.
            y += 28;

            Controls.Add(new Label { AutoSize = true, Location = new Point(20, y), Text = "Mensagem:" });
            _lblMensagem = new Label { AutoSize = false, Location = new Point(150, y), Size = new Size(350, 48), Text = string.Empty };
            Controls.Add(_lblMensagem);

            _lblStatus = new Label
            {
                AutoSize = false,
                Location = new Point(20, y + 54),
                Size = new Size(480, 44),
                ForeColor = Color.FromArgb(60, 60, 60),
                Text = string.Empty
            };
            Controls.Add(_lblStatus);

            _btnAtualizar = AddBotao("Atualizar", 20, 320, 110);
            _btnAtualizar.Click += async (s, e) => await AtualizarAsync();

            _btnRenovar = AddBotao("Renovar", 140, 320, 110);
            _btnRenovar.BackColor = Color.FromArgb(37, 211, 102);
            _btnRenovar.ForeColor = Color.White;
            _btnRenovar.FlatStyle = FlatStyle.Flat;
            _btnRenovar.UseVisualStyleBackColor = false;
            _btnRenovar.FlatAppearance.BorderColor = Color.FromArgb(20, 120, 60);
            _btnRenovar.Click += async (s, e) => await RenovarAsync();

            _btnCortesia = AddBotao("Solicitar cortesia", 260, 320, 130);
            // Starts disabled; AtualizarAsync enables it only once a snapshot shows an invalid
            // license.
            _btnCortesia.Enabled = false;
            _btnCortesia.Click += async (s, e) => await CortesiaAsync();

            _btnTrocar = AddBotao("Trocar empresa", 20, 358, 130);
            _btnTrocar.Click += async (s, e) => await TrocarEmpresaAsync();

            _btnFechar = AddBotao("Fechar", 385, 358, 115);
            _btnFechar.Click += (s, e) => Close();
            CancelButton = _btnFechar;

            // The first refresh runs on load, filling the fields that start as "—".
            Load += async (s, e) => await AtualizarAsync();
        }

        /// <summary>
        /// Adds a caption and its value label on the same row, advances y by 26 and returns the
        /// value label for later updates.
        /// </summary>
        private Label AddCampo(string rotulo, ref int y)
        {
            Controls.Add(new Label { AutoSize = true, Location = new Point(20, y), Text = rotulo });
            var valor = new Label { AutoSize = false, Location = new Point(150, y), Size = new Size(350, 20), Text = "—" };
            Controls.Add(valor);
            y += 26;
            return valor;
        }

        private Button AddBotao(string texto, int x, int y, int largura)
        {
            var b = new Button { Text = texto, Location = new Point(x, y), Size = new Size(largura, 28) };
            Controls.Add(b);
            return b;
        }

        /// <summary>Valida de novo e mostra todos os campos do LicencaSnapshot.</summary>
        private async System.Threading.Tasks.Task AtualizarAsync()
        {
            var cursor = Cursor;
            try
            {
                Cursor = Cursors.WaitCursor;
                _btnAtualizar.Enabled = false;
                var snap = await _svc.ValidarAsync();
                // The form may have closed during validation; stop before writing to disposed
                // labels.
                if (IsDisposed) return;

                _lblProduto.Text = snap.Produto ?? string.Empty;
                _lblCnpj.Text = string.IsNullOrWhiteSpace(snap.Cnpj) ? "não configurado" : snap.Cnpj;
                _lblSituacao.Text = snap.Status ?? string.Empty;
                // The status text turns red whenever the license is not valid.
                _lblSituacao.ForeColor = snap.LicencaValida ? Color.FromArgb(60, 60, 60) : Color.FromArgb(170, 0, 0);
                _lblModoTeste.Text = snap.ModoTeste ? "Sim" : "Não";
                _lblValida.Text = snap.LicencaValida ? "Sim" : "Não";
                // Shows the same "—" placeholder as the initial state when there is no due date.
                _lblVencimento.Text = snap.DataVencimento.HasValue ? snap.DataVencimento.Value.ToString("dd/MM/yyyy") : "—";
                _lblOrigem.Text = snap.OrigemValidacao ?? string.Empty;
                _txtMachineId.Text = snap.MachineId ?? string.Empty;
                _lblMensagem.Text = snap.Mensagem ?? string.Empty;
                // Recomputed on each refresh, so granting a courtesy that makes the license valid
                // disables the button again.
                _btnCortesia.Enabled = !snap.LicencaValida;
            }
            catch (Exception ex)
            {
                if (IsDisposed) return;
                SuporteLog.Erro("FormStatusLicenca.Atualizar", ex);
                // Only _lblStatus reports the error; the field labels keep the values from the
                // last successful refresh.
                DefinirStatus("Erro ao validar a licença: " + ex.Message, Color.FromArgb(170, 0, 0));
            }
            finally
            {
                if (!IsDisposed)
                {
                    _btnAtualizar.Enabled = true;
                    Cursor = cursor;
                }
            }
        }

        private async System.Threading.Tasks.Task RenovarAsync()
        {
            bool renovou;
            // The using block disposes the child dialog after Renovou has been read; closing it
            // with Fechar leaves Renovou false.
            using (var f = new FormRenovacao(_o))
            {
                f.ShowDialog(this);
                renovou = f.Renovou;
            }
            if (renovou)
            {
                DefinirStatus("Licença renovada.", Color.FromArgb(60, 60, 60));
                // Refreshes so the new expiry and status appear.
                await AtualizarAsync();
            }
        }

        private async System.Threading.Tasks.Task CortesiaAsync()
        {
            try
            {
                // Disabled during the request; only a later AtualizarAsync sets it again, so after
                // an exception it stays off until the next refresh.
                _btnCortesia.Enabled = false;
                DefinirStatus("Solicitando cortesia…", Color.FromArgb(60, 60, 60));
                var c = await _svc.CortesiaAsync(_cts.Token);
                if (IsDisposed) return;

                // The refresh runs before the result message is written, so the courtesy outcome
                // replaces any error text the refresh put in _lblStatus.
                await AtualizarAsync();
                // A non-empty Erro wins over both Mensagem and Sucesso.
                if (!string.IsNullOrWhiteSpace(c.Erro))
                {
                    DefinirStatus(c.Erro, Color.FromArgb(170, 0, 0));
                    return;
                }

                // Example: empty Mensagem, Sucesso true, DataVencimento "X", DiasProrrogados 7
                // gives "Cortesia concedida. Válida até X. Dias prorrogados: 7."
                var texto = string.IsNullOrWhiteSpace(c.Mensagem) ? (c.Sucesso ? "Cortesia concedida." : "Cortesia não concedida.") : c.Mensagem;
                if (!string.IsNullOrWhiteSpace(c.DataVencimento)) texto += " Válida até " + c.DataVencimento + ".";
                if (c.DiasProrrogados > 0) texto += " Dias prorrogados: " + c.DiasProrrogados + ".";
                if (!string.IsNullOrWhiteSpace(c.ProximaCortesiaEm)) texto += " Próxima cortesia em " + c.ProximaCortesiaEm + ".";
                // Refusal uses amber rather than red, since it is an answer from the service
                // rather than an error.
                DefinirStatus(texto, c.Sucesso ? Color.FromArgb(60, 60, 60) : Color.FromArgb(160, 90, 0));
            }
            catch (Exception ex)
            {
                if (IsDisposed) return;
                SuporteLog.Erro("FormStatusLicenca.Cortesia", ex);
                DefinirStatus("Erro ao solicitar cortesia: " + ex.Message, Color.FromArgb(170, 0, 0));
            }
        }

        private async System.Threading.Tasks.Task TrocarEmpresaAsync()
        {
            // Button2 (No) is the default, so pressing Enter does not wipe the company data.
            var r = MessageBox.Show(this,
                "O cadastro da empresa e o cache da licença deste computador serão apagados." + Environment.NewLine + Environment.NewLine +
                "Deseja trocar de empresa?",
                "Trocar empresa", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
            if (r != DialogResult.Yes) return;

            try
            {
                // Returns whether every item was removed; the screen is refreshed in both cases so
                // it shows what remains.
                var ok = _svc.TrocarEmpresa();
                await AtualizarAsync();
                DefinirStatus(ok ? "Dados da empresa removidos. Cadastre a nova empresa."
                                 : "Não foi possível remover todos os dados da empresa. Veja o log do suporte.",
                    ok ? Color.FromArgb(60, 60, 60) : Color.FromArgb(170, 0, 0));
            }
            catch (Exception ex)
            {
                if (IsDisposed) return;
                SuporteLog.Erro("FormStatusLicenca.TrocarEmpresa", ex);
                DefinirStatus("Erro ao trocar de empresa: " + ex.Message, Color.FromArgb(170, 0, 0));
            }
        }

        private void DefinirStatus(string texto, Color cor)
        {
            if (_lblStatus == null) return;
            _lblStatus.Text = texto;
            _lblStatus.ForeColor = cor;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Exceptions from Cancel or Dispose are swallowed, so base.OnFormClosed always runs.
            try { _cts.Cancel(); _cts.Dispose(); } catch { }
            base.OnFormClosed(e);
        }
    }
}
