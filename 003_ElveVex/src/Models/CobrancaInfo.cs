/*
 * Self-service charge reply deserialized by SuporteApiClient, carrying charge ids, amount, due
 * date, boleto, Pix and checkout data, or an error text.
 */
using System;

namespace ElveVex.Models
{
    /// <summary>Resposta de POST /api/cobrancas/autosservico.</summary>
    public sealed class CobrancaInfo
    {
        /// <summary>
        /// Set by the client rather than read from the reply: true for any 2xx response that
        /// deserializes, and false with Erro filled otherwise.
        /// </summary>
        public bool Sucesso { get; set; }
        public int? CobrancaId { get; set; }
        public string AsaasId { get; set; }
        public decimal? ValorCobranca { get; set; }
        public DateTime? VencimentoBoleto { get; set; }
        public string StatusCobranca { get; set; }
        public string BoletoUrl { get; set; }
        public string BoletoLinhaDigitavel { get; set; }
        public string BoletoCodigoBarras { get; set; }
        public string PixCodigo { get; set; }
        public string PixQrImagem { get; set; }
        public string ChekoutUrl { get; set; }
        public string Erro { get; set; }
    }
}
