/*
 * Exposes CFDI invoicing operations to COM clients by turning each call into one request to a
 * remote service. Each public method builds an OperationRequest and sends it with
 * Channel.InvokeProcess on a new ServiciosElectronicClient. The request's header carries an
 * Operacion action, the local time, the caller's user and encoded password, and a Version number,
 * and its RequestData carries a payload. The method then sorts the reply by the runtime type of
 * its Result. Errors come back in three styles: a bool with an out OperationResult, a bool or byte
 * array with an out string, or a returned OperationResult with transport exceptions rethrown. The
 * only state kept between calls is the static PKISigner instance used by GenerarSello.
 */
using LansaNix.Framework.CFDi.Engine.Interfaces;
using System;
using System.Collections.Generic;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LansaNix.Framework.CFDi.Business.Entity.Contract.Services;
using WcfContrib.Client;
using System.Runtime.InteropServices;
using LansaNix.Framework.CFDi.Engine.Client;
using System.IO;
using PS_Factura_Common.Crypto;

namespace LansaNix.Framework.CFDi.Engine
{
    /// <summary>
    /// These attributes register the class for COM under the PROGID and GUID constants.
    /// AutoDispatch gives late-bound clients an IDispatch class interface, and ComDefaultInterface
    /// makes ICFDi the interface COM clients see by default.
    /// </summary>
    [ComVisible(true)]
    [ProgId(PROGID)]
    [Guid(GUID)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComDefaultInterface(typeof(ICFDi))]
    public sealed class CFDi : ICFDi
    {
        /// <summary>
        /// PROGID and GUID are the identity that registered COM clients bind to. Changing either
        /// one means registering the assembly again and updating every client that creates the
        /// object by ProgId or CLSID.
        /// </summary>
        private const string PROGID = "LansaNix.CFdi.Generacion";
        private const string GUID = "dad3cbbb-3075-49a0-9bd9-a16e622ce030";

        #region GenerarFactura

        #region GenerarPrefactura
        /// <summary>
        /// Obsolete with error set to true makes any C# code compiled against this method fail to
        /// build, but late-bound COM callers can still invoke it. It sends a CFDiRequest with
        /// Version 1 and handles the reply the same way as SolicitarPrefactura.
        /// </summary>
        [ComVisible(true)]
        [Obsolete("Usar GenerarPrefacturaV3",true)]
        public bool GenerarPrefactura(CFDiRequest request, String user, String passwordEncoded, out OperationResult resultado)
        {
            // A new client is created on every call, and nothing in this class reuses a channel
            // from one call to the next.
            var client = new ServiciosElectronicClient();

            // Operacion.Create with a Version number tells the service which request class
            // RequestData holds: 1 for CFDiRequest here, 2 for CFDiRequestV2, 3 or 4 through
            // SolicitarPrefactura.
            var peticion = new OperationRequest
            {
                DataOperation = new OperationHeader
                {
                    Action = Operacion.Create,
                    DateOperation = DateTime.Now,
                    PasswordEncoded = passwordEncoded,
                    UserName = user,
                    Version = 1
                },
                RequestData = request
            };

            // resultado is never null when this method returns. The service's ErrorResponse or
            // CFDiResponse is passed through, and every other outcome becomes a CFDi-9999
            // ErrorResponse in the catch.
            try
            {
                var respuesta = client.Channel.InvokeProcess(peticion);
                if (respuesta.Result is ErrorResponse)
                {
                    // The service's own ErrorResponse is handed back unchanged, so its ErrorID and
                    // Mensaje reach the caller as the service sent them.
                    resultado = respuesta.Result;
                    return false;
                }
                if (respuesta.Result is CFDiResponse)
                {
                    resultado = respuesta.Result;
                    return true;
                }
                // If Result is null, the message ends in "Null Data"; otherwise it ends with the
                // full type name that came back. The catch below turns this throw into the
                // returned ErrorResponse, so it never leaves the method.
                throw new Exception("Error se obtuvo respuesta inesperada:" + (respuesta.Result != null ? respuesta.Result.GetType().FullName : "Null Data"));
            }
            catch (Exception ex)
            {
                // The catch handles transport failures, a null reply (a NullReferenceException on
                // respuesta.Result) and the unexpected-type throw above in the same way: ErrorID
                // CFDi-9999 with the exception's message.
                var res = new ErrorResponse();
                res.ErrorID = "CFDi-9999";
                res.Mensaje = ex.Message;
                resultado = res;
                return false;
            }
        }

