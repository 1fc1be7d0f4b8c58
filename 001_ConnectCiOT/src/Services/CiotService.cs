/*
 * Builds requests for the CIOT transport-operation endpoints and sends them through two parallel
 * families of calls. One family returns the raw string from CiotHttpClient.PostJson and throws
 * ArgumentException when validation fails. The other returns a CiotResponse from PostJsonResponse
 * and reports validation failures as a response object, without reaching the HTTP client. Each
 * operation first validates its input, through a validator class or, when closing a Carga
 * Fracionada operation, inline. It then builds the request, normalizing documents, RNTRC and
 * plates through CiotUtils, or through MontarDeclaracao or a mapper, and posts it to the matching
 * CiotEndpoints entry. Overloads taking plain parameters wrap them into input objects and delegate
 * to the response-returning methods, all sharing one client created per service instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ConnectCiOT.Config;
using ConnectCiOT.Endpoints;
using ConnectCiOT.Http;
using ConnectCiOT.Inputs;
using ConnectCiOT.Mappers;
using ConnectCiOT.Models;
using ConnectCiOT.Responses;
using ConnectCiOT.Utils;
using ConnectCiOT.Validators;

namespace ConnectCiOT.Services
{
    public class CiotService
    {
        /// <summary>
        /// Configuration kept for the environment name reported in validation failures; the same
        /// object is handed to the HTTP client.
        /// </summary>
        private readonly CiotConfig _config;
        /// <summary>
        /// One client per service instance; every request made by this class goes through it, and
        /// ObterUltimoJsonEnviado reads its last-sent JSON back.
        /// </summary>
        private readonly CiotHttpClient _http;

        /// <summary>
        /// Returns the client's UltimoJsonEnviado as it stands. Calls that fail validation return
        /// before touching the client, so they leave the previous value in place.
        /// </summary>
        public string ObterUltimoJsonEnviado()
        {
            return _http.UltimoJsonEnviado;
        }

        public CiotService(CiotConfig config)
        {
            // A null configuration is rejected here, so later uses of _config and _http can assume
            // both exist.
            _config = config ?? throw new ArgumentNullException(nameof(config));
            // The client receives the same configuration object that this service keeps.
            _http = new CiotHttpClient(_config);
        }

        /// <summary>
        /// Builds the failure result used by the response-returning methods instead of throwing.
        /// Both success flags are false, Erro holds the validator's message and Ambiente the
        /// environment name. StatusHttp stays 0, and the JSON, URL and ANTT fields stay null
        /// because no request was made.
        /// </summary>
        private CiotResponse CriarRespostaValidacao(string mensagem)
        {
            return new CiotResponse
            {
                SucessoHttp = false,
                SucessoNegocio = false,
                Erro = mensagem,
                Ambiente = _config.Ambiente.ToString()
            };
        }

        // Metodos compativeis com documentacao antiga - retornam string (JSON)

        public string ConsultarSituacaoTransportador(ConsultarTransportadorInput input)
        {
            // Validation runs before any normalization, so it sees the caller's raw strings. A
            // failure throws ArgumentException with the validator's message, and nothing is built
            // or sent.
            var validacao = CiotValidator.ValidarConsultaTransportador(input);
            if (!validacao.Valido) throw new ArgumentException(validacao.Mensagem);

            // Both document numbers pass through SomenteNumeros and the RNTRC through
            // NormalizarRntrc, so the endpoint receives the normalized forms rather than the
            // caller's formatting.
            var request = new ConsultarSituacaoTransportadorRequest
            {
                CpfCnpjInteressado = CiotUtils.SomenteNumeros(input.CpfCnpjInteressado),
                CpfCnpjTransportador = CiotUtils.SomenteNumeros(input.CpfCnpjTransportador),
                RNTRCTransportador = CiotUtils.NormalizarRntrc(input.RntrcTransportador)
            };

            // Returns the client's raw string result; ConsultarSituacaoTransportadorResponse posts
            // the same request but returns a CiotResponse.
            return _http.PostJson(CiotEndpoints.ConsultarSituacaoTransportador, request);
        }

        /// <summary>
        /// Same request fields as ConsultarSituacaoTransportador, with a different validator and an
        /// optional list of plates.
        /// </summary>
        public string ConsultarFrotaTransportador(ConsultarTransportadorInput input)
        {
            var validacao = CiotValidator.ValidarConsultaFrota(input);
            if (!validacao.Valido) throw new ArgumentException(validacao.Mensagem);

            var request = new ConsultarFrotaTransportadorRequest
            {
                CpfCnpjInteressado = CiotUtils.SomenteNumeros(input.CpfCnpjInteressado),
                CpfCnpjTransportador = CiotUtils.SomenteNumeros(input.CpfCnpjTransportador),
                RNTRCTransportador = CiotUtils.NormalizarRntrc(input.RntrcTransportador)
            };

            // A null plate list is allowed and adds no plates. Null, empty or whitespace entries
            // are skipped and the rest are normalized, so ["ABC-1234", " ", null] contributes
            // exactly one plate.
            if (input.Placas != null)
            {
                foreach (var placa in input.Placas)
                {
                    if (!string.IsNullOrWhiteSpace(placa))
                        request.Placas.Add(CiotUtils.NormalizarPlaca(placa));
                }
            }

            return _http.PostJson(CiotEndpoints.ConsultarFrotaTransportador, request);
        }

        /// <summary>
        /// Throws on invalid input. Otherwise the body comes from MontarDeclaracao, which
        /// DeclararOperacaoResponse also uses, so both paths send the same JSON for the same input.
        /// </summary>
        public string DeclararOperacao(DeclararOperacaoInput input)
        {
            var validacao = CiotValidator.ValidarDeclaracao(input);
            if (!validacao.Valido) throw new ArgumentException(validacao.Mensagem);

            var request = MontarDeclaracao(input);
            return _http.PostJson(CiotEndpoints.DeclaracaoOperacaoTransporte, request);
        }

        public string CancelarOperacao(CancelarOperacaoInput input)
        {
            var validacao = CiotValidator.ValidarCancelamento(input);
            if (!validacao.Valido) throw new ArgumentException(validacao.Mensagem);

            // Only the operation code is normalized; the cancellation reason is sent exactly as
            // given.
            var request = new CancelamentoOperacaoTransporteRequest
            {
                CodigoIdentificacaoOperacao = CiotUtils.SomenteNumeros(input.CodigoIdentificacaoOperacao),
                MotivoCancelamento = input.MotivoCancelamento
            };

            return _http.PostJson(CiotEndpoints.CancelamentoOperacaoTransporte, request);
        }

        public string ConsultarOperacao(ConsultarOperacaoInput input)
        {
            var validacao = CiotValidator.ValidarConsulta(input);
            if (!validacao.Valido) throw new ArgumentException(validacao.Mensagem);

            // AnoDeclaracao is converted with ToString, so the request carries the year as a
            // string of digits rather than as a number.
            var request = new ConsultarCiotGeradoRequest
            {
                CodigoIdentificacaoOperacao = CiotUtils.SomenteNumeros(input.CodigoIdentificacaoOperacao),
                AnoDeclaracao = input.AnoDeclaracao.ToString()
            };

            return _http.PostJson(CiotEndpoints.ConsultarCiotGerado, request);
        }

        // Metodos de montagem da declaracao

        private DeclaracaoOperacaoTransporteRequest MontarDeclaracao(DeclararOperacaoInput input)
        {
            // Starts the declaration from the flat fields. TipoOperacao is sent as its integer
            // value, and a null DataDeclaracao falls back to the current local time. The trip
            // dates go out as date only, and DataFimViagem stays null when absent. The sections
            // below each prefer the caller's detailed data and fall back to flat fields or fixed
            // defaults.
            var request = new DeclaracaoOperacaoTransporteRequest
            {
                IdOperacaoTransporte = input.IdOperacaoTransporte,
                TipoOperacao = (int)input.TipoOperacao,
                DataDeclaracao = (input.DataDeclaracao ?? DateTime.Now).ToString("yyyy-MM-ddTHH:mm:ss"),
                CpfCnpjContratado = CiotUtils.SomenteNumeros(input.CpfCnpjContratado),
                RNTRCContratado = CiotUtils.NormalizarRntrc(input.RntrcContratado),
                CpfCnpjContratante = CiotUtils.SomenteNumeros(input.CpfCnpjContratante),
                RNTRCContratante = CiotUtils.NormalizarRntrc(input.RntrcContratante),
                CpfCnpjDestinatario = CiotUtils.SomenteNumeros(input.CpfCnpjDestinatario),
                ValorFrete = input.ValorFrete,
                IndContingencia = input.IndContingencia,
                JustificativaContingencia = input.JustificativaContingencia,
                DataInicioViagem = input.DataInicioViagem.ToString("yyyy-MM-dd"),
                DataFimViagem = input.DataFimViagem?.ToString("yyyy-MM-dd")
            };

            // Veiculos
            foreach (var v in input.Veiculos)
            {
                // Vehicles with a null or blank plate are dropped rather than rejected, so two
                // vehicles where one has Placa " " produce a single VeiculoCiot.
                if (!string.IsNullOrWhiteSpace(v.Placa))
                {
                    request.Veiculos.Add(new VeiculoCiot
                    {
                        Placa = CiotUtils.NormalizarPlaca(v.Placa),
                        RNTRC = CiotUtils.NormalizarRntrc(v.Rntrc),
                        NumeroEixos = v.NumeroEixos
                    });
                }
            }

            // Origem/Destino simples ou multiplos
            if (input.OrigemDestino != null && input.OrigemDestino.Count > 0)
            {
                // A non-empty OrigemDestino list wins. Each entry becomes one pair, with its CEPs
                // normalized and its coordinates, distance and trip count copied; the flat origin
                // and destination fields are then ignored.
                foreach (var od in input.OrigemDestino)
                {
                    request.OrigemDestino.Add(new OrigemDestinoCiot
                    {
                        Origem = new LocalidadeCiot
                        {
                            CodigoMunicipioOrigem = od.CodigoMunicipioOrigem,
                            CepOrigem = CiotUtils.SomenteNumeros(od.CepOrigem),
                            LatitudeOrigem = od.LatitudeOrigem,
                            LongitudeOrigem = od.LongitudeOrigem
                        },
                        Destino = new LocalidadeCiot
                        {
                            CodigoMunicipioDestino = od.CodigoMunicipioDestino,
                            CepDestino = CiotUtils.SomenteNumeros(od.CepDestino),
                            LatitudeDestino = od.LatitudeDestino,
                            LongitudeDestino = od.LongitudeDestino
                        },
                        DistanciaPercorrida = od.DistanciaPercorrida,
                        QtdViagens = od.QtdViagens
                    });
                }
            }
            else
            {
                // With a null or empty list, a single pair is built from the flat municipality
                // codes and distance, leaving CEP, coordinates and trip count unset.
                request.OrigemDestino.Add(CriarOrigemDestino(
                    input.CodigoMunicipioOrigem,
                    input.CodigoMunicipioDestino,
                    input.DistanciaPercorrida));
            }

            // Dados da carga
            if (input.DadosCarga != null)
            {
                // A nested DadosCarga object takes precedence over the flat cargo fields and is
                // the only source of the fractional-load contractors list.
                request.DadosCarga = new DadosCargaCiot
                {
                    CodigoNaturezaCarga = input.DadosCarga.CodigoNaturezaCarga,
                    PesoCarga = input.DadosCarga.PesoCarga,
                    CodigoTipoCarga = input.DadosCarga.CodigoTipoCarga,
                    ContratantesCargFrac = input.DadosCarga.ContratantesCargaFracionada
                };
            }
            else
            {
                // Fallback to the flat cargo fields; ContratantesCargFrac stays unset on this
                // path.
                request.DadosCarga = new DadosCargaCiot
                {
                    CodigoNaturezaCarga = input.CodigoNaturezaCarga,
                    PesoCarga = input.PesoCarga,
                    CodigoTipoCarga = input.CodigoTipoCarga
                };
            }

            // Pagamento(s)
            if (input.Pagamentos != null && input.Pagamentos.Count > 0)
            {
                // Each listed payment is copied field by field, and only CpfCnpjCreditado is
                // normalized. IndPagamento, parcel number, due date and amount go out as the
                // caller gave them.
                foreach (var p in input.Pagamentos)
                {
                    request.InfPagamento.Add(new InfPagamentoCiot
                    {
                        TipoPagamento = p.TipoPagamento,
                        CodigoInstituicaoFinanceira = p.CodigoInstituicaoFinanceira,
                        NumeroAgencia = p.NumeroAgencia,
                        NumeroConta = p.NumeroConta,
                        ChavePix = p.ChavePix,
                        CpfCnpjCreditado = CiotUtils.SomenteNumeros(p.CpfCnpjCreditado),
                        CodigoPagamento = p.CodigoPagamento,
                        IdentificadorPix = p.IdentificadorPix,
                        IndPagamento = p.IndPagamento,
                        NumeroParcela = p.NumeroParcela,
                        DataVencimento = p.DataVencimento,
                        ValorParcela = p.ValorParcela
                    });
                }
            }
            else
            {
                // Without a payment list, exactly one payment is sent: the flat payment type and
                // creditor document, with IndPagamento fixed to "0". Bank, account, PIX and parcel
                // fields remain unset.
                request.InfPagamento.Add(new InfPagamentoCiot
                {
                    TipoPagamento = input.TipoPagamento,
                    CpfCnpjCreditado = CiotUtils.SomenteNumeros(input.CpfCnpjCreditado),
                    IndPagamento = "0"
                });
            }

            // Indicadores operacionais
            if (input.IndicadoresOperacionais != null)
            {
                // Caller-supplied indicators are copied unchanged.
                request.InfIndicadoresOperacionais = new InfIndicadoresOperacionaisCiot
                {
                    IndAltoDesempenho = input.IndicadoresOperacionais.IndAltoDesempenho,
                    IndRetornoVazio = input.IndicadoresOperacionais.IndRetornoVazio,
                    ComposicaoVeicular = input.IndicadoresOperacionais.ComposicaoVeicular
                };
            }
            else
            {
                // Defaults used when no indicators are given: not high performance, no empty
                // return, and ComposicaoVeicular set to true.
                request.InfIndicadoresOperacionais = new InfIndicadoresOperacionaisCiot
                {
                    IndAltoDesempenho = false,
                    IndRetornoVazio = false,
                    ComposicaoVeicular = true
                };
            }

            return request;
        }

        /// <summary>
        /// Builds a bare origin/destination pair holding just the two municipality codes and the
        /// distance; MontarDeclaracao calls it only for its fallback case.
        /// </summary>
        private OrigemDestinoCiot CriarOrigemDestino(int codigoMunicipioOrigem, int codigoMunicipioDestino, int distanciaPercorrida)
        {
            return new OrigemDestinoCiot
            {
                Origem = new LocalidadeCiot
                {
                    CodigoMunicipioOrigem = codigoMunicipioOrigem
                },
                Destino = new LocalidadeCiot
                {
                    CodigoMunicipioDestino = codigoMunicipioDestino
                },
                DistanciaPercorrida = distanciaPercorrida
            };
        }

        // Metodos que retornam CiotResponse completo (nova implementacao)

        public CiotResponse DeclararOperacaoResponse(DeclararOperacaoInput input)
        {
            // Same validator and builder as DeclararOperacao. A failed validation returns the
            // failure response instead of throwing, and the post goes through PostJsonResponse.
            var validacao = CiotValidator.ValidarDeclaracao(input);
            if (!validacao.Valido)
                return CriarRespostaValidacao(validacao.Mensagem);

            var request = MontarDeclaracao(input);
            return _http.PostJsonResponse(CiotEndpoints.DeclaracaoOperacaoTransporte, request);
        }

        /// <summary>
        /// Response-returning twin of ConsultarOperacao(ConsultarOperacaoInput), building the
        /// request the same way.
        /// </summary>
        public CiotResponse ConsultarOperacaoResponse(ConsultarOperacaoInput input)
        {
            var validacao = CiotValidator.ValidarConsulta(input);
            if (!validacao.Valido)
                return CriarRespostaValidacao(validacao.Mensagem);

            var request = new ConsultarCiotGeradoRequest
            {
                CodigoIdentificacaoOperacao = CiotUtils.SomenteNumeros(input.CodigoIdentificacaoOperacao),
                AnoDeclaracao = input.AnoDeclaracao.ToString()
            };

            return _http.PostJsonResponse(CiotEndpoints.ConsultarCiotGerado, request);
        }

        /// <summary>
        /// Response-returning twin of CancelarOperacao(CancelarOperacaoInput); the reason is again
        /// sent unchanged.
        /// </summary>
        public CiotResponse CancelarOperacaoResponse(CancelarOperacaoInput input)
        {
            var validacao = CiotValidator.ValidarCancelamento(input);
            if (!validacao.Valido)
                return CriarRespostaValidacao(validacao.Mensagem);

            var request = new CancelamentoOperacaoTransporteRequest
            {
                CodigoIdentificacaoOperacao = CiotUtils.SomenteNumeros(input.CodigoIdentificacaoOperacao),
                MotivoCancelamento = input.MotivoCancelamento
            };

            return _http.PostJsonResponse(CiotEndpoints.CancelamentoOperacaoTransporte, request);
        }

        /// <summary>
        /// Response-returning twin of ConsultarSituacaoTransportador, with the same normalization
        /// of documents and RNTRC.
        /// </summary>
        public CiotResponse ConsultarSituacaoTransportadorResponse(ConsultarTransportadorInput input)
        {
            var validacao = CiotValidator.ValidarConsultaTransportador(input);
            if (!validacao.Valido)
                return CriarRespostaValidacao(validacao.Mensagem);

            var request = new ConsultarSituacaoTransportadorRequest
            {
                CpfCnpjInteressado = CiotUtils.SomenteNumeros(input.CpfCnpjInteressado),
                CpfCnpjTransportador = CiotUtils.SomenteNumeros(input.CpfCnpjTransportador),
                RNTRCTransportador = CiotUtils.NormalizarRntrc(input.RntrcTransportador)
            };

            return _http.PostJsonResponse(CiotEndpoints.ConsultarSituacaoTransportador, request);
        }

        /// <summary>
        /// Response-returning twin of the fleet query. Plates are filtered and normalized here as
        /// well, since both direct calls and the plain-parameter overloads end up in this method.
        /// </summary>
        public CiotResponse ConsultarFrotaTransportadorResponse(ConsultarTransportadorInput input)
        {
            var validacao = CiotValidator.ValidarConsultaFrota(input);
            if (!validacao.Valido)
                return CriarRespostaValidacao(validacao.Mensagem);

            var request = new ConsultarFrotaTransportadorRequest
            {
                CpfCnpjInteressado = CiotUtils.SomenteNumeros(input.CpfCnpjInteressado),
                CpfCnpjTransportador = CiotUtils.SomenteNumeros(input.CpfCnpjTransportador),
                RNTRCTransportador = CiotUtils.NormalizarRntrc(input.RntrcTransportador)
            };

            if (input.Placas != null)
            {
                foreach (var placa in input.Placas)
                {
                    if (!string.IsNullOrWhiteSpace(placa))
                        request.Placas.Add(CiotUtils.NormalizarPlaca(placa));
                }
            }

            return _http.PostJsonResponse(CiotEndpoints.ConsultarFrotaTransportador, request);
        }

        /// <summary>
        /// Private; reached through EncerrarOperacaoCargaLotacao(string, decimal), which wraps its
        /// arguments into the input.
        /// </summary>
        private CiotResponse EncerrarOperacaoCargaLotacaoResponse(EncerrarCargaLotacaoInput input)
        {
            var validacao = CiotValidator.ValidarEncerramentoCargaLotacao(input);
            if (!validacao.Valido)
                return CriarRespostaValidacao(validacao.Mensagem);

            // The weight is formatted with the invariant culture and two decimals, whatever the
            // machine's culture. So 1234.5 is sent as "1234.50" and 12.346 as "12.35".
            var request = new EncerramentoCargaLotacaoRequest
            {
                CodigoIdentificacaoOperacao = CiotUtils.SomenteNumeros(input.CodigoIdentificacaoOperacao),
                DadosCarga = new DadosCargaEncerramentoCiot
                {
                    PesoTotalCarga = input.PesoCarga.ToString("0.00", CultureInfo.InvariantCulture)
                }
            };

            // Load-based closing posts to the same closing endpoint used by the Carga Fracionada
            // and TAC Agregado closings.
            return _http.PostJsonResponse(CiotEndpoints.EncerramentoOperacaoTransporte, request);
        }

        // Metodos alternativos para compatibilidade com documentacao antiga

        public CiotResponse ConsultarOperacao(string codigoIdentificacaoOperacao, int ano)
        {
            // This overload returns CiotResponse, while the ConsultarOperacao taking an input
            // object returns a string. This form therefore reports validation failures as a
            // response rather than an exception.
            var input = new ConsultarOperacaoInput
            {
                CodigoIdentificacaoOperacao = codigoIdentificacaoOperacao,
                AnoDeclaracao = ano
            };

            return ConsultarOperacaoResponse(input);
        }

        public CiotResponse EncerrarOperacaoCargaLotacao(string codigoIdentificacaoOperacao, decimal pesoCarga)
        {
            ConverterPeso(pesoCarga);

            // The code and weight go into the input unchanged; validation and the two-decimal
            // formatting happen in EncerrarOperacaoCargaLotacaoResponse.
            var input = new EncerrarCargaLotacaoInput
            {
                CodigoIdentificacaoOperacao = codigoIdentificacaoOperacao,
                PesoCarga = pesoCarga
            };

            return EncerrarOperacaoCargaLotacaoResponse(input);
        }

        public CiotResponse CancelarOperacao(string codigoIdentificacaoOperacao, string justificativa)
        {
            // Shares its name with CancelarOperacao(CancelarOperacaoInput) but returns
            // CiotResponse; the justification becomes MotivoCancelamento.
            var input = new CancelarOperacaoInput
            {
                CodigoIdentificacaoOperacao = codigoIdentificacaoOperacao,
                MotivoCancelamento = justificativa
            };

            return CancelarOperacaoResponse(input);
        }

        public CiotResponse ConsultarTransportador(string cpfCnpjInteressado, string cpfCnpjTransportador, string rntrcTransportador)
        {
            // Plain-parameter form of the transporter situation query, delegating to
            // ConsultarSituacaoTransportadorResponse.
            var input = new ConsultarTransportadorInput
            {
                CpfCnpjInteressado = cpfCnpjInteressado,
                CpfCnpjTransportador = cpfCnpjTransportador,
                RntrcTransportador = rntrcTransportador
            };

            return ConsultarSituacaoTransportadorResponse(input);
        }

        public CiotResponse ConsultarFrotaTransportador(string cpfCnpjInteressado, string cpfCnpjTransportador, string rntrcTransportador, List<string> placas)
        {
            var input = new ConsultarTransportadorInput
            {
                CpfCnpjInteressado = cpfCnpjInteressado,
                CpfCnpjTransportador = cpfCnpjTransportador,
                RntrcTransportador = rntrcTransportador
            };

            // Non-blank plates are copied into the input's Placas list unchanged;
            // ConsultarFrotaTransportadorResponse filters them again and normalizes them.
            if (placas != null)
            {
                foreach (var placa in placas)
                {
                    if (!string.IsNullOrWhiteSpace(placa))
                        input.Placas.Add(placa);
                }
            }

            return ConsultarFrotaTransportadorResponse(input);
        }

        public CiotResponse ConsultarFrotaTransportador(string cpfCnpjInteressado, string cpfCnpjTransportador, string rntrcTransportador, params string[] placas)
        {
            // Loose plate strings are turned into a list and handled by the List overload; a null
            // array is passed on as a null list, which adds no plates.
            return ConsultarFrotaTransportador(cpfCnpjInteressado, cpfCnpjTransportador, rntrcTransportador, placas != null ? placas.ToList() : null);
        }

        // ---- Carga Fracionada ----

        /// <summary>
        /// Declara uma operacao de Carga Fracionada.
        /// </summary>
        public string DeclararCargaFracionada(CargaFracionadaInput input)
        {
            // Carga Fracionada has its own validator and mapper but posts to the same declaration
            // endpoint as general operations; invalid input throws.
            var validacao = CargaFracionadaValidator.Validar(input);
            if (!validacao.Valido) throw new ArgumentException(validacao.Mensagem);

            // The mapper builds the whole request, so none of MontarDeclaracao's fallbacks or
            // defaults apply here.
            var request = CargaFracionadaMapper.Mapear(input);
            return _http.PostJson(CiotEndpoints.DeclaracaoOperacaoTransporte, request);
        }

        /// <summary>
        /// Declara uma operacao de Carga Fracionada e retorna o CiotResponse completo.
        /// </summary>
        public CiotResponse DeclararCargaFracionadaResponse(CargaFracionadaInput input)
        {
            // Response-returning twin of DeclararCargaFracionada; a validation failure comes back
            // as a response without a request.
            var validacao = CargaFracionadaValidator.Validar(input);
            if (!validacao.Valido)
                return CriarRespostaValidacao(validacao.Mensagem);

            var request = CargaFracionadaMapper.Mapear(input);
            return _http.PostJsonResponse(CiotEndpoints.DeclaracaoOperacaoTransporte, request);
        }

        /// <summary>
        /// Encerra (comunica execucao de) uma operacao de Carga Fracionada.
        /// O documento ANTT exige apenas o codigo identificador da operacao.
        /// </summary>
        public CiotResponse EncerrarOperacaoCargaFracionada(string codigoIdentificacaoOperacao)
        {
            // The code is normalized before the check. If normalization leaves it null or empty,
            // the failure response is returned and nothing is posted.
            var codigo = CiotUtils.SomenteNumeros(codigoIdentificacaoOperacao);
            if (string.IsNullOrEmpty(codigo))
                return CriarRespostaValidacao("Informe o codigo identificador da operacao para encerrar a Carga Fracionada.");

            var request = new EncerramentoCargaFracionadaRequest
            {
                CodigoIdentificacaoOperacao = codigo
            };

            return _http.PostJsonResponse(CiotEndpoints.EncerramentoOperacaoTransporte, request);
        }

        // ---- TAC Agregado ----

        /// <summary>
        /// Declara uma operacao de TAC - Transportador Agregado.
        /// </summary>
        public string DeclararTacAgregado(TacAgregadoInput input)
        {
            // TAC Agregado declarations follow the same order of validate, map and post, each with
            // its own class, and reuse the general declaration endpoint.
            var validacao = TacAgregadoValidator.Validar(input);
            if (!validacao.Valido) throw new ArgumentException(validacao.Mensagem);

            var request = TacAgregadoMapper.Mapear(input);
            return _http.PostJson(CiotEndpoints.DeclaracaoOperacaoTransporte, request);
        }

        /// <summary>
        /// Declara uma operacao de TAC Agregado e retorna o CiotResponse completo.
        /// </summary>
        public CiotResponse DeclararTacAgregadoResponse(TacAgregadoInput input)
        {
            var validacao = TacAgregadoValidator.Validar(input);
            if (!validacao.Valido)
                return CriarRespostaValidacao(validacao.Mensagem);

            var request = TacAgregadoMapper.Mapear(input);
            return _http.PostJsonResponse(CiotEndpoints.DeclaracaoOperacaoTransporte, request);
        }

        /// <summary>
        /// Encerra uma operacao de TAC - Transportador Agregado.
        /// </summary>
        public string EncerrarOperacaoTacAgregado(EncerrarTacAgregadoInput input)
        {
            // Closing a TAC Agregado operation throws on invalid input and posts a body from
            // EncerramentoTacAgregadoMapper to the shared closing endpoint.
            var validacao = EncerramentoTacAgregadoValidator.Validar(input);
            if (!validacao.Valido) throw new ArgumentException(validacao.Mensagem);

            var request = EncerramentoTacAgregadoMapper.Mapear(input);
            return _http.PostJson(CiotEndpoints.EncerramentoOperacaoTransporte, request);
        }

        /// <summary>
        /// Encerra uma operacao de TAC - Transportador Agregado e retorna o CiotResponse completo.
        /// </summary>
        public CiotResponse EncerrarOperacaoTacAgregadoResponse(EncerrarTacAgregadoInput input)
        {
            // Response-returning twin of EncerrarOperacaoTacAgregado, with the same validator and
            // mapper.
            var validacao = EncerramentoTacAgregadoValidator.Validar(input);
            if (!validacao.Valido)
                return CriarRespostaValidacao(validacao.Mensagem);

            var request = EncerramentoTacAgregadoMapper.Mapear(input);
            return _http.PostJsonResponse(CiotEndpoints.EncerramentoOperacaoTransporte, request);
        }

        // ---- Retificacao de Operacao ----

        /// <summary>
        /// Retifica uma operacao de transporte.
        /// </summary>
        public string RetificarOperacao(RetificarOperacaoInput input)
        {
            // Rectification posts to its own endpoint; this string-returning form throws
            // ArgumentException on invalid input.
            var validacao = RetificacaoValidator.Validar(input);
            if (!validacao.Valido) throw new ArgumentException(validacao.Mensagem);

            var request = RetificacaoMapper.Mapear(input);
            return _http.PostJson(CiotEndpoints.RetificacaoOperacaoTransporte, request);
        }

        /// <summary>
        /// Retifica uma operacao de transporte e retorna o CiotResponse completo.
        /// </summary>
        public CiotResponse RetificarOperacaoResponse(RetificarOperacaoInput input)
        {
            // Response-returning twin of RetificarOperacao; a failed validation comes back as a
            // response without contacting the client.
            var validacao = RetificacaoValidator.Validar(input);
            if (!validacao.Valido)
                return CriarRespostaValidacao(validacao.Mensagem);

            var request = RetificacaoMapper.Mapear(input);
            return _http.PostJsonResponse(CiotEndpoints.RetificacaoOperacaoTransporte, request);
        }

        /// <summary>
        /// Parses a weight given as any object into a decimal using the pt-BR culture, returning 0
        /// for null or unparseable input instead of throwing.
        /// </summary>
        private decimal ConverterPeso(object valor)
        {
            if (valor == null)
                return 0;

            // Dots become commas before parsing, because the comma is the decimal separator in
            // pt-BR, so "12.5" becomes "12,5" and parses as 12.5.
            var texto = valor.ToString().Trim().Replace(".", ",");

            // NumberStyles.Any also lets signs, surrounding whitespace and a currency symbol
            // through; text that still fails to parse yields 0.
            if (!decimal.TryParse(texto, NumberStyles.Any, new CultureInfo("pt-BR"), out decimal resultado))
                return 0;

            return resultado;
        }
    }
}
