/*
 * Builds tables of related stamped documents (internal folio, TIMBRE_UUID, IMP_DOC) for an invoice
 * folio by walking sales notes, charge/credit lines and stamped invoices in the repository. Each
 * top-level method gathers candidate folios with queries, then passes each folio to a _DatosCFDI
 * helper. The helper looks that folio up, appends its first match to the accumulating table and
 * returns it for the next call. Text put into SQL goes through SqlTexto, and amounts go through
 * SqlNumero.
 */
using System;
using System.Data;
using System.Globalization;

namespace LorroRo
{
    public partial class CFDiBuilderV4 : CFDiBuilder, ICFDiBuilderV3
    {
        /// <summary>
        /// With esFolioAnticipo false, facturaFolio is an invoice: its notes are found, then charge
        /// lines whose concept has CFDI_PAGO = 2 and that reference those notes. With it true,
        /// facturaFolio is a charge document: the notes it references are found, then their
        /// invoices, and a missing stamped record throws.
        /// </summary>
        private DataTable ObtenerFoliosRelacionadosAnticipos(String facturaFolio, Boolean esFolioAnticipo)
        {
            // It starts with no columns, which tells the helper to take its schema from the first
            // result; if nothing matches, this columnless table is returned.
            DataTable relFacts = new DataTable();
            if (!esFolioAnticipo)
            {
                DataTable rNotas = Repository.FillRecordSet("SELECT FOLIO_NV FROM tblNotasPorFactura WHERE FOLIO_FACT = '"
                    + SqlTexto(facturaFolio) + "';");
                foreach (DataRow rNot in rNotas.Rows)
                {

                    DataTable rRel = Repository.FillRecordSet("SELECT CA.FOL_DOC FROM tblRenCargosAbonos AS CA INNER JOIN tblConceptos AS CO ON CA.CON_CEP = CO.COD_CON " +
                        "WHERE CA.FOL_REF = '" + SqlTexto(rNot["FOLIO_NV"].ToString()) + "' AND CO.CFDI_PAGO = 2;");

                    foreach (DataRow dr in rRel.Rows)
                        relFacts = ObtenerFoliosRelacionadosAnticipos_DatosCFDI(dr["FOL_DOC"].ToString(), esFolioAnticipo, false, null, relFacts);
                }
            }
            else
            {
                DataTable rNotas = Repository.FillRecordSet("SELECT FOL_REF, IMP_DOC FROM tblRenCargosAbonos WHERE FOL_DOC = '"
                    + SqlTexto(facturaFolio) + "';");
                foreach (DataRow rNot in rNotas.Rows)
                {
                    DataTable rRel = Repository.FillRecordSet("SELECT FOLIO_FACT FROM tblNotasPorFactura WHERE FOLIO_NV = '" + SqlTexto(rNot["FOL_REF"].ToString()) + "';");
                    // A note not grouped into any invoice is looked up directly as a stamped
                    // document under its own folio.
                    if (rRel.Rows.Count.Equals(0))
                        relFacts = ObtenerFoliosRelacionadosAnticipos_DatosCFDI(rNot["FOL_REF"].ToString(), esFolioAnticipo, true, rNot["IMP_DOC"].ToString(), relFacts);
                    else
                    {
                        foreach (DataRow dr in rRel.Rows)
                            relFacts = ObtenerFoliosRelacionadosAnticipos_DatosCFDI(dr["FOLIO_FACT"].ToString(), esFolioAnticipo, true, rNot["IMP_DOC"].ToString(), relFacts);
                    }
                }
            }
            return relFacts;
        }