        /// <summary>
        /// Obsolete without error only warns, so this still compiles. It sends a CFDiRequestV2 with
        /// Version 2, and the reply handling is the same as in GenerarPrefactura.
        /// </summary>
        [ComVisible(true)]
        [Obsolete("Usar GenerarPrefacturaV3", false)]
        public bool GenerarPrefacturaV2(CFDiRequestV2 request, String user, String passwordEncoded, out OperationResult resultado)
        {
            // A new client for this call only.
            var client = new ServiciosElectronicClient();

            // Version 2 in the header is what marks RequestData as a CFDiRequestV2 for the
            // service.
            var peticion = new OperationRequest
            {
                DataOperation = new OperationHeader
                {
                    Action = Operacion.Create,
                    DateOperation = DateTime.Now,
                    PasswordEncoded = passwordEncoded,
                    UserName = user,
                    Version = 2
                },
                RequestData = request
            };

            // The outcomes are the same as in GenerarPrefactura: true with a CFDiResponse, or
            // false with the service's ErrorResponse or a CFDi-9999 built in the catch.
            try
            {
                var respuesta = client.Channel.InvokeProcess(peticion);
                if (respuesta.Result is ErrorResponse)
                {
                    resultado = respuesta.Result;
                    return false;
                }
                if (respuesta.Result is CFDiResponse)
                {
                    resultado = respuesta.Result;
                    return true;
                }
                // This exception is caught a few lines below and becomes a CFDi-9999 ErrorResponse
                // with this text as Mensaje.
                throw new Exception("Error se obtuvo respuesta inesperada:" + (respuesta.Result != null ? respuesta.Result.GetType().FullName : "Null Data"));
            }
            catch (Exception ex)
            {
                // Any exception, including the unexpected-type throw, ends here with false and a
                // non-null resultado.
                var res = new ErrorResponse();
                res.ErrorID = "CFDi-9999";
                res.Mensaje = ex.Message;
                resultado = res;
                return false;
            }
        }

        /// <summary>
        /// Passes the V3 request and the number 3 to the shared helper. The version number has to
        /// match the request class, because the helper cannot check it.
        /// </summary>
        [ComVisible(true)]
        public bool GenerarPrefacturaV3(CFDiRequestV3 request, String user, String passwordEncoded, out OperationResult resultado)
        {
            // The out parameter is forwarded, so resultado is filled by SolicitarPrefactura.
            return SolicitarPrefactura(request, 3, user, passwordEncoded, out resultado);
        }

        /// <summary>
        /// CFDI 4.0 pre-invoice: the same call as GenerarPrefacturaV3 with a CFDiRequestV4 and Version 4.
        /// </summary>
        [ComVisible(true)]
        public bool GenerarPrefacturaV4(CFDiRequestV4 request, String user, String passwordEncoded, out OperationResult resultado)
        {
            // The version number 4 is what tells the service that the payload is a CFDiRequestV4.
            return SolicitarPrefactura(request, 4, user, passwordEncoded, out resultado);
        }

        /// <summary>
        /// request is typed as object so that the V3 and V4 entry points can share this body. Only
        /// the version argument tells the service how to read it. The method returns true only when
        /// the reply is a CFDiResponse; otherwise it returns false with an ErrorResponse in
        /// resultado.
        /// </summary>
        private bool SolicitarPrefactura(object request, int version, String user, String passwordEncoded, out OperationResult resultado)
        {
            // A new client per call; nothing is kept in a field.
            var client = new ServiciosElectronicClient();

            // The header stamps the local time with DateTime.Now and passes user and
            // passwordEncoded exactly as the caller supplied them.
            var peticion = new OperationRequest
            {
                DataOperation = new OperationHeader
                {
                    Action = Operacion.Create,
                    DateOperation = DateTime.Now,
                    PasswordEncoded = passwordEncoded,
                    UserName = user,
                    Version = version
                },
                RequestData = request
            };

            // The type checks and the catch below give the same three outcomes as in the older
            // GenerarPrefactura methods.
            try
            {
                // The call is synchronous. A failure in the channel surfaces as an exception and
                // is handled by the catch.
                var respuesta = client.Channel.InvokeProcess(peticion);
                if (respuesta.Result is ErrorResponse)
                {
                    // The service's ErrorResponse goes out unchanged, and the method returns
                    // false.
                    resultado = respuesta.Result;
                    return false;
                }
                if (respuesta.Result is CFDiResponse)
                {
                    resultado = respuesta.Result;
                    return true;
                }
                // Example: a reply whose Result is null produces the message "Error se obtuvo
                // respuesta inesperada:Null Data". The catch then delivers that message as Mensaje
                // of a CFDi-9999 ErrorResponse.
                throw new Exception("Error se obtuvo respuesta inesperada:" + (respuesta.Result != null ? respuesta.Result.GetType().FullName : "Null Data"));
            }
            catch (Exception ex)
            {
                // The ErrorID is always CFDi-9999 here, so callers can tell failures raised
                // locally from ErrorIDs that come from the service.
                var res = new ErrorResponse();
                res.ErrorID = "CFDi-9999";
                res.Mensaje = ex.Message;
                resultado = res;
                return false;
            }
        }
        #endregion

