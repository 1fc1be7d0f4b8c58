using Newtonsoft.Json;

namespace ElveVex.Models
{
    /// <summary>Resultado do cadastro do cliente.</summary>
    public sealed class CadastroResultado
    {
        /// <summary>
        /// Set by the server. A response may have this false while Status still reads TESTE or
        /// ATIVO, and the form treats either as released.
        /// </summary>
        [JsonProperty("liberado")] public bool Liberado { get; set; }
        [JsonProperty("status")] public string Status { get; set; }
        [JsonProperty("produto")] public string Produto { get; set; }
        [JsonProperty("dataVencimento")] public string DataVencimento { get; set; }
        [JsonProperty("mensagem")] public string Mensagem { get; set; }

        /// <summary>Busca/cadastro concluído. Pode estar liberado (ATIVO/TESTE) ou bloqueado (VENCIDO).</summary>
        [JsonIgnore] public bool Sucesso { get; set; }
        /// <summary>
        /// Filled locally, not from JSON. When set, the form shows it instead of its generic
        /// failure text.
        /// </summary>
        [JsonIgnore] public string Erro { get; set; }
    }

    /// <summary>Cobrança iniciada na API.</summary>
    public sealed class CobrancaInfo
    {
        [JsonProperty("pagamentoId")] public int PagamentoId { get; set; }
        [JsonProperty("assinaturaId")] public int AssinaturaId { get; set; }
        [JsonProperty("status")] public string Status { get; set; }
        /// <summary>
        /// Decimal keeps the amount exact for display and payment.
        /// </summary>
        [JsonProperty("valor")] public decimal Valor { get; set; }
        [JsonProperty("descricao")] public string Descricao { get; set; }
        /// <summary>
        /// Either Pix field may be absent, depending on what the server returns.
        /// </summary>
        [JsonProperty("pixCopiaECola")] public string PixCopiaECola { get; set; }
        [JsonProperty("qrCodeBase64")] public string QrCodeBase64 { get; set; }
        [JsonProperty("ticketUrl")] public string TicketUrl { get; set; }
        [JsonProperty("paymentIdGateway")] public string PaymentIdGateway { get; set; }
        [JsonProperty("mensagem")] public string Mensagem { get; set; }
        [JsonIgnore] public bool Sucesso { get; set; }
        [JsonIgnore] public string Erro { get; set; }
    }

    /// <summary>Conceder licença de teste ou prorrogar cortesia (cliente sem licença ativa).</summary>
    public sealed class CortesiaInfo
    {
        [JsonProperty("sucesso")] public bool Sucesso { get; set; }
        [JsonProperty("status")] public string Status { get; set; }
        [JsonProperty("dataVencimento")] public string DataVencimento { get; set; }
        [JsonProperty("diasProrrogados")] public int DiasProrrogados { get; set; }
        /// <summary>
        /// Kept as the raw server string, unparsed, like the other date fields here.
        /// </summary>
        [JsonProperty("proximaCortesiaEm")] public string ProximaCortesiaEm { get; set; }
        [JsonProperty("mensagem")] public string Mensagem { get; set; }
        [JsonIgnore] public string Erro { get; set; }
    }

    /// <summary>Plano de assinatura para renovação.</summary>
    public sealed class PlanoInfo
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("descricao")] public string Descricao { get; set; }
        [JsonProperty("valor")] public decimal Valor { get; set; }
        [JsonProperty("diasLiberacao")] public int DiasLiberacao { get; set; }

        /// <summary>
        /// Formats with the current culture's N2, e.g. Valor 49.9 and 30 days gives "Mensal — R$
        /// 49,90 (30 dias)" under pt-BR.
        /// </summary>
        public override string ToString() => $"{Descricao} — R$ {Valor:N2} ({DiasLiberacao} dias)";
    }
}
