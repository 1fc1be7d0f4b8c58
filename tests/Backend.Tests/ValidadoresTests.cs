/*
 * Unit tests for the operation validators: each test builds an input, often from a `Dados` factory
 * result that the test first asserts is valid, then changes one thing and checks the messages that
 * come back. The `TemErro` helper holds the shared assertion, so every negative case checks both
 * that the result is invalid and that some message contains a given phrase. Tests reuse and mutate
 * the same input object between calls, so later checks in a test depend on the changes made before
 * them.
 */
using System;
using System.Collections.Generic;
using ConnectCiOT.Enums;
using ConnectCiOT.Inputs;
using ConnectCiOT.Validators;
using Xunit;

namespace Backend.Tests
{
    public class ValidadoresTests
    {
        /// <summary>
        /// Passes only when `Valido` is false and at least one entry of `Erros` contains `trecho`
        /// as an ordinal, case-sensitive substring, so each phrase needs to match just part of a
        /// message.
        /// </summary>
        private static void TemErro(CiotValidationResult r, string trecho)
        {
            Assert.False(r.Valido);
            Assert.Contains(r.Erros, e => e.Contains(trecho));
        }

        [Fact]
        public void CiotValidator_DeclaracaoCargaLotacao()
        {
            // Valid baseline: each later case takes a fresh copy and changes one part, so the
            // expected error comes from that change alone.
            Assert.True(CiotValidator.ValidarDeclaracao(Dados.CargaLotacao()).Valido);

            // Only `TipoOperacao` is set, so one error is expected for each listed group of
            // missing data.
            var semDados = CiotValidator.ValidarDeclaracao(new DeclararOperacaoInput { TipoOperacao = TipoOperacaoCiot.CargaLotacao });
            foreach (var trecho in new[] { "IdOperacaoTransporte", "contratado é", "destinatário", "frete", "início da viagem",
                                           "origem/destino", "Dados da carga", "Indicadores operacionais", "pagamento", "veículo" })
                TemErro(semDados, trecho);

            // Contingency flag and justification must agree both ways: flag true without text
            // fails, and flag false with text "queda" fails.
            var contingencia = Dados.CargaLotacao();
            contingencia.IndContingencia = true;
            TemErro(CiotValidator.ValidarDeclaracao(contingencia), "Justificativa de contingência é obrigatória");
            contingencia.IndContingencia = false;
            contingencia.JustificativaContingencia = "queda";
            TemErro(CiotValidator.ValidarDeclaracao(contingencia), "não deve ser informada");

            var indicadores = Dados.CargaLotacao();
            indicadores.IndicadoresOperacionais.IndRetornoVazio = null;
            TemErro(CiotValidator.ValidarDeclaracao(indicadores), "Retorno Vazio");

            var rota = Dados.CargaLotacao();
            // The entry has only an origin latitude, a destination CEP and a distance of 0. The
            // test expects the origin and distance errors, labelled with the 1-based index "1",
            // but no destination error, so a CEP alone counts as a destination.
            rota.OrigemDestino[0] = new OrigemDestinoInput { LatitudeOrigem = 1m, CepDestino = "01001-000", DistanciaPercorrida = 0 };
            var r = CiotValidator.ValidarDeclaracao(rota);
            TemErro(r, "OrigemDestino 1: origem é obrigatória");
            TemErro(r, "distância percorrida");
            Assert.DoesNotContain(r.Erros, e => e.Contains("destino é obrigatório"));

            var veiculo = Dados.CargaLotacao();
            // Whitespace counts as a missing axle count, and a null list entry is reported by its
            // 1-based position ("Veículo 2") rather than throwing.
            veiculo.Veiculos[0].NumeroEixos = " ";
            veiculo.Veiculos.Add(null);
            TemErro(CiotValidator.ValidarDeclaracao(veiculo), "Veículo 1: número de eixos");
            TemErro(CiotValidator.ValidarDeclaracao(veiculo), "Veículo 2: dados não informados");
        }

