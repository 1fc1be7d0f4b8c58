using System;
using System.IO;
using ConnectCiOT.Config;
using ConnectCiOT.Enums;
using ConnectCiOT.Services;
using Xunit;

namespace Backend.Tests
{
    /// <summary>IdOperacaoTransporte pela GeradorCIOTShared.dll (stand-in copiado para GeradorCIOT/* na saída).</summary>
    public class CiotIdOperacaoProviderTests
    {
        /// <summary>
        /// Runs first against both environments. "a" and "b" come from one provider, and GerarCIOT
        /// moves its millisecond counter forward on every call, so two quick calls still give
        /// different ids. The prefix is the document's digits, because GerarCIOT drops every
        /// non-digit.
        /// </summary>
        [Fact]
        public void GeraPorAmbiente()
        {
            var homologacao = new CiotIdOperacaoProvider(new CiotConfig { Ambiente = AmbienteCiot.Homologacao });
            var producao = new CiotIdOperacaoProvider(new CiotConfig { Ambiente = AmbienteCiot.Producao });

            var a = homologacao.Gerar(Dados.Contratante);
            var b = homologacao.Gerar(Dados.Contratante);
            var c = producao.Gerar(Dados.Contratante);
            Assert.StartsWith("11222333000181", a);
            Assert.NotEqual(a, b);
            Assert.NotEqual(b, c);

            Assert.Throws<ArgumentException>(() => homologacao.Gerar(" "));
            // xUnit's Assert.Throws matches the exact type. The generator's ArgumentException must
            // therefore reach the caller as a plain Exception, carrying the environment name
            // before the original message.
            var falha = Assert.Throws<Exception>(() => homologacao.Gerar("sem dígitos"));
            Assert.StartsWith("Falha ao gerar IdOperacaoTransporte (Homologacao): CPF/CNPJ sem dígitos.", falha.Message);
        }

        [Fact]
        public void DllAusente()
        {
            // Ambiente 0 (não definido) usa a pasta de homologação, com um cache próprio.
            var dll = CiotIdOperacaoProvider.ResolverCaminhoDll(AmbienteCiot.Homologacao);
            // The move is undone in finally so that later tests still find the DLL, even when this
            // assertion fails.
            File.Move(dll, dll + ".bak");
            try
            {
                var ex = Assert.Throws<FileNotFoundException>(() => new CiotIdOperacaoProvider(new CiotConfig { Ambiente = 0 }).Gerar(Dados.Contratante));
                Assert.StartsWith("GeradorCIOTShared.dll não encontrada para o ambiente 0.", ex.Message);
            }
            finally
            {
                File.Move(dll + ".bak", dll);
            }
        }
    }
}
