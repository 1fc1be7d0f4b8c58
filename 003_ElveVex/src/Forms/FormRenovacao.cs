/*
 * Runs an in-app license renewal paid by PIX in three user steps. On load it records a baseline
 * license snapshot and fills the list with plans from SuporteLicencaService. "Gerar Pix" asks the
 * service for a charge for the selected plan and shows its copy-and-paste code and QR image. "Já
 * paguei, verificar" validates again and hands the baseline and the new snapshot to
 * RenovacaoConcluida; only when that returns true does the form set Renovou and close with
 * DialogResult.OK. Results of awaited calls reach the controls only after an IsDisposed check, and
 * the shared CancellationTokenSource is cancelled when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ElveVex.Models;
using ElveVex.Services;
using ElveVex.Utils;

namespace ElveVex.Forms
{
    /// <summary>Renova a licença in-app (PIX): escolhe o plano, gera a cobrança e confere o pagamento.</summary>
    [System.ComponentModel.DesignerCategory("Code")]
    internal sealed class FormRenovacao : Form
    {
        /// <summary>
        /// Options shared with the service; when the host has already filled _o.Licenca, that
        /// snapshot becomes the renewal baseline.
        /// </summary>
        private readonly SuporteOptions _o;
        private readonly SuporteLicencaService _svc;
        /// <summary>
        /// Its token is passed to ListarPlanosAsync and GerarCobrancaAsync; OnFormClosed cancels
        /// and disposes it.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        private readonly ListBox _lstPlanos;
        private readonly Button _btnGerar, _btnCopiar, _btnVerificar, _btnFechar;
        private readonly TextBox _txtPix;
        private readonly PictureBox _picQr;
        private readonly Label _lblValor, _lblStatus;
        /// <summary>
        /// Kept in step with _lstPlanos.Items: list box row i shows _planos[i], and GerarPixAsync
        /// relies on that index match to pick the plan.
        /// </summary>
        private List<PlanoInfo> _planos = new List<PlanoInfo>();
        /// <summary>Situação antes do pagamento, comparada com a nova validação em "Já paguei, verificar".</summary>
        private LicencaSnapshot _baseline;

        /// <summary>True quando a renovação foi confirmada (o form fecha com DialogResult.OK).</summary>
        public bool Renovou { get; private set; }

        public FormRenovacao(SuporteOptions options)
        {
            _o = options;
            _svc = new SuporteLicencaService(_o);

            Text = "Renovar licença — " + _o.NomeSistema;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 440);

            Controls.Add(new Label
            {
                AutoSize = false,
                Location = new Point(20, 14),
                Size = new Size(480, 36),
                Text = "Escolha um plano e gere o Pix. Depois de pagar pelo app do seu banco, clique em \"Já paguei, verificar\"."
            });

            _lstPlanos = new ListBox { Location = new Point(20, 56), Size = new Size(480, 84) };
            Controls.Add(_lstPlanos);

            _btnGerar = new Button
            {
                Text = "Gerar Pix",
                Location = new Point(20, 148),
                Size = new Size(120, 28),
                BackColor = Color.FromArgb(11, 28, 64),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                UseVisualStyleBackColor = false
            };
            // GerarPixAsync catches its own exceptions, so nothing escapes from this async
            // handler.
            _btnGerar.Click += async (s, e) => await GerarPixAsync();
            Controls.Add(_btnGerar);

            _lblValor = new Label { AutoSize = false, Location = new Point(150, 154), Size = new Size(350, 20), Text = string.Empty };
            Controls.Add(_lblValor);

            Controls.Add(new Label { AutoSize = true, Location = new Point(20, 191), Text = "Pix copia e cola:" });
            _txtPix = new TextBox { Location = new Point(130, 188), Size = new Size(270, 23), ReadOnly = true };
            Controls.Add(_txtPix);
            _btnCopiar = new Button { Text = "Copiar código", Location = new Point(405, 186), Size = new Size(95, 26), Enabled = false };
            _btnCopiar.Click += (s, e) => CopiarPix();
            Controls.Add(_btnCopiar);

            _picQr = new PictureBox
            {
                Location = new Point(20, 222),
                Size = new Size(150, 150),
                SizeMode = PictureBoxSizeMode.Zoom,
                Visible = false
            };
            Controls.Add(_picQr);

            _lblStatus = new Label
            {
                AutoSize = false,
                Location = new Point(180, 222),
                Size = new Size(320, 150),
                ForeColor = Color.FromArgb(60, 60, 60),
                Text = string.Empty
            };
            Controls.Add(_lblStatus);

            _btnVerificar = new Button
            {
                Text = "Já paguei, verificar",
                Location = new Point(215, 400),
                Size = new Size(160, 28),
                BackColor = Color.FromArgb(37, 211, 102),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                UseVisualStyleBackColor = false
            };
            _btnVerificar.FlatAppearance.BorderColor = Color.FromArgb(20, 120, 60);
            _btnVerificar.Click += async (s, e) => await VerificarAsync();
            Controls.Add(_btnVerificar);

            _btnFechar = new Button { Text = "Fechar", Location = new Point(385, 400), Size = new Size(115, 28) };
            _btnFechar.Click += (s, e) => Close();
            Controls.Add(_btnFechar);
            CancelButton = _btnFechar;

            // Plans are fetched once, when the form loads; nothing reloads them, so a failed load
            // leaves the list empty until the dialog is opened again.
            Load += async (s, e) => await CarregarAsync();
        }

        private async System.Threading.Tasks.Task CarregarAsync()
        {
            try
            {
                DefinirStatus("Carregando planos…", Color.FromArgb(60, 60, 60));
                // O host pode já ter validado a licença; sem isso, a situação de agora é a base.
                _baseline = _o.Licenca ?? await _svc.ValidarAsync();
                // Runs after the baseline is set, so a later verification always has a snapshot to
                // compare against unless this whole block failed.
                var planos = await _svc.ListarPlanosAsync(_cts.Token);
                // The dialog may have been closed while waiting; stop before touching disposed
                // controls.
                if (IsDisposed) return;

                // Copied into a list so the indices used by the list box stay fixed until the next
                // load.
                _planos = planos.ToList();
                _lstPlanos.Items.Clear();
                foreach (var p in _planos)
                    _lstPlanos.Items.Add(p.Nome + " — R$ " + p.Saas.ToString("N2") + " (" + p.Dias + " dias)");
                DefinirStatus(_planos.Count == 0 ? "Nenhum plano disponível no momento." : "Selecione um plano e clique em Gerar Pix.",
                    Color.FromArgb(60, 60, 60));
            }
            catch (Exception ex)
            {
                // An error that arrives after the form closed is dropped without logging or
                // display.
                if (IsDisposed) return;
                SuporteLog.Erro("FormRenovacao.Carregar", ex);
                DefinirStatus("Não foi possível carregar os planos: " + ex.Message, Color.FromArgb(170, 0, 0));
            }
        }

        private async System.Threading.Tasks.Task GerarPixAsync()
        {
            var indice = _lstPlanos.SelectedIndex;
            // Rejects both "no selection" (SelectedIndex -1) and any row index that does not exist
            // in _planos.
            if (indice < 0 || indice >= _planos.Count)
            {
                DefinirStatus("Selecione um plano antes de gerar o Pix.", Color.FromArgb(170, 0, 0));
                return;
            }

            var plano = _planos[indice];
            // Saved so the finally block can restore whatever cursor was showing before the wait
            // cursor.
            var cursor = Cursor;
            try
            {
                Cursor = Cursors.WaitCursor;
                // Blocks a second charge while one is pending; the finally block re-enables it on
                // success, failure and early return alike.
                _btnGerar.Enabled = false;
                DefinirStatus("Gerando cobrança…", Color.FromArgb(60, 60, 60));

                var c = await _svc.GerarCobrancaAsync(plano.Id, _cts.Token);
                if (IsDisposed) return;
                if (c == null || !c.Sucesso)
                {
                    // Shows the service's own Erro text when it has one; otherwise a generic
                    // message.
                    DefinirStatus((c != null && !string.IsNullOrWhiteSpace(c.Erro)) ? c.Erro : "Não foi possível gerar a cobrança.",
                        Color.FromArgb(170, 0, 0));
                    return;
                }

                // The amount falls back to the plan's Saas when the charge carries no
                // ValorCobranca, and the due date is appended as dd/MM/yyyy only when present,
                // e.g. "Valor: R$ 49.90  —  vence em 05/03/...".
                _lblValor.Text = "Valor: R$ " + (c.ValorCobranca ?? plano.Saas).ToString("N2") +
                    (c.VencimentoBoleto.HasValue ? "  —  vence em " + c.VencimentoBoleto.Value.ToString("dd/MM/yyyy") : string.Empty);
                _txtPix.Text = c.PixCodigo ?? string.Empty;
                // The copy button is enabled only when there is a code, because Clipboard.SetText
                // rejects an empty string.
                _btnCopiar.Enabled = _txtPix.Text.Length > 0;
                // If the image cannot be shown, the QR box stays hidden but the copy-and-paste
                // code above still works.
                MostrarQr(c.PixQrImagem);
                DefinirStatus("Pix gerado. Pague pelo app do seu banco e depois clique em \"Já paguei, verificar\".",
                    Color.FromArgb(60, 60, 60));
            }
            catch (Exception ex)
            {
                if (IsDisposed) return;
                SuporteLog.Erro("FormRenovacao.GerarPix", ex);
                DefinirStatus("Erro ao gerar o Pix: " + ex.Message, Color.FromArgb(170, 0, 0));
            }
            finally
            {
                // Skipped after disposal, since the button and cursor belong to a form that no
                // longer exists.
                if (!IsDisposed)
                {
                    _btnGerar.Enabled = true;
                    Cursor = cursor;
                }
            }
        }

        /// <summary>PixQrImagem vem em base64, com ou sem o prefixo "data:image/...;base64,".</summary>
        private void MostrarQr(string imagem)
        {
            // Hidden first, so the QR from an earlier charge never stays on screen next to a new
            // code that failed to decode.
            _picQr.Visible = false;
            if (string.IsNullOrWhiteSpace(imagem)) return;
            try
            {
                // IndexOf returns -1 when there is no comma, so Substring(0) keeps the whole
                // string; "data:image/png;base64,AAAA" becomes "AAAA".
                var base64 = imagem.Substring(imagem.IndexOf(',') + 1);
                // Bad base64 or an unreadable image throws here and lands in the catch, leaving
                // the picture hidden.
                _picQr.Image = Image.FromStream(new MemoryStream(Convert.FromBase64String(base64)));
                _picQr.Visible = true;
            }
            catch (Exception ex)
            {
                // Only logged; the status text is left as is, since the code can still be copied.
                SuporteLog.Erro("FormRenovacao.QrCode", ex);
            }
        }

        private void CopiarPix()
        {
            try
            {
                // Any clipboard failure falls to the catch, which tells the user to copy the text
                // by hand.
                Clipboard.SetText(_txtPix.Text);
                DefinirStatus("Código Pix copiado. Cole no app do seu banco.", Color.FromArgb(60, 60, 60));
            }
            catch (Exception ex)
            {
                SuporteLog.Erro("FormRenovacao.Copiar", ex);
                DefinirStatus("Não foi possível copiar. Selecione o código e copie manualmente.", Color.FromArgb(170, 0, 0));
            }
        }

        private async System.Threading.Tasks.Task VerificarAsync()
        {
            var cursor = Cursor;
            try
            {
                Cursor = Cursors.WaitCursor;
                _btnVerificar.Enabled = false;
                DefinirStatus("Verificando pagamento…", Color.FromArgb(60, 60, 60));

                // A fresh validation; whether it counts as renewed is decided entirely by
                // RenovacaoConcluida against _baseline.
                var atual = await _svc.ValidarAsync();
                if (IsDisposed) return;
                if (SuporteLicencaService.RenovacaoConcluida(_baseline, atual))
                {
                    Renovou = true;
                    // Renovou is set before closing so the caller can read it after ShowDialog
                    // returns.
                    DialogResult = DialogResult.OK;
                    Close();
                    return;
                }

                // Not confirmed yet: amber text, with the server's Mensagem on a second line when
                // it has one.
                DefinirStatus("Pagamento ainda não confirmado. Aguarde alguns instantes e verifique novamente." +
                    (string.IsNullOrWhiteSpace(atual.Mensagem) ? string.Empty : Environment.NewLine + atual.Mensagem),
                    Color.FromArgb(160, 90, 0));
            }
            catch (Exception ex)
            {
                if (IsDisposed) return;
                SuporteLog.Erro("FormRenovacao.Verificar", ex);
                DefinirStatus("Erro ao verificar o pagamento: " + ex.Message, Color.FromArgb(170, 0, 0));
            }
            finally
            {
                if (!IsDisposed)
                {
                    // Re-enabled on every path so the user can check again after paying.
                    _btnVerificar.Enabled = true;
                    Cursor = cursor;
                }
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
