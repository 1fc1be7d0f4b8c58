/*
 * One plan from the product's plan list, deserialized by SuporteApiClient from a JSON array whose
 * field names Newtonsoft matches case-insensitively.
 */
namespace ElveVex.Models
{
    /// <summary>Plano de licença comercializado (alinhado a Licenca.ListarPlanos em V2).</summary>
    public sealed class PlanoInfo
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public int Dias { get; set; }
        public int Qtd { get; set; }
        public string Tipo { get; set; }
        public int Modulos { get; set; }
        public decimal Saas { get; set; }
        public decimal AdicionalModulos { get; set; }
        public decimal AdicionalUsuario { get; set; }
        public string Herda { get; set; }
    }
}
