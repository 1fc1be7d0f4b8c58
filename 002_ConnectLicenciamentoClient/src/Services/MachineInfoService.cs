/*
 * Supplies the machine name, the user name and a persistent installation ID for each licence
 * request, returning strings rather than throwing. The installation ID is a GUID kept in
 * machine.id, created on first use and reused after that. If the file cannot be read or written,
 * FallbackId derives a GUID from an MD5 hash of the machine and user names, which stays stable for
 * the same pair.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ConnectLicenciamento.Client.Services
{
    public class MachineInfoService
    {
        public string GetMachineName()
        {
            try
            {
                return Environment.MachineName ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        public string GetUserName()
        {
            try
            {
                return Environment.UserName ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        public string GetInstallationId()
        {
            try
            {
                LicenciamentoPaths.EnsureBaseDir();
                string file = LicenciamentoPaths.MachineIdFile;

                if (File.Exists(file))
                {
                    string existente = (File.ReadAllText(file) ?? string.Empty).Trim();
                    // A file holding only whitespace counts as missing, and a new ID overwrites
                    // it.
                    if (!string.IsNullOrEmpty(existente))
                    {
                        return existente;
                    }
                }

                string novoId = Guid.NewGuid().ToString();
                File.WriteAllText(file, novoId);
                return novoId;
            }
            catch
            {
                // Último recurso: ID determinístico derivado do nome/usuário da máquina.
                return FallbackId();
            }
        }

        private string FallbackId()
        {
            try
            {
                string origem = "Connect|" + GetMachineName() + "|" + GetUserName();
                using (MD5 md5 = MD5.Create())
                {
                    byte[] bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(origem));
                    // MD5 yields exactly the 16 bytes that the Guid byte-array constructor
                    // requires.
                    return new Guid(bytes).ToString();
                }
            }
            catch
            {
                return Guid.Empty.ToString();
            }
        }
    }
}
