/*
 * Copies one sale note into the invoice tables, then has the library stamp it. Main parses the
 * arguments, EscribirFactura writes the invoice rows, and FacturaElectronica8.GeneraFactura stamps
 * the folio. Repository supplies the credentials, RFC and UUID for the printable-version request,
 * and the same UUID drives the optional cancellation and status query. Exit codes are 2 for usage,
 * 1 when stamping fails and 0 otherwise; an exception from EscribirFactura ends the run.
 */
using System;
using System.Data.Odbc;
using System.IO;
using LorroRo;

namespace FacturaEjemplo
{
    /// <summary>
    /// FacturaEjemplo.exe DSN NOTA [cancelar] [v2|v3|v4]: as a point of sale, writes invoice "F" + NOTA from the sale
    /// note NOTA (tblGralVentas/tblRenVentas) and has it stamped through FacturaElectronica8.GeneraFactura (CFDI 3.3 by
    /// default, "v4" for CFDI 4.0); prints the result fields, then the printable version's file; with "cancelar",
    /// cancels it (in 4.0 with SAT motive 02) and prints its SAT status.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("uso: FacturaEjemplo.exe DSN NOTA_DE_VENTA [cancelar] [v2|v3|v4]");
                return 2;
            }
            string conexion = "DSN=" + args[0];
            string nota = args[1];
            string folio = "F" + nota;
            // The search starts at index 2, so a sale note literally named "cancelar" is not taken
            // as the flag.
            bool cancelar = Array.IndexOf(args, "cancelar", 2) >= 0;
            // The first argument equal to v2, v3 or v4 is used, searching from args[0]; with none
            // of them the version is v3.
            string version = Array.Find(args, a => a == "v2" || a == "v3" || a == "v4") ?? "v3";
            // Runs before stamping because GeneraFactura reads these rows; a rerun with an
            // existing folio writes nothing.
            EscribirFactura(conexion, nota, folio);

            var factura = new FacturaElectronica8(conexion, "");
            bool resultado = factura.GeneraFactura(version, folio, 1, "", false, false, 0, null, null, false, false, false, "", "", "", "", "", "");
            Console.WriteLine("Factura " + folio + " (" + version + "): " + (resultado ? "timbrada" : "no timbrada"));
            Console.WriteLine("strErrorMessage: " + factura.strErrorMessage);
            Console.WriteLine("strRespuestaXML: " + factura.strRespuestaXML);
            // A failed stamp exits with 1 and skips the printable version and the cancellation.
            if (!resultado)
                return 1;

            // The reprint (ReimpresionFE): the printable version the broker keeps of the stamped UUID.
            var repositorio = new Repository(conexion, "");
            var parametros = repositorio.GetEmpresaParametrosGenerales();
            string uuid = repositorio.ObtenerUUIDFactura(folio, "1"), mensaje;
            byte[] pdf = new LansaNix.Framework.CFDi.Engine.CFDi().GenerarVersionImpresa(parametros.FacturaElectronicaUsuario, parametros.FacturaElectronicaPassword,
                repositorio.ObtenerRFCEmpresa(), uuid, folio, out mensaje);
            // A null result carries its reason in mensaje; the run still goes on.
            if (pdf != null)
            {
                // Saved in the current directory and named by folio, so note 123 gives F123.pdf.
                string archivo = Path.GetFullPath(folio + ".pdf");
                File.WriteAllBytes(archivo, pdf);
                Console.WriteLine("Versión impresa de " + uuid + ": " + archivo);
            }
            else
                Console.WriteLine("Versión impresa: " + mensaje);

            if (cancelar)
            {
                int estatus;
                // Only v4 uses the overload that takes a cancellation motive and description; v2
                // and v3 use the three-argument one.
                if (version == "v4")
                {
                    estatus = factura.CancelaFactura(version, folio, "1", out mensaje, "02", "Comprobante emitido con errores sin relación", "");
                    Console.WriteLine("Cancelación (motivo 02): estatus " + estatus + " (" + mensaje + ")");
                }
                else
                {
                    estatus = factura.CancelaFactura(folio, "1", out mensaje);
                    Console.WriteLine("Cancelación: estatus " + estatus + " (" + mensaje + ")");
                }
                // v2 is queried as "v3".
                estatus = factura.ConsultarEstatusComprobante(version == "v4" ? "v4" : "v3", uuid, true, out mensaje);
                Console.WriteLine("Estatus SAT: " + estatus + " (" + mensaje + ")");
            }
            // The exit code reflects only stamping, not the printable version or the cancellation
            // result.
            return 0;
        }

        /// <summary>The invoice of one sale note, as the point of sale writes it before calling the library.</summary>
        private static void EscribirFactura(string conexion, string nota, string folio)
        {
            using (var cnn = new OdbcConnection(conexion))
            {
                cnn.Open();
                // Only the header is checked, so rows from a partly written earlier run are not
                // repaired.
                using (var cmd = Comando(cnn, "SELECT COUNT(*) FROM tblFacturasEnc WHERE FOLIO_FAC = ?", folio))
                    if (Convert.ToInt32(cmd.ExecuteScalar()) > 0)
                        return;
                // INSERT … SELECT affects zero rows when no tblGralVentas row has this REF_DOC,
                // which is how a missing note is detected.
                if (Ejecutar(cnn, "INSERT INTO tblFacturasEnc (FOLIO_FAC, FEC_FAC, HORA_FAC, COD_CLI, SUB_DOC, IVA_DOC, IMPTO_INT, TOT_DOC, DES_CLI, FOL_GRL, " +
                                  "COD_EMPRESA, CREDITO, IMPORTE_CRED, FEC_VENC, STS_DOC, USO_CFDI) SELECT ?, CURDATE(), CURTIME(), COD_CLI, SUB_DOC, IVA_DOC, IMPTO_INT, TOT_DOC, " +
                                  "DES_CLI, FOL_GRL, COD_EMPRESA, CREDITO, IMPORTE_CRED, FEC_VENC, 1, 'G03' FROM tblGralVentas WHERE REF_DOC = ?", folio, nota) == 0)
                    throw new ApplicationException("No existe la nota de venta " + nota + ".");
                // Quantity is sold minus returned (CAN_ART - CAN_DEV). The inner join drops any
                // line whose article is missing from tblCatArticulos.
                Ejecutar(cnn, "INSERT INTO tblFacturasRen (FOLIO_FAC, NUM_MOV, COD1_ART, COD_UND, EQV_UND, CAN_ART, PCIO_VEN, PCIO_UNI, POR_DES, DECTO_ADI, IMP1_ART, " +
                              "IMP2_ART, IMP1_REG, IMP2_REG, COD1_IMP, COD2_IMP, IMPTO_IMP, IMP_SINDESC, NUM_LOT, FEC_CAD, FOLIO_NV, CVEART_CFDI, UND_CFDI) SELECT ?, R.NUM_REN, R.COD1_ART, " +
                              "R.COD_UND, R.EQV_UND, R.CAN_ART - R.CAN_DEV, R.PCIO_VEN, R.PCIO_VEN, R.POR_DES, R.DECTO_ADI, R.IMP1_ART, R.IMP2_ART, R.IMP1_REG, R.IMP2_REG, " +
                              "A.COD_IMP, A.IMP2_ART, R.IMPTO_IMP, R.IMP_SINDESC, R.NUM_LOT, R.FEC_CAD, R.REF_DOC, A.CVE_CFDI, A.UND_CFDI FROM tblRenVentas AS R " +
                              "JOIN tblCatArticulos AS A ON A.COD1_ART = R.COD1_ART WHERE R.REF_DOC = ?", folio, nota);
                Ejecutar(cnn, "INSERT INTO tblNotasPorFactura (FOLIO_NV, FOLIO_FACT, TOTAL_NV) SELECT REF_DOC, ?, TOT_DOC FROM tblGralVentas WHERE REF_DOC = ?", folio, nota);
            }
        }

        private static OdbcCommand Comando(OdbcConnection cnn, string sql, params string[] valores)
        {
            var cmd = new OdbcCommand(sql, cnn);
            // ODBC binds "?" placeholders by position, so every parameter can share the name "p";
            // valores must follow the order of the "?" marks, as folio then nota do here.
            foreach (string valor in valores)
                cmd.Parameters.AddWithValue("p", valor);
            return cmd;
        }

        /// <summary>
        /// Returns the affected row count, which the header insert uses to detect a missing note.
        /// </summary>
        private static int Ejecutar(OdbcConnection cnn, string sql, params string[] valores)
        {
            using (var cmd = Comando(cnn, sql, valores))
                return cmd.ExecuteNonQuery();
        }
    }
}