        [Fact]
        public void CiotValidator_FracionadaPeloValidadorGeral_ExigeContratantesDiferentes()
        {
            var input = Dados.CargaLotacao();
            // The general validator applies the split-load rules once the type changes; adding
            // "11222333000181" then triggers the equality check, so the test relies on that value
            // matching the base data's contracting party.
            input.TipoOperacao = TipoOperacaoCiot.CargaFracionada;
            TemErro(CiotValidator.ValidarDeclaracao(input), "Contratantes da carga fracionada são obrigatórios");

            input.DadosCarga.ContratantesCargaFracionada.Add("11222333000181");
            TemErro(CiotValidator.ValidarDeclaracao(input), "não pode ser igual ao contratante");
        }

        [Fact]
        public void CiotValidator_ConsultasEncerramentoCancelamento()
        {
            // The same input passes the carrier query but fails the fleet query because no plate
            // is set; a null input is reported as an error, not thrown.
            var frota = new ConsultarTransportadorInput { CpfCnpjInteressado = Dados.Contratante, CpfCnpjTransportador = Dados.Contratado, RntrcTransportador = Dados.Rntrc };
            Assert.True(CiotValidator.ValidarConsultaTransportador(frota).Valido);
            TemErro(CiotValidator.ValidarConsultaFrota(frota), "placa");
            TemErro(CiotValidator.ValidarConsultaFrota(null), "transportador não foram informados");
            TemErro(CiotValidator.ValidarConsultaTransportador(new ConsultarTransportadorInput()), "RNTRC do transportador");

            // Each input has only the operation code, and each assertion names the first required
            // field expected to be reported.
            TemErro(CiotValidator.ValidarEncerramentoCargaLotacao(new EncerrarCargaLotacaoInput { CodigoIdentificacaoOperacao = "1" }), "Peso da carga");
            TemErro(CiotValidator.ValidarCancelamento(new CancelarOperacaoInput { CodigoIdentificacaoOperacao = "1" }), "Motivo do cancelamento");
            TemErro(CiotValidator.ValidarConsulta(new ConsultarOperacaoInput { CodigoIdentificacaoOperacao = "1" }), "Ano da declaração");
        }

        [Fact]
        public void CargaFracionadaValidator_RegrasProprias()
        {
            Assert.True(CargaFracionadaValidator.Validar(Dados.CargaFracionada()).Valido);

            var janela = Dados.CargaFracionada();
            // The 90-day limit is inclusive: +90 days passes, +91 fails, and an end before the
            // start fails with a different message.
            janela.DataFimViagem = janela.DataInicioViagem.AddDays(90);
            Assert.True(CargaFracionadaValidator.Validar(janela).Valido);
            janela.DataFimViagem = janela.DataInicioViagem.AddDays(91);
            TemErro(CargaFracionadaValidator.Validar(janela), "superior a 90 dias");
            janela.DataFimViagem = janela.DataInicioViagem.AddDays(-1);
            TemErro(CargaFracionadaValidator.Validar(janela), "maior ou igual à data de início");

            var partes = Dados.CargaFracionada();
            partes.CpfCnpjDestinatario = null;
            // A null recipient is rejected for this type, and the whitespace second entry is
            // reported by its 1-based index 2.
            partes.DadosCarga.ContratantesCargaFracionada = new List<string> { "11222333000181", " " };
            var r = CargaFracionadaValidator.Validar(partes);
            TemErro(r, "destinatário é obrigatório para Carga Fracionada");
            TemErro(r, "não pode ser igual ao contratante");
            TemErro(r, "ContratantesCargaFracionada 2: valor não informado");

            var veiculos = Dados.CargaFracionada();
            // Five vehicles are added to those already in the base data; the test expects this to
            // exceed the limit. Nulling index 1 makes its message use position 2.
            for (int i = 0; i < 5; i++) veiculos.AdicionarVeiculo("AAA000" + i, Dados.Rntrc, "2");
            veiculos.Veiculos[1] = null;
            TemErro(CargaFracionadaValidator.Validar(veiculos), "até 5 veículos");
            TemErro(CargaFracionadaValidator.Validar(veiculos), "Veículo 2: dados não informados");

            var outros = Dados.CargaFracionada();
            // Payment type 5 ("Outros") is accepted here, unlike the aggregated-carrier case
            // below.
            outros.Pagamentos[0] = new PagamentoInput { TipoPagamento = 5, CpfCnpjCreditado = Dados.Contratado };
            Assert.True(CargaFracionadaValidator.Validar(outros).Valido);
        }

