/*
 * COM contract through which a sales system reaches the invoicing broker: pre-invoices in four
 * request schemas, the seal of a cadena original, stamping, cancellation, printed versions,
 * resending and status queries. Every method takes the broker user and an encoded password. Each
 * one reports either as a bool with an out OperationResult or error text, or by returning an
 * OperationResult. The interface is IDispatch and its members carry no DispId attributes, so
 * member order feeds the exported type library; new members belong at the end.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace LansaNix.Framework.CFDi.Engine.Interfaces
{
    /// <summary>COM default interface of CFDi: the broker jobs a sales system calls.</summary>
    [ComVisible(true)]
    [Guid("5c0f7a3e-2d4b-4f3a-9a1e-6b8d2c4e7f10")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICFDi
    {
        /// <summary>
        /// The true flag makes any .NET call to this member a compile error, while the member keeps
        /// its place in the interface for COM; GenerarPrefacturaV3 is the replacement the message
        /// names.
        /// </summary>
        [Obsolete("Usar GenerarPrefacturaV3", true)]
        bool GenerarPrefactura(CFDiRequest request, String user, String passwordEncoded, out OperationResult resultado);
        /// <summary>
        /// V2, V3 and V4 take the request classes of schemas 2, 3 and 4 (CFDI 3.2, 3.3 and 4.0);
        /// each answers true or false and leaves the detail in resultado.
        /// </summary>
        bool GenerarPrefacturaV2(CFDiRequestV2 request, String user, String passwordEncoded, out OperationResult resultado);
        bool GenerarPrefacturaV3(CFDiRequestV3 request, String user, String passwordEncoded, out OperationResult resultado);
        bool GenerarPrefacturaV4(CFDiRequestV4 request, String user, String passwordEncoded, out OperationResult resultado);
        string GenerarSello(string cadenaOriginal, string certificateB64, string privateKeyB64, string passwordPrivateKeyB64);
        bool GenerarFactura(CFDiTimbradoRequest request, String user, String passwordEncoded, out OperationResult resultado);
        bool CancelarFactura(String user, String passwordEncoded, string rfcemisor, String comprobanteId, String folioFactura, out String error);
        /// <summary>
        /// COM has no overloads, so the type library exporter gives the later CancelarFactura
        /// members decorated names (CancelarFactura_2, _3, _4) in declaration order, and late-bound
        /// callers must use those names; keep their order.
        /// </summary>
        OperationResult CancelarFactura(String user, String passwordEncoded, string rfcemisor, String comprobanteId, String folioFactura, string passwordPFx, byte[] pfx);
        OperationResult CancelarFactura(String user, String passwordEncoded, string rfcemisor, String comprobanteId, String folioFactura, string passwordPFx, byte[] pfx, byte[] cert);
        OperationResult CancelarFactura(String user, String passwordEncoded, string rfcemisor, String comprobanteId, String folioFactura, string passwordPFx, byte[] pfx, byte[] cert, string motivo, string descripcionMotivo, string uuidSustitucion);
        byte[] GenerarVersionImpresa(String user, String passwordEncoded, string rfcemisor, String comprobanteId, String folioFactura, out String errorReturn);
        byte[] GenerarVersionImpresaAcuse(String user, String passwordEncoded, string rfcemisor, String comprobanteId, String folioFactura, out String errorReturn);
        bool ReenviarFactura(string user, string passwordEncoded, string rfcEmisor, string comprobanteId, string folioFactura, string email);
        OperationResult ConsultarEstatusComprobante(String user, String passwordEncoded, string rfcemisor, String comprobanteId, byte[] certificado, byte[] archivoKey, String contrasenya);
        OperationResult ConsultaReactivacionUUID(String user, String passwordEncoded, string rfcemisor, String comprobanteId, byte[] certificado, byte[] archivoKey, String contrasenya);
        OperationResult ConsultaRequestUUIDReactivarTicketGlobal(String user, String passwordEncoded, string rfcemisor, String comprobanteId, byte[] certificado, byte[] archivoKey, String contrasenya);
        OperationResult ConsultarPeticionesPendientes(String user, String passwordEncoded, string rfcemisor);
        OperationResult ResponderSolicitudCancelacion(String user, String passwordEncoded, string rfcEmisor, List<Guid> uuids, List<string> respuestas, byte[] cer, byte[] pfx, string passwordPFx);
    }
}
