/*
 * Builds point-of-sale documents straight into the tables: sale notes with their invoice, tickets
 * inside a global invoice, advances, payments, returns and credits. It then asks
 * FacturaElectronica8 to stamp them and checks the CFDI XML that gets stored. The private helpers
 * only insert rows, and each test seeds its own folios before opening the broker with a set number
 * of folios. Cfdi reads a stored document back by internal folio and document type. Relacion
 * extracts the relation type and related UUID, which each test compares with a UUID read after an
 * earlier stamp, so the order of the stamping calls within a test matters.
 */
using System.Xml;
using Xunit;
using static Tests.Comun;

namespace Tests
{
    /// <summary>
    /// Electronic invoicing through FacturaElectronica8 as the point of sale calls it, in CFDI 3.3 ("v3") and 3.2 ("v2"): invoices
    /// without sale-note list, returns, credits, the advance chain, the payment complement and the reactivation of a
    /// ticket out of a global invoice, each stamped by the broker stand-in.
    /// </summary>
    public partial class LorroRoTests
    {
        /// <summary>
        /// Sale note <paramref name="nota"/> of <paramref name="cliente"/>, <paramref name="piezas"/> x 50.00 + 16% IVA paid in cash,
        /// invoiced as <paramref name="folio"/> by the point of sale.
        /// </summary>
        private void NotaFacturada(string nota, string folio, string cliente = "C1", int piezas = 2)
        {
            // All amounts scale with piezas. With the default 2, the note is 100.00 subtotal,
            // 16.00 IVA and 116.00 total, fully paid, and the same figures feed the cash row, the
            // invoice header and the note-to-invoice link.
            db.Ejecutar("INSERT INTO tblGralVentas (REF_DOC, FOL_GRL, FEC_DOC, HORA_DOC, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, TOT_PAG, STS_DOC) VALUES (?, ?, CURDATE(), CURTIME(), ?, ?, ?, ?, ?, 2)",
                nota, nota, cliente, piezas * 50m, piezas * 8m, piezas * 58m, piezas * 58m);
            // The cash row under payment form 1 equals the note total, and the stamped invoices
            // take their FormaPago 01 from it.
            db.Ejecutar("INSERT INTO tblAuxCaja (REF_DOC, COD_FRP, IMP_MBA) VALUES (?, 1, ?)", nota, piezas * 58m);
            // The header is copied from the note just inserted, so it must follow the first
            // INSERT. FOL_GRL points back at the note, and usage G01 with method PUE is fixed
            // here; a test that needs PPD overrides it with an UPDATE afterwards.
            db.Ejecutar("INSERT INTO tblFacturasEnc (FOLIO_FAC, FEC_FAC, HORA_FAC, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, FOL_GRL, USO_CFDI, SAT_MPAGO) " +
                        "SELECT ?, FEC_DOC, HORA_DOC, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, REF_DOC, 'G01', 'PUE' FROM tblGralVentas WHERE REF_DOC = ?", folio, nota);
            // One line of piezas units at 50.00 under tax code 1 at 16%, with FOLIO_NV tying the
            // line to its sale note.
            db.Ejecutar("INSERT INTO tblFacturasRen (FOLIO_FAC, NUM_MOV, COD1_ART, COD_UND, CAN_ART, PCIO_VEN, PCIO_UNI, IMP1_ART, IMP1_REG, COD1_IMP, IMP_SINDESC, FOLIO_NV, CVEART_CFDI, UND_CFDI) " +
                        "VALUES (?, 1, 'REF600', 'PZA', ?, 50, 50, 16, 16, 1, ?, ?, '50202306', 'H87')", folio, piezas, piezas * 50m, nota);
            // This INSERT has no column list, so the values must follow the table's column order:
            // note, invoice, amount.
            db.Ejecutar("INSERT INTO tblNotasPorFactura VALUES (?, ?, ?)", nota, folio, piezas * 58m);
        }