        [Fact]
        public void TacAgregadoValidator_JanelaDe30DiasEPagamentoOutrosProibido()
        {
            var input = Dados.TacAgregado();
            // The window counts from `DataDeclaracao`: March 1 to March 31 is 30 days and passes,
            // April 1 is 31 and fails, Feb 28 falls before it, and `default(DateTime)` counts as
            // missing.
            input.DataDeclaracao = new DateTime(2026, 3, 1);
            input.DataFimViagem = new DateTime(2026, 3, 31);
            Assert.True(TacAgregadoValidator.Validar(input).Valido);
            input.DataFimViagem = new DateTime(2026, 4, 1);
            TemErro(TacAgregadoValidator.Validar(input), "superior a 30 dias");
            input.DataFimViagem = new DateTime(2026, 2, 28);
            TemErro(TacAgregadoValidator.Validar(input), "maior ou igual à data atual");
            input.DataFimViagem = default(DateTime);
            TemErro(TacAgregadoValidator.Validar(input), "fim da viagem é obrigatória");

            var outros = Dados.TacAgregado();
            // Type 5 is forbidden for this operation, and the PIX key "x" is also reported on its
            // own.
            outros.Pagamentos[0] = new PagamentoInput { TipoPagamento = 5, CpfCnpjCreditado = Dados.Contratado, ChavePix = "x" };
            var r = TacAgregadoValidator.Validar(outros);
            TemErro(r, "'Outros' (5) não é permitido");
            TemErro(r, "Chave PIX não deve ser informada para tipo de pagamento Outros");

            // Vehicle checks still run while payment errors are present.
            outros.Veiculos.Add(null);
            TemErro(TacAgregadoValidator.Validar(outros), "Veículo 2: dados não informados");
        }

        [Fact]
        public void PagamentoValidatorHelper_RegrasPorTipoEAPrazo()
        {
            var r = new CiotValidationResult();
            // Type 6 (PIX) requires a key and an identifier and rejects an account number.
            PagamentoValidatorHelper.Validar(new PagamentoInput { TipoPagamento = 6, CpfCnpjCreditado = "1", NumeroConta = "9" }, r);
            TemErro(r, "Chave PIX é obrigatória");
            TemErro(r, "Identificador PIX é obrigatório");
            TemErro(r, "Número da conta não deve ser informado para pagamento PIX");

            r = new CiotValidationResult();
            // Type 3 requires bank and branch codes and rejects a PIX identifier.
            PagamentoValidatorHelper.Validar(new PagamentoInput { TipoPagamento = 3, CpfCnpjCreditado = "1", IdentificadorPix = "i" }, r);
            TemErro(r, "instituição financeira é obrigatório");
            TemErro(r, "agência é obrigatório");
            TemErro(r, "Identificador PIX não deve ser informado para este tipo");

            r = new CiotValidationResult();
            // Type 0 counts as unset, and `IndPagamento` "1" makes installment number and due date
            // required; a value of 0 is rejected. Exactly five errors are expected, and `Mensagem`
            // equals them joined with "\r\n".
            PagamentoValidatorHelper.Validar(new PagamentoInput { TipoPagamento = 0, IndPagamento = "1", ValorParcela = 0m }, r);
            TemErro(r, "Tipo de pagamento é obrigatório");
            TemErro(r, "CPF/CNPJ creditado é obrigatório");
            TemErro(r, "Número da parcela");
            TemErro(r, "Data de vencimento");
            TemErro(r, "Valor da parcela");
            Assert.Equal(5, r.Erros.Count);
            Assert.Equal(string.Join("\r\n", r.Erros), r.Mensagem);
        }

