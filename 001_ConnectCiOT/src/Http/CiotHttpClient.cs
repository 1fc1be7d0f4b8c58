/*
 * Sends objects as JSON by POST to the CIOT service at a custom base URL, or at the environment's
 * host, plus an operation path. PostJson returns the raw response body and throws on transport
 * failure. PostJsonResponse instead records the request, status, body and errors in a CiotResponse
 * and passes it to CiotResponseAnalyzer.Analisar before every return. Both record the serialized
 * JSON in UltimoJsonEnviado and attach the client certificate that ConfigurarCertificado loads on
 * first use and then reuses.
 */
using ConnectCiOT.Config;
using ConnectCiOT.Endpoints;
using ConnectCiOT.Responses;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ConnectCiOT.Http
{
    public class CiotHttpClient
    {
        private readonly CiotConfig _config;
        private X509Certificate2 _certificado;
        /// <summary>
        /// Set before each send, so it holds the last attempted payload even when the request then
        /// fails.
        /// </summary>
        public string UltimoJsonEnviado { get; private set; }

        public CiotHttpClient(CiotConfig config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
        }

        private string MontarUrl(string endpoint)
        {
            // A non-blank BaseUrlPersonalizada overrides the environment. Slashes are trimmed on
            // both sides of the join so exactly one separates them: a base ending in /api/ and the
            // endpoint /Consulta yield .../api/Consulta.
            var baseUrl = !string.IsNullOrWhiteSpace(_config.BaseUrlPersonalizada)
                ? _config.BaseUrlPersonalizada
                : CiotEndpoints.ObterBaseUrl(_config.Ambiente);

            return $"{baseUrl.TrimEnd('/')}/{endpoint.TrimStart('/')}";
        }

        public string PostJson(string endpoint, object dados)
        {
            if (string.IsNullOrWhiteSpace(endpoint))
                throw new ArgumentException("Endpoint não informado.", nameof(endpoint));

            // Null properties are left out of the JSON rather than sent as null.
            var json = JsonConvert.SerializeObject(dados, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });

            UltimoJsonEnviado = json;

            var request = (HttpWebRequest)WebRequest.Create(MontarUrl(endpoint));

            request.Method = "POST";

            // A TimeoutSegundos of 45 gives 45000 ms for both Timeout and ReadWriteTimeout; zero
            // or negative falls back to 120 s, or 120000 ms.
            int timeout = (_config.TimeoutSegundos > 0 ? _config.TimeoutSegundos : 120) * 1000;
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;

            request.ContentType = "application/json";
            request.Accept = "application/json";

            ConfigurarCertificado(request);

            var bytes = Encoding.UTF8.GetBytes(json);
            request.ContentLength = bytes.Length;

            // The body is written outside the try, so failures while opening or writing the
            // request stream reach the caller.
            using (var stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                // With no response at all, as on a timeout, the exception is rethrown; an HTTP
                // error status instead returns its body like a success, so the string alone cannot
                // tell the two apart.
                if (ex.Response == null)
                    throw;

                using (var response = (HttpWebResponse)ex.Response)
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public CiotResponse PostJsonResponse(string endpoint, object dados)
        {
            var result = new CiotResponse();

            // An empty endpoint is reported in the result instead of thrown, and the result still
            // passes through the analyzer.
            if (string.IsNullOrWhiteSpace(endpoint))
            {
                result.SucessoHttp = false;
                result.Erro = "Endpoint não informado.";

                CiotResponseAnalyzer.Analisar(result);

                return result;
            }

            var json = JsonConvert.SerializeObject(dados, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });

            UltimoJsonEnviado = json;

            var url = MontarUrl(endpoint);

            result.Url = url;
            result.JsonRequest = json;
            result.Ambiente = _config.Ambiente.ToString();

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);

                request.Method = "POST";
                // This path uses a fixed 30-second timeout, not TimeoutSegundos.
                request.Timeout = 30000;
                request.ReadWriteTimeout = 30000;
                request.ContentType = "application/json";
                request.Accept = "application/json";

                ConfigurarCertificado(request);

                var bytes = Encoding.UTF8.GetBytes(json);
                request.ContentLength = bytes.Length;

                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    // SucessoHttp is true only here, where GetResponse returned without throwing.
                    result.StatusHttp = (int)response.StatusCode;
                    result.JsonResponse = reader.ReadToEnd();
                    result.SucessoHttp = true;
                    result.Mensagem = response.StatusDescription;

                    CiotResponseAnalyzer.Analisar(result);

                    return result;
                }
            }
            catch (WebException ex)
            {
                result.SucessoHttp = false;
                result.Erro = ex.Message;

                // When the server answered with an error status, its code, body and description
                // are still captured; otherwise only Erro is set.
                if (ex.Response != null)
                {
                    using (var response = (HttpWebResponse)ex.Response)
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        result.StatusHttp = (int)response.StatusCode;
                        result.JsonResponse = reader.ReadToEnd();
                        result.Mensagem = response.StatusDescription;
                    }
                }

                CiotResponseAnalyzer.Analisar(result);

                return result;
            }
            catch (Exception ex)
            {
                result.SucessoHttp = false;
                result.Erro = ex.Message;

                CiotResponseAnalyzer.Analisar(result);

                return result;
            }
        }

        private void ConfigurarCertificado(HttpWebRequest request)
        {
            // Without a certificate path, requests go out with no client certificate.
            if (string.IsNullOrWhiteSpace(_config.CaminhoCertificado))
                return;

            // The certificate file is loaded once per client and its key is not persisted, so
            // requests do not leave key files behind; a wrong password or missing file throws here.
            _certificado = _certificado ?? new X509Certificate2(
                _config.CaminhoCertificado,
                _config.SenhaCertificado,
                X509KeyStorageFlags.MachineKeySet |
                X509KeyStorageFlags.Exportable);

            // The cached certificate is added to each request's own collection.
            request.ClientCertificates.Add(_certificado);
        }
    }
}
