// Stand-in do servidor de licenciamento e cobrança, para testes e exemplos locais.
// Não é o servidor real: nunca libera uma licença (VENCIDO para quem se cadastrou nesta execução,
// NAO_ENCONTRADA para os demais), não concede cortesia e toda cobrança fica PENDENTE.
// Nenhum argumento ou configuração muda isso.
// Uso: Licenciamento.exe http://127.0.0.1:5090/
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Licenciamento
{
    internal static class Program
    {
        private static readonly Dictionary<string, JObject> _clientes = new Dictionary<string, JObject>();
        private static JArray _planos;
        private static int _ultimaCobranca;

        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Uso: Licenciamento <prefixo>, ex.: http://127.0.0.1:5090/");
                return 2;
            }

            _planos = JArray.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "planos.json")));

            var prefixo = args[0].EndsWith("/") ? args[0] : args[0] + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefixo);
            listener.Start();
            Console.WriteLine("Licenciamento ouvindo em " + prefixo);

            while (true)
            {
                var ctx = listener.GetContext();
                try
                {
                    Atender(ctx);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    try { Responder(ctx, 500, Mensagem("Erro interno.")); } catch { }
                }
            }
        }

        private static void Atender(HttpListenerContext ctx)
        {
            var caminho = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            var metodo = ctx.Request.HttpMethod;
            Console.WriteLine(metodo + " " + caminho);

            var partes = caminho.Split('/');
            if (metodo == "GET" && partes.Length == 5 && partes[1] == "api" && partes[2] == "produtos" && partes[4] == "planos")
            {
                Responder(ctx, 200, _planos);
                return;
            }

            if (metodo != "POST")
            {
                Responder(ctx, 404, Mensagem("Recurso não encontrado."));
                return;
            }

            JObject corpo;
            try
            {
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    corpo = JObject.Parse(reader.ReadToEnd());
            }
            catch (JsonException)
            {
                Responder(ctx, 400, Mensagem("Corpo da requisição não é JSON."));
                return;
            }

            var cnpj = SoDigitos((string)corpo["cnpj"]);
            var produto = (string)corpo["produto"];
            JObject cliente;
            _clientes.TryGetValue(cnpj, out cliente);

            switch (caminho)
            {
                case "/api/licenca/validar":
                    Responder(ctx, 200, new JObject
                    {
                        ["liberado"] = false,
                        ["status"] = cliente != null ? "VENCIDO" : "NAO_ENCONTRADA",
                        ["produto"] = produto,
                        ["diasOffline"] = 0,
                        ["mensagem"] = cliente != null
                            ? "Licença vencida para o CNPJ " + cnpj + ". Renove para continuar."
                            : "Nenhuma licença encontrada para o CNPJ " + cnpj + "."
                    });
                    return;

                case "/api/clientes":
                    if (cnpj.Length != 14 || string.IsNullOrWhiteSpace((string)corpo["razaoSocial"]))
                    {
                        Responder(ctx, 400, Mensagem("Informe um CNPJ de 14 dígitos e a razão social."));
                        return;
                    }
                    _clientes[cnpj] = new JObject
                    {
                        ["razaoSocial"] = corpo["razaoSocial"],
                        ["email"] = corpo["email"],
                        ["telefone"] = corpo["telefone"],
                        ["machineId"] = corpo["machineId"]
                    };
                    Responder(ctx, 200, new JObject
                    {
                        ["liberado"] = false,
                        ["status"] = "VENCIDO",
                        ["produto"] = produto,
                        ["mensagem"] = "Cliente cadastrado. A licença deste CNPJ está vencida."
                    });
                    return;

                case "/api/licenca/cortesia":
                    if (cliente == null)
                    {
                        Responder(ctx, 404, Mensagem("CNPJ " + cnpj + " não cadastrado."));
                        return;
                    }
                    Responder(ctx, 200, new JObject
                    {
                        ["sucesso"] = false,
                        ["status"] = "VENCIDO",
                        ["mensagem"] = "Cortesia não disponível para este CNPJ."
                    });
                    return;

                case "/api/cobrancas/autosservico":
                    var plano = _planos.FirstOrDefault(p => (int)p["id"] == ((int?)corpo["planoId"] ?? 0));
                    if (plano == null || cliente == null)
                    {
                        Responder(ctx, 400, Mensagem(plano == null ? "Plano não encontrado." : "CNPJ " + cnpj + " não cadastrado."));
                        return;
                    }
                    var id = ++_ultimaCobranca;
                    var valor = (decimal)plano["saas"];
                    Responder(ctx, 200, new JObject
                    {
                        ["cobrancaId"] = id,
                        ["valorCobranca"] = valor,
                        ["vencimentoBoleto"] = DateTime.Today.AddDays(3).ToString("yyyy-MM-dd"),
                        ["statusCobranca"] = "PENDENTE",
                        ["pixCodigo"] = "PIX-LOCAL-COBRANCA-" + id + "-VALOR-" + valor.ToString("0.00", CultureInfo.InvariantCulture)
                    });
                    return;
            }

            Responder(ctx, 404, Mensagem("Recurso não encontrado."));
        }

        private static string SoDigitos(string valor) =>
            new string((valor ?? string.Empty).Where(char.IsDigit).ToArray());

        private static JObject Mensagem(string texto) => new JObject { ["mensagem"] = texto };

        private static void Responder(HttpListenerContext ctx, int status, JToken corpo)
        {
            var bytes = Encoding.UTF8.GetBytes(corpo.ToString(Formatting.None));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
