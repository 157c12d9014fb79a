using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace LorroRo
{
    /// <summary>
    /// Status, cancellation (with the SAT motive and substitute UUID), re-activation, pending cancellation requests and
    /// their answer, and the web ticket key of CFDI 4.0 documents. None of them builds a request, so they are the same
    /// calls as CFDiBuilderV3's (CFDiBuilderV3.Cancelacion): each is handed to a V3 builder on the same connections, whose
    /// messages are then this builder's.
    /// </summary>
    public partial class CFDiBuilderV4
    {
        private CFDiBuilderV3 BuilderSinVersion()
        {
            return new CFDiBuilderV3(_connectionStringDSN, _connectionStringAsistencia);
        }

        private T Copiar<T>(CFDiBuilderV3 builder, T resultado)
        {
            strErrorMessage = builder.strErrorMessage;
            strRespuestaXML = builder.strRespuestaXML;
            return resultado;
        }

        public int ConsultarEstatusComprobante(string strTimbreUUID, bool estatusDeCancelacion, out string mensaje)
        {
            var builder = BuilderSinVersion();
            return Copiar(builder, builder.ConsultarEstatusComprobante(strTimbreUUID, estatusDeCancelacion, out mensaje));
        }

        public OperationResult ConsultaReactivacionUUID(string timbreUUID)
        {
            return BuilderSinVersion().ConsultaReactivacionUUID(timbreUUID);
        }

        public int CancelaFacturaConAceptacion(string strFacturaFolio, string strTipoDocto, out string mensaje, string MotivoCancelCfdi, string DescripMotivoCanCfdi, string UuidMotivCanCfdi)
        {
            var builder = BuilderSinVersion();
            return Copiar(builder, builder.CancelaFacturaConAceptacion(strFacturaFolio, strTipoDocto, out mensaje, MotivoCancelCfdi, DescripMotivoCanCfdi, UuidMotivCanCfdi));
        }

        public bool CancelarCFDiEgresoReactivacion(string strUUID, out string mensaje)
        {
            var builder = BuilderSinVersion();
            return Copiar(builder, builder.CancelarCFDiEgresoReactivacion(strUUID, out mensaje));
        }

        public string ConsultarPeticionesPendientes()
        {
            var builder = BuilderSinVersion();
            return Copiar(builder, builder.ConsultarPeticionesPendientes());
        }

        public string ResponderSolicitudCancelacion(string uuidsConRespuestas)
        {
            var builder = BuilderSinVersion();
            return Copiar(builder, builder.ResponderSolicitudCancelacion(uuidsConRespuestas));
        }

        public string GenerarTicketsClave(string folioTicket)
        {
            return BuilderSinVersion().GenerarTicketsClave(folioTicket);
        }
    }
}
