/*
 * Cleans input strings: SomenteNumeros keeps only digits and also feeds NormalizarRntrc and the
 * validators' digit counts and comparisons.
 */
using System;
using System.Collections.Generic;

namespace ConnectCiOT.Utils
{
    public static class CiotUtils
    {
        public static string SomenteNumeros(string valor)
        {
            // Null or whitespace input returns unchanged, not as an empty string.
            if (string.IsNullOrWhiteSpace(valor))
                return valor;

            var digits = new List<char>();

            foreach (char c in valor)
            {
                if (char.IsDigit(c))
                    digits.Add(c);
            }

            return new string(digits.ToArray());
        }

        public static string NormalizarRntrc(string rntrc)
        {
            rntrc = SomenteNumeros(rntrc);

            if (string.IsNullOrWhiteSpace(rntrc))
                return rntrc;

            // Only an 8-digit result is padded: '1234-5678' becomes '012345678'.
            if (rntrc.Length != 8)
                return rntrc;

            return "0" + rntrc;
        }

        public static string NormalizarPlaca(string placa)
        {
            if (string.IsNullOrWhiteSpace(placa))
                return placa;

            // ' abc-1234 ' becomes 'ABC1234'.
            return placa.Trim().ToUpper().Replace("-", "");
        }
    }
}
