/*
 * Produces and checks 12-digit codes. Each code joins a 4-digit time part, the 4-digit machine id,
 * a 2-digit per-second counter and 2 check digits from an HMAC-SHA256 over those first ten
 * characters. Validar recomputes the check digits over the first ten characters with the same
 * CalcularHmac and compares.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ConnectCiOT.Generators
{
    public class CiotIdGenerator
    {
        private static readonly DateTime BaseDate = new DateTime(2024, 1, 1);

        private readonly string _machineId;
        private int _sequencial = 0;

        private readonly byte[] _secret =
            Encoding.UTF8.GetBytes("CHAVE_SECRETA_PLACEHOLDER");

        public CiotIdGenerator(string machineId = "0001")
        {
            if (machineId.Length != 4 || !machineId.All(char.IsDigit))
                throw new Exception("MachineId deve possuir 4 dígitos.");

            _machineId = machineId;
        }

        private long _ultimoTimestamp = -1;

        public string Gerar()
        {
            var timestamp = ObterTimestamp();

            // Within one second the counter increments; when the second changes it restarts at 0.
            if (timestamp == _ultimoTimestamp)
            {
                _sequencial++;
            }
            else
            {
                _sequencial = 0;
            }

            _ultimoTimestamp = timestamp;

            // Only the last four digits of the seconds count are kept, and the last two of the
            // counter: seconds 123456789 give 6789, and counter 103 gives 03.
            var timestampCurto = (timestamp % 10000).ToString().PadLeft(4, '0');

            var machineId = _machineId;

            var seq = (_sequencial % 100).ToString().PadLeft(2, '0');

            var baseInput = timestampCurto + machineId + seq;

            var digito = CalcularHmac(baseInput);

            return baseInput + digito;
        }

        public bool Validar(string codigo)
        {
            if (string.IsNullOrWhiteSpace(codigo))
                return false;

            if (codigo.Length != 12)
                return false;

            var baseCalculo = codigo.Substring(0, 10);

            var digitoDoCodigo = codigo.Substring(10, 2);

            var digitoCalculado = CalcularHmac(baseCalculo);

            return digitoDoCodigo == digitoCalculado;
        }

        private long ObterTimestamp()
        {
            return (long)(DateTime.UtcNow - BaseDate).TotalSeconds;
        }

        private string CalcularHmac(string input)
        {
            using (var hmac = new HMACSHA256(_secret))
            {
                var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(input));

                // The XOR of four bytes lies in 0–255, and % 100 maps it to 0–99, so 237 becomes
                // 37 and 5 becomes 05 after padding.
                var digito = (hash[0] ^ hash[1] ^ hash[2] ^ hash[3]) % 100;

                return digito.ToString().PadLeft(2, '0');
            }
        }
    }
}
