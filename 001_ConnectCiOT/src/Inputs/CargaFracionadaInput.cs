/*
 * Assembles the data of a CargaFracionada operation through chained calls on one mutable object.
 * Novo starts the chain, and each Definir or Adicionar method writes fields and returns the same
 * instance, so the calls can be made in any order. Definir methods replace whatever they set,
 * while Adicionar methods append to the Veiculos and OrigemDestino lists. Freight value, dates and
 * contingency fields have no builder method and are assigned directly.
 */
using System;
using System.Collections.Generic;
using ConnectCiOT.Enums;

namespace ConnectCiOT.Inputs
{
    public class CargaFracionadaInput
    {
        /// <summary>
        /// This initializer already sets CargaFracionada, so an object made with new has the same
        /// type as one made by Novo.
        /// </summary>
        public TipoOperacaoCiot TipoOperacao { get; set; } = TipoOperacaoCiot.CargaFracionada;
        public string IdOperacaoTransporte { get; set; }
        public string CpfCnpjContratado { get; set; }
        public string RntrcContratado { get; set; }
        public string CpfCnpjContratante { get; set; }
        public string RntrcContratante { get; set; }
        public string CpfCnpjDestinatario { get; set; }
        public decimal ValorFrete { get; set; }
        public DateTime? DataDeclaracao { get; set; }
        public bool IndContingencia { get; set; }
        public string JustificativaContingencia { get; set; }
        /// <summary>
        /// This is a non-nullable DateTime, so if it is never set it is DateTime.MinValue, not
        /// null, unlike DataFimViagem.
        /// </summary>
        public DateTime DataInicioViagem { get; set; }
        public DateTime? DataFimViagem { get; set; }
        public DadosCargaInput DadosCarga { get; set; }
        /// <summary>
        /// The three lists start empty, so the Adicionar and Definir methods add to them without
        /// null checks unless a caller assigns null.
        /// </summary>
        public List<VeiculoInput> Veiculos { get; set; } = new List<VeiculoInput>();
        public List<OrigemDestinoInput> OrigemDestino { get; set; } = new List<OrigemDestinoInput>();
        public List<PagamentoInput> Pagamentos { get; set; } = new List<PagamentoInput>();

        /// <summary>
        /// Sets only values the initializers already give, so the result equals a plain new
        /// CargaFracionadaInput().
        /// </summary>
        public static CargaFracionadaInput Novo()
        {
            return new CargaFracionadaInput
            {
                TipoOperacao = TipoOperacaoCiot.CargaFracionada,
                IndContingencia = false
            };
        }

        public CargaFracionadaInput DefinirContratado(string cpfCnpj, string rntrc)
        {
            CpfCnpjContratado = cpfCnpj;
            RntrcContratado = rntrc;
            return this;
        }

        /// <summary>
        /// rntrc defaults to null, so a call without it clears an RNTRC set by an earlier call.
        /// </summary>
        public CargaFracionadaInput DefinirContratante(string cpfCnpj, string rntrc = null)
        {
            CpfCnpjContratante = cpfCnpj;
            RntrcContratante = rntrc;
            return this;
        }

        public CargaFracionadaInput DefinirDestinatario(string cpfCnpj)
        {
            CpfCnpjDestinatario = cpfCnpj;
            return this;
        }

        /// <summary>
        /// Replaces DadosCarga with a new object on each call, so contractors from an earlier call
        /// are lost. A null list is ignored, blank or whitespace entries are dropped and duplicates
        /// are kept; for example, {"A", " ", null, "A"} gives ["A", "A"].
        /// </summary>
        public CargaFracionadaInput DefinirCarga(string codigoNaturezaCarga, decimal pesoCarga, string codigoTipoCarga, IEnumerable<string> contratantesCargaFracionada)
        {
            DadosCarga = new DadosCargaInput
            {
                CodigoNaturezaCarga = codigoNaturezaCarga,
                PesoCarga = pesoCarga,
                CodigoTipoCarga = codigoTipoCarga
            };

            if (contratantesCargaFracionada != null)
            {
                foreach (var cpfCnpj in contratantesCargaFracionada)
                {
                    if (!string.IsNullOrWhiteSpace(cpfCnpj))
                    {
                        DadosCarga.ContratantesCargaFracionada.Add(cpfCnpj);
                    }
                }
            }

            return this;
        }

        /// <summary>
        /// Appends one entry per call, in call order, with no duplicate check. Only the two Codigo
        /// fields and the distance are set; CEP, coordinates and QtdViagens stay null.
        /// </summary>
        public CargaFracionadaInput AdicionarOrigemDestino(int codigoOrigem, int codigoDestino, int distanciaKm)
        {
            OrigemDestino.Add(new OrigemDestinoInput
            {
                CodigoMunicipioOrigem = codigoOrigem,
                CodigoMunicipioDestino = codigoDestino,
                DistanciaPercorrida = distanciaKm
            });
            return this;
        }

        public CargaFracionadaInput AdicionarVeiculo(string placa, string rntrc, string numeroEixos)
        {
            Veiculos.Add(new VeiculoInput { Placa = placa, Rntrc = rntrc, NumeroEixos = numeroEixos });
            return this;
        }

        /// <summary>
        /// Clears Pagamentos first, so afterwards the list holds only this entry: TipoPagamento 2
        /// with the bank fields. The Pix fields, CodigoPagamento and the parcel fields stay null.
        /// </summary>
        public CargaFracionadaInput DefinirPagamentoConta(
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
        /// Also clears the list first, so whichever payment method runs last wins. This one stores
        /// TipoPagamento 6 with the Pix key and identifier and leaves the bank fields null.
        /// </summary>
        public CargaFracionadaInput DefinirPagamentoPix(string chavePix, string identificadorPix, string cpfCnpjCreditado)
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
