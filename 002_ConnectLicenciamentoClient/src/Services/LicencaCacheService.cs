/*
 * Persists a single cached licence snapshot as JSON in the shared licensing folder, overwriting
 * the previous snapshot on each save. Both directions swallow every exception: a failed write is
 * ignored, and a missing, blank, unreadable or malformed file loads as null, which LicencaService
 * treats as no matching cache.
 */
using System.IO;
using ConnectLicenciamento.Client.Models;

namespace ConnectLicenciamento.Client.Services
{
    public class LicencaCacheService
    {
        public void Salvar(LicencaCache cache)
        {
            if (cache == null) return;

            try
            {
                LicenciamentoPaths.EnsureBaseDir();
                string json = JsonHelper.Serialize(cache);
                File.WriteAllText(LicenciamentoPaths.CacheFile, json);
            }
            catch
            {
                // Cache é opcional: falhas de gravação não impedem a execução do sistema.
            }
        }

        public LicencaCache Carregar()
        {
            try
            {
                string path = LicenciamentoPaths.CacheFile;
                if (!File.Exists(path)) return null;

                string json = File.ReadAllText(path);
                if (string.IsNullOrWhiteSpace(json)) return null;

                return JsonHelper.Deserialize<LicencaCache>(json);
            }
            catch
            {
                return null;
            }
        }
    }
}
