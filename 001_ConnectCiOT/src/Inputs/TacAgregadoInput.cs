/*
 * Assembles a TacAgregado input through chained calls, each returning the same instance. Compared
 * with the other declaration inputs, it has no destinatario, cargo data, route list or start date,
 * and its DataFimViagem is a non-nullable DateTime. Both payment methods clear the list before
 * adding, so exactly one payment remains after either call.
 */
using System;
using System.Collections.Generic;
using ConnectCiOT.Enums;

namespace ConnectCiOT.Inputs
{
    public class TacAgregadoInput
    {
        /// <summary>
        /// The initializer already sets TacAgregado, so Novo only repeats the defaults a plain new
        /// gives.
        /// </summary>
        public TipoOperacaoCiot TipoOperacao { get; set; } = TipoOperacaoCiot.TacAgregado;
        public string IdOperacaoTransporte { get; set; }
        public string CpfCnpjContratado { get; set; }
        public string RntrcContratado { get; set; }
        public string CpfCnpjContratante { get; set; }
        public string RntrcContratante { get; set; }
        public decimal ValorFrete { get; set; }
        public DateTime? DataDeclaracao { get; set; }
        public bool IndContingencia { get; set; }
        public string JustificativaContingencia { get; set; }
        /// <summary>
        /// This is non-nullable, so if it is never assigned it holds DateTime.MinValue rather than
        /// null.
        /// </summary>
        public DateTime DataFimViagem { get; set; }
        public List<VeiculoInput> Veiculos { get; set; } = new List<VeiculoInput>();
        public List<PagamentoInput> Pagamentos { get; set; } = new List<PagamentoInput>();

        public static TacAgregadoInput Novo()
        {
            return new TacAgregadoInput
            {
                TipoOperacao = TipoOperacaoCiot.TacAgregado,
                IndContingencia = false
            };
        }

        public TacAgregadoInput DefinirContratado(string cpfCnpj, string rntrc)
        {
            CpfCnpjContratado = cpfCnpj;
            RntrcContratado = rntrc;
            return this;
        }

        /// <summary>
        /// Calling this without rntrc sets RntrcContratante to null and overwrites any earlier
        /// value.
        /// </summary>
        public TacAgregadoInput DefinirContratante(string cpfCnpj, string rntrc = null)
        {
            CpfCnpjContratante = cpfCnpj;
            RntrcContratante = rntrc;
            return this;
        }

        /// <summary>
        /// Appends without a duplicate check, so the list order is the call order.
        /// </summary>
        public TacAgregadoInput AdicionarVeiculo(string placa, string rntrc, string numeroEixos)
        {
            Veiculos.Add(new VeiculoInput { Placa = placa, Rntrc = rntrc, NumeroEixos = numeroEixos });
            return this;
        }

        /// <summary>
        /// Clears Pagamentos and then adds one TipoPagamento 2 entry with the bank fields,
        /// replacing any payment that either method added before. The Pix and parcel fields stay
        /// null.
        /// </summary>
        public TacAgregadoInput DefinirPagamentoConta(
            string codigoInstituicaoFinanceira,
            string numeroAgencia,
            string numeroConta,
            string cpfCnpjCreditado)
        {
            Pagamentos.Clear();
            Pagamentos.Add(new PagamentoInput
            {
                TipoPagamento = 2,
                CodigoInstituicaoFinanceira = codigoInstituicaoFinanceira,
                NumeroAgencia = numeroAgencia,
                NumeroConta = numeroConta,
                CpfCnpjCreditado = cpfCnpjCreditado,
                IndPagamento = "0"
            });
            return this;
        }

        /// <summary>
        /// Follows the same clear-then-add rule with TipoPagamento 6 and the Pix fields; the bank
        /// fields stay null.
        /// </summary>
        public TacAgregadoInput DefinirPagamentoPix(string chavePix, string identificadorPix, string cpfCnpjCreditado)
        {
            Pagamentos.Clear();
            Pagamentos.Add(new PagamentoInput
            {
                TipoPagamento = 6,
                ChavePix = chavePix,
                IdentificadorPix = identificadorPix,
                CpfCnpjCreditado = cpfCnpjCreditado,
                IndPagamento = "0"
            });
            return this;
        }
    }
}