        /// <summary>Tickets <paramref name="notas"/>, copies of NV-1 (116.00 in cash) of <paramref name="cliente"/>, each a line of global invoice <paramref name="global"/>.</summary>
        private void TicketsEnGlobal(string global, string cliente, string articulo, string unidad, params string[] notas)
        {
            // No check for duplicates: each ticket folio must be new, since the INSERTs fail or
            // double up otherwise.
            foreach (string nota in notas)
            {
                // Date, time and amounts are copied from NV-1 while folio, FOL_GRL and customer
                // are replaced, so NV-1 must already exist.
                db.Ejecutar("INSERT INTO tblGralVentas (REF_DOC, FOL_GRL, FEC_DOC, HORA_DOC, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, TOT_PAG, STS_DOC) SELECT ?, ?, FEC_DOC, HORA_DOC, ?, SUB_DOC, IVA_DOC, TOT_DOC, TOT_PAG, 2 FROM tblGralVentas WHERE REF_DOC = 'NV-1'", nota, nota, cliente);
                // The fixed 116 matches the copied NV-1 total that the expected global amounts are
                // built on.
                db.Ejecutar("INSERT INTO tblAuxCaja (REF_DOC, COD_FRP, IMP_MBA) VALUES (?, 1, 116)", nota);
                // NUM_MOV is the ticket folio after its first three characters (NV-50 gives 50),
                // so lines keep ticket order. Each line is one unit at 100.00 plus 16%, which
                // gives 116.00 per ticket.
                db.Ejecutar("INSERT INTO tblFacturasRen (FOLIO_FAC, NUM_MOV, COD1_ART, COD_UND, CAN_ART, PCIO_VEN, PCIO_UNI, IMP1_ART, IMP1_REG, COD1_IMP, IMP_SINDESC, FOLIO_NV, CVEART_CFDI, UND_CFDI) " +
                            "VALUES (?, ?, ?, ?, 1, 100, 100, 16, 16, 1, 100, ?, '01010101', 'ACT')", global, nota.Substring(3), articulo, unidad, nota);
                // Links the ticket to the global invoice with the 116.00 it contributes,
                // positionally like in NotaFacturada.
                db.Ejecutar("INSERT INTO tblNotasPorFactura VALUES (?, ?, 116)", nota, global);
            }
        }

        /// <summary>Advance <paramref name="folio"/> of C1 (116.00 in cash, concept <paramref name="concepto"/>) that paid sale note <paramref name="nota"/>.</summary>
        private void Anticipo(string folio, string concepto, string nota)
        {
            // Inserted without IGNORE, so each call needs a concept code not used before;
            // CFDI_PAGO is set to 2 on it.
            db.Ejecutar("INSERT INTO tblConceptos (COD_CON, DES_CON, CFDI_PAGO) VALUES (?, 'ANTICIPO', 2)", concepto);
            // Header of 116.00 with 16.00 of IVA at 16%, for customer C1 only.
            db.Ejecutar("INSERT INTO tblEncCargosAbonos (FOL_DOC, FOL_GRL, CON_GRL, CON_CEP, FEC_DOC, HORA_DOC, COD_CLI, IMP_DOC, IVA_DOC, POR_IMP) VALUES (?, ?, 'ACLI', ?, CURDATE(), CURTIME(), 'C1', 116, 16, 16)", folio, folio, concepto);
            // The single detail row points FOL_REF at the sale note, which is how the advance is
            // tied to the note and, through its invoice, to what GeneraFactura relates.
            db.Ejecutar("INSERT INTO tblRenCargosAbonos (NUM_MOV, FOL_DOC, FOL_REF, IMP_DOC, TOT_DOC, CON_GRL, CON_CEP, COD_STS) VALUES (1, ?, ?, 116, 116, 'ACLI', ?, 1)", folio, nota, concepto);
            // Cash row for the advance's full 116.00.
            db.Ejecutar("INSERT INTO tblAuxCaja (REF_DOC, COD_FRP, IMP_MBA) VALUES (?, 1, 116)", folio);
        }

