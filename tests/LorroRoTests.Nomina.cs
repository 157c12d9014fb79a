/*
 * Covers stamping that draws on data beyond the sale tables. Payroll receipts come from a second,
 * attendance database whose connection string is derived from the main one. INE and Carta Porte
 * documents are built from folios the tests here don't insert. Espacios is the namespace manager
 * the whole partial class uses to query the CFDI XML it reads back. Each test in this file loads
 * exactly as many broker folios as it stamps documents.
 */
using System.Xml;
using LorroRo;
using Xunit;
using static Tests.Comun;

namespace Tests
{
    /// <summary>
    /// Payroll through FacturaElectronica8 as the point of sale calls it: a payroll receipt from the attendance
    /// database (enterprise_test_lorroro_asis, db/asistencia.sql), an invoice with the INE complement and a transfer
    /// with Carta Porte, each stamped by the broker stand-in.
    /// </summary>
    public partial class LorroRoTests
    {
        /// <summary>
        /// String.Replace swaps only that exact database segment. If the main string lacks it, the
        /// value comes back unchanged and payroll reads would hit the main database.
        /// </summary>
        private string Asistencia
        {
            get { return db.Conexion.Replace("Database=enterprise_test_lorroro;", "Database=enterprise_test_lorroro_asis;"); }
        }

        /// <summary>
        /// Creates a new manager per document, bound to its NameTable. Any prefix missing here,
        /// such as pago10, must be added by the caller before querying.
        /// </summary>
        private static XmlNamespaceManager Espacios(XmlDocument xml)
        {
            var ns = new XmlNamespaceManager(xml.NameTable);
            // Only the CFDI 3.x namespace is mapped. The 4.0 receipt is checked through tfd and
            // nomina12 nodes and root attributes, which don't need this prefix.
            ns.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/3");
            ns.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
            ns.AddNamespace("nomina12", "http://www.sat.gob.mx/nomina12");
            ns.AddNamespace("ine", "http://www.sat.gob.mx/ine");
            ns.AddNamespace("cartaporte20", "http://www.sat.gob.mx/CartaPorte20");
            return ns;
        }

