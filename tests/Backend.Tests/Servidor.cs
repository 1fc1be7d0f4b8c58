/*
 * Starts a server executable from the test output folder on a free loopback port and exposes its
 * base URL as Raiz; each derived class chooses the executable and the URL path. The constructor
 * fails unless the first output line contains ouvindo, and Dispose kills the process. Used as an
 * xUnit class fixture, one server lives for a whole test class.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Backend.Tests
{
    /// <summary>Sobe um stand-in de stubs/ (copiado para a saída dos testes) numa porta livre de 127.0.0.1.</summary>
    public abstract class Servidor : IDisposable
    {
        private readonly Process _processo;

        public string Raiz { get; }

        /// <summary>Uma URL local em que ninguém atende.</summary>
        public static string UrlSemServidor() => "http://127.0.0.1:" + PortaLivre() + "/";

        /// <summary>
        /// Binding to port 0 makes the OS pick an unused port, which is read back and then
        /// released.
        /// </summary>
        private static int PortaLivre()
        {
            var ouvinte = new TcpListener(IPAddress.Loopback, 0);
            ouvinte.Start();
            var porta = ((IPEndPoint)ouvinte.LocalEndpoint).Port;
            ouvinte.Stop();
            return porta;
        }

        protected Servidor(string exe, string caminho)
        {
            Raiz = UrlSemServidor();

            var arquivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe);
            // Under Mono the executable runs through the mono command with its quoted path as the
            // first argument; elsewhere it starts directly. In both cases the remaining argument
            // is Raiz plus the path.
            var mono = Type.GetType("Mono.Runtime") != null;
            _processo = Process.Start(new ProcessStartInfo(mono ? "mono" : arquivo, (mono ? "\"" + arquivo + "\" " : "") + Raiz + caminho)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            });
            var primeira = _processo.StandardOutput.ReadLine();
            if (primeira == null || !primeira.Contains("ouvindo"))
                throw new InvalidOperationException(exe + " não subiu: " + primeira);
            // Keeps draining standard output in the background so that the child process does not
            // block on a full pipe.
            _processo.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        }

        public void Dispose()
        {
            try { _processo.Kill(); } catch { }
            _processo.Dispose();
        }
    }

    public sealed class AnttServidor : Servidor
    {
        public AnttServidor() : base("AnttPef.exe", "pefServices/api/") { }
    }

    public sealed class LicenciamentoServidor : Servidor
    {
        public LicenciamentoServidor() : base("Licenciamento.exe", "") { }
    }
}
