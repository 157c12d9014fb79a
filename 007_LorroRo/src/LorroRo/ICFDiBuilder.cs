namespace LorroRo
{
    /// <summary>What every CFDI builder does: invoice a document, stamp a payroll receipt, cancel.</summary>
    public interface ICFDiBuilder
    {
        bool Generar(string strFacturaFolio, byte strTipoDocto, string strEmails, bool bRevisaFacturasPendientes, bool bDescuentoDesglosado, byte bOrigenDatos, string metodoPago, string cuentaPago, bool imprimirNotasVenta);
        bool GenerarNomina(string strPersona, string strPeriodo, string strEmails);
        bool CancelaFactura(string strFacturaFolio, string strTipoDocto);
    }

    /// <summary>Builders of CFDI 3.2 requests (CFDiRequestV2).</summary>
    public interface ICFDiBuilderV2 : ICFDiBuilder
    {
    }

    /// <summary>Builders of CFDI 3.3 and later requests: besides invoices, INE and transfer CFDIs and the web tickets.</summary>
    public interface ICFDiBuilderV3 : ICFDiBuilder
    {
        bool GenerarINE(string facturaFolio, string emails, bool bDescuentoDesglosado, bool bImprimirNotasVenta, string tipoProceso, string tipoComite, int idContabilidad, string claveEntidad, string ambito, bool integrarImptos, bool desglosarIEPS);
        bool GenerarTraslados(string strFacturaFolio, byte strTipoDocto, string strEmails, byte bOrigenDatos, string metodoPago, string cuentaPago, bool cartaPorte);
        decimal ObtenerTickets_DEVOLUCIONES(string folioTicket);
    }
}