        [Fact]
        public void APayrollReceiptCarriesTheAttendanceRowsAndUpdatesItsHeader()
        {
            // Most INSERTs have no column list, so their values must follow each table's column
            // order.
            string[] datos =
            {
                "UPDATE tblEmpresa SET Registro_Patronal = 'B5510768108', RUTA_RECIBOS = '/tmp'",
                "INSERT INTO tblrhDomicilios VALUES (1, 'CALLE 5', '12', NULL, 'CENTRO', '20000', 'AGUASCALIENTES', 'AGUASCALIENTES', 'AGS', 'MEX')",
                "INSERT INTO tblrhPersonas VALUES ('E1', 'JUAN PEREZ LOPEZ', 'PELJ800101AB1', 1)",
                "INSERT INTO tblRHDepartamentos VALUES (1, 'VENTAS')",
                "INSERT INTO tblBancos VALUES (2, 'BANAMEX')",
                "INSERT INTO tblRHPuestos VALUES (1, 'VENDEDOR', '1')",
                "INSERT INTO tblrhEmpleados VALUES ('E1', 'PELJ800101HDFRRN09', 2, '12345678901', 1, '002010077777777771', 2, '2020-01-06', 150, 300, 315, 1, 1, 1, '4')",
                "INSERT INTO tblPeriodos VALUES (1, '2026-12-15', '2026-12-01', '2026-12-15', 15, 'O'), (2, '2026-12-31', '2026-12-16', '2026-12-31', 16, 'O')",
                "INSERT INTO tblrhTipoIncidencias VALUES (1, 1, 'SUELDO'), (2, 2, 'ISR'), (3, 1, 'SEGURIDAD SOCIAL'), (4, 2, 'SUBSIDIO PARA EL EMPLEO'), (5, 39, 'PENSION'), (6, 39, 'PENSION')",
                // Each period: wages 4,000 taxed + 500 exempt; a pension paid in two rows, 1,000 and 500; ISR 350 and IMSS 100 withheld; employment subsidy 50.
                "INSERT INTO tblIncidencias (Id, Persona, Periodo, Tipo, Importe, Importe_Exento) VALUES (1, 'E1', 1, 'P', 4000, 500), (5, 'E1', 1, 'P', 1000, 0), (6, 'E1', 1, 'P', 500, 0), (2, 'E1', 1, 'D', 350, 0), (3, 'E1', 1, 'D', 100, 0), (4, 'E1', 1, 'O', 0, 50)",
                "INSERT INTO tblIncidencias (Id, Persona, Periodo, Tipo, Importe, Importe_Exento) SELECT Id, Persona, 2, Tipo, Importe, Importe_Exento FROM tblIncidencias WHERE Periodo = 1",
                "INSERT INTO tblRecibosEnc (ID_PERSONA, ID_PERIODO, FOLIO_RECIBO) VALUES ('E1', 1, 'R-1'), ('E1', 2, 'R-2')",
            };
            // Seeds go to the attendance database, not the main one.
            Ejecutar(Asistencia, datos);
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                // Two folios, one per receipt.
                broker.AgregarFolios(2);
                // Period 1 as a CFDI 3.3 receipt (CFDiBuilderV3), period 2 as a CFDI 4.0 one (CFDiBuilderV4).
                foreach (string version in new[] { "v3", "v4" })
                {
                    // v3 stamps period 1 and v4 stamps period 2, so each version gets its own
                    // header row, R-1 or R-2.
                    string periodo = version == "v3" ? "1" : "2";
                    // Built with both connection strings: the main one and the attendance one.
                    var pdv = new FacturaElectronica8(db.Conexion, Asistencia);
                    Assert.True(pdv.GeneraNomina(version, "E1", periodo, ""), version + ": " + pdv.strErrorMessage);

                    var xml = new XmlDocument();
                    // The receipt is read back from tblRecibosEnc, the header row seeded for that
                    // person and period.
                    xml.LoadXml(Leer(Asistencia, "SELECT XML_CFDI FROM tblRecibosEnc WHERE ID_PERSONA = 'E1' AND ID_PERIODO = " + periodo));
                    // The UUID stored in the header must equal the one inside the XML's stamp.
                    Assert.Equal(xml.SelectSingleNode("//tfd:TimbreFiscalDigital/@UUID", Espacios(xml)).Value, Leer(Asistencia, "SELECT TIMBRE_UUID FROM tblRecibosEnc WHERE ID_PERSONA = 'E1' AND ID_PERIODO = " + periodo));
                    var ns = Espacios(xml);
                    Assert.Equal(version == "v3" ? "3.3" : "4.0", xml.DocumentElement.GetAttribute("Version"));
                    Assert.Equal("N", xml.DocumentElement.GetAttribute("TipoDeComprobante"));
                    // 6,000.00 of perceptions - 450.00 deducted + 50.00 subsidy = 5,600.00.
                    Assert.Equal("5600.00", xml.DocumentElement.GetAttribute("Total"));
                    var nomina = (XmlElement)xml.SelectSingleNode("//nomina12:Nomina", ns);
                    // Perceptions 4,500 + 1,000 + 500 = 6,000, and deductions 350 + 100 = 450.
                    Assert.Equal(new[] { "6000.00", "450.00", "50.00" }, new[] { nomina.GetAttribute("TotalPercepciones"), nomina.GetAttribute("TotalDeducciones"), nomina.GetAttribute("TotalOtrosPagos") });
                    var percepciones = (XmlElement)nomina.SelectSingleNode("nomina12:Percepciones", ns);
                    // Wages 4,000 taxed + 500 exempt = 4,500. The two pension rows, types 5 and 6,
                    // sum to 1,000 + 500 = 1,500.
                    Assert.Equal(new[] { "4500.00", "1500.00" }, new[] { percepciones.GetAttribute("TotalSueldos"), percepciones.GetAttribute("TotalJubilacionPensionRetiro") });
                    // The first Percepcion is the wage row, with its taxed and exempt parts kept
                    // apart.
                    var sueldo = (XmlElement)nomina.SelectSingleNode("nomina12:Percepciones/nomina12:Percepcion", ns);
                    Assert.Equal(new[] { "001", "SUELDO", "4000.00", "500.00" }, new[] { sueldo.GetAttribute("TipoPercepcion"), sueldo.GetAttribute("Concepto"), sueldo.GetAttribute("ImporteGravado"), sueldo.GetAttribute("ImporteExento") });
                    var deducciones = (XmlElement)nomina.SelectSingleNode("nomina12:Deducciones", ns);
                    // ISR 350 counts as tax withheld and IMSS 100 as other deductions, giving two
                    // Deduccion nodes.
                    Assert.Equal(new[] { "350.00", "100.00" }, new[] { deducciones.GetAttribute("TotalImpuestosRetenidos"), deducciones.GetAttribute("TotalOtrasDeducciones") });
                    Assert.Equal(2, deducciones.SelectNodes("nomina12:Deduccion", ns).Count);
                    // The subsidy row has Importe 0 and 50 in Importe_Exento, and that 50 is
                    // expected as SubsidioCausado.
                    Assert.Equal("50.00", ((XmlElement)nomina.SelectSingleNode("nomina12:OtrosPagos/nomina12:OtroPago/nomina12:SubsidioAlEmpleo", ns)).GetAttribute("SubsidioCausado"));
                    // The CURP comes from the seeded employee row.
                    Assert.Equal("PELJ800101HDFRRN09", ((XmlElement)nomina.SelectSingleNode("nomina12:Receptor", ns)).GetAttribute("Curp"));
                    // The state key comes from the seeded address row.
                    Assert.Equal("AGS", ((XmlElement)nomina.SelectSingleNode("nomina12:Receptor", ns)).GetAttribute("ClaveEntFed"));
                }
            }
        }