        #region GenerarSelloDePrefactura
        /// <summary>
        /// Genera el selo raiz a partir de la cadena original.
        /// </summary>
        /// <param name="cadenaOriginal">Cadena Original.</param>
        /// <param name="certificateB64">Certificado en base 64.</param>
        /// <param name="privateKeyB64">Llave privada en base 64.</param>
        /// <param name="passwordPrivateKeyB64">Passworld de la llave privada en base 64.</param>
        /// <returns>Seco del emsior</returns>
        [ComVisible(true)]
        public string GenerarSello(string cadenaOriginal, string certificateB64, string privateKeyB64, string passwordPrivateKeyB64)
        {
            // sello is reassigned on every path that returns normally. The initial empty string is
            // only a default for the compiler.
            String sello = String.Empty;
            try
            {
                // The shared signer is built from the call's certificate and key and reused by
                // later calls with the same certificate; another certificate builds it anew.
                if (PKISigner.InstanceSigner == null || PKISigner.InstanceCertificate != certificateB64)
                    PKISigner.GenerateInstance(certificateB64, privateKeyB64, passwordPrivateKeyB64, true);

                // The seal is computed over cadenaOriginal exactly as passed in. Nothing is
                // trimmed or re-encoded here.
                sello = PKISigner.InstanceSigner.GenerateSeal(cadenaOriginal);
            }
            catch
            {
                // If creating or using the shared signer throws, this builds a signer for this
                // call only and does not store it, so the next call tries the shared instance
                // again. An exception thrown here is not caught, so GenerarSello, unlike the other
                // methods, can fail straight to the COM caller.
                var signer = new PKISigner(certificateB64, privateKeyB64, passwordPrivateKeyB64, true);
                sello = signer.GenerateSeal(cadenaOriginal);
            }
            return sello;
        }
        #endregion

        #region TimbrarPrefactura

        /// <summary>
        /// Stamping uses Operacion.CreateStamp with Version 1 and a CFDiTimbradoRequest payload.
        /// Only a CFDiTimbradoResponse counts as success; a CFDiResponse here falls through to the
        /// unexpected-type path.
        /// </summary>
        [ComVisible(true)]
        public bool GenerarFactura(CFDiTimbradoRequest request, String user, String passwordEncoded, out OperationResult resultado)
        {
            // A new client for this call.
            var client = new ServiciosElectronicClient();

            var peticion = new OperationRequest
            {
                DataOperation = new OperationHeader
                {
                    Action = Operacion.CreateStamp,
                    DateOperation = DateTime.Now,
                    PasswordEncoded = passwordEncoded,
                    UserName = user,
                    Version = 1
                },
                RequestData = request
            };

            // resultado always ends up non-null, either as the service's reply or as a CFDi-9999
            // ErrorResponse.
            try
            {
                var respuesta = client.Channel.InvokeProcess(peticion);
                if (respuesta.Result is ErrorResponse)
                {
                    resultado = respuesta.Result;
                    return false;
                }
                // This check uses CFDiTimbradoResponse, not the CFDiResponse used by the
                // pre-invoice methods.
                if (respuesta.Result is CFDiTimbradoResponse)
                {
                    resultado = respuesta.Result;
                    return true;
                }
                // This is caught below and reported as CFDi-9999 together with the returned type's
                // name.
                throw new Exception("Error se obtuvo respuesta inesperada:" + (respuesta.Result != null ? respuesta.Result.GetType().FullName : "Null Data"));
            }
            catch (Exception ex)
            {
                // Transport errors and unexpected replies are both reported as false with this
                // ErrorResponse.
                var res = new ErrorResponse();
                res.ErrorID = "CFDi-9999";
                res.Mensaje = ex.Message;
                resultado = res;
                return false;
            }
        }
        #endregion

        #endregion

