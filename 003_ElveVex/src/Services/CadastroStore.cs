/*
 * Stores one registration record per product as indented JSON in a Licenciamento folder under the
 * machine-wide application data directory. The product name is cut down to letters and digits to
 * build the file name, so every method resolves the same path for the same product. Read, save and
 * delete failures are logged and turned into null or false instead of being thrown. Callers
 * therefore treat a missing, empty or corrupt file the same as having no registration.
 */
using System;
using System.IO;
using ElveVex.Utils;
using Newtonsoft.Json;

namespace ElveVex.Services
{
    /// <summary>Persistência do cadastro do licenciado: C:\ProgramData\Connect\Licenciamento\cadastro_{produto}.json</summary>
    public sealed class CadastroStore
    {
        private static string BaseDir
        {
            get
            {
                var pd = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // Without this fallback an empty special-folder result would make Path.Combine
                // produce a relative path.
                if (string.IsNullOrEmpty(pd)) pd = @"C:\ProgramData";
                return Path.Combine(pd, "Connect", "Licenciamento");
            }
        }

        public string Caminho(string produto)
        {
            // Example: produto "Elve-Vex 2" is sanitized to "ElveVex2", giving
            // cadastro_ElveVex2.json; a blank product gives cadastro_produto.json.
            return Path.Combine(BaseDir, "cadastro_" + Sanitizar(produto) + ".json");
        }

        public CadastroLicenciado Ler(string produto)
        {
            try
            {
                var p = Caminho(produto);
                if (!File.Exists(p)) return null;
                var txt = File.ReadAllText(p);
                // A blank file counts as no registration instead of reaching the deserializer.
                if (string.IsNullOrWhiteSpace(txt)) return null;
                return JsonConvert.DeserializeObject<CadastroLicenciado>(txt);
            }
            catch (Exception ex)
            {
                SuporteLog.Erro("CadastroStore.Ler", ex);
                return null;
            }
        }

        public bool Salvar(string produto, CadastroLicenciado dados)
        {
            if (dados == null) return false;
            try
            {
                // WriteAllText does not create missing folders, so the directory is created first
                // on every save.
                Directory.CreateDirectory(BaseDir);
                var p = Caminho(produto);
                // Replaces any existing file in full.
                File.WriteAllText(p, JsonConvert.SerializeObject(dados, Formatting.Indented));
                return true;
            }
            catch (Exception ex)
            {
                SuporteLog.Erro("CadastroStore.Salvar", ex);
                return false;
            }
        }

        public bool Existe(string produto)
        {
            var d = Ler(produto);
            // A record that parses but has a blank Cnpj counts as not registered.
            return d != null && !string.IsNullOrWhiteSpace(d.Cnpj);
        }

        public bool Limpar(string produto)
        {
            try
            {
                var p = Caminho(produto);
                // A file that does not exist is treated as already cleared and returns true.
                if (File.Exists(p)) File.Delete(p);
                return true;
            }
            catch (Exception ex)
            {
                SuporteLog.Erro("CadastroStore.Limpar", ex);
                return false;
            }
        }

        private static string Sanitizar(string produto)
        {
            if (string.IsNullOrWhiteSpace(produto)) return "produto";
            var sb = new System.Text.StringBuilder();
            foreach (var ch in produto)
            {
                if (char.IsLetterOrDigit(ch)) sb.Append(ch);
            }
            // Everything other than letters and digits is dropped, and an empty result falls back
            // to the fixed name. Names such as "A-B" and "AB" therefore map to the same file.
            return sb.Length == 0 ? "produto" : sb.ToString();
        }
    }
}
