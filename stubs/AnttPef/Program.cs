// Stand-in do registro CIOT da ANTT (pefServices/api), para testes e exemplos locais.
// Não é o serviço da ANTT: atende em memória os sete caminhos de CiotEndpoints como POSTs JSON.
// Uso: AnttPef.exe http://127.0.0.1:5080/pefServices/api/
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AnttPef
{
    /// <summary>
    /// Runs a single HttpListener loop that handles one request at a time. Atender uses the last
    /// path segment as the service name, requires POST with a JSON object body and hands the body
    /// to one handler per service. Each handler returns a JObject with Codigo and Mensagem, which
    /// is always sent with HTTP 200, so business rejections show only in Codigo. Declared
    /// operations live in the static _operacoes dictionary, keyed by a 16-digit code (a 15-digit
    /// sequence plus a check digit), and last only while the process runs. Cancel, close and
    /// rectify refuse operations that are CANCELADA or ENCERRADA.
    /// </summary>
    internal static class Program
    {
        private const string Sucesso = "200";

        private sealed class Operacao
        {
            public string Codigo;
            public int Ano;
            public int Tipo;
            public string Situacao;
            public JObject Dados;
        }

        private sealed class Transportador
        {
            public string CpfCnpj { get; set; }
            public string Rntrc { get; set; }
            public string Situacao { get; set; }
            public List<string> Placas { get; set; }
        }

        private static readonly Dictionary<string, Operacao> _operacoes = new Dictionary<string, Operacao>();
        private static List<Transportador> _transportadores;
        private static long _sequencia;

        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Uso: AnttPef <prefixo>, ex.: http://127.0.0.1:5080/pefServices/api/");
                return 2;
            }

            var arquivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "transportadores.json");
            _transportadores = JsonConvert.DeserializeObject<List<Transportador>>(File.ReadAllText(arquivo));
            _sequencia = DateTime.UtcNow.Ticks % 1000000000L * 1000;

            var prefixo = args[0].EndsWith("/") ? args[0] : args[0] + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefixo);
            listener.Start();
            Console.WriteLine("AnttPef ouvindo em " + prefixo);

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
                    try { Responder(ctx, 500, new JObject { ["Codigo"] = "500", ["Mensagem"] = "Rejeição: erro interno." }); } catch { }
                }
            }
        }

        private static void Atender(HttpListenerContext ctx)
        {
            var caminho = ctx.Request.Url.AbsolutePath.Trim('/');
            caminho = caminho.Substring(caminho.LastIndexOf('/') + 1);

            if (ctx.Request.HttpMethod != "POST")
            {
                Responder(ctx, 405, Rejeicao("405", "use POST."));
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
                Responder(ctx, 400, Rejeicao("400", "corpo da requisição não é JSON."));
                return;
            }

            JObject resposta;
            switch (caminho)
            {
                case "DeclaracaoOperacaoTransporte": resposta = Declarar(corpo); break;
                case "ConsultarCIOTGerado": resposta = Consultar(corpo); break;
                case "CancelamentoOperacaoTransporte": resposta = Cancelar(corpo); break;
                case "EncerramentoOperacaoTransporte": resposta = Encerrar(corpo); break;
                case "RetificacaoOperacaoTransporte": resposta = Retificar(corpo); break;
                case "ConsultarSituacaoTransportador": resposta = ConsultarTransportador(corpo, false); break;
                case "ConsultarFrotaTransportador": resposta = ConsultarTransportador(corpo, true); break;
                default:
                    Responder(ctx, 404, Rejeicao("404", "serviço " + caminho + " não existe."));
                    return;
            }

            Console.WriteLine(caminho + " -> " + resposta["Codigo"]);
            Responder(ctx, 200, resposta);
        }

        private static JObject Declarar(JObject corpo)
        {
            var tipo = (int?)corpo["TipoOperacao"] ?? 0;
            if (tipo < 1 || tipo > 3)
                return Rejeicao("401", "TipoOperacao deve ser 1, 2 ou 3.");

            var obrigatorios = new List<string> { "IdOperacaoTransporte", "CpfCnpjContratado", "RNTRCContratado", "CpfCnpjContratante" };
            if (tipo != 3) obrigatorios.Add("CpfCnpjDestinatario");
            foreach (var campo in obrigatorios)
            {
                if (string.IsNullOrWhiteSpace((string)corpo[campo]))
                    return Rejeicao("402", campo + " não informado.");
            }

            var ano = DateTime.Now.Year;
            DateTime data;
            if (DateTime.TryParse((string)corpo["DataDeclaracao"], out data)) ano = data.Year;

            var numero = (++_sequencia % 1000000000000000L).ToString("D15");
            var op = new Operacao
            {
                Codigo = numero + DigitoVerificador(numero),
                Ano = ano,
                Tipo = tipo,
                Situacao = "DECLARADA",
                Dados = corpo
            };
            _operacoes[op.Codigo] = op;

            var r = Ok("Operação de transporte declarada com sucesso.");
            r["CodigoIdentificacaoOperacao"] = op.Codigo;
            r["AnoDeclaracao"] = op.Ano;
            return r;
        }

        private static JObject Consultar(JObject corpo)
        {
            Operacao op;
            var erro = Localizar(corpo, out op);
            if (erro != null) return erro;

            int ano;
            if (!int.TryParse((string)corpo["AnoDeclaracao"], out ano) || ano != op.Ano)
                return Rejeicao("404", "operação não encontrada para o ano informado.");

            var r = Ok("Consulta realizada com sucesso.");
            r["CodigoIdentificacaoOperacao"] = op.Codigo;
            r["AnoDeclaracao"] = op.Ano;
            r["TipoOperacao"] = op.Tipo;
            r["Situacao"] = op.Situacao;
            r["Operacao"] = op.Dados;
            return r;
        }

        private static JObject Cancelar(JObject corpo)
        {
            Operacao op;
            var erro = LocalizarAberta(corpo, out op);
            if (erro != null) return erro;
            if (string.IsNullOrWhiteSpace((string)corpo["MotivoCancelamento"]))
                return Rejeicao("402", "MotivoCancelamento não informado.");

            op.Situacao = "CANCELADA";
            op.Dados["MotivoCancelamento"] = corpo["MotivoCancelamento"];
            return Ok("Operação de transporte cancelada com sucesso.");
        }

        private static JObject Encerrar(JObject corpo)
        {
            Operacao op;
            var erro = LocalizarAberta(corpo, out op);
            if (erro != null) return erro;

            if (op.Tipo == 1 && string.IsNullOrWhiteSpace((string)corpo.SelectToken("DadosCarga.PesoTotalCarga")))
                return Rejeicao("402", "DadosCarga.PesoTotalCarga não informado no encerramento de Carga Lotação.");
            if (op.Tipo == 3 && !((corpo["OrigemDestino"] as JArray)?.Count > 0))
                return Rejeicao("402", "OrigemDestino não informado no encerramento de TAC-Agregado.");

            op.Situacao = "ENCERRADA";
            op.Dados["Encerramento"] = corpo;
            return Ok("Operação de transporte encerrada com sucesso.");
        }

        private static JObject Retificar(JObject corpo)
        {
            Operacao op;
            var erro = LocalizarAberta(corpo, out op);
            if (erro != null) return erro;
            if (op.Tipo == 1)
                return Rejeicao("121", "não é permitido retificar operação de Carga Lotação (regra B121).");

            foreach (var campo in corpo.Properties().Where(p => p.Name != "CodigoIdentificacaoOperacao"))
                op.Dados[campo.Name] = campo.Value.DeepClone();
            op.Situacao = "RETIFICADA";
            return Ok("Operação de transporte retificada com sucesso.");
        }

        private static JObject ConsultarTransportador(JObject corpo, bool frota)
        {
            var cpfCnpj = (string)corpo["CpfCnpjTransportador"];
            var rntrc = (string)corpo["RNTRCTransportador"];
            if (string.IsNullOrWhiteSpace((string)corpo["CpfCnpjInteressado"]) || string.IsNullOrWhiteSpace(cpfCnpj) || string.IsNullOrWhiteSpace(rntrc))
                return Rejeicao("402", "CpfCnpjInteressado, CpfCnpjTransportador e RNTRCTransportador são obrigatórios.");

            var t = _transportadores.FirstOrDefault(x => x.CpfCnpj == cpfCnpj);
            if (t == null)
                return Rejeicao("404", "transportador " + cpfCnpj + " não encontrado.");
            if (t.Rntrc != rntrc)
                return Rejeicao("403", "RNTRC " + rntrc + " não pertence ao transportador.");

            var r = Ok("Consulta realizada com sucesso.");
            r["CpfCnpjTransportador"] = t.CpfCnpj;
            r["RNTRCTransportador"] = t.Rntrc;
            r["SituacaoTransportador"] = t.Situacao;
            if (frota)
            {
                var placas = corpo["Placas"] as JArray;
                if (placas == null || placas.Count == 0)
                    return Rejeicao("402", "Placas não informadas.");
                r["Placas"] = new JArray(placas.Select(p => new JObject
                {
                    ["Placa"] = p,
                    ["PertenceAoTransportador"] = t.Placas.Contains((string)p)
                }));
            }
            return r;
        }

        private static JObject Localizar(JObject corpo, out Operacao op)
        {
            op = null;
            var codigo = (string)corpo["CodigoIdentificacaoOperacao"];
            if (string.IsNullOrWhiteSpace(codigo))
                return Rejeicao("402", "CodigoIdentificacaoOperacao não informado.");
            if (!_operacoes.TryGetValue(codigo, out op))
                return Rejeicao("404", "operação " + codigo + " não encontrada.");
            return null;
        }

        private static JObject LocalizarAberta(JObject corpo, out Operacao op)
        {
            var erro = Localizar(corpo, out op);
            if (erro == null && (op.Situacao == "CANCELADA" || op.Situacao == "ENCERRADA"))
                erro = Rejeicao("409", "operação " + op.Codigo + " já está " + op.Situacao + ".");
            return erro;
        }

        private static string DigitoVerificador(string numero)
        {
            int soma = 0;
            for (int i = 0; i < numero.Length; i++)
                soma += (numero[i] - '0') * (i % 8 + 2);
            int resto = soma % 11;
            return (resto < 2 ? 0 : 11 - resto).ToString();
        }

        private static JObject Ok(string mensagem) => new JObject { ["Codigo"] = Sucesso, ["Mensagem"] = mensagem };

        private static JObject Rejeicao(string codigo, string mensagem) =>
            new JObject { ["Codigo"] = codigo, ["Mensagem"] = "Rejeição: " + mensagem };

        private static void Responder(HttpListenerContext ctx, int status, JObject corpo)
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