        #region CancelarFactura
        /// <summary>
        /// Cancela Criterio V1
        /// </summary>
        [ComVisible(true)]
        public bool CancelarFactura(String user, String passwordEncoded, string rfcemisor, String comprobanteId, String folioFactura, out String error)
        {
            // Cancellation version 1 sends a CFDiExtraRequest with an empty Data string. The
            // result is a bool, and the text travels in the out string error.
            var client = new ServiciosElectronicClient();
            // The request, including new Guid(comprobanteId), is built outside the try. A
            // malformed id throws FormatException and a null id throws ArgumentNullException
            // straight to the caller instead of being reported in error.
            var request = new OperationRequest
            {
                DataOperation = new OperationHeader
                {
                    Action = Operacion.CancelaCFDi,
                    DateOperation = DateTime.Now,
                    PasswordEncoded = passwordEncoded,
                    UserName = user,
                    Version = 1
                },
                RequestData = new CFDiExtraRequest
                {
                     ComprobanteID = new Guid(comprobanteId),
                     FolioComprobante = folioFactura,
                     RFCEmisor = rfcemisor,
                     Data=string.Empty
                }
            };
            // Every path that returns normally assigns error again, so this starting value never
            // reaches the caller.
            error = "Error inesperado";
            try
            {
                var reslt = client.Channel.InvokeProcess(request);

                if (reslt.Result is ErrorResponse)
                {
                    var ex = (reslt.Result as ErrorResponse);

                    // Example: ErrorID "E1" and Mensaje "No existe" produce error "E1 No existe"
                    // and a return of false.
                    error = ex.ErrorID + " " + ex.Mensaje;
                    return false;
                }
                if (reslt.Result is CFDiExtraResponse)
                {
                    var ex = (reslt.Result as CFDiExtraResponse);
                    // On this path error carries the service's Data text even when
                    // EstatusOperacion is true. Callers must read the return value, not an empty
                    // error, to know whether the cancellation succeeded.
                    error = ex.Data;
                    return ex.EstatusOperacion;
                }
                // If Result is null, GetType throws a NullReferenceException. The catch then puts
                // that exception's message in error instead of this text.
                error = "Se recibio una respuesta inesperada: "+reslt.Result.GetType().FullName;
                return false;
            }
            catch (Exception ex)
            {
                // Only the exception's Message is kept; its type and inner exceptions are not
                // reported.
                error = ex.Message;
                return false;
            }
        }
        #endregion

