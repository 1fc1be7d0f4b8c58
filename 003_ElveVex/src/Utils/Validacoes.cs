using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace ElveVex.Utils
{
    /// <summary>Validações de CNPJ, e-mail e telefone (mínimas necessárias para o cadastro de suporte).</summary>
    public static class Validacoes
    {
        /// <summary>Mantém apenas caracteres numéricos da string (ex.: máscara de CNPJ/telefone).</summary>
        public static string SoDigitos(string v)
        {
            if (string.IsNullOrEmpty(v)) return string.Empty;
            return new string(v.Where(char.IsDigit).ToArray());
        }

        /// <summary>Valida CNPJ brasileiro (14 dígitos, dígitos verificadores e algoritmo oficial).</summary>
        public static bool CnpjValido(string cnpj)
        {
            var s = SoDigitos(cnpj);
            if (s.Length != 14) return false;
            // Rejects repeated sequences such as "11111111111111", which would pass the check
            // digits.
            if (s.Distinct().Count() == 1) return false;

            var mult1 = new[] { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            var mult2 = new[] { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };

            var soma = 0;
            for (var i = 0; i < 12; i++) soma += (s[i] - '0') * mult1[i];
            var resto = soma % 11;
            // Remainders 0 and 1 give a digit of 0; otherwise 11 − remainder, e.g. a remainder of
            // 3 gives 8.
            var d1 = resto < 2 ? 0 : 11 - resto;
            if (s[12] - '0' != d1) return false;

            soma = 0;
            // The second digit uses all 13 digits, including the first check digit.
            for (var i = 0; i < 13; i++) soma += (s[i] - '0') * mult2[i];
            resto = soma % 11;
            var d2 = resto < 2 ? 0 : 11 - resto;
            return s[13] - '0' == d2;
        }

        public static bool EmailValido(string email)
        {
            if (string.IsNullOrWhiteSpace(email)) return false;
            email = email.Trim();
            // Requires one @ and a dot in the domain part, with no whitespace; the address is not
            // checked further.
            return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>Telefone com 10 (fixo) ou 11 (celular) dígitos — sem DDI.</summary>
        public static bool TelefoneValido(string telefone)
        {
            var s = SoDigitos(telefone);
            // Ten digits are accepted with no check on the leading digits.
            if (s.Length == 10) return true;
            // s[2] is the first digit after the two-digit DDD.
            if (s.Length == 11 && s[2] == '9') return true; // celular: DDD + 9 dígitos iniciando com 9
            return false;
        }
    }
}