        /// <summary>
        /// Inserts no rows, so F-8 must already be in the main database.
        /// </summary>
        [Fact]
        public void AnIneInvoiceCarriesItsComplement()
        {
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                broker.AgregarFolios(1);
                var pdv = PuntoDeVenta(db);
                // Process type, committee, entity and scope passed here are the values the
                // complement is expected to carry.
                Assert.True(pdv.GeneraINE("v3", "F-8", "", false, false, "Ordinario", "Ejecutivo Nacional", 0, "AGU", "Local", false, false), pdv.strErrorMessage);
                var xml = new XmlDocument();
                xml.LoadXml(db.Leer("SELECT XML_CFDI FROM tblFacturaElectronica WHERE FOLIO_INTERNO = 'F-8'"));
                var ns = Espacios(xml);
                var ine = (XmlElement)xml.SelectSingleNode("//cfdi:Complemento/ine:INE", ns);
                Assert.Equal(new[] { "1.1", "Ordinario", "Ejecutivo Nacional", "" }, new[] { ine.GetAttribute("Version"), ine.GetAttribute("TipoProceso"), ine.GetAttribute("TipoComite"), ine.GetAttribute("IdContabilidad") });
                var entidad = (XmlElement)ine.SelectSingleNode("ine:Entidad", ns);
                Assert.Equal(new[] { "AGU", "Local" }, new[] { entidad.GetAttribute("ClaveEntidad"), entidad.GetAttribute("Ambito") });
                // The INE complement leaves the invoice total at 116.00.
                Assert.Equal("116.00", xml.DocumentElement.GetAttribute("Total"));
            }
        }

        /// <summary>
        /// T-1 must already exist, since this test inserts nothing; the result is read from
        /// strRespuestaXML.
        /// </summary>
        [Fact]
        public void ATransferWithCartaPorteCarriesItsLocationsAndGoods()
        {
            using (var broker = AbrirBroker())
            using (CerrarMensajes())
            {
                broker.AgregarFolios(1);
                var pdv = PuntoDeVenta(db);
                Assert.True(pdv.GeneraTraslados("v3", "T-1", 1, "", 0, true), pdv.strErrorMessage);
                var xml = new XmlDocument();
                xml.LoadXml(pdv.strRespuestaXML);
                var ns = Espacios(xml);
                // A transfer (T) carries a total of 0.00.
                Assert.Equal(new[] { "T", "0.00" }, new[] { xml.DocumentElement.GetAttribute("TipoDeComprobante"), xml.DocumentElement.GetAttribute("Total") });
                // Exactly two locations are expected, origin first and destination second.
                var ubicaciones = xml.SelectNodes("//cartaporte20:CartaPorte/cartaporte20:Ubicaciones/cartaporte20:Ubicacion", ns);
                Assert.Equal(2, ubicaciones.Count);
                var origen = (XmlElement)ubicaciones[0];
                var destino = (XmlElement)ubicaciones[1];
                // The origin carries the issuer's own RFC from Rfc.
                Assert.Equal(new[] { "Origen", Rfc }, new[] { origen.GetAttribute("TipoUbicacion"), origen.GetAttribute("RFCRemitenteDestinatario") });
                Assert.Equal(new[] { "Destino", "CCE010101AB1" }, new[] { destino.GetAttribute("TipoUbicacion"), destino.GetAttribute("RFCRemitenteDestinatario") });
                Assert.Equal(new[] { "CALLE 1", "20010" }, new[] { ((XmlElement)destino.SelectSingleNode("cartaporte20:Domicilio", ns)).GetAttribute("Calle"),
                    ((XmlElement)destino.SelectSingleNode("cartaporte20:Domicilio", ns)).GetAttribute("CodigoPostal") });
                var mercancia = (XmlElement)xml.SelectSingleNode("//cartaporte20:Mercancias/cartaporte20:Mercancia", ns);
                // The goods keep the line's product and unit keys: 2 pieces valued 100.00.
                Assert.Equal(new[] { "50202306", "2", "H87", "100.00" }, new[] { mercancia.GetAttribute("BienesTransp"), mercancia.GetAttribute("Cantidad"), mercancia.GetAttribute("ClaveUnidad"), mercancia.GetAttribute("ValorMercancia") });
            }
        }
    }
}