        [ComVisible(true)]
        public byte[] GenerarVersionImpresa(String user, String passwordEncoded, string rfcemisor, String comprobanteId, String folioFactura, out String errorReturn)
        {
            // Writes the text "GenerarPDF (0.1)" to a file in the temp folder named with today's
            // date in yyyyMMdd form. WriteAllText replaces the file's contents, so the file holds
            // only the latest marker. This write is outside the try, so an IO failure reaches the
            // caller.
            File.WriteAllText(Path.GetTempPath() + "_SEGUIMIENTO_GENERAPDF" + DateTime.Now.ToString("yyyyMMdd") + ".TXT", "GenerarPDF (0.1)");
            
            // A new client for this call.
            var client = new ServiciosElectronicClient();
            // Data carries the name of the enum member TipoDeDocumentos.VersionImpresa, as
            // produced by ToString. As in CancelarFactura, a bad comprobanteId throws here, before
            // the try.
            var request = new OperationRequest
            {
                DataOperation = new OperationHeader
                {
                    Action = Operacion.GeneraVersionImpresa,
                    DateOperation = DateTime.Now,
                    PasswordEncoded = passwordEncoded,
                    UserName = user,
                    Version = 1
                },
                RequestData = new CFDiExtraRequest
                {
                    ComprobanteID = new Guid(comprobanteId),
                    Data = TipoDeDocumentos.VersionImpresa.ToString(),
                    RFCEmisor = rfcemisor,
                    FolioComprobante = folioFactura
                }
            };
            try
            {
                // This overwrites the earlier marker with 0.2. A file that still says 0.1 means
                // the code failed between the two writes.
                File.WriteAllText(Path.GetTempPath() + "_SEGUIMIENTO_GENERAPDF" + DateTime.Now.ToString("yyyyMMdd") + ".TXT", "GenerarPDF (0.2)");

                // The reply is handled like this: bytes on success, null with a message otherwise.
                var reslt = client.Channel.InvokeProcess(request);

                if (reslt.Result is ErrorResponse)
                {
                    var ex = (reslt.Result as ErrorResponse);
                    // The throw is caught by this method's own catch, so the caller gets null and
                    // errorReturn set to "ErrorID Mensaje".
                    throw new ApplicationException(ex.ErrorID + " " + ex.Mensaje);
                }
                if (reslt.Result is CFDiExtraResponse)
                {
                    var ex = (reslt.Result as CFDiExtraResponse);

                    // EstatusOperacion decides between the document bytes and the service's
                    // message. Both come from the same Data field.
                    if (ex.EstatusOperacion)
                    {
                        errorReturn = String.Empty;
                        // Data is expected to be base64. Invalid base64 throws FormatException,
                        // which the catch turns into null plus that exception's message.
                        return Convert.FromBase64String(ex.Data);
                    }
                    else
                    {
                        // On failure the service's explanation is in Data, and null tells the
                        // caller that no document came back.
                        errorReturn = ex.Data;
                        return null;
                    }
                }
                // A null Result throws at GetType, and the catch reports that exception's message
                // instead of this one.
                errorReturn = "Se recibio una respuesta inesperada: "+reslt.Result.GetType().FullName;
                return null;
            }
            catch (Exception ex)
            {
                // Every failure returns null, so a non-null array always comes with an empty
                // errorReturn.
                errorReturn = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Unlike GenerarVersionImpresa, this method writes no marker file to the temp folder.
        /// </summary>
        [ComVisible(true)]
        public byte[] GenerarVersionImpresaAcuse(String user, String passwordEncoded, string rfcemisor, String comprobanteId, String folioFactura, out String errorReturn)
        {
            // A new client for this call.
            var client = new ServiciosElectronicClient();
            // Same request shape as GenerarVersionImpresa, but with Action
            // GeneraVersionImpresaAcuse.
            var request = new OperationRequest
            {
                DataOperation = new OperationHeader
                {
                    Action = Operacion.GeneraVersionImpresaAcuse,
                    DateOperation = DateTime.Now,
                    PasswordEncoded = passwordEncoded,
                    UserName = user,
                    Version = 1
                },
                RequestData = new CFDiExtraRequest
                {
                    ComprobanteID = new Guid(comprobanteId),
                    Data = TipoDeDocumentos.VersionImpresa.ToString(),
                    RFCEmisor = rfcemisor,
                    FolioComprobante = folioFactura
                }
            };
            try
            {
                // The result handling matches GenerarVersionImpresa: decoded bytes on success,
                // null with a message otherwise.
                var reslt = client.Channel.InvokeProcess(request);

                if (reslt.Result is ErrorResponse)
                {
                    var ex = (reslt.Result as ErrorResponse);
                    // This exception is caught below, so the caller sees null with errorReturn set
                    // to "ErrorID Mensaje".
                    throw new ApplicationException(ex.ErrorID + " " + ex.Mensaje);
                }
                if (reslt.Result is CFDiExtraResponse)
                {
                    var ex = (reslt.Result as CFDiExtraResponse);

                    // When the status is true, Data holds the base64 document; when it is false,
                    // Data holds the service's message.
                    if (ex.EstatusOperacion)
                    {
                        errorReturn = String.Empty;
                        // Invalid base64 throws here and ends in the catch as null.
                        return Convert.FromBase64String(ex.Data);
                    }
                    else
                    {
                        errorReturn = ex.Data;
                        return null;
                    }
                }
                // If Result is null, GetType throws, and the caught exception's message replaces
                // this text.
                errorReturn = "Se recibio una respuesta inesperada: " + reslt.Result.GetType().FullName;
                return null;
            }
            catch (Exception ex)
            {
                // Every failure path returns null.
                errorReturn = ex.Message;
                return null;
            }

        }

        /// <summary>
        /// Resends the invoice to the address passed in email, which goes in the Data field of the
        /// request. The result is only a bool: a service refusal, a transport failure and an
        /// unexpected reply all give false with no message. A malformed comprobanteId still throws,
        /// because the request is built before the try.
        /// </summary>
        [ComVisible(true)]
        public bool ReenviarFactura(string user, string passwordEncoded, string rfcEmisor,  string comprobanteId, string folioFactura, string email)
        {
            // A new client for this call.
            var client = new ServiciosElectronicClient();
            var request = new OperationRequest
            {
                DataOperation = new OperationHeader
                {
                    Action = Operacion.ReenviarCFDi,
                    DateOperation = DateTime.Now,
                    PasswordEncoded = passwordEncoded,
                    UserName = user,
                    Version = 1
                },
                RequestData = new CFDiExtraRequest
                {
                    ComprobanteID = new Guid(comprobanteId),
                    Data = email,
                    RFCEmisor = rfcEmisor,
                    FolioComprobante = folioFactura
                }
            };

            try
            {
                // Only EstatusOperacion from a CFDiExtraResponse can produce true.
                var reslt = client.Channel.InvokeProcess(request);

                if (reslt.Result is ErrorResponse)
                {
                    var ex = (reslt.Result as ErrorResponse);
                    // The thrown message is discarded by the catch below; all the caller sees is
                    // false.
                    throw new ApplicationException(ex.ErrorID + " " + ex.Mensaje);
                }
                if (reslt.Result is CFDiExtraResponse)
                {
                    var ex = (reslt.Result as CFDiExtraResponse);
                    return ex.EstatusOperacion;
                }
                // Any other Result type, or a null Result, falls through to here and gives false
                // without an exception.
                return false;
            }
            catch (Exception)
            {
                // The exception is swallowed, so no failure from the service call leaves this
                // method.
                return false; // Error en la consulta con webservice
            }
        }

        #region Cancelar

        #region Version 2

        /// <summary>
        /// Cancellation version 2 sends the PFX bytes and their password for the single UUID parsed
        /// from comprobanteId. It returns the OperationResult itself instead of a bool with an out
        /// value.
        /// </summary>
        [ComVisible(true)]
        public OperationResult CancelarFactura(String user, String passwordEncoded, string rfcemisor, String comprobanteId, String folioFactura, string passwordPFx, byte[] pfx)
        {
            // A new client for this call.
            var client = new ServiciosElectronicClient();
            var request = new OperationRequest
            {
                DataOperation = new OperationHeader
                {
                    Action = Operacion.CancelaCFDi,
                    DateOperation = DateTime.Now,
                    PasswordEncoded = passwordEncoded,
                    UserName = user,
                    Version = 2
                },
                RequestData = new CFDiCancelacionRequest
                {
                    PasswordPFX = passwordPFx,
                    PFX = pfx,
                    RFC = rfcemisor,
                    UUIDs = new List<Guid>(new Guid[] { new Guid(comprobanteId) })
                }
            };
            try
            {
                var reslt = client.Channel.InvokeProcess(request);

                // The service's ErrorResponse is returned as it came; no ErrorID is rewritten.
                if (reslt.Result is ErrorResponse)
                    return (reslt.Result as ErrorResponse);
                if (reslt.Result is CFDiCancelacionResponse)
                    return (reslt.Result as CFDiCancelacionResponse);

                // The `is` checks are false for a null Result, so a null reply also ends here.
                // This ErrorID is "9999", not the "CFDi-9999" used by the bool-returning methods.
                return new ErrorResponse()
                {
                    ErrorID= "9999",
                    Mensaje= "Se obtuvo un tipo de resultado inesperado contacte a soporte"
                };
            }
            catch (Exception ex)
            {
                // Exceptions are not turned into an ErrorResponse. They propagate, so COM callers
                // of this overload receive them as call failures.
                throw ex;
            }
        }
        #endregion

        #region Version 3

        /// <summary>
        /// The Version 3 overload adds the certificate bytes and leaves the reason, its description
        /// and the replacing UUID null.
        /// </summary>
        [ComVisible(true)]
        public OperationResult CancelarFactura(String user, String passwordEncoded, string rfcemisor, String comprobanteId, String folioFactura, string passwordPFx, byte[] pfx, byte[] cert)
        {
            // folioFactura is not among the arguments passed on.
            return SolicitarCancelacion(3, user, passwordEncoded, rfcemisor, comprobanteId, passwordPFx, pfx, cert, null, null, null);
        }

        /// <summary>
        /// Shared by the Version 3 and 4 overloads. The caller must pair version 3 with null reason
        /// fields and version 4 with the CFDI 4.0 values.
        /// </summary>
        private OperationResult SolicitarCancelacion(int version, String user, String passwordEncoded, string rfcemisor, String comprobanteId, string passwordPFx, byte[] pfx, byte[] cert, string motivo, string descripcionMotivo, string uuidSustitucion)
        {
            // A new client for this call.
            var client = new ServiciosElectronicClient();
            // UUIDs always holds exactly one Guid parsed from comprobanteId. Parsing happens
            // outside the try, so a bad id throws to the caller.
            var request = new OperationRequest
            {
                DataOperation = new OperationHeader
                {
                    Action = Operacion.CancelaCFDi,
                    DateOperation = DateTime.Now,
                    PasswordEncoded = passwordEncoded,
                    UserName = user,
                    Version = version
                },
                RequestData = new CFDiCancelacionRequest
                {
                    PasswordPFX = passwordPFx,
                    PFX = pfx,
                    CERT=cert,
                    RFC = rfcemisor,
                    MotivoCancelacion = motivo,
                    DescripcionMotivo = descripcionMotivo,
                    UUIDSustitucion = uuidSustitucion,
                    UUIDs = new List<Guid>(new Guid[] { new Guid(comprobanteId) })
                }
            };
            try
            {
                // The outcomes are: the service's ErrorResponse, a CFDiCancelacionResponse, or a
                // 9999 ErrorResponse for anything else, including null.
                var reslt = client.Channel.InvokeProcess(request);

                if (reslt.Result is ErrorResponse)
                    return (reslt.Result as ErrorResponse);
                if (reslt.Result is CFDiCancelacionResponse)
                    return (reslt.Result as CFDiCancelacionResponse);

                // This is built locally, so it shows that the service answered with an unexpected
                // type, not that it reported an error.
                return new ErrorResponse()
                {
                    ErrorID = "9999",
                    Mensaje = "Se obtuvo un tipo de resultado inesperado contacte a soporte"
                };
            }
            catch (Exception ex)
            {
                // Transport and other exceptions go on to the caller instead of becoming an
                // ErrorResponse.
                throw ex;
            }
        }
        #endregion

        #region Version 4

        /// <summary>
        /// CFDI 4.0 cancellation: Version 3's request plus the SAT reason (motivo "01".."04"), its description and
        /// the UUID of the replacing invoice, sent with Version 4.
        /// </summary>
        [ComVisible(true)]
        public OperationResult CancelarFactura(String user, String passwordEncoded, string rfcemisor, String comprobanteId, String folioFactura, string passwordPFx, byte[] pfx, byte[] cert, string motivo, string descripcionMotivo, string uuidSustitucion)
        {
            // folioFactura is accepted but not passed on. The three CFDI 4.0 fields are forwarded
            // as given and are not validated here.
            return SolicitarCancelacion(4, user, passwordEncoded, rfcemisor, comprobanteId, passwordPFx, pfx, cert, motivo, descripcionMotivo, uuidSustitucion);
        }
        #endregion

        #region Cancela con nuevo esquema


        /// <summary>
        /// Status query for one invoice: Operacion.ObtenerEstatus with Version 3, expecting a
        /// CFDiCancelacionResponse.
        /// </summary>
        [ComVisible(true)]
        public OperationResult ConsultarEstatusComprobante(String user, String passwordEncoded, string rfcemisor, String comprobanteId, byte[] certificado, byte[] archivoKey, String contrasenya)
        {
            // The type argument sets which successful reply type is accepted.
            return ConsultarComprobante<CFDiCancelacionResponse>(Operacion.ObtenerEstatus, 3, user, passwordEncoded, rfcemisor, comprobanteId, certificado, archivoKey, contrasenya);
        }

        /// <summary>
        /// Asks whether a cancelled invoice may be invoiced again: the answer carries its total and internal folio.
        /// Same request as ConsultarEstatusComprobante.
        /// </summary>
        [ComVisible(true)]
        public OperationResult ConsultaReactivacionUUID(String user, String passwordEncoded, string rfcemisor, String comprobanteId, byte[] certificado, byte[] archivoKey, String contrasenya)
        {
            // Version 4 and ConsultaReactivacionUUIDResponse as the accepted reply type.
            return ConsultarComprobante<ConsultaReactivacionUUIDResponse>(Operacion.ConsultaReactivacionUUID, 4, user, passwordEncoded, rfcemisor, comprobanteId, certificado, archivoKey, contrasenya);
        }

        /// <summary>
        /// Fetches the pre-invoice request an invoice was stamped from (Results.Request, the XML of its
        /// CFDiRequestV4), so a global invoice's tickets can be taken out of it.
        /// </summary>
        [ComVisible(true)]
        public OperationResult ConsultaRequestUUIDReactivarTicketGlobal(String user, String passwordEncoded, string rfcemisor, String comprobanteId, byte[] certificado, byte[] archivoKey, String contrasenya)
        {
            // The action differs from ConsultaReactivacionUUID but the accepted reply type is the
            // same.
            return ConsultarComprobante<ConsultaReactivacionUUIDResponse>(Operacion.ConsultaRequestUUID, 4, user, passwordEncoded, rfcemisor, comprobanteId, certificado, archivoKey, contrasenya);
        }

        /// <summary>
        /// T sets the one success type allowed through. An ErrorResponse is always passed on, and
        /// any other reply becomes a 9999 ErrorResponse. Example: if ConsultaReactivacionUUID
        /// received a CFDiCancelacionResponse, that reply would not match T and the caller would
        /// get 9999.
        /// </summary>
        private OperationResult ConsultarComprobante<T>(Operacion accion, int version, String user, String passwordEncoded, string rfcemisor, String comprobanteId, byte[] certificado, byte[] archivoKey, String contrasenya) where T : OperationResult
        {
            var client = new ServiciosElectronicClient();
            // UUIDRespuestas holds one empty answer next to the one UUID, so both lists have one
            // entry. certificado is sent as CERT and archivoKey as PFX.
            var request = new OperationRequest
            {
                DataOperation = new OperationHeader
                {
                    Action = accion,
                    DateOperation = DateTime.Now,
                    PasswordEncoded = passwordEncoded,
                    UserName = user,
                    Version = version
                },
                RequestData = new CFDiCancelacionNuevoEsquemaRequest
                {
                    RFC = rfcemisor,
                    UUIDs = new List<Guid>(new Guid[] { new Guid(comprobanteId) }),
                    UUIDRespuestas=new List<string>(new String[] {String.Empty}),
                    CERT = certificado,
                    PFX = archivoKey,
                    PasswordPFX = contrasenya

                }
            };
            try
            {
                // Any exception from the call is rethrown by the catch below.
                var reslt = client.Channel.InvokeProcess(request);

                if (reslt.Result is ErrorResponse)
                    return (reslt.Result as ErrorResponse);
                // The `is T` check is false for a null Result, so a null reply also becomes the
                // 9999 response.
                if (reslt.Result is T)
                    return (reslt.Result as T);

                return new ErrorResponse()
                {
                    ErrorID = "9999",
                    Mensaje = "Se obtuvo un tipo de resultado inesperado contacte a soporte"
                };
            }
            catch (Exception ex)
            {
                // Exceptions reach the caller, as in the cancellation methods.
                throw ex;
            }
        }

        /// <summary>
        /// Lists pending cancellation requests for an RFC. It sends no UUIDs and no PFX or
        /// password, only the RFC, with Version 3.
        /// </summary>
        [ComVisible(true)]
        public OperationResult ConsultarPeticionesPendientes(String user, String passwordEncoded, string rfcemisor)
        {
            // A new client for this call.
            var client = new ServiciosElectronicClient();
            var request = new OperationRequest
            {
                DataOperation = new OperationHeader
                {
                    Action = Operacion.ObtenerSolicitudesPendientes,
                    DateOperation = DateTime.Now,
                    PasswordEncoded = passwordEncoded,
                    UserName = user,
                    Version = 3
                },
                RequestData = new CFDiCancelacionRequest
                {
                    PasswordPFX = null,
                    PFX = null,
                    RFC = rfcemisor,
                    UUIDs = new List<Guid>()
                }
            };
            try
            {
                // A CFDiCancelacionResponse is the only reply type accepted as success.
                var reslt = client.Channel.InvokeProcess(request);

                if (reslt.Result is ErrorResponse)
                    return (reslt.Result as ErrorResponse);
                if (reslt.Result is CFDiCancelacionResponse)
                    return (reslt.Result as CFDiCancelacionResponse);

                // An unexpected or null Result gives this 9999 ErrorResponse rather than an
                // exception.
                return new ErrorResponse()
                {
                    ErrorID = "9999",
                    Mensaje = "Se obtuvo un tipo de resultado inesperado contacte a soporte"
                };
            }
            catch (Exception ex)
            {
                // Transport exceptions reach the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Sends answers to pending cancellation requests. uuids and respuestas go into the request
        /// as given, and nothing here checks that they are non-null or the same length.
        /// </summary>
        [ComVisible(true)]
        public OperationResult ResponderSolicitudCancelacion(String user, String passwordEncoded, string rfcEmisor, List<Guid> uuids, List<string> respuestas, byte [] cer, byte [] pfx, string passwordPFx)
        {
            // A new client for this call.
            var client = new ServiciosElectronicClient();
            var request = new OperationRequest
            {
                DataOperation = new OperationHeader
                {
                    Action = Operacion.ResponderSolicitud,
                    DateOperation = DateTime.Now,
                    PasswordEncoded = passwordEncoded,
                    UserName = user,
                    Version = 3
                },
                RequestData = new CFDiCancelacionNuevoEsquemaRequest
                {
                    RFC = rfcEmisor,
                    UUIDs = uuids,
                    UUIDRespuestas = respuestas,
                    CERT = cer,
                    PFX = pfx,
                    PasswordPFX = passwordPFx
                }
            };
            try
            {
                // The result handling matches ConsultarPeticionesPendientes: ErrorResponse,
                // CFDiCancelacionResponse, or 9999.
                var reslt = client.Channel.InvokeProcess(request);

                if (reslt.Result is ErrorResponse)
                    return (reslt.Result as ErrorResponse);
                if (reslt.Result is CFDiCancelacionResponse)
                    return (reslt.Result as CFDiCancelacionResponse);

                // Both an unexpected and a null Result end here.
                return new ErrorResponse()
                {
                    ErrorID = "9999",
                    Mensaje = "Se obtuvo un tipo de resultado inesperado contacte a soporte"
                };
            }
            catch (Exception ex)
            {
                // Exceptions are rethrown to the caller.
                throw ex;
            }
        }

        #endregion

        #endregion

    }
}
