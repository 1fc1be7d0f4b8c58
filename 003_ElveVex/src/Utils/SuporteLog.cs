/*
 * Writes timestamped INFO or ERRO lines, with any exception text appended, to an optional host
 * sink and to a suporte.log file under the common application data folder. Every failure, from the
 * sink or from file access, is swallowed, so logging never throws to callers.
 */
using System;
using System.IO;

namespace ElveVex.Utils
{
    /// <summary>Log leve: sink opcional do host + arquivo em %ProgramData%\Sistemas Connect\ElveVex\suporte.log (falha de log nunca interrompe fluxo).</summary>
    public static class SuporteLog
    {
        private static readonly object _lock = new object();

        /// <summary>Permite ao host redirecionar os logs.</summary>
        public static Action<string> Sink { get; set; }

        public static void Info(string mensagem) => Escrever("INFO", mensagem, null);
        public static void Erro(string mensagem, Exception ex = null) => Escrever("ERRO", mensagem, ex);

        private static void Escrever(string nivel, string mensagem, Exception ex)
        {
            try
            {
                var linha = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + nivel + "] " +
                            mensagem + (ex != null ? " :: " + ex : string.Empty);

                // Copied to a local so a concurrent reset of Sink to null between the check and
                // the call cannot cause a null invocation.
                var sink = Sink;
                if (sink != null) { try { sink(linha); } catch { } }

                var pd = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                var pasta = Path.Combine(pd, "Sistemas Connect", "ElveVex");
                Directory.CreateDirectory(pasta);
                // The lock serializes appends from threads of this process; the folder is ensured
                // on every write, so a deleted folder is recreated.
                lock (_lock) File.AppendAllText(Path.Combine(pasta, "suporte.log"), linha + Environment.NewLine);
            }
            catch { }
        }
    }
}
