using System.Threading;
using ConnectCiOT.Generators;

namespace ConnectCiOT.Services
{
    /// <summary>
    /// Serviço de gerenciamento de IDs CIOT.
    /// Gerencia geração e validação de IDs de forma concorrente.
    ///
    /// Thread-safety: static lock garante que múltiplas threads não recebem IDs duplicados,
    /// mesmo quando coexistem múltiplas instâncias do service.
    ///
    /// Cache de Generator: instância estática compartilhada para o machineId padrão.
    /// </summary>
    public class CiotIdService
    {
        private static readonly object _lock = new object();

        // Instância compartilhada construída uma única vez (machineId "0001" padrão).
        private static readonly CiotIdGenerator _generatorPadrao = new CiotIdGenerator("0001");

        private readonly CiotIdGenerator _generator;

        public CiotIdService(string machineId = "0001")
        {
            // Any other machineId gets a new generator for each service instance, which is not
            // shared with other instances.
            _generator = (machineId == "0001")
                ? _generatorPadrao
                : new CiotIdGenerator(machineId);
        }

        /// <summary>
        /// Gera um ID CIOT.
        /// </summary>
        /// <returns>ID CIOT completo</returns>
        public string Gerar()
        {
            // A single static lock serialises every generation across all instances, including
            // those with different machineIds.
            lock (_lock)
            {
                return _generator.Gerar();
            }
        }

        /// <summary>
        /// Valida a integridade de um ID CIOT.
        /// </summary>
        /// <param name="codigo">ID a validar</param>
        /// <returns>True se o ID é válido</returns>
        public bool Validar(string codigo)
        {
            // Validation does not take the lock.
            return _generator.Validar(codigo);
        }
    }
}