        [Fact]
        public void RetificacaoValidator_RegrasPorTipo()
        {
            // The whole expected list is a single message, so the negative freight value is not
            // reported once the type is refused.
            var lotacao = RetificacaoValidator.Validar(new RetificarOperacaoInput { TipoOperacao = TipoOperacaoCiot.CargaLotacao, ValorFrete = -10m });
            Assert.Equal(new[] { "Não é permitido realizar retificação para operações do tipo Carga Lotação (regra B121)." }, lotacao.Erros);

            // The code "123" is too short, the end date and route are required, and any
            // `DadosCarga`, even an empty one, is refused.
            var tac = RetificacaoValidator.Validar(new RetificarOperacaoInput
            {
                TipoOperacao = TipoOperacaoCiot.TacAgregado,
                CodigoIdentificacaoOperacao = "123",
                DadosCarga = new DadosCargaInput()
            });
            TemErro(tac, "16 dígitos");
            TemErro(tac, "DataFimViagem é obrigatória");
            TemErro(tac, "OrigemDestino é obrigatório");
            TemErro(tac, "DadosCarga não deve ser informado");

            // The dotted code is accepted, so separators are not counted toward the 16 digits.
            // `OrigemDestino` can take `Add` right away, so it starts as an empty list.
            var fracionada = new RetificarOperacaoInput { TipoOperacao = TipoOperacaoCiot.CargaFracionada, CodigoIdentificacaoOperacao = "1234.5678.9012.3456" };
            TemErro(RetificacaoValidator.Validar(fracionada), "ao menos um campo");
            fracionada.OrigemDestino.Add(new OrigemDestinoInput { CodigoMunicipioOrigem = 1, CodigoMunicipioDestino = 2 });
            Assert.True(RetificacaoValidator.Validar(fracionada).Valido);
            // Optional fields are checked only when present: a weight of 0 and a freight of -1 are
            // both refused.
            fracionada.DadosCarga = new DadosCargaInput { PesoCarga = 0m };
            fracionada.ValorFrete = -1m;
            var r = RetificacaoValidator.Validar(fracionada);
            TemErro(r, "Peso da carga, quando informado");
            TemErro(r, "Valor do frete, quando informado");

            // With `TipoOperacao` left at its default, the type is reported as not supported.
            TemErro(RetificacaoValidator.Validar(new RetificarOperacaoInput { CodigoIdentificacaoOperacao = "1234567890123456" }), "não é suportado");
        }

        [Fact]
        public void EncerramentoTacAgregadoValidator_CodigoEViagens()
        {
            // `AdicionarViagem` returns the input, which allows the chained call. The valid first
            // trip differs from the second one below only in the zeros of its last two arguments.
            var input = new EncerrarTacAgregadoInput { CodigoIdentificacaoOperacao = "1234.5678.9012.3456" }
                .AdicionarViagem(3550308, 3304557, 430, 2);
            Assert.True(EncerramentoTacAgregadoValidator.Validar(input).Valido);

            // A 15-digit code fails. Exactly three errors means the first trip still passes and
            // only the second trip's distance and count are flagged.
            input.CodigoIdentificacaoOperacao = "123456789012345";
            input.AdicionarViagem(3550308, 3304557, 0, 0);
            var r = EncerramentoTacAgregadoValidator.Validar(input);
            TemErro(r, "16 dígitos");
            TemErro(r, "Viagem 2: distância");
            TemErro(r, "Viagem 2: QtdViagens");
            Assert.Equal(3, r.Erros.Count);

            // An input with no trips is reported as missing trips.
            TemErro(EncerramentoTacAgregadoValidator.Validar(new EncerrarTacAgregadoInput()), "Ao menos uma viagem");
        }
    }
}
