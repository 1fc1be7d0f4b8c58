/*
 * Builds TacAgregadoInput objects paid into a bank account or by Pix. Unlike the other factories,
 * it sets only the contracted party, the contracting party, the freight value and the end date
 * before adding vehicles and payment. It sets no destination, cargo, route or start date.
 */
using ConnectCiOT.Inputs;
using System;
using System.Collections.Generic;

namespace ConnectCiOT.Factories
{
    public static class CiotTacAgregadoFactory
    {
        /// <summary>
        /// dataFimViagem is a non-nullable DateTime here, so an end date is always supplied, unlike
        /// the other factories where it may be null.
        /// </summary>
        public static TacAgregadoInput CriarTacAgregadoContaCorrente(
            string cpfCnpjContratado,
            string rntrcContratado,
            string cpfCnpjContratante,
            decimal valorFrete,
            DateTime dataFimViagem,
            List<CiotVeiculoFactoryInput> veiculos,
            CiotPagamentoContaInput pagamento)
        {
            var input = TacAgregadoInput
                .Novo()
                .DefinirContratado(cpfCnpjContratado, rntrcContratado)
                .DefinirContratante(cpfCnpjContratante);

            input.ValorFrete = valorFrete;
            input.DataFimViagem = dataFimViagem;

            // A null vehicle list adds none; null entries are skipped, and the rest reach
            // AdicionarVeiculo in list order.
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

            // The account holder is optional; when it is null the input carries no payment.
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
        /// Same steps as the account variant, except that payment goes through DefinirPagamentoPix.
        /// </summary>
        public static TacAgregadoInput CriarTacAgregadoPix(
            string cpfCnpjContratado,
            string rntrcContratado,
            string cpfCnpjContratante,
            decimal valorFrete,
            DateTime dataFimViagem,
            List<CiotVeiculoFactoryInput> veiculos,
            CiotPagamentoPixInput pagamento)
        {
            var input = TacAgregadoInput
                .Novo()
                .DefinirContratado(cpfCnpjContratado, rntrcContratado)
                .DefinirContratante(cpfCnpjContratante);

            input.ValorFrete = valorFrete;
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

            // A null Pix holder leaves the input without payment data.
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
}
