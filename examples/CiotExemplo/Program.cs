/*
 * Runs one full CIOT operation against the service whose base URL is the first command-line
 * argument. It generates an operation ID, declares a Carga Lotação built from fixed sample data,
 * reads the operation code and year from the declaration's JSON response, then queries and closes
 * that operation. The exit code is 2 when the argument is missing, 1 when a step fails and 0 when
 * all steps succeed.
 */
using System;
using System.Collections.Generic;
using ConnectCiOT.Config;
using ConnectCiOT.Factories;
using ConnectCiOT.Responses;
using ConnectCiOT.Services;
using Newtonsoft.Json.Linq;

namespace CiotExemplo
{
    /// <summary>Declara, consulta e encerra uma Carga Lotação no registro indicado na linha de comando.</summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Uso: CiotExemplo <url base>, ex.: http://127.0.0.1:5080/pefServices/api");
                return 2;
            }

            var config = new CiotConfig { BaseUrlPersonalizada = args[0] };
            var contratante = "11.222.333/0001-81";
            // The ID is generated from the contratante, which is also passed to the factory as the
            // contracting party.
            var idOperacao = new CiotIdOperacaoProvider(config).Gerar(contratante);
            Console.WriteLine("IdOperacaoTransporte: " + idOperacao);

            // Positional sample values are passed to the factory as they stand.
            var declaracao = CiotDeclaracaoFactory.CriarCargaLotacaoContaCorrente(
                "123.456.789-09", "12345678", contratante, "11.444.777/0001-61",
                1500m, DateTime.Today, DateTime.Today.AddDays(3),
                3550308, 3304557, 430, "0101", 12000m, "5",
                new List<CiotVeiculoFactoryInput> { new CiotVeiculoFactoryInput { Placa = "ABC-1D23", Rntrc = "12345678", NumeroEixos = "3" } },
                new CiotPagamentoContaInput { CodigoInstituicaoFinanceira = "001", NumeroAgencia = "1234", NumeroConta = "98765", CpfCnpjCreditado = "123.456.789-09" });
            declaracao.IdOperacaoTransporte = idOperacao;

            var servico = new CiotService(config);
            var declarada = Mostrar("Declarar", servico.DeclararOperacaoResponse(declaracao));
            // The query and close steps need the code returned here, so a failed declaration ends
            // the run with 1.
            if (!declarada.SucessoNegocio) return 1;

            var resposta = JObject.Parse(declarada.JsonResponse);
            var codigo = (string)resposta["CodigoIdentificacaoOperacao"];
            // Falls back to the current year when AnoDeclaracao is missing or null.
            var ano = (int?)resposta["AnoDeclaracao"] ?? DateTime.Today.Year;
            Console.WriteLine("CodigoIdentificacaoOperacao: " + codigo);

            var consultada = Mostrar("Consultar", servico.ConsultarOperacao(codigo, ano));
            var encerrada = Mostrar("Encerrar", servico.EncerrarOperacaoCargaLotacao(codigo, 12000m));
            // The close runs even if the query failed; both must succeed for exit code 0.
            return consultada.SucessoNegocio && encerrada.SucessoNegocio ? 0 : 1;
        }

        private static CiotResponse Mostrar(string etapa, CiotResponse r)
        {
            // Erro is printed only for steps where SucessoNegocio is false.
            Console.WriteLine(etapa + ": SucessoNegocio=" + r.SucessoNegocio + " CodigoAntt=" + r.CodigoAntt + " MensagemAntt=" + r.MensagemAntt
                + (r.SucessoNegocio ? string.Empty : " Erro=" + r.Erro));
            return r;
        }
    }
}
