/*
 * Builds a CargaFracionadaInput for a fractional-cargo operation in one call, paid either into a
 * bank account or by Pix. Both methods run the same fluent chain on CargaFracionadaInput. They
 * then copy the freight value and trip dates onto the result, add each non-null vehicle and attach
 * payment last, only when one is given. The holders CiotVeiculoFactoryInput,
 * CiotPagamentoContaInput and CiotPagamentoPixInput come from CiotDeclaracaoFactory.cs in the same
 * namespace.
 */
using ConnectCiOT.Inputs;
using System;
using System.Collections.Generic;

namespace ConnectCiOT.Factories
{
    public static class CiotCargaFracionadaFactory
    {
        /// <summary>
        /// Returns the built input without sending anything; contratantesCargaFracionada is handed
        /// to DefinirCarga as given.
        /// </summary>
        public static CargaFracionadaInput CriarCargaFracionadaContaCorrente(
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
            List<string> contratantesCargaFracionada,
            List<CiotVeiculoFactoryInput> veiculos,
            CiotPagamentoContaInput pagamento)
        {
            var input = CargaFracionadaInput
                .Novo()
                .DefinirContratado(cpfCnpjContratado, rntrcContratado)
                .DefinirContratante(cpfCnpjContratante)
                .DefinirDestinatario(cpfCnpjDestinatario)
                .DefinirCarga(
                    codigoNaturezaCarga,
                    pesoCarga,
                    codigoTipoCarga,
                    contratantesCargaFracionada)
                .AdicionarOrigemDestino(
                    codigoMunicipioOrigem,
                    codigoMunicipioDestino,
                    distanciaKm);

            // Freight value and trip dates are plain property sets after the chain; a null
            // dataFimViagem is stored as null.
            input.ValorFrete = valorFrete;
            input.DataInicioViagem = dataInicioViagem;
            input.DataFimViagem = dataFimViagem;

            // A null vehicle list adds no vehicles and null entries are skipped, so a list of
            // three with one null gives two AdicionarVeiculo calls, in list order.
            if (veiculos != null)
            {
                foreach (var v in veiculos)
                {
                    if (v != null)
                    {
                        // Placa, Rntrc and NumeroEixos pass through unchanged, and NumeroEixos
                        // stays a string.
                        input.AdicionarVeiculo(
                            v.Placa,
                            v.Rntrc,
                            v.NumeroEixos);
                    }
                }
            }

            // Without a payment holder no payment method is set on the input.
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
        /// Same steps as the account variant; only the payment call differs, using the Pix key,
        /// identifier and credited CPF/CNPJ.
        /// </summary>
        public static CargaFracionadaInput CriarCargaFracionadaPix(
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
            List<string> contratantesCargaFracionada,
            List<CiotVeiculoFactoryInput> veiculos,
            CiotPagamentoPixInput pagamento)
        {
            var input = CargaFracionadaInput
                .Novo()
                .DefinirContratado(cpfCnpjContratado, rntrcContratado)
                .DefinirContratante(cpfCnpjContratante)
                .DefinirDestinatario(cpfCnpjDestinatario)
                .DefinirCarga(
                    codigoNaturezaCarga,
                    pesoCarga,
                    codigoTipoCarga,
                    contratantesCargaFracionada)
                .AdicionarOrigemDestino(
                    codigoMunicipioOrigem,
                    codigoMunicipioDestino,
                    distanciaKm);

            input.ValorFrete = valorFrete;
            input.DataInicioViagem = dataInicioViagem;
            input.DataFimViagem = dataFimViagem;

            // Same null handling as above: a null list or null entries add nothing.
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
