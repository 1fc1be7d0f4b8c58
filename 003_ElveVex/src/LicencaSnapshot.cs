/*
 * Carries one validation outcome built by SuporteLicencaService.ValidarAsync: ids, status text,
 * validity flags, due date, origin and message.
 */
using System;

namespace ElveVex
{
    /// <summary>Situação da licença no momento da validação.</summary>
    public sealed class LicencaSnapshot
    {
        public string Produto { get; set; }
        public string Cnpj { get; set; }
        /// <summary>
        /// Holds NAO_CONFIGURADO or ERRO when set locally, otherwise the validator's status value
        /// as text.
        /// </summary>
        public string Status { get; set; }
        public bool ModoTeste { get; set; }
        public bool LicencaValida { get; set; }
        public DateTime? DataVencimento { get; set; }
        public string OrigemValidacao { get; set; }
        public string MachineId { get; set; }
        public string Mensagem { get; set; }
    }
}