        /// <summary>Payment <paramref name="folio"/> of C1 in cash: 50.00 of sale note <paramref name="parcial"/> and all 116.00 of <paramref name="total"/>.</summary>
        private void Pago(string folio, string parcial, string total)
        {
            // The header amount 166.00 is the sum of both detail rows, 50.00 + 116.00, and matches
            // the cash row below.
            db.Ejecutar("INSERT INTO tblEncCargosAbonos (FOL_DOC, FOL_GRL, CON_GRL, FEC_DOC, HORA_DOC, COD_CLI, IMP_DOC) VALUES (?, ?, 'ACLI', CURDATE(), CURTIME(), 'C1', 166)", folio, folio);
            // IMP_DOC is the part applied and TOT_DOC the note's total. The first row leaves
            // 116.00 - 50.00 = 66.00 open on the partial note, and the second settles its note in
            // full.
            db.Ejecutar("INSERT INTO tblRenCargosAbonos (NUM_MOV, FOL_DOC, FOL_REF, IMP_DOC, TOT_DOC, CON_GRL, COD_STS) VALUES (1, ?, ?, 50, 116, 'ACLI', 1), (2, ?, ?, 116, 116, 'ACLI', 1)", folio, parcial, folio, total);
            db.Ejecutar("INSERT INTO tblAuxCaja (REF_DOC, COD_FRP, IMP_MBA) VALUES (?, 1, 166)", folio);
        }

        /// <summary>The line of <paramref name="nota"/> in global invoice <paramref name="global"/> also bears a local tax of 3% (lodging, type 3).</summary>
        private void ImpuestoLocal(string global, string nota)
        {
            // INSERT IGNORE lets repeated calls share the type and tax rows without duplicate-key
            // failures.
            db.Ejecutar("INSERT IGNORE INTO tblTipoImpuesto VALUES (3, 'LOCAL')");
            db.Ejecutar("INSERT IGNORE INTO tblImpuestos (COD_IMP, DES_IMP, POR_IMP, TIPO_IMP) VALUES (3, 'ISH', 3, 3)");
            // Fills the second tax slot of that one line only: 3% of 100.00 adds 3.00 to the
            // document total.
            db.Ejecutar("UPDATE tblFacturasRen SET COD2_IMP = 3, IMP2_ART = 3, IMP2_REG = 3 WHERE FOLIO_FAC = ? AND FOLIO_NV = ?", global, nota);
        }

        /// <summary>
        /// The tipo must be the same number the document was generated with. For example, the
        /// return generated as 4 is read back with 4.
        /// </summary>
        private XmlDocument Cfdi(string folio, int tipo)
        {
            var xml = new XmlDocument();
            xml.LoadXml(db.Leer("SELECT XML_CFDI FROM tblFacturaElectronica WHERE FOLIO_INTERNO = ? AND TIPO_COMPROBANTE = ?", folio, tipo));
            return xml;
        }

        /// <summary>
        /// Only the first CfdiRelacionado is read, so a document relating several UUIDs is checked
        /// on its first one alone.
        /// </summary>
        private static string[] Relacion(XmlDocument xml)
        {
            var ns = Espacios(xml);
            return new[] { ((XmlElement)xml.SelectSingleNode("//cfdi:CfdiRelacionados", ns)).GetAttribute("TipoRelacion"),
                           ((XmlElement)xml.SelectSingleNode("//cfdi:CfdiRelacionado", ns)).GetAttribute("UUID") };
        }

