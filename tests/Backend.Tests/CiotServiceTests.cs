using System;
using System.Collections.Generic;
using ConnectCiOT.Config;
using ConnectCiOT.Enums;
using ConnectCiOT.Factories;
using ConnectCiOT.Inputs;
using ConnectCiOT.Responses;
using ConnectCiOT.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Os trabalhos de CiotService contra o stand-in do registro (stubs/AnttPef).</summary>
    public class CiotServiceTests : IClassFixture<AnttServidor>
    {
        private readonly CiotService _svc;

        public CiotServiceTests(AnttServidor antt)
        {
            _svc = new CiotService(new CiotConfig { BaseUrlPersonalizada = antt.Raiz + "pefServices/api" });
        }

        private static JObject Json(CiotResponse r) => JObject.Parse(r.JsonResponse);

        private static void Aceita(CiotResponse r)
        {
            Assert.True(r.SucessoHttp, r.Erro);
            Assert.True(r.SucessoNegocio, r.Erro);
            Assert.Equal("200", r.CodigoAntt);
        }

        private static void Recusa(CiotResponse r, string codigo)
        {
            Assert.True(r.SucessoHttp);
            Assert.False(r.SucessoNegocio);
            Assert.Equal(codigo, r.CodigoAntt);
            Assert.StartsWith("Rejeição:", r.MensagemAntt);
        }

        /// <summary>Declara e devolve (código, ano) lidos da resposta.</summary>
        private static Tuple<string, int> Declarada(CiotResponse r)
        {
            Aceita(r);
            var codigo = (string)Json(r)["CodigoIdentificacaoOperacao"];
            Assert.Matches("^[0-9]{16}$", codigo);
            return Tuple.Create(codigo, (int)Json(r)["AnoDeclaracao"]);
        }

        private string Situacao(Tuple<string, int> op)
        {
            var r = _svc.ConsultarOperacao(op.Item1, op.Item2);
            Aceita(r);
            return (string)Json(r)["Situacao"];
        }

        [Fact]
        public void ConsultarSituacaoTransportador()
        {
            var r = _svc.ConsultarTransportador(Dados.Contratante, Dados.Contratado, Dados.Rntrc);
            Aceita(r);
            // The situation and RNTRC come from the transportadores.json record matching the
            // contratado's document.
            Assert.Equal("ATIVO", (string)Json(r)["SituacaoTransportador"]);
            Assert.Equal("012345678", (string)Json(r)["RNTRCTransportador"]);

            // This document has no record in transportadores.json: the string form returns the
            // rejection JSON and the response form reports 404.
            var json = _svc.ConsultarSituacaoTransportador(new ConsultarTransportadorInput
            {
                CpfCnpjInteressado = Dados.Contratante, CpfCnpjTransportador = "000.000.001-91", RntrcTransportador = Dados.Rntrc
            });
            Assert.Contains("Rejeição", json);
            Recusa(_svc.ConsultarTransportador(Dados.Contratante, "000.000.001-91", Dados.Rntrc), "404");
        }

        [Fact]
        public void ConsultarFrotaTransportador()
        {
            var r = _svc.ConsultarFrotaTransportador(Dados.Contratante, Dados.Contratado, Dados.Rntrc, "abc-1d23", " ", "XYZ9W99");
            Aceita(r);
            var placas = (JArray)Json(r)["Placas"];
            Assert.Equal(2, placas.Count);
            Assert.Equal("ABC1D23", (string)placas[0]["Placa"]);
            Assert.True((bool)placas[0]["PertenceAoTransportador"]);
            Assert.False((bool)placas[1]["PertenceAoTransportador"]);

            var json = _svc.ConsultarFrotaTransportador(new ConsultarTransportadorInput
            {
                CpfCnpjInteressado = Dados.Contratante, CpfCnpjTransportador = Dados.Contratado, RntrcTransportador = Dados.Rntrc, Placas = { "DEF-4G56" }
            });
            Assert.Equal("200", (string)JObject.Parse(json)["Codigo"]);
        }

        [Fact]
        public void DeclararConsultarEEncerrarCargaLotacao()
        {
            var op = Declarada(_svc.DeclararOperacaoResponse(Dados.CargaLotacao()));
            var consulta = _svc.ConsultarOperacaoResponse(new ConsultarOperacaoInput { CodigoIdentificacaoOperacao = op.Item1, AnoDeclaracao = op.Item2 });
            Aceita(consulta);
            Assert.Equal("DECLARADA", (string)Json(consulta)["Situacao"]);
            Assert.Equal(1, (int)Json(consulta)["TipoOperacao"]);
            Assert.Equal("012345678", (string)Json(consulta)["Operacao"]["RNTRCContratado"]);
            // A year one below the declared one gets 404 even though the code exists.
            Recusa(_svc.ConsultarOperacao(op.Item1, op.Item2 - 1), "404");

            Aceita(_svc.EncerrarOperacaoCargaLotacao(op.Item1, 11850.5m));
            Assert.Equal("ENCERRADA", Situacao(op));
            // Closing twice gets 409, because LocalizarAberta refuses operations that are already
            // ENCERRADA.
            Recusa(_svc.EncerrarOperacaoCargaLotacao(op.Item1, 11850.5m), "409");
        }

        [Fact]
        public void DeclararCargaLotacaoPixPelaFormaTexto()
        {
            var input = CiotDeclaracaoFactory.CriarCargaLotacaoPix(Dados.Contratado, Dados.Rntrc, Dados.Contratante, Dados.Destinatario,
                900m, DateTime.Today, null, 3550308, 3304557, 430, "0101", 500m, "5", Dados.Veiculos(), Dados.Pix());
            input.IdOperacaoTransporte = "ID-PIX";
            var json = JObject.Parse(_svc.DeclararOperacao(input));
            Assert.Equal("200", (string)json["Codigo"]);

            // ObterUltimoJsonEnviado gives the body of the last request; the Pix factory put
            // payment type 6 and the Pix key into the first InfPagamento entry.
            var enviado = JObject.Parse(_svc.ObterUltimoJsonEnviado());
            Assert.Equal(6, (int)enviado["InfPagamento"][0]["TipoPagamento"]);
            Assert.Equal("pix@exemplo.com", (string)enviado["InfPagamento"][0]["ChavePix"]);
        }

        [Fact]
        public void CancelarOperacao()
        {
            var op = Declarada(_svc.DeclararOperacaoResponse(Dados.CargaLotacao()));
            Aceita(_svc.CancelarOperacao(op.Item1, "Frete desfeito"));
            Assert.Equal("CANCELADA", Situacao(op));

            // The second cancel uses the string form and gets 409, because the operation is
            // already CANCELADA.
            var json = _svc.CancelarOperacao(new CancelarOperacaoInput { CodigoIdentificacaoOperacao = op.Item1, MotivoCancelamento = "de novo" });
            Assert.Equal("409", (string)JObject.Parse(json)["Codigo"]);
        }

        [Fact]
        public void DeclararEEncerrarCargaFracionada()
        {
            var op = Declarada(_svc.DeclararCargaFracionadaResponse(Dados.CargaFracionada()));
            Assert.Equal("98765432000198", (string)JObject.Parse(_svc.ObterUltimoJsonEnviado())["DadosCarga"]["ContratantesCargFrac"][0]);

            Aceita(_svc.EncerrarOperacaoCargaFracionada(op.Item1));
            Assert.Equal("ENCERRADA", Situacao(op));

            var texto = JObject.Parse(_svc.DeclararCargaFracionada(Dados.CargaFracionada()));
            Assert.Equal("200", (string)texto["Codigo"]);
        }

        [Fact]
        public void DeclararEEncerrarTacAgregado()
        {
            var op = Declarada(_svc.DeclararTacAgregadoResponse(Dados.TacAgregado()));
            var enviado = JObject.Parse(_svc.ObterUltimoJsonEnviado());
            Assert.Equal(3, (int)enviado["TipoOperacao"]);
            Assert.Null(enviado["OrigemDestino"]);

            var encerramento = new EncerrarTacAgregadoInput { CodigoIdentificacaoOperacao = op.Item1 }.AdicionarViagem(3550308, 3304557, 430, 4);
            Aceita(_svc.EncerrarOperacaoTacAgregadoResponse(encerramento));
            Assert.Equal("ENCERRADA", Situacao(op));

            // The closing input is reused for a second operation, declared through the string
            // form, by swapping in its code.
            var texto = JObject.Parse(_svc.DeclararTacAgregado(Dados.TacAgregado()));
            encerramento.CodigoIdentificacaoOperacao = (string)texto["CodigoIdentificacaoOperacao"];
            Assert.Equal("200", (string)JObject.Parse(_svc.EncerrarOperacaoTacAgregado(encerramento))["Codigo"]);
        }

        [Fact]
        public void RetificarOperacao()
        {
            var op = Declarada(_svc.DeclararCargaFracionadaResponse(Dados.CargaFracionada()));
            var retificacao = new RetificarOperacaoInput
            {
                CodigoIdentificacaoOperacao = op.Item1,
                TipoOperacao = TipoOperacaoCiot.CargaFracionada,
                ValorFrete = 950.25m,
                DataFimViagem = DateTime.Today.AddDays(12)
            };
            Aceita(_svc.RetificarOperacaoResponse(retificacao));

            var consulta = Json(_svc.ConsultarOperacao(op.Item1, op.Item2));
            Assert.Equal("RETIFICADA", (string)consulta["Situacao"]);
            Assert.Equal(950.25m, (decimal)consulta["Operacao"]["ValorFrete"]);
            Assert.Equal(DateTime.Today.AddDays(12).ToString("yyyy-MM-dd"), (string)consulta["Operacao"]["DataFimViagem"]);

            retificacao.ValorFrete = 990m;
            // RETIFICADA is not one of the states LocalizarAberta refuses, so a rectified
            // operation can be rectified again.
            Assert.Equal("200", (string)JObject.Parse(_svc.RetificarOperacao(retificacao))["Codigo"]);
        }

        [Fact]
        public void ValidacaoFalhaNaoEnviaNada()
        {
            // Any request that got through would go to this base, and the test shows that none was
            // sent by ObterUltimoJsonEnviado staying null at the end.
            var svc = new CiotService(new CiotConfig { BaseUrlPersonalizada = "http://127.0.0.1:9/nada", Ambiente = AmbienteCiot.Producao });
            var invalida = Dados.CargaLotacao();
            invalida.ValorFrete = 0;

            // A zero freight fails the service's own check and is thrown before any request is
            // made.
            var ex = Assert.Throws<ArgumentException>(() => svc.DeclararOperacao(invalida));
            Assert.Equal("Valor do frete deve ser maior que zero.", ex.Message);

            // Rectifying a Carga Lotação is refused locally, citing rule B121 in Erro, with no
            // Url, returned as a response rather than thrown, and it still names the configured
            // environment.
            var r = svc.RetificarOperacaoResponse(new RetificarOperacaoInput { TipoOperacao = TipoOperacaoCiot.CargaLotacao });
            Assert.False(r.SucessoHttp);
            Assert.False(r.SucessoNegocio);
            Assert.Contains("B121", r.Erro);
            Assert.Equal("Producao", r.Ambiente);
            Assert.Null(r.Url);
            Assert.False(svc.EncerrarOperacaoCargaFracionada("sem dígitos").SucessoNegocio);
            Assert.Null(svc.ObterUltimoJsonEnviado());
        }

        [Fact]
        public void RegistroInalcancavel_ViraFalhaNaResposta()
        {
            // Same base as above but with a trailing slash; the Url asserted below shows the
            // service path joined to it with a single slash.
            var svc = new CiotService(new CiotConfig { BaseUrlPersonalizada = "http://127.0.0.1:9/pefServices/api/" });
            var r = svc.ConsultarOperacao("1234567890123456", 2026);
            Assert.False(r.SucessoHttp);
            Assert.False(r.SucessoNegocio);
            Assert.Equal("http://127.0.0.1:9/pefServices/api/ConsultarCIOTGerado", r.Url);
            // With Ambiente left unset, the message names Homologacao.
            Assert.StartsWith("Falha na chamada à ANTT. Ambiente: Homologacao.", r.Erro);
        }
    }
}
