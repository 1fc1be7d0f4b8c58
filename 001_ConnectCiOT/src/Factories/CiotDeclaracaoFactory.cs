/*
 * Builds DeclararOperacaoInput objects for carga lotação declarations and defines the plain
 * holders for vehicle, bank-account and Pix payment data that all three factory classes take. Each
 * builder method starts from DeclararOperacaoInput.CargaLotacao and chains the parties, cargo,
 * route and fixed indicator flags. It then sets freight and dates, adds non-null vehicles and
 * attaches payment only when one is given. Nothing is validated or sent here; the holders are
 * mapped field by field onto the builder calls.
 */
using ConnectCiOT.Inputs;
using System;
using System.Collections.Generic;

namespace ConnectCiOT.Factories
{
    public static class CiotDeclaracaoFactory
    {
        /// <summary>
        /// Unlike the fractional-cargo variant, DefinirCarga gets no list of contracting parties.
        /// </summary>
        public static DeclararOperacaoInput CriarCargaLotacaoContaCorrente(
            string cpfCnpjContratado,
            string rntrcContratado,
            string cpfCnpjContratante,
            string cpfCnpjDestinatario,
            decimal valorFrete,
            DateTime dataInicioViagem,
            DateTime? dataFimViagem,
            int codigoMunicipioOrigem,
            int codigoMunicipioDestino,
            int distanciaKm,
            string codigoNaturezaCarga,
            decimal pesoCarga,
            string codigoTipoCarga,
            List<CiotVeiculoFactoryInput> veiculos,
            CiotPagamentoContaInput pagamento)
        {
            var input = DeclararOperacaoInput
                .CargaLotacao()
                .DefinirContratado(cpfCnpjContratado, rntrcContratado)
                .DefinirContratante(cpfCnpjContratante)
                .DefinirDestinatario(cpfCnpjDestinatario)
                .DefinirCarga(codigoNaturezaCarga, pesoCarga, codigoTipoCarga)
                .AdicionarOrigemDestino(
                    codigoMunicipioOrigem,
                    codigoMunicipioDestino,
                    distanciaKm)
                .DefinirIndicadores(false, false, true);

            input.ValorFrete = valorFrete;
            input.DataInicioViagem = dataInicioViagem;
            input.DataFimViagem = dataFimViagem;

            // A null list adds no vehicles; null entries are skipped and the rest are added in
            // list order.
            if (veiculos != null)
            {
                foreach (var v in veiculos)
                {
                    if (v != null)
                    {
                        input.AdicionarVeiculo(
                            v.Placa,
                            v.Rntrc,
                            v.NumeroEixos);
                    }
                }
            }

            // Account payment is set only when a holder is passed, and its four strings go through
            // unchanged.
            if (pagamento != null)
            {
                input.DefinirPagamentoConta(
                    pagamento.CodigoInstituicaoFinanceira,
                    pagamento.NumeroAgencia,
                    pagamento.NumeroConta,
                    pagamento.CpfCnpjCreditado);
            }

            return input;
        }

        /// <summary>
        /// Mirrors the account variant step for step and differs only in calling
        /// DefinirPagamentoPix.
        /// </summary>
        public static DeclararOperacaoInput CriarCargaLotacaoPix(
            string cpfCnpjContratado,
            string rntrcContratado,
            string cpfCnpjContratante,
            string cpfCnpjDestinatario,
            decimal valorFrete,
            DateTime dataInicioViagem,
            DateTime? dataFimViagem,
            int codigoMunicipioOrigem,
            int codigoMunicipioDestino,
            int distanciaKm,
            string codigoNaturezaCarga,
            decimal pesoCarga,
            string codigoTipoCarga,
            List<CiotVeiculoFactoryInput> veiculos,
            CiotPagamentoPixInput pagamento)
        {
            var input = DeclararOperacaoInput
                .CargaLotacao()
                .DefinirContratado(cpfCnpjContratado, rntrcContratado)
                .DefinirContratante(cpfCnpjContratante)
                .DefinirDestinatario(cpfCnpjDestinatario)
                .DefinirCarga(codigoNaturezaCarga, pesoCarga, codigoTipoCarga)
                .AdicionarOrigemDestino(
                    codigoMunicipioOrigem,
                    codigoMunicipioDestino,
                    distanciaKm)
                .DefinirIndicadores(false, false, true);

            input.ValorFrete = valorFrete;
            input.DataInicioViagem = dataInicioViagem;
            input.DataFimViagem = dataFimViagem;

            if (veiculos != null)
            {
                foreach (var v in veiculos)
                {
                    if (v != null)
                    {
                        input.AdicionarVeiculo(
                            v.Placa,
                            v.Rntrc,
                            v.NumeroEixos);
                    }
                }
            }

            // A null Pix holder leaves the declaration without payment data.
            if (pagamento != null)
            {
                input.DefinirPagamentoPix(
                    pagamento.ChavePix,
                    pagamento.IdentificadorPix,
                    pagamento.CpfCnpjCreditado);
            }

            return input;
        }
    }

    /// <summary>
    /// Bank-account data that the factories copy into DefinirPagamentoConta; every field is a
    /// string, so agency and account numbers keep any leading zeros.
    /// </summary>
    public class CiotPagamentoContaInput
    {
        public string CodigoInstituicaoFinanceira { get; set; }
        public string NumeroAgencia { get; set; }
        public string NumeroConta { get; set; }
        public string CpfCnpjCreditado { get; set; }
    }

    /// <summary>
    /// Pix data mapped onto DefinirPagamentoPix in the order key, identifier, credited CPF/CNPJ.
    /// </summary>
    public class CiotPagamentoPixInput
    {
        public string ChavePix { get; set; }
        public string IdentificadorPix { get; set; }
        public string CpfCnpjCreditado { get; set; }
    }

    /// <summary>
    /// One vehicle per entry; the factories skip null entries and pass these three values unchanged
    /// to AdicionarVeiculo.
    /// </summary>
    public class CiotVeiculoFactoryInput
    {
        public string Placa { get; set; }
        public string Rntrc { get; set; }
        /// <summary>
        /// The axle count is kept as text and is not parsed here.
        /// </summary>
        public string NumeroEixos { get; set; }
    }
}
