namespace LorroRo
{
    /// <summary>What every CFDI builder does: invoice a document, stamp a payroll receipt.</summary>
    public interface ICFDiBuilder
    {
        bool Generar(string strFacturaFolio, byte strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, byte bOrigenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta);
        bool GenerarNomina(string strPersona, string strPeriodo, string strEmails);
    }

    /// <summary>Builders of CFDI 3.2 requests (CFDiRequestV2).</summary>
    public interface ICFDiBuilderV2 : ICFDiBuilder
    {
    }

    /// <summary>Builders of CFDI 3.3 and later requests.</summary>
    public interface ICFDiBuilderV3 : ICFDiBuilder
    {
    }
}
