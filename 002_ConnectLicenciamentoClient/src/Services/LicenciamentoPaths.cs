/*
 * Resolves the machine-wide folder under CommonApplicationData that holds the installation ID file
 * and the licence cache. Paths are recomputed on every access, and nothing is created until
 * EnsureBaseDir is called, which callers do before writing.
 */
using System;
using System.IO;

namespace ConnectLicenciamento.Client.Services
{
    internal static class LicenciamentoPaths
    {
        public static string BaseDir
        {
            get
            {
                string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                if (string.IsNullOrEmpty(commonAppData))
                {
                    // Used only when the special folder resolves to an empty string.
                    commonAppData = @"C:\ProgramData";
                }
                return Path.Combine(commonAppData, "Connect", "Licenciamento");
            }
        }

        public static string MachineIdFile
        {
            get { return Path.Combine(BaseDir, "machine.id"); }
        }

        public static string CacheFile
        {
            get { return Path.Combine(BaseDir, "licenca_cache.json"); }
        }

        public static void EnsureBaseDir()
        {
            Directory.CreateDirectory(BaseDir);
        }
    }
}
