/*
 * Support phone contact settings carried in SuporteOptions, with a readiness check and full-number
 * formatting.
 */
namespace ElveVex
{
    /// <summary>Contato de suporte (WhatsApp).</summary>
    public sealed class ContatoSuporte
    {
        public bool Habilitado { get; set; }
        public string Ddi { get; set; } = "55";
        public string Ddd { get; set; }
        public string Numero { get; set; }

        internal bool Valido()
        {
            // Ddi is not checked here because it has a default.
            return Habilitado && !string.IsNullOrWhiteSpace(Ddd) && !string.IsNullOrWhiteSpace(Numero);
        }

        internal string NumeroE164()
        {
            // Joins the trimmed parts with no separators: Ddi " 55", Ddd "11" and Numero
            // "40000000" give "551140000000". A null Ddi becomes "55", but an empty one stays
            // empty, and inner spaces or dashes are kept.
            return (Ddi ?? "55").Trim() + (Ddd ?? "").Trim() + (Numero ?? "").Trim();
        }
    }
}