        /// <summary>
        /// F-20 is stamped first, and its UUID is then expected as the related document of the
        /// return (03) and of the credit (01). That is why three folios are loaded, one per stamp.
        /// </summary>
        [Fact]
        public void AnInvoiceWithoutNoteListThenItsReturnAndACreditRelateToIt()
        {
            NotaFacturada("NV-20", "F-20");
            string[] datos =
            {
                // DEV-1 returns one of F-20's two pieces (50.00 + 8.00 IVA); BON-1 credits 23.20 on NV-20.
                "INSERT INTO tblEncDevolucion (FOL_DEV, FOLIO_FACT, COD_CLI, SUB_DEV, IVA_DEV, TOT_DEV, FEC_REG, HORA_REG, TIP_DEV) VALUES ('DEV-1', 'F-20', 'C1', 50, 8, 58, CURDATE(), CURTIME(), 1)",
                "INSERT INTO tblRenDevolucion (FOL_DEV, NUM_MOV, COD1_ART, COD_UND, CAN_DEV, PCIO_NETO, COD1_IMP, IMP1_ART, IMP1_REG) VALUES ('DEV-1', 1, 'REF600', 'PZA', 1, 50, 1, 16, 8)",
                "INSERT INTO tblConceptos (COD_CON, DES_CON) VALUES ('BON', 'BONIFICACION')",
                "INSERT INTO tblEncCargosAbonos (FOL_DOC, FOL_GRL, COD_CON, CON_GRL, FEC_DOC, HORA_DOC, COD_CLI, IMP_DOC, IVA_DOC, POR_IMP) VALUES ('BON-1', 'BON-1', 'BON', 'ACLI', CURDATE(), CURTIME(), 'C1', 23.20, 3.20, 16)",
                "INSERT INTO tblRenCargosAbonos (NUM_MOV, FOL_DOC, FOL_REF, IMP_DOC, TOT_DOC, COD_CON, CON_GRL) VALUES (1, 'BON-1', 'NV-20', 23.20, 116, 'BON', 'ACLI')",
            };
            // Seeds the return and the credit after NotaFacturada, since DEV-1 refers to F-20.
            Ejecutar(db.Conexion, datos);
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                broker.AgregarFolios(3);
                var pdv = PuntoDeVenta(db);
                Assert.True(pdv.GeneraFactura("v3", "F-20", 0, "", false, false, 0, true), pdv.strErrorMessage);
                var factura = Cfdi("F-20", 1);
                // 116.00 = 2 × 50.00 + 16% IVA.
                Assert.Equal(new[] { "I", "116.00" }, new[] { factura.DocumentElement.GetAttribute("TipoDeComprobante"), factura.DocumentElement.GetAttribute("Total") });
                // Read after the first stamp, because both later documents must relate to this
                // UUID.
                string uuid = db.Leer("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'F-20'");

                Assert.True(pdv.GeneraFactura("v3", "DEV-1", 4, "", false, false, 0, false), pdv.strErrorMessage);
                var devolucion = Cfdi("DEV-1", 4);
                // Returning one of two pieces gives 50.00 + 8.00 = 58.00. FormaPago 01 follows the
                // note's cash row.
                Assert.Equal(new[] { "E", "50.00", "58.00", "01" }, new[] { devolucion.DocumentElement.GetAttribute("TipoDeComprobante"),
                    devolucion.DocumentElement.GetAttribute("SubTotal"), devolucion.DocumentElement.GetAttribute("Total"), devolucion.DocumentElement.GetAttribute("FormaPago") });
                Assert.Equal(new[] { "03", uuid }, Relacion(devolucion));

                Assert.True(pdv.GeneraFactura("v3", "BON-1", 2, "", false, false, 0, false), pdv.strErrorMessage);
                var bonificacion = Cfdi("BON-1", 2);
                // The 23.20 credit at 16% splits as 20.00 subtotal plus 3.20 IVA, as in the BON-1
                // header.
                Assert.Equal(new[] { "E", "20.00", "23.20" }, new[] { bonificacion.DocumentElement.GetAttribute("TipoDeComprobante"),
                    bonificacion.DocumentElement.GetAttribute("SubTotal"), bonificacion.DocumentElement.GetAttribute("Total") });
                Assert.Equal(new[] { "01", uuid }, Relacion(bonificacion));
            }
        }