        /// <summary>
        /// Collects stamped data for active (COD_STS = 1) ACLI documents with concept DCLI applied
        /// to the invoice's notes; a document with no stamped record is skipped rather than
        /// reported.
        /// </summary>
        private DataTable ObtenerFoliosRelacionadosAplicaDevoluciones(String facturaFolio)
        {
            DataTable relFacts = new DataTable();
            DataTable rRel = Repository.FillRecordSet("SELECT tblEncCargosAbonos.FOL_DOC " +
                "FROM ((tblEncCargosAbonos INNER JOIN tblRenCargosAbonos ON tblEncCargosAbonos.FOL_DOC=tblRenCargosAbonos.FOL_DOC AND tblEncCargosAbonos.CON_GRL=tblRenCargosAbonos.CON_GRL) " +
                    " INNER JOIN tblNotasPorFactura ON tblNotasPorFactura.FOLIO_NV=tblRenCargosAbonos.FOL_REF) " +
                    "INNER JOIN tblFacturasEnc ON tblFacturasEnc.FOLIO_FAC=tblNotasPorFactura.FOLIO_FACT " +
                " WHERE (tblEncCargosAbonos.CON_GRL='ACLI') AND (FOLIO_FAC='" + SqlTexto(facturaFolio) + "') AND (tblEncCargosAbonos.COD_STS=1) " +
                "AND (tblEncCargosAbonos.CON_CEP='DCLI');");
            foreach (DataRow dr in rRel.Rows)
            {
                relFacts = ObtenerFoliosRelacionadosAplicaDevolucion_DatosCFDI(dr["FOL_DOC"].ToString(), false, null, relFacts);
            }
            return relFacts;
        }
        private DataTable ObtenerFoliosRelacionadosEsServicio(String facturaFolio)
        {
            // Returned as queried, so its columns are whatever tblferelacionados holds.
            DataTable relFacts = Repository.FillRecordSet("SELECT * FROM tblferelacionados WHERE FOLIO = '" + SqlTexto(facturaFolio) + "'");
            return relFacts;
        }
        /// <summary>
        /// prevValues must not be null, since its Columns are read. A non-empty prevValues is
        /// copied, leaving the caller's table untouched; the caller must keep the returned table.
        /// In anticipo mode IMP_DOC is the passed monto, emitted as a literal column.
        /// </summary>
        private DataTable ObtenerFoliosRelacionadosAnticipos_DatosCFDI(String folio, Boolean esFolioAnticipo, Boolean generarError, String monto, DataTable prevValues)
        {
            DataTable hijo = new DataTable();
            DataTable relFacts = new DataTable();

            if (!prevValues.Columns.Count.Equals(0))
                relFacts = prevValues.Copy();
            if (!esFolioAnticipo)
                hijo = Repository.FillRecordSet("SELECT FOLIO_INTERNO, TIMBRE_UUID, IMP_DOC FROM tblFacturaElectronica INNER JOIN tblRenCargosAbonos ON FOLIO_INTERNO = FOL_DOC WHERE FOLIO_INTERNO = '" + SqlTexto(folio) + "';");
            else
                hijo = Repository.FillRecordSet("SELECT FOLIO_INTERNO, TIMBRE_UUID, " + SqlNumero(monto) + " AS IMP_DOC FROM tblFacturaElectronica INNER JOIN tblFacturasEnc ON FOLIO_INTERNO = FOLIO_FAC WHERE FOLIO_INTERNO = '" + SqlTexto(folio) + "';");

            if (hijo.Rows.Count > 0)
            {
                if (relFacts.Columns.Count.Equals(0))
                    relFacts = hijo.Clone();
                // Only the first row is kept, even when the join returns several, for example a
                // document with several charge lines.
                relFacts.ImportRow(hijo.Rows[0]);
            }
            else if (generarError)
                throw new Exception("No existe el Documento Relacionado para NV: " + folio);
            return relFacts;
        }
        /// <summary>
        /// Works like the anticipo helper in its non-anticipo mode, including keeping only the
        /// first row.
        /// </summary>
        private DataTable ObtenerFoliosRelacionadosAplicaDevolucion_DatosCFDI(String folio, Boolean generarError, String monto, DataTable prevValues)
        {
            DataTable hijo = new DataTable();
            DataTable relFacts = new DataTable();
            if (!prevValues.Columns.Count.Equals(0))
                relFacts = prevValues.Copy();
            hijo = Repository.FillRecordSet("SELECT FOLIO_INTERNO, TIMBRE_UUID, IMP_DOC FROM tblFacturaElectronica INNER JOIN tblRenCargosAbonos ON " +
                "FOLIO_INTERNO = FOL_DOC WHERE FOLIO_INTERNO = '" + SqlTexto(folio) + "';");
            if (hijo.Rows.Count > 0)
            {
                if (relFacts.Columns.Count.Equals(0))
                    relFacts = hijo.Clone();
                relFacts.ImportRow(hijo.Rows[0]);
            }
            else if (generarError)
                throw new Exception("No existe el Documento Relacionado para NV: " + folio);
            return relFacts;
        }

        private static String SqlTexto(String valor)
        {
            // Doubles each single quote so the value can sit inside quoted SQL text, for example
            // O'Neil becomes O''Neil; null passes through and concatenates as nothing.
            return valor == null ? null : valor.Replace("'", "''");
        }

        private static String SqlNumero(String valor)
        {
            Decimal numero;
            // Parses with the current culture but writes with the invariant one, so the SQL always
            // uses a dot: under a comma-decimal culture "1.234,50" becomes 1234.50. Null or
            // unparsable input yields the literal NULL.
            if (Decimal.TryParse(valor, NumberStyles.Number, CultureInfo.CurrentCulture, out numero))
                return numero.ToString(CultureInfo.InvariantCulture);
            return "NULL";
        }
    }
}
