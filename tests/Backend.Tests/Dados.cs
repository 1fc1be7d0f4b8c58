/*
 * Builds one valid input each for CargaLotacao, CargaFracionada and TacAgregado by calling the
 * same factories a host would call, using the shared party constants. Each builder then sets its
 * own fixed IdOperacaoTransporte, from ID-1 to ID-3. All dates are relative to DateTime.Today, so
 * the values change with the day the tests run.
 */
using System;
using System.Collections.Generic;
using ConnectCiOT.Factories;
using ConnectCiOT.Inputs;

namespace Backend.Tests
{
    /// <summary>Entradas válidas das operações CIOT, montadas pelas factories como um host faria.</summary>
    internal static class Dados
    {
        /// <summary>
        /// These party documents are shared by all three inputs, and Contratado is also the
        /// CpfCnpjCreditado of both payment inputs.
        /// </summary>
        public const string Contratado = "123.456.789-09";
        public const string Rntrc = "12345678";
        public const string Contratante = "11.222.333/0001-81";
        public const string Destinatario = "11.444.777/0001-61";

        /// <summary>
        /// Returns a new list on each call. The list holds one vehicle whose plate is lower case
        /// and hyphenated, the form that CiotUtils.NormalizarPlaca turns into ABC1D23, and whose
        /// Rntrc is the contracted party's.
        /// </summary>
        public static List<CiotVeiculoFactoryInput> Veiculos() =>
            new List<CiotVeiculoFactoryInput> { new CiotVeiculoFactoryInput { Placa = "abc-1d23", Rntrc = Rntrc, NumeroEixos = "3" } };

        public static CiotPagamentoContaInput Conta() =>
            new CiotPagamentoContaInput { CodigoInstituicaoFinanceira = "001", NumeroAgencia = "1234", NumeroConta = "98765", CpfCnpjCreditado = Contratado };

        public static CiotPagamentoPixInput Pix() =>
            new CiotPagamentoPixInput { ChavePix = "pix@exemplo.com", IdentificadorPix = "ID1", CpfCnpjCreditado = Contratado };

        public static DeclararOperacaoInput CargaLotacao()
        {
            var input = CiotDeclaracaoFactory.CriarCargaLotacaoContaCorrente(Contratado, Rntrc, Contratante, Destinatario,
                1500m, DateTime.Today, DateTime.Today.AddDays(3), 3550308, 3304557, 430, "0101", 12000m, "5", Veiculos(), Conta());
            input.IdOperacaoTransporte = "ID-1";
            return input;
        }

        public static CargaFracionadaInput CargaFracionada()
        {
            var input = CiotCargaFracionadaFactory.CriarCargaFracionadaPix(Contratado, Rntrc, Contratante, Destinatario,
                800m, DateTime.Today, DateTime.Today.AddDays(10), 3550308, 4106902, 410, "0101", 900m, "5",
                new List<string> { "98.765.432/0001-98" }, Veiculos(), Pix());
            input.IdOperacaoTransporte = "ID-2";
            return input;
        }

        public static TacAgregadoInput TacAgregado()
        {
            var input = CiotTacAgregadoFactory.CriarTacAgregadoContaCorrente(Contratado, Rntrc, Contratante,
                5000m, DateTime.Today.AddDays(20), Veiculos(), Conta());
            input.IdOperacaoTransporte = "ID-3";
            return input;
        }
    }
}
