/*
 * Gives every test in the DadosLocais collection one shared fixture. When created, it snapshots
 * the Connect and Sistemas Connect folders under CommonApplicationData, and when disposed it puts
 * them back. xUnit creates a collection fixture before the collection's first test and disposes it
 * after the last, so the tests inside may write and delete those files freely.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Testes que gravam em CommonApplicationData (/usr/share sob Mono) rodam nesta coleção, um de cada vez;
    /// ao fim, os arquivos que eles criaram são apagados e os que já existiam voltam ao que eram.
    /// </summary>
    [CollectionDefinition("DadosLocais")]
    public sealed class DadosLocaisColecao : ICollectionFixture<DadosLocais> { }

    public sealed class DadosLocais : IDisposable
    {
        public static readonly string Base = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        public static readonly string Licenciamento = Path.Combine(Base, "Connect", "Licenciamento");

        private readonly string[] _pastas = { Path.Combine(Base, "Connect"), Path.Combine(Base, "Sistemas Connect") };
        private readonly Dictionary<string, byte[]> _antes = new Dictionary<string, byte[]>();
        private readonly List<string> _pastasNovas;

        public DadosLocais()
        {
            // This is recorded before any test runs, so Dispose removes only the folders that the
            // tests themselves created.
            _pastasNovas = _pastas.Where(p => !Directory.Exists(p)).ToList();
            foreach (var arquivo in Arquivos())
                _antes[arquivo] = File.ReadAllBytes(arquivo);
        }

        private IEnumerable<string> Arquivos() =>
            _pastas.Where(Directory.Exists).SelectMany(p => Directory.GetFiles(p, "*", SearchOption.AllDirectories)).ToList();

        public static void Apagar(string arquivo)
        {
            var caminho = Path.Combine(Licenciamento, arquivo);
            if (File.Exists(caminho)) File.Delete(caminho);
        }

        /// <summary>
        /// The order matters. Files missing from the snapshot are deleted first, then each
        /// snapshotted file is rewritten with its saved bytes, and last any folder that did not
        /// exist at the start is removed with all its contents.
        /// </summary>
        public void Dispose()
        {
            foreach (var arquivo in Arquivos().Where(a => !_antes.ContainsKey(a)))
                File.Delete(arquivo);
            foreach (var par in _antes)
                File.WriteAllBytes(par.Key, par.Value);
            foreach (var pasta in _pastasNovas.Where(Directory.Exists))
                Directory.Delete(pasta, true);
        }
    }
}
