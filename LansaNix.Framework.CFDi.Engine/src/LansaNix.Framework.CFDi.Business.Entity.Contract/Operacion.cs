/*
 * This is the envelope for every call to the broker. OperationRequest pairs a header with a
 * payload typed as object. The header's Action names the job to run, and the KnownType lists let
 * the data contract serializer carry each concrete request or result type through the base-typed
 * members.
 */
using System;
using System.Runtime.Serialization;

namespace LansaNix.Framework.CFDi.Business.Entity.Contract
{
    /// <summary>The job a request asks of the broker.</summary>
    public enum Operacion
    {
        /// <summary>
        /// No member has an explicit value, so they number 0 to 12 in declaration order (Create 0,
        /// CFC 12), and inserting a member shifts every later value.
        /// </summary>
        Create,
        CreateStamp,
        CancelaCFDi,
        ReenviarCFDi,
        GeneraVersionImpresa,
        GeneraVersionImpresaAcuse,
        ObtenerEstatus,
        ObtenerSolicitudesPendientes,
        ResponderSolicitud,
        ConsultaReactivacionUUID,
        ConsultaRequestUUID,
        /// <summary>Licence activation.</summary>
        CAC,
        /// <summary>Folio balance.</summary>
        CFC
    }

    public class OperationHeader
    {
        public Operacion Action { get; set; }
        public DateTime DateOperation { get; set; }
        public string UserName { get; set; }
        public string PasswordEncoded { get; set; }
        /// <summary>Schema of RequestData: 1 CFDiRequest, 2 CFDiRequestV2, 3 CFDiRequestV3, 4 CFDiRequestV4.</summary>
        public int Version { get; set; }
    }

    /// <summary>
    /// RequestData is typed as object, so any concrete type placed in it must appear in this list,
    /// and each new request class needs its own attribute here.
    /// </summary>
    [KnownType(typeof(CFDiRequest))]
    [KnownType(typeof(CFDiRequestV2))]
    [KnownType(typeof(CFDiRequestV3))]
    [KnownType(typeof(CFDiRequestV4))]
    [KnownType(typeof(CFDiTimbradoRequest))]
    [KnownType(typeof(CFDiExtraRequest))]
    [KnownType(typeof(CFDiCancelacionRequest))]
    [KnownType(typeof(CFDiCancelacionNuevoEsquemaRequest))]
    [KnownType(typeof(ActivationRequest))]
    public class OperationRequest
    {
        public OperationHeader DataOperation { get; set; }
        public object RequestData { get; set; }
    }

    public class OperationResponse
    {
        /// <summary>
        /// This is declared as the base class, so a consumer must test its runtime type to tell an
        /// ErrorResponse from a job's own answer.
        /// </summary>
        public OperationResult Result { get; set; }
    }

    /// <summary>Base of every answer of the broker; each job answers with its own subclass or an ErrorResponse.</summary>
    [KnownType(typeof(ErrorResponse))]
    [KnownType(typeof(CFDiResponse))]
    [KnownType(typeof(CFDiTimbradoResponse))]
    [KnownType(typeof(CFDiExtraResponse))]
    [KnownType(typeof(CFDiCancelacionResponse))]
    [KnownType(typeof(ActivationResponse))]
    [KnownType(typeof(ConsultaReactivacionUUIDResponse))]
    public class OperationResult
    {
    }

    public class ErrorResponse : OperationResult
    {
        public string ErrorID { get; set; }
        public string Mensaje { get; set; }
    }
}
