/*
 * Assembles a declaration input through chained calls on one mutable object, with CargaLotacao as
 * the starting factory. Each Definir method replaces its fields or sub-object and returns the same
 * instance, and each Adicionar method appends to a list. Besides the nested DadosCarga,
 * OrigemDestino and Pagamentos, the class has flat origin, destination, load and payment fields
 * that no builder method writes. VeiculoInput, declared at the end, is the vehicle entry that the
 * other input classes also use.
 */
using System;
using System.Collections.Generic;
using ConnectCiOT.Enums;

namespace ConnectCiOT.Inputs
{
    public class DeclararOperacaoInput
    {
        public string IdOperacaoTransporte { get; set; }
        /// <summary>
        /// This property has no initializer, so an object built with new holds the enum's default
        /// value until the property is set; CargaLotacao sets it.
        /// </summary>
        public TipoOperacaoCiot TipoOperacao { get; set; }
        public string CpfCnpjContratado { get; set; }
        public string RntrcContratado { get; set; }
        public string CpfCnpjContratante { get; set; }
        public string RntrcContratante { get; set; }
        public string CpfCnpjDestinatario { get; set; }
        public decimal ValorFrete { get; set; }
        public DateTime? DataDeclaracao { get; set; }
        public bool IndContingencia { get; set; }
        public string JustificativaContingencia { get; set; }
        public DateTime DataInicioViagem { get; set; }
        public DateTime? DataFimViagem { get; set; }
        public DadosCargaInput DadosCarga { get; set; }
        public IndicadoresOperacionaisInput IndicadoresOperacionais { get; set; }
        public List<VeiculoInput> Veiculos { get; set; } = new List<VeiculoInput>();
        public List<OrigemDestinoInput> OrigemDestino { get; set; } = new List<OrigemDestinoInput>();

        /// <summary>
        /// These flat fields are separate from DadosCarga, OrigemDestino and Pagamentos.
        /// DefinirCarga, AdicionarOrigemDestino and the payment methods leave them at 0 or null.
        /// </summary>
        public int CodigoMunicipioOrigem { get; set; }
        public int CodigoMunicipioDestino { get; set; }
        public int DistanciaPercorrida { get; set; }
        public string CodigoNaturezaCarga { get; set; }
        public decimal PesoCarga { get; set; }
        public string CodigoTipoCarga { get; set; }
        public int TipoPagamento { get; set; }
        public string CpfCnpjCreditado { get; set; }
        public List<PagamentoInput> Pagamentos { get; set; } = new List<PagamentoInput>();

        /// <summary>
        /// Also creates IndicadoresOperacionais with IndAltoDesempenho false, IndRetornoVazio false
        /// and ComposicaoVeicular true, whereas a plain new leaves it null.
        /// </summary>
        public static DeclararOperacaoInput CargaLotacao()
        {
            return new DeclararOperacaoInput
            {
                TipoOperacao = TipoOperacaoCiot.CargaLotacao,
                IndContingencia = false,
                IndicadoresOperacionais = new IndicadoresOperacionaisInput
                {
                    IndAltoDesempenho = false,
                    IndRetornoVazio = false,
                    ComposicaoVeicular = true
                }
            };
        }

        public DeclararOperacaoInput DefinirContratado(string cpfCnpj, string rntrc)
        {
            CpfCnpjContratado = cpfCnpj;
            RntrcContratado = rntrc;
            return this;
        }

        /// <summary>
        /// Calling this without rntrc sets RntrcContratante to null and erases any earlier value.
        /// </summary>
        public DeclararOperacaoInput DefinirContratante(string cpfCnpj, string rntrc = null)
        {
            CpfCnpjContratante = cpfCnpj;
            RntrcContratante = rntrc;
            return this;
        }

        public DeclararOperacaoInput DefinirDestinatario(string cpfCnpj)
        {
            CpfCnpjDestinatario = cpfCnpj;
            return this;
        }

        /// <summary>
        /// Replaces DadosCarga but takes no contractor list, so ContratantesCargaFracionada stays
        /// empty. It does not touch the flat CodigoNaturezaCarga, PesoCarga and CodigoTipoCarga.
        /// </summary>
        public DeclararOperacaoInput DefinirCarga(string codigoNaturezaCarga, decimal pesoCarga, string codigoTipoCarga)
        {
            DadosCarga = new DadosCargaInput
            {
                CodigoNaturezaCarga = codigoNaturezaCarga,
                PesoCarga = pesoCarga,
                CodigoTipoCarga = codigoTipoCarga
            };
            return this;
        }

        /// <summary>
        /// Appends one entry per call with only the codes and the distance; the list order is the
        /// call order.
        /// </summary>
        public DeclararOperacaoInput AdicionarOrigemDestino(int codigoOrigem, int codigoDestino, int distanciaKm)
        {
            OrigemDestino.Add(new OrigemDestinoInput
            {
                CodigoMunicipioOrigem = codigoOrigem,
                CodigoMunicipioDestino = codigoDestino,
                DistanciaPercorrida = distanciaKm
            });
            return this;
        }

        public DeclararOperacaoInput AdicionarVeiculo(string placa, string rntrc, string numeroEixos)
        {
            Veiculos.Add(new VeiculoInput { Placa = placa, Rntrc = rntrc, NumeroEixos = numeroEixos });
            return this;
        }

        /// <summary>
        /// Clears Pagamentos and then adds one TipoPagamento 2 entry with the bank fields, so a
        /// later call to either payment method replaces it. The flat TipoPagamento and
        /// CpfCnpjCreditado stay unset.
        /// </summary>
        public DeclararOperacaoInput DefinirPagamentoConta(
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
        /// Follows the same clear-then-add rule, with TipoPagamento 6 and the Pix fields; the bank
        /// fields stay null.
        /// </summary>
        public DeclararOperacaoInput DefinirPagamentoPix(string chavePix, string identificadorPix, string cpfCnpjCreditado)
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

        /// <summary>
        /// Replaces the whole indicator object, so all three flags must be passed even to change
        /// one. Calling it after CargaLotacao overrides that factory's defaults.
        /// </summary>
        public DeclararOperacaoInput DefinirIndicadores(bool altoDesempenho, bool retornoVazio, bool composicaoVeicular)
        {
            IndicadoresOperacionais = new IndicadoresOperacionaisInput
            {
                IndAltoDesempenho = altoDesempenho,
                IndRetornoVazio = retornoVazio,
                ComposicaoVeicular = composicaoVeicular
            };
            return this;
        }
    }

    /// <summary>
    /// This is the entry every AdicionarVeiculo method in these inputs appends; NumeroEixos is kept
    /// as a string, as given.
    /// </summary>
    public class VeiculoInput
    {
        public string Placa { get; set; }
        public string Rntrc { get; set; }
        public string NumeroEixos { get; set; }
    }
}
