/*
 * Collects validation messages and reports the result as valid exactly when none were added;
 * Mensagem joins them with CRLF.
 */
using System.Collections.Generic;
using System.Linq;

namespace ConnectCiOT.Validators
{
    public class CiotValidationResult
    {
        public List<string> Erros { get; private set; } = new List<string>();

        public bool Valido
        {
            get
            {
                return !Erros.Any();
            }
        }

        /// <summary>
        /// Null or blank messages are ignored, so they can never make a result invalid.
        /// </summary>
        public void AdicionarErro(string mensagem)
        {
            if (!string.IsNullOrWhiteSpace(mensagem))
                Erros.Add(mensagem);
        }

        public string Mensagem
        {
            get
            {
                return string.Join("\r\n", Erros);
            }
        }
    }
}
