/*
 * Public static entry points through which the host opens the support, renewal, status and
 * registration dialogs and asks whether a licensee CNPJ is set. Each call first runs Normalizar,
 * which rejects options without Produto or ApiUrl and writes missing defaults into the caller's
 * own object, so later calls see the filled values. Dialogs are shown modally against the given
 * owner and disposed on return. The registration calls report the form's outcome flags after it
 * closes.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using ElveVex.Forms;
using ElveVex.Services;

namespace ElveVex
{
    /// <summary>Ponto de entrada do host para as telas de suporte, renovação, status e cadastro.</summary>
    public static class Suporte
    {
        public static void Abrir(IWin32Window owner, SuporteOptions options)
        {
            // The calling assembly is captured here so the host's assembly is the version
            // fallback; inside Normalizar it would resolve to this library.
            Normalizar(options, Assembly.GetCallingAssembly());
            using (var form = new FormSuporte(options))
                form.ShowDialog(owner);
        }

        public static void AbrirRenovacao(IWin32Window owner, SuporteOptions options)
        {
            Normalizar(options, Assembly.GetCallingAssembly());
            using (var form = new FormRenovacao(options))
                form.ShowDialog(owner);
        }

        public static void AbrirStatus(IWin32Window owner, SuporteOptions options)
        {
            Normalizar(options, Assembly.GetCallingAssembly());
            using (var form = new FormStatusLicenca(options))
                form.ShowDialog(owner);
        }

        public static bool Cadastrar(IWin32Window owner, SuporteOptions options)
        {
            Normalizar(options, Assembly.GetCallingAssembly());
            using (var form = new FormCadastroCliente(options))
            {
                form.ShowDialog(owner);
                return form.Cadastrado;
            }
        }

        public static ResultadoCadastro CadastrarObrigatorio(IWin32Window owner, SuporteOptions options)
        {
            Normalizar(options, Assembly.GetCallingAssembly());
            // Obrigatorio is set before the dialog opens, and both outcome flags are copied out
            // before the form is disposed.
            using (var form = new FormCadastroCliente(options) { Obrigatorio = true })
            {
                form.ShowDialog(owner);
                return new ResultadoCadastro { Cadastrado = form.Cadastrado, DesejaSair = form.DesejaSair };
            }
        }

        public static bool PrecisaCadastro(SuporteOptions options)
        {
            Normalizar(options, Assembly.GetCallingAssembly());
            // True when neither the local registration file nor the host delegate yields a
            // non-blank CNPJ. The nested call repeats Normalizar, which changes nothing the second
            // time because every default is already filled.
            return string.IsNullOrWhiteSpace(ObterCnpjLicenciado(options));
        }

        public static string ObterCnpjLicenciado(SuporteOptions options)
        {
            Normalizar(options, Assembly.GetCallingAssembly());
            try
            {
                // Any failure, including from the service constructor, yields an empty string, so
                // once validation passes this never returns null or throws.
                return new SuporteLicencaService(options).ObterCnpjLicenciado() ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        private static void Normalizar(SuporteOptions o, Assembly host)
        {
            // Rejected before any dialog opens: ArgumentNullException for null options,
            // ArgumentException for a blank Produto or ApiUrl.
            if (o == null) throw new ArgumentNullException(nameof(o));
            if (string.IsNullOrWhiteSpace(o.Produto))
                throw new ArgumentException("SuporteOptions.Produto é obrigatório.", nameof(o));
            if (string.IsNullOrWhiteSpace(o.ApiUrl))
                throw new ArgumentException("SuporteOptions.ApiUrl é obrigatório.", nameof(o));

            // NomeSistema defaults to Produto and a null WhatsApp to a fresh ContatoSuporte;
            // values the host set are kept.
            if (string.IsNullOrWhiteSpace(o.NomeSistema)) o.NomeSistema = o.Produto;
            if (o.WhatsApp == null) o.WhatsApp = new ContatoSuporte();

            if (o.VersaoSistema == null)
            {
                try
                {
                    // GetEntryAssembly can be null, for example when hosted from unmanaged code; the
                    // host assembly that called the public entry point is used then.
                    var asm = Assembly.GetEntryAssembly() ?? host;
                    if (asm != null) o.VersaoSistema = asm.GetName().Version;
                }
                catch { }
                // Last resort when the lookup throws or finds no version, so VersaoSistema is
                // never null after Normalizar.
                if (o.VersaoSistema == null) o.VersaoSistema = new Version(1, 0, 0, 0);
            }
        }
    }
}
