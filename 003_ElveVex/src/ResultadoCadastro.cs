namespace ElveVex
{
    /// <summary>Resultado do cadastro obrigatório do licenciado.</summary>
    public sealed class ResultadoCadastro
    {
        /// <summary>
        /// True only when the dialog reported a completed registration.
        /// </summary>
        public bool Cadastrado { get; set; }
        /// <summary>
        /// Lets the host tell a refused mandatory registration apart from a plain close.
        /// </summary>
        public bool DesejaSair { get; set; }
    }
}
