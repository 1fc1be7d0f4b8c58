// Stand-in da GeradorCIOTShared.dll que CiotIdOperacaoProvider carrega por reflexão.
// Não é a DLL distribuída para o registro CIOT: gera um IdOperacaoTransporte local a partir
// dos dígitos do documento e do instante, sem repetir entre duas chamadas do mesmo processo.
using System;
using System.Linq;

namespace GeradorCIOTShared
{
    public class GeradorCIOTService_v3
    {
        private static readonly object _lock = new object();
        private static long _ultimoInstante;

        public string GerarCIOT(string cpfCnpj)
        {
            var digitos = new string((cpfCnpj ?? string.Empty).Where(char.IsDigit).ToArray());
            if (digitos.Length == 0)
                throw new ArgumentException("CPF/CNPJ sem dígitos.", nameof(cpfCnpj));

            long instante;
            lock (_lock)
            {
                // Milissegundos desde 2000; duas chamadas no mesmo milissegundo avançam um.
                instante = Math.Max((DateTime.UtcNow - new DateTime(2000, 1, 1)).Ticks / TimeSpan.TicksPerMillisecond, _ultimoInstante + 1);
                _ultimoInstante = instante;
            }

            return digitos + instante.ToString("D13");
        }
    }
}
