/*
 * Runs the support-side license operations for one SuporteOptions: finding the licensee CNPJ,
 * validating the license, listing plans, requesting a charge or courtesy license, and registering
 * the customer. The CNPJ comes first from the registration file written by CadastroStore,
 * otherwise from the host's delegate. Operations needing it stop before any network call when it
 * is blank. Validation goes through LicencaService from the licensing client library, while other
 * remote calls each open and dispose their own SuporteApiClient. A successful registration writes
 * the file later lookups read, and TrocarEmpresa deletes it along with the cached license file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ConnectLicenciamento.Client.Configuration;
using ConnectLicenciamento.Client.Models;
using ConnectLicenciamento.Client.Services;
using ElveVex.Models;
using ElveVex.Utils;

namespace ElveVex.Services
{
    /// <summary>Validação de licença do ponto de vista do suporte: CNPJ do cliente é OBRIGATÓRIO.</summary>
    public sealed class SuporteLicencaService
    {
        private readonly SuporteOptions _o;

        public SuporteLicencaService(SuporteOptions options)
        {
            _o = options ?? throw new ArgumentNullException(nameof(options));
        }

        public string ObterMachineId()
        {
            try
            {
                var clean = new MachineInfoService();
                // A null installation id and any exception both become an empty string, so callers
                // never get null or an exception.
                return clean.GetInstallationId() ?? string.Empty;
            }
            catch (Exception ex)
            {
                SuporteLog.Erro("ObterMachineId", ex);
                return string.Empty;
            }
        }

        /// <summary>CNPJ configurado do licenciado: prioriza cadastro (novo cadastro_{produto}.json), depois retorno do host.</summary>
        public string ObterCnpjLicenciado()
        {
            try
            {
                var store = new CadastroStore();
                var cad = store.Ler(_o.Produto);
                if (cad != null && !string.IsNullOrWhiteSpace(cad.Cnpj))
                    return cad.Cnpj;
            }
            catch (Exception ex)
            {
                SuporteLog.Erro("ObterCnpjLicenciado", ex);
            }
            // Reached when the file is missing, unreadable or has a blank Cnpj. ObterCnpjSeguro
            // yields null when the host set no delegate or the delegate throws.
            return _o.ObterCnpjSeguro();
        }

        public bool TrocarEmpresa()
        {
            // Resets local state for a company switch. Each of the three steps runs in its own try
            // block so one failure still lets the rest run, and the result is false if any step
            // threw.
            bool ok = true;
            try { new CadastroStore().Limpar(_o.Produto); }
            catch (Exception ex) { SuporteLog.Erro("TrocarEmpresa.cadastro", ex); ok = false; }
            try { LimparCacheLicenca(); }
            catch (Exception ex) { SuporteLog.Erro("TrocarEmpresa.cache", ex); ok = false; }
            try { _o.LimparDadosLocais?.Invoke(); }
            catch (Exception ex) { SuporteLog.Erro("TrocarEmpresa.host", ex); ok = false; }
            return ok;
        }

        private static void LimparCacheLicenca()
        {
            var pd = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (string.IsNullOrEmpty(pd)) pd = @"C:\ProgramData";
            // This is the folder CadastroStore writes to. A failing delete propagates to
            // TrocarEmpresa, which logs it.
            var cache = Path.Combine(pd, "Connect", "Licenciamento", "licenca_cache.json");
            if (File.Exists(cache)) File.Delete(cache);
        }

        public async System.Threading.Tasks.Task<LicencaSnapshot> ValidarAsync()
        {
            var cnpj = ObterCnpjLicenciado();
            // NAO_CONFIGURADO with LOCAL origin remains only when the CNPJ is blank; no remote
            // call is made then.
            var snap = new LicencaSnapshot
            {
                Produto = _o.Produto,
                Cnpj = cnpj ?? string.Empty,
                MachineId = ObterMachineId(),
                Status = "NAO_CONFIGURADO",
                OrigemValidacao = "LOCAL"
            };

            if (string.IsNullOrWhiteSpace(cnpj))
            {
                snap.Mensagem = "CNPJ não configurado para validação da licença.";
                return snap;
            }

            try
            {
                var opts = new LicencaOptions { ApiUrl = _o.ApiUrl, Produto = _o.Produto };
                var versao = (_o.VersaoSistema ?? new Version(1, 0, 0, 0)).ToString();

                LicencaResultado r;
                // The service is disposed right after its single call, and its result fields are
                // then copied into the snapshot with null origin and message turned into empty
                // strings.
                using (var svc = new LicencaService(opts))
                    r = await svc.ValidarLicencaAsync(cnpj, versao).ConfigureAwait(false);

                snap.Status = r.Status.ToString();
                snap.ModoTeste = r.ModoTeste;
                snap.LicencaValida = r.LicencaValida;
                snap.DataVencimento = r.DataVencimento;
                snap.OrigemValidacao = r.OrigemValidacao ?? string.Empty;
                snap.Mensagem = r.Mensagem ?? string.Empty;
            }
            catch (Exception ex)
            {
                SuporteLog.Erro("ValidarAsync", ex);
                // Any exception while building options or validating marks both status and origin
                // ERRO and puts the exception text in the message.
                snap.Status = "ERRO";
                snap.OrigemValidacao = "ERRO";
                snap.Mensagem = "Não foi possível validar a licença. (" + ex.Message + ")";
            }

            return snap;
        }

        public async System.Threading.Tasks.Task<IReadOnlyList<PlanoInfo>> ListarPlanosAsync(System.Threading.CancellationToken ct)
        {
            // Exceptions from the client, including HTTP failures, propagate to the caller.
            using (var api = new SuporteApiClient(_o.ApiUrl, _o.TimeoutSegundos))
                return await api.ListarPlanosAsync(_o.Produto, ct).ConfigureAwait(false);
        }

        public async System.Threading.Tasks.Task<CobrancaInfo> GerarCobrancaAsync(int planoId, System.Threading.CancellationToken ct)
        {
            var cnpj = ObterCnpjLicenciado();
            if (string.IsNullOrWhiteSpace(cnpj))
                return new CobrancaInfo { Sucesso = false, Erro = "CNPJ não configurado. Configure o CNPJ licenciado antes de renovar." };

            using (var api = new SuporteApiClient(_o.ApiUrl, _o.TimeoutSegundos))
                return await api.GerarCobrancaAutosservicoAsync(cnpj, _o.Produto, planoId, ct).ConfigureAwait(false);
        }

        public async System.Threading.Tasks.Task<CortesiaInfo> CortesiaAsync(System.Threading.CancellationToken ct)
        {
            var cnpj = ObterCnpjLicenciado();
            if (string.IsNullOrWhiteSpace(cnpj))
                return new CortesiaInfo { Erro = "CNPJ não configurado." };

            using (var api = new SuporteApiClient(_o.ApiUrl, _o.TimeoutSegundos))
                return await api.CortesiaAsync(cnpj, _o.Produto, ct).ConfigureAwait(false);
        }

        public async System.Threading.Tasks.Task<CadastroResultado> CadastrarAsync(CadastroLicenciado dados, System.Threading.CancellationToken ct)
        {
            // Null dados yields an empty string, so it fails here before the RazaoSocial check.
            // Example: "12.345.678/0001-90" becomes "12345678000190" and passes, since only the
            // digit count is checked here.
            var cnpj = SoDigitos(dados?.Cnpj);
            if (cnpj.Length != 14)
                return new CadastroResultado { Sucesso = false, Erro = "Informe um CNPJ válido (14 dígitos)." };
            if (dados == null || string.IsNullOrWhiteSpace(dados.RazaoSocial))
                return new CadastroResultado { Sucesso = false, Erro = "Informe a razão social." };

            // metadados mínimos de máquina
            string machineName = string.Empty, userName = string.Empty, machineId = string.Empty;
            // Machine details are best effort: a failure is logged and the payload keeps empty
            // strings.
            try
            {
                var info = new MachineInfoService();
                machineName = info.GetMachineName() ?? string.Empty;
                userName = info.GetUserName() ?? string.Empty;
                machineId = info.GetInstallationId() ?? string.Empty;
            }
            catch (Exception ex) { SuporteLog.Erro("Cadastrar.MachineInfo", ex); }

            // These property names become the JSON field names posted to /api/clientes, so
            // renaming one changes the request.
            var payload = new
            {
                cnpj = cnpj,
                produto = _o.Produto,
                razaoSocial = (dados.RazaoSocial ?? string.Empty).Trim(),
                email = (dados.Email ?? string.Empty).Trim(),
                telefone = (dados.Telefone ?? string.Empty).Trim(),
                versaoSistema = (_o.VersaoSistema ?? new Version(1, 0, 0, 0)).ToString(),
                nomeSistema = machineName,
                usuario = userName,
                machineId = machineId
            };

            CadastroResultado r;
            using (var api = new SuporteApiClient(_o.ApiUrl, _o.TimeoutSegundos))
                r = await api.CadastrarAsync(payload, ct).ConfigureAwait(false);

            // Only a successful remote registration is saved locally, with the digits-only CNPJ
            // and trimmed fields that ObterCnpjLicenciado then prefers over the host delegate.
            if (r != null && r.Sucesso)
            {
                // persiste LOCALMENTE como fonte da verdade
                new CadastroStore().Salvar(_o.Produto, new CadastroLicenciado
                {
                    Cnpj = cnpj,
                    RazaoSocial = (dados.RazaoSocial ?? string.Empty).Trim(),
                    Email = (dados.Email ?? string.Empty).Trim(),
                    Telefone = (dados.Telefone ?? string.Empty).Trim()
                });
            }
            return r ?? new CadastroResultado { Sucesso = false, Erro = "Falha no cadastro." };
        }

        private static string SoDigitos(string v)
        {
            if (string.IsNullOrEmpty(v)) return string.Empty;
            var s = new System.Text.StringBuilder(v.Length);
            // char.IsDigit also accepts non-ASCII decimal digits; null or empty input gives an
            // empty string.
            foreach (var ch in v) if (char.IsDigit(ch)) s.Append(ch);
            return s.ToString();
        }

        /// <summary>Heurística para detectar que uma renovação foi concluída comparando vencimento/status.</summary>
        public static bool RenovacaoConcluida(LicencaSnapshot baseline, LicencaSnapshot atual)
        {
            if (atual == null) return false;
            var ativoAgora = string.Equals(atual.Status, "ATIVO", StringComparison.OrdinalIgnoreCase);
            var venctBase = baseline?.DataVencimento;
            var venctAgora = atual.DataVencimento;
            // Compares calendar days only, so a time-of-day change alone does not count; a current
            // date with no baseline date counts as advanced.
            var avancou = venctAgora.HasValue && (!venctBase.HasValue || venctAgora.Value.Date > venctBase.Value.Date);
            var statusBase = baseline != null && string.Equals(baseline.Status, "ATIVO", StringComparison.OrdinalIgnoreCase);
            // True when the status became ATIVO with no ATIVO baseline, or when the due date
            // advanced, whatever the current status. Example: baseline due on day D and current
            // due on D+30 gives true. Same status and same day gives false, and a null current
            // snapshot gives false.
            return (ativoAgora && !statusBase) || (ativoAgora && avancou) || avancou;
        }
    }
}
