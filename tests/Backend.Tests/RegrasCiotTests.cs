/*
 * Unit checks that need no server or files. They cover CiotUtils normalizing digits, Rntrc and
 * plates; CiotResponseAnalyzer deciding business success from a response body; and CiotIdService
 * generating and checking identifiers.
 */
using ConnectCiOT.Responses;
using ConnectCiOT.Services;
using ConnectCiOT.Utils;
using Xunit;

namespace Backend.Tests
{
    public class RegrasCiotTests
    {
        [Fact]
        public void CiotUtils_Normalizacoes()
        {
            Assert.Equal("12345000190", CiotUtils.SomenteNumeros("12.345/0001-90"));
            Assert.Null(CiotUtils.SomenteNumeros(null));
            // An 8-digit Rntrc, once its punctuation is stripped, is left-padded with one zero to
            // 9 digits, while a 9-digit one stays as it is.
            Assert.Equal("012345678", CiotUtils.NormalizarRntrc("1234-5678"));
            Assert.Equal("123456789", CiotUtils.NormalizarRntrc("123456789"));
            Assert.Equal("ABC1D23", CiotUtils.NormalizarPlaca(" abc-1d23 "));
        }

        [Fact]
        public void Analisador_CodigoDeSucesso()
        {
            var r = new CiotResponse { SucessoHttp = true, JsonResponse = "{\"Codigo\":[\"200\"],\"Mensagem\":\"Operação declarada\"}" };
            CiotResponseAnalyzer.Analisar(r);
            Assert.True(r.SucessoNegocio);
            Assert.Equal("200", r.CodigoAntt);
            Assert.Equal("Operação declarada", r.MensagemAntt);
            Assert.Null(r.Erro);
        }

        [Fact]
        public void Analisador_RejeicaoNoCorpoVenceCodigoDeSucesso()
        {
            // Codigo says 200 here, yet this rejection text in Descricao makes SucessoNegocio
            // false. The second Analisar call must leave Erro exactly as it was, not append to it.
            var r = new CiotResponse { SucessoHttp = true, StatusHttp = 200, Ambiente = "Homologacao", JsonResponse = "{\"Codigo\":\"200\",\"Descricao\":\"Rejeição: CPF inválido\"}" };
            CiotResponseAnalyzer.Analisar(r);
            Assert.False(r.SucessoNegocio);
            Assert.Equal("ANTT retornou erro de negócio. Ambiente: Homologacao. HTTP: 200. Código: 200. Mensagem: Rejeição: CPF inválido.", r.Erro);

            var erroAnterior = r.Erro;
            CiotResponseAnalyzer.Analisar(r);
            Assert.Equal(erroAnterior, r.Erro);
        }

        [Fact]
        public void Analisador_FalhaHttp()
        {
            var r = new CiotResponse { SucessoHttp = false, StatusHttp = 500, Erro = "Erro interno", JsonResponse = "{\"Codigo\":\"110\"}", Url = "http://x/api" };
            CiotResponseAnalyzer.Analisar(r);
            Assert.False(r.SucessoNegocio);
            Assert.Equal("Falha na chamada à ANTT. HTTP: 500. Código: 110. Detalhe: Erro interno. URL: http://x/api.", r.Erro);
        }

        [Fact]
        public void CiotIdService_GeraEValida()
        {
            // Two calls must give different ids. Each id has 12 characters with 0001 at positions
            // 4 to 7, and Validar rejects both a changed last digit and a 13-character id.
            var svc = new CiotIdService();
            var a = svc.Gerar();
            var b = svc.Gerar();
            Assert.Equal(12, a.Length);
            Assert.NotEqual(a, b);
            Assert.True(svc.Validar(a));
            Assert.Equal("0001", a.Substring(4, 4));

            // Raises the last digit by one, wrapping 9 to 0, so only the final character differs
            // from a valid id; for example, a final 9 becomes 0.
            var alterado = a.Substring(0, 11) + (char)('0' + (a[11] - '0' + 1) % 10);
            Assert.False(svc.Validar(alterado));
            Assert.False(svc.Validar(a + "0"));
        }
    }
}
