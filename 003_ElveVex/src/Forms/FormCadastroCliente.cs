/*
 * Shows a modal dialog that collects a company's CNPJ, legal name, e-mail and phone and sends them
 * through SuporteLicencaService to register a trial license. The result reaches the caller through
 * the Cadastrado and DesejaSair properties. The constructor builds every control in code and
 * pre-fills the fields from CadastroStore. The register button runs CadastrarAsync, which
 * validates the fields, awaits the service, and then either closes with DialogResult.OK or shows a
 * status message. A VENCIDO result reveals a renewal button that opens FormRenovacao. When
 * Obrigatorio is set, the exit button and the title-bar close both ask for confirmation, and
 * closing the form cancels the shared CancellationTokenSource.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using ElveVex.Models;
using ElveVex.Services;
using ElveVex.Utils;

namespace ElveVex.Forms
{
    [System.ComponentModel.DesignerCategory("Code")]
    internal sealed class FormCadastroCliente : Form
    {
        /// <summary>
        /// The same options object is passed to the service, to CadastroStore (via Produto) and to
        /// FormRenovacao.
        /// </summary>
        private readonly SuporteOptions _o;
        private readonly SuporteLicencaService _svc;
        /// <summary>
        /// Cancels a registration request that is still pending when the form closes; OnFormClosed
        /// cancels and disposes it.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        private TextBox _txtCnpj, _txtRazao, _txtEmail, _txtTelefone;
        private Button _btnCadastrar, _btnFechar, _btnRenovar;
        private Label _lblStatus;

        /// <summary>Cadastro concluído com licença liberada — o app pode prosseguir.</summary>
        public bool Cadastrado { get; private set; }
        /// <summary>Quando true, o cadastro é obrigatório: sem concluí-lo o app não prossegue (SAIR encerra o sistema).</summary>
        public bool Obrigatorio { get; set; }
        /// <summary>Indica que o usuário optou por sair do sistema (fechar sem cadastrar).</summary>
        public bool DesejaSair { get; private set; }

        public FormCadastroCliente(SuporteOptions options)
        {
            _o = options;
            _svc = new SuporteLicencaService(_o);

            Text = "Cadastro do cliente — " + _o.NomeSistema;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 330);

            Controls.Add(new Label
            {
                AutoSize = false,
                Location = new Point(20, 14),
                Size = new Size(480, 40),
                Text = "Preencha os dados da sua empresa para ativar o " + _o.NomeSistema +
                       " (licença de teste). Os dados ficam vinculados ao CNPJ informado."
            });

            // Running top coordinate for the fields: each AddCampo call adds 32, so the four
            // fields end at 66 + 4 × 32 = 194 and the status label sits at 202.
            int y = 66;
            // The third argument becomes MaxLength; 18 fits a CNPJ typed with punctuation (14
            // digits plus 4 separators).
            _txtCnpj = AddCampo("CNPJ:", ref y, 18);
            _txtRazao = AddCampo("Razão social:", ref y, 200);
            _txtEmail = AddCampo("E-mail:", ref y, 150);
            _txtTelefone = AddCampo("Telefone:", ref y, 30);

            _lblStatus = new Label
            {
                AutoSize = false,
                Location = new Point(20, y + 8),
                Size = new Size(480, 50),
                ForeColor = Color.FromArgb(60, 60, 60),
                Text = string.Empty
            };
            Controls.Add(_lblStatus);

            _btnCadastrar = new Button
            {
                Text = "Cadastrar e ativar teste",
                Location = new Point(215, 292),
                Size = new Size(160, 28),
                BackColor = Color.FromArgb(11, 28, 64),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                UseVisualStyleBackColor = false
            };
            // The async lambda lets the UI thread keep pumping messages while the service call is
            // awaited.
            _btnCadastrar.Click += async (s, e) => await CadastrarAsync();
            Controls.Add(_btnCadastrar);
            // Enter triggers registration and Esc clicks the exit button, so both keys follow the
            // same rules as the mouse.
            AcceptButton = _btnCadastrar;

            _btnFechar = new Button { Text = "Sair do sistema", Location = new Point(385, 292), Size = new Size(115, 28) };
            _btnFechar.Click += (s, e) => SairOuFechar();
            Controls.Add(_btnFechar);
            CancelButton = _btnFechar;

            // Stays hidden until a registration attempt returns status VENCIDO.
            _btnRenovar = new Button
            {
                Text = "Renovar agora",
                Location = new Point(20, 292),
                Size = new Size(180, 28),
                BackColor = Color.FromArgb(37, 211, 102),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                UseVisualStyleBackColor = false,
                Visible = false
            };
            _btnRenovar.FlatAppearance.BorderColor = Color.FromArgb(20, 120, 60);
            _btnRenovar.Click += (s, e) => RenovarAgora();
            Controls.Add(_btnRenovar);

            // Preenche com o que já estiver salvo (caso o cliente volte para completar).
            try
            {
                // If reading the saved data throws, the empty catch below leaves the fields blank
                // and the form still opens.
                var salvo = new CadastroStore().Ler(_o.Produto);
                if (salvo != null)
                {
                    _txtCnpj.Text = salvo.Cnpj ?? string.Empty;
                    _txtRazao.Text = salvo.RazaoSocial ?? string.Empty;
                    _txtEmail.Text = salvo.Email ?? string.Empty;
                    _txtTelefone.Text = salvo.Telefone ?? string.Empty;
                }
            }
            catch { }
        }

        private async System.Threading.Tasks.Task CadastrarAsync()
        {
            // Hides any renewal button left over from a previous VENCIDO answer before a new
            // attempt starts.
            _btnRenovar.Visible = false;
            var erro = Color.FromArgb(170, 0, 0);
            // Checks run in field order; the first failure shows its message, focuses that field
            // and returns before any network call.
            if (!Validacoes.CnpjValido(_txtCnpj.Text)) { DefinirStatus("CNPJ inválido. Confira os dígitos.", erro); _txtCnpj.Focus(); return; }
            // The trimmed text must have at least 3 characters, so "  AB " (2 after trimming) is
            // rejected.
            if ((_txtRazao.Text ?? string.Empty).Trim().Length < 3) { DefinirStatus("Informe a razão social.", erro); _txtRazao.Focus(); return; }
            if (!Validacoes.EmailValido(_txtEmail.Text)) { DefinirStatus("E-mail inválido.", erro); _txtEmail.Focus(); return; }
            if (!Validacoes.TelefoneValido(_txtTelefone.Text)) { DefinirStatus("Telefone inválido. Informe DDD + número (fixo = 10 dígitos, celular = 11).", erro); _txtTelefone.Focus(); return; }

            // Field text is sent exactly as typed; no trimming or reformatting happens here.
            var dados = new CadastroLicenciado
            {
                Cnpj = _txtCnpj.Text,
                RazaoSocial = _txtRazao.Text,
                Email = _txtEmail.Text,
                Telefone = _txtTelefone.Text
            };
            // The cursor is saved here so the finally block can restore it on every path,
            // including the early returns.
            var cursor = Cursor;
            try
            {
                Cursor = Cursors.WaitCursor;
                // Disabled while the request runs so a second click cannot start a parallel
                // registration; each failure path re-enables it.
                _btnCadastrar.Enabled = false;
                DefinirStatus("Cadastrando…", Color.FromArgb(60, 60, 60));

                var r = await _svc.CadastrarAsync(dados, _cts.Token);
                // A null result or Sucesso = false shows the service's Erro text when it is not
                // blank, otherwise a generic connectivity message.
                if (r == null || !r.Sucesso)
                {
                    DefinirStatus((r != null && !string.IsNullOrWhiteSpace(r.Erro)) ? r.Erro
                        : "Não foi possível cadastrar. Verifique a internet e tente novamente.", Color.FromArgb(170, 0, 0));
                    _btnCadastrar.Enabled = true;
                    return;
                }

                // Release is granted by the flag or by status TESTE or ATIVO in any letter case,
                // so Liberado = false with Status "ativo" still counts as released.
                bool liberado = r.Liberado
                    || string.Equals(r.Status, "TESTE", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(r.Status, "ATIVO", StringComparison.OrdinalIgnoreCase);
                if (!liberado)
                {
                    // Only VENCIDO offers the renewal button; every other blocked status just
                    // shows the server message or a default text.
                    if (string.Equals(r.Status, "VENCIDO", StringComparison.OrdinalIgnoreCase))
                    {
                        DefinirStatus((string.IsNullOrWhiteSpace(r.Mensagem) ? "Licença vencida." : r.Mensagem)
                            + "  Você pode renovar agora pelo botão abaixo.", Color.FromArgb(160, 90, 0));
                        _btnRenovar.Visible = true;
                    }
                    else
                    {
                        DefinirStatus(string.IsNullOrWhiteSpace(r.Mensagem) ? "Não foi possível ativar a licença para este CNPJ." : r.Mensagem,
                            Color.FromArgb(170, 0, 0));
                    }
                    _btnCadastrar.Enabled = true;
                    return;
                }

                // Set before Close so OnFormClosing does not ask for exit confirmation.
                Cadastrado = true;
                // The expiry date is shown exactly as the server sent it.
                string venc = string.IsNullOrWhiteSpace(r.DataVencimento) ? string.Empty : " (válida até " + r.DataVencimento + ")";
                MessageBox.Show(this, "Cadastro concluído!" + Environment.NewLine +
                    (string.IsNullOrWhiteSpace(r.Mensagem) ? "Licença de teste ativada." : r.Mensagem) + venc,
                    "Cadastro", MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                // Covers service exceptions and cancellation; the error is logged, shown in the
                // status label, and the button is enabled again for a retry.
                SuporteLog.Erro("FormCadastroCliente.Cadastrar", ex);
                DefinirStatus("Erro ao cadastrar: " + ex.Message, Color.FromArgb(170, 0, 0));
                _btnCadastrar.Enabled = true;
            }
            finally
            {
                Cursor = cursor;
            }
        }

        /// <summary>
        /// Places a label and a text box on the row at y; the label is offset by 3 pixels to line
        /// up with the box text, and y is advanced through the ref parameter.
        /// </summary>
        private TextBox AddCampo(string rotulo, ref int y, int maxLen)
        {
            Controls.Add(new Label { AutoSize = true, Location = new Point(20, y + 3), Text = rotulo });
            var tb = new TextBox { Location = new Point(150, y), Size = new Size(350, 23), MaxLength = maxLen };
            Controls.Add(tb);
            y += 32;
            return tb;
        }

        /// <summary>Atualiza a mensagem de status e a cor do label.</summary>
        private void DefinirStatus(string texto, Color cor)
        {
            if (_lblStatus == null) return;
            _lblStatus.Text = texto;
            _lblStatus.ForeColor = cor;
        }

        /// <summary>Renova a licença in-app (PIX) e, se aprovado, conclui o cadastro.</summary>
        private void RenovarAgora()
        {
            bool ok;
            // ShowDialog blocks until the renewal form closes; Renovou is read before the using
            // block disposes that form.
            using (var f = new FormRenovacao(_o))
            {
                f.ShowDialog(this);
                ok = f.Renovou;
            }
            if (ok)
            {
                // Marking the registration done lets Close pass through OnFormClosing without a
                // prompt.
                Cadastrado = true;
                MessageBox.Show(this, "Licença renovada com sucesso! Cadastro concluído.", "Cadastro",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                DefinirStatus("Renovação não concluída. Conclua o pagamento do Pix para ativar, ou tente novamente.",
                    Color.FromArgb(160, 90, 0));
            }
        }

        /// <summary>Se o cadastro for obrigatório e ainda não concluído, pede confirmação; recusar encerra o sistema.</summary>
        private void SairOuFechar()
        {
            // Closes directly when registration is optional or already done; OnFormClosing then
            // finds nothing to confirm.
            if (!Obrigatorio || Cadastrado) { Close(); return; }
            var r = MessageBox.Show(this,
                "O cadastro é obrigatório para usar o sistema. Sem preencher os dados, o sistema será encerrado." + Environment.NewLine + Environment.NewLine +
                "Deseja SAIR do sistema?",
                "Cadastro obrigatório", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
            // DesejaSair is set before Close so OnFormClosing does not ask a second time;
            // answering No leaves the dialog open.
            if (r == DialogResult.Yes) { DesejaSair = true; Close(); }
        }

        /// <summary>
        /// Catches every close that did not come through a confirmed exit or a completed
        /// registration, such as the title-bar X, and setting e.Cancel keeps the form open.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // X na barra de título: mesma regra (cadastro obrigatório => confirmar antes de sair).
            if (Obrigatorio && !Cadastrado && !DesejaSair)
            {
                var r = MessageBox.Show(this,
                    "O cadastro é obrigatório para usar o sistema. Sem preencher os dados, o sistema será encerrado." + Environment.NewLine + Environment.NewLine +
                    "Deseja SAIR do sistema?",
                    "Cadastro obrigatório", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                if (r == DialogResult.Yes) { DesejaSair = true; }
                else { e.Cancel = true; return; }
            }
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Stops any pending registration request; exceptions from cancelling or disposing are
            // ignored so closing always completes.
            try { _cts.Cancel(); _cts.Dispose(); } catch { }
            base.OnFormClosed(e);
        }
    }
}