        /// <summary>
        /// The advance is stamped first so its UUID exists when F-30 relates to it.
        /// </summary>
        [Fact]
        public void AnAdvanceIsAppliedToTheInvoiceOfTheNoteItPaidIn33()
        {
            // Advance ANT-3 (116.00 in cash) paid sale note NV-30, which the point of sale invoices as F-30.
            NotaFacturada("NV-30", "F-30");
            Anticipo("ANT-3", "AN3", "NV-30");
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                // Two folios cover the advance and the invoice. The credit note applying the
                // advance needs a third, which is added only after the failure below.
                broker.AgregarFolios(2);
                var pdv = PuntoDeVenta(db);
                Assert.True(pdv.GeneraFactura("v3", "ANT-3", 7, "", false, false, 0, false), pdv.strErrorMessage);
                string anticipo = db.Leer("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'ANT-3'");
                // A non-empty UUID shows the advance was stamped before the invoice that depends
                // on it.
                Assert.NotEqual("", anticipo);

                // The invoice relates the advance (07); its application, a credit note (E) of 116.00 related to the
                // advance, finds no folio left and waits in tblFEPendientes until the point of sale asks for it again.
                Assert.False(pdv.GeneraFactura("v3", "F-30", 1, "", false, false, 0, false));
                // The pending row for F-30 is expected to carry the code T01 in its message.
                Assert.Contains("T01", db.Leer("SELECT MENSAJE FROM tblFEPendientes WHERE FOLIO = 'F-30'"));
                broker.AgregarFolios(1);
                // Retries the pending application with the folio just added. Success leaves the
                // message empty.
                Assert.True(pdv.GeneraAnticipos("v3", "F-30", 7, "", ""));
                Assert.Equal("", db.Leer("SELECT MENSAJE FROM tblFEPendientes WHERE FOLIO = 'F-30'"));
                // Type 1 is the invoice (I) and type 7 the application (E). Both total 116.00 and
                // relate with 07 to the advance's UUID.
                foreach (int tipo in new[] { 1, 7 })
                {
                    var xml = Cfdi("F-30", tipo);
                    Assert.Equal(new[] { tipo == 1 ? "I" : "E", "116.00" }, new[] { xml.DocumentElement.GetAttribute("TipoDeComprobante"), xml.DocumentElement.GetAttribute("Total") });
                    Assert.Equal(new[] { "07", anticipo }, Relacion(xml));
                }
            }
        }

        /// <summary>
        /// F-40 and F-41 are stamped before PAG-3, because the complement's IdDocumento must point
        /// at their UUIDs.
        /// </summary>
        [Fact]
        public void APaymentComplementIn33CarriesTheBalancesOfTwoInvoices()
        {
            NotaFacturada("NV-40", "F-40");
            NotaFacturada("NV-41", "F-41");
            // Switches both headers from the PUE that NotaFacturada sets, so the invoices are
            // payable later.
            db.Ejecutar("UPDATE tblFacturasEnc SET SAT_MPAGO = 'PPD' WHERE FOLIO_FAC IN ('F-40', 'F-41')");
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                broker.AgregarFolios(3);
                var pdv = PuntoDeVenta(db);
                // F-40 is invoiced with the payment method PPD given, which is paid later: form 99.
                Assert.True(pdv.GeneraFactura("v3", "F-40", 1, "", false, false, 0, "PPD", null, false, false, false, "", "", "", "", "", ""), pdv.strErrorMessage);
                var factura = Cfdi("F-40", 1).DocumentElement;
                // The payment method is PPD with FormaPago 99 even though the note itself was paid
                // in cash.
                Assert.Equal(new[] { "PPD", "99" }, new[] { factura.GetAttribute("MetodoPago"), factura.GetAttribute("FormaPago") });
                Assert.True(pdv.GeneraFactura("v3", "F-41", 1, "", false, false, 0, false), pdv.strErrorMessage);
                // Payment PAG-3 in cash: 50.00 of F-40 (NV-40) and all 116.00 of F-41 (NV-41).
                Pago("PAG-3", "NV-40", "NV-41");

                // The payment complement is generated as type 6 and read back under the same
                // number.
                Assert.True(pdv.GeneraPagos("v3", "PAG-3", 6, "", false, false, 0, null, null, false, ""), pdv.strErrorMessage);
                var xml = Cfdi("PAG-3", 6);
                // A payment CFDI totals 0.00; the amount paid sits in the Pago node.
                Assert.Equal(new[] { "3.3", "P", "0.00" }, new[] { xml.DocumentElement.GetAttribute("Version"), xml.DocumentElement.GetAttribute("TipoDeComprobante"), xml.DocumentElement.GetAttribute("Total") });
                var ns = Espacios(xml);
                // Espacios does not map the payments namespace, so it is added here before
                // querying pago10 nodes.
                ns.AddNamespace("pago10", "http://www.sat.gob.mx/Pagos");
                // 166.00 = 50.00 applied to F-40 + 116.00 applied to F-41.
                Assert.Equal("166.00", ((XmlElement)xml.SelectSingleNode("//pago10:Pago", ns)).GetAttribute("Monto"));
                var f40 = (XmlElement)xml.SelectSingleNode("//pago10:DoctoRelacionado[@Folio='F-40']", ns);
                var f41 = (XmlElement)xml.SelectSingleNode("//pago10:DoctoRelacionado[@Folio='F-41']", ns);
                // F-40: previous balance 116.00, paid 50.00, so 66.00 stays open.
                Assert.Equal(new[] { "116.00", "50.00", "66.00" }, new[] { f40.GetAttribute("ImpSaldoAnt"), f40.GetAttribute("ImpPagado"), f40.GetAttribute("ImpSaldoInsoluto") });
                // F-41 is paid in full, so its remaining balance is 0.00.
                Assert.Equal(new[] { "116.00", "116.00", "0.00" }, new[] { f41.GetAttribute("ImpSaldoAnt"), f41.GetAttribute("ImpPagado"), f41.GetAttribute("ImpSaldoInsoluto") });
                Assert.Equal(db.Leer("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'F-40'"), f40.GetAttribute("IdDocumento"));
            }
        }

        /// <summary>
        /// Three tickets of 116.00 make 348.00. The 3% local tax on NV-52's line adds 3.00, so the
        /// global invoice totals 351.00.
        /// </summary>
        [Fact]
        public void AGlobalInvoiceIn33AndTheReactivationOfTwoTickets()
        {
            // Tickets NV-50, NV-51 and NV-52 (copies of NV-1) of the general public, invoiced together as G-3 by the point of sale.
            string[] datos =
            {
                "INSERT INTO tblCatClientes (COD_CLI, NOM_CLI, RFC_CLI, COP_CLI, COD_CID, COD_EST, COD_PAIS) VALUES ('PG3', 'PUBLICO EN GENERAL', 'XAXX010101000', '20000', 'AGS', 'AGS', 'MEX')",
                "INSERT INTO tblCatArticulos (COD1_ART, DES1_ART, UND_CFDI, CVE_CFDI) VALUES ('PS_CFDI33_GLOBAL_SAT', 'VENTA', 'ACT', '01010101')",
                "INSERT INTO tblFacturasEnc (FOLIO_FAC, FEC_FAC, HORA_FAC, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, SAT_MPAGO) VALUES ('G-3', CURDATE(), CURTIME(), 'PG3', 300, 48, 348, 'PUE')",
            };
            // Customer, global article and the G-3 header must exist before TicketsEnGlobal adds
            // lines to G-3.
            Ejecutar(db.Conexion, datos);
            // NV-1 must exist here, since every ticket copies it.
            TicketsEnGlobal("G-3", "PG3", "PS_CFDI33_GLOBAL_SAT", "PZA", "NV-50", "NV-51", "NV-52");
            // Must run after the tickets, because it updates NV-52's existing line in G-3.
            ImpuestoLocal("G-3", "NV-52");
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                // Two folios: the global invoice and the credit note of the reactivation.
                broker.AgregarFolios(2);
                var pdv = PuntoDeVenta(db);
                Assert.True(pdv.GeneraFactura("v3", "G-3", 1, "", false, false, 0, false), pdv.strErrorMessage);
                var xml = Cfdi("G-3", 1);
                var ns = Espacios(xml);
                // 3 × 116.00 + 3.00 of local tax = 351.00.
                Assert.Equal("351.00", xml.DocumentElement.GetAttribute("Total"));
                Assert.Equal("XAXX010101000", ((XmlElement)xml.SelectSingleNode("//cfdi:Receptor", ns)).GetAttribute("Rfc"));
                // One concept per ticket line, three in all.
                Assert.Equal(3, xml.SelectNodes("//cfdi:Concepto", ns).Count);
                string uuid = db.Leer("SELECT TIMBRE_UUID FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'G-3'");

                // NV-51 and NV-52 are taken out of G-3: a credit note (E) for their 232.00 and NV-52's 3.00 of local tax, related (01) to the global invoice.
                Assert.True(pdv.ReactivarTicketEnGlobal("v3", "NV-51;NV-52", "G-3", 1, ""), pdv.strErrorMessage);
                // The credit note is taken from strRespuestaXML, reusing the same XmlDocument.
                xml.LoadXml(pdv.strRespuestaXML);
                // Two tickets of 116.00 plus NV-52's 3.00 of local tax: 232.00 + 3.00 = 235.00.
                Assert.Equal(new[] { "3.3", "E", "235.00" }, new[] { xml.DocumentElement.GetAttribute("Version"), xml.DocumentElement.GetAttribute("TipoDeComprobante"), xml.DocumentElement.GetAttribute("Total") });
                Assert.Equal(new[] { "01", uuid }, Relacion(xml));
            }
        }
    }
}
