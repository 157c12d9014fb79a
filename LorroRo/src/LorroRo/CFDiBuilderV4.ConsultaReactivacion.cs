/*
 * Looks up a timbre reactivation request for a global ticket by UUID: reads the company's
 * e-invoicing user, password, certificate, key and key password from the general parameters, plus
 * the company RFC from the database, then passes them with the UUID to the CFDi engine and returns
 * its OperationResult unchanged.
 */
using System;

using LansaNix.Framework.CFDi.Engine;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LorroRo.Models;


using CFDiEngineRefv3 = LansaNix.Framework.CFDi.Engine.CFDi;

namespace LorroRo
{
    public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3
    {
        public OperationResult ConsultaRequestUUIDReactivarTicketGlobal(string timbreUUID)
        {
            // Built from the two connection strings held by the builder; a new repository is
            // created on each call.
            var repository = new Repository(this._connectionStringDSN, this._connectionStringAsistencia);

            var parametrosGenerales = repository.GetEmpresaParametrosGenerales();

            var usuario = parametrosGenerales.FacturaElectronicaUsuario;
            var clave = parametrosGenerales.FacturaElectronicaPassword;
            // The query must return a value, since Replace is called on it; spaces, hyphens and
            // underscores are removed, so "ABC-123 45_X" becomes "ABC12345X".
            var rfc = repository.ExecuteScalar<string>(@"SELECT RFC1_EMP FROM tblEmpresa WHERE COD_EMPRESA = '1'")
                .Replace(" ", "").Replace("-", "").Replace("_", "");
            // The certificate and key are stored as Base64 text; Convert.FromBase64String throws
            // if either is null or not valid Base64, before the engine is reached.
            var certificadoDigitalPfx = Convert.FromBase64String(parametrosGenerales.FacturaElectronicaCertificado);
            var llaveDigitalPrivada = Convert.FromBase64String(parametrosGenerales.FacturaElectronicaLlave);
            var clavePrivada = parametrosGenerales.FacturaElectronicaLlavePassword;

            // A fresh engine instance is used for each request.
            CFDiEngineRefv3 Engine = new CFDiEngineRefv3();

            OperationResult ConsultRequest =
                Engine.ConsultaRequestUUIDReactivarTicketGlobal(usuario,
                                                                             clave,
                                                                             rfc,
                                                                             timbreUUID,
                                                                             certificadoDigitalPfx,
                                                                             llaveDigitalPrivada,
                                                                             clavePrivada);
            // Any success or failure is reported only through this result.
            return ConsultRequest;
        }
    }
}
