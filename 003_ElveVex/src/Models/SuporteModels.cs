/*
 * Define the JSON shapes of the license service replies, with each property mapped to a camelCase
 * name through Newtonsoft.Json. Properties marked JsonIgnore are skipped by serialization, so they
 * hold only what code assigns after deserializing, such as whether the call worked and its error
 * text.
 */
using Newtonsoft.Json;

namespace ElveVex.Models
{
    /// <summary>Resultado do cadastro do cliente.</summary>
    public sealed class CadastroResultado
    {
        [JsonProperty("liberado")] public bool Liberado { get; set; }
        /// <summary>
        /// FormCadastroCliente compares this case-insensitively against TESTE, ATIVO and VENCIDO.
        /// </summary>
        [JsonProperty("status")] public string Status { get; set; }
        [JsonProperty("produto")] public string Produto { get; set; }
        /// <summary>
        /// Kept as a string and shown verbatim to the user.
        /// </summary>
        [JsonProperty("dataVencimento")] public string DataVencimento { get; set; }
        [JsonProperty("mensagem")] public string Mensagem { get; set; }

        /// <summary>Busca/cadastro concluído. Pode estar liberado (ATIVO/TESTE) ou bloqueado (VENCIDO).</summary>
        [JsonIgnore] public bool Sucesso { get; set; }
        /// <summary>
        /// When not blank, FormCadastroCliente shows this text instead of its generic failure
        /// message.
        /// </summary>
        [JsonIgnore] public string Erro { get; set; }
    }

    /// <summary>Conceder licença de teste ou prorrogar cortesia (cliente sem licença ativa).</summary>
    public sealed class CortesiaInfo
    {
        [JsonProperty("sucesso")] public bool Sucesso { get; set; }
        [JsonProperty("status")] public string Status { get; set; }
        [JsonProperty("dataVencimento")] public string DataVencimento { get; set; }
        [JsonProperty("diasProrrogados")] public int DiasProrrogados { get; set; }
        [JsonProperty("proximaCortesiaEm")] public string ProximaCortesiaEm { get; set; }
        [JsonProperty("mensagem")] public string Mensagem { get; set; }
        [JsonIgnore] public string Erro { get; set; }
    }
}
