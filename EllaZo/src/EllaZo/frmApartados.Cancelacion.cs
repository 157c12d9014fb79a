/*
 * Rebuilds a cancellation grid for one stored layaway document and fills the form's header fields
 * from the database. DespliegaAbonoCancelar reads the header and detail rows for a folio and hands
 * each detail line to ArticuloCancelacion, which reprices the article through the pricing library
 * and appends a grid row. It then overwrites each row with the stored quantity, unit, price and
 * taxes. Rows with a stored discount go through Descuento1Cancelar, and rows whose stored price
 * differs go through CambiarPrecio1Cancelar. Both rewrite cells by row index and call
 * CalcularTotalesAbonoCanc, and the grid plus the COD_Empresa, cImpInt, CantidadArts and
 * CantidadRen fields are shared by all of them.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using PS_Conexiones;
using LansaNixDLL;
using Microsoft.VisualBasic;
using PS_DevuelvePrecio;
using PS_Mensajes;

namespace EllaZo
{
    public partial class frmApartados : Form
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a single-quoted SQL literal built
        /// by string concatenation, as in every query of this class. For example, a'b becomes a''b.
        /// A null value becomes the empty string, so callers never get a null back.
        /// </summary>
        private static string ValorSql(string valor)
        {
            if (valor == null)
            {
                return "";
            }
            return valor.Replace("'", "''");
        }

        /// <summary>
        /// Loads the document with the given folio and rebuilds the grid from scratch. It requires
        /// at least one header row, because Rows[0] is read without a check. A single connection
        /// serves every query here and is closed before the totals are formatted.
        /// ArticuloCancelacion opens and closes its own connections.
        /// </summary>
        private void DespliegaAbonoCancelar(string Folio)
        {
            DataTable mTablaEnc, mTablaRen;
            decimal PrecioCon;

            System.Data.Common.DbConnection conn = null;
            // The connection is built from the shared connection string and database-manager code.
            // It stays open until after the final totals query.
            conn = Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
            mTablaEnc = Conexiones.DevuelveDataTable(conn, "SELECT * FROM tblApartadosEnc WHERE REF_DOC='" + ValorSql(Folio) + "'");
            mTablaRen = Conexiones.DevuelveDataTable(conn, "SELECT * FROM tblApartadosRen WHERE REF_DOC='" + ValorSql(Folio) + "'");



            // An unknown folio gives an empty header table, and this Rows[0] access throws before
            // any field is filled.
            this.ctxtFolio = mTablaEnc.Rows[0]["REF_DOC"].ToString();
            this.ctxtCodigoV = Apartado.sCodVendedor;
            this.ctxtNombreV = Conexiones.DevuelveValorConSentencia(conn, "SELECT NOM_VEN FROM tblVendedores WHERE COD_VEN='" + ValorSql(Apartado.sCodVendedor) + "';");
            this.ctxtClaveC = mTablaEnc.Rows[0]["COD_CLI"].ToString();
            this.ctxtNombreC = Conexiones.DevuelveValorConSentencia(conn, "SELECT NOM_CLI FROM tblCatClientes WHERE COD_CLI='" + ValorSql(mTablaEnc.Rows[0]["COD_CLI"].ToString()) + "';");
            this.ctxtNotas = mTablaEnc.Rows[0]["NOTA"].ToString();
            this.ctxtPlazo = mTablaEnc.Rows[0]["PLA_PAG"].ToString();

            // The grid is cleared so that the rows added by ArticuloCancelacion below are the only
            // ones present. The later loops index the grid by position and rely on this.
            this.dgvAbonoCancelar.Rows.Clear();

            PrecioCon = 0;
            // TOT_PAG and SAL_DOC are shown with a currency sign and thousands separators. For
            // example, 1234.5 is shown as "$ 1,234.50".
            PrecioCon = Convert.ToDecimal(mTablaEnc.Rows[0]["TOT_PAG"].ToString());
            this.clblPR = "$ " + PrecioCon.ToString("#,##0.00");

            PrecioCon = 0;
            PrecioCon = Convert.ToDecimal(mTablaEnc.Rows[0]["SAL_DOC"].ToString());
            this.clblS = "$ " + PrecioCon.ToString("#,##0.00");


            // Only a document whose STS_DOC equals 9 can be cancelled or paid on. Every other
            // status disables both buttons.
            if (Convert.ToInt16(mTablaEnc.Rows[0]["STS_DOC"].ToString()) == 9)
            {
                btnCancelar.Enabled = true;
                btnAbonar.Enabled = true;
            }
            else
            {
                btnCancelar.Enabled = false;
                btnAbonar.Enabled = false;
            }

            // Both accumulators are reset here because ArticuloCancelacion adds to them for every
            // row it appends.
            this.CantidadArts = 0;
            this.cImpInt = 0;

            // Detail row index behind each grid row, in grid order.
            System.Collections.Generic.List<int> filasRen = new System.Collections.Generic.List<int>();
            // ArticuloCancelacion adds at most one grid row per call, and adds none when the
            // article is missing, belongs to another company, has ART_CAD other than "0", or fails
            // pricing. Comparing the row count before and after the call records which detail
            // index produced each grid row.
            for (int i = 0; i < mTablaRen.Rows.Count; i++)
            {
                int filasAntes = this.dgvAbonoCancelar.Rows.Count;
                this.ArticuloCancelacion(mTablaRen.Rows[i]["COD1_ART"].ToString(),
                                         mTablaRen.Rows[i]["CAN_ART"].ToString(),
                                         mTablaRen.Rows[i]["COD_UND"].ToString());
                if (this.dgvAbonoCancelar.Rows.Count > filasAntes)
                {
                    filasRen.Add(i);
                }
            }

            //calcula la equivalencia de unidad, calcula el registrado y lo muestra en la pantalla
            Decimal cEQVUnidad = 0;
            Decimal PrecioConImp = 0;
            Decimal vTot = 0;
            // Each grid row's repriced values are replaced with the values stored in the
            // document's detail row.
            for (int i = 0; i < this.dgvAbonoCancelar.Rows.Count; i++)
            {
                cEQVUnidad = 0;
                PrecioConImp = 0;
                vTot = 0;
                // Grid row i is paired with the detail row recorded for it in filasRen, since
                // ArticuloCancelacion may skip an article.
                DataRow ren = mTablaRen.Rows[filasRen[i]];
                cEQVUnidad = Convert.ToDecimal(ren["CAN_ART"].ToString());
                PrecioConImp = Convert.ToDecimal(ren["PCIO_VEN"].ToString());
                // The stored taxes are totals for the whole line, so they are divided by the
                // quantity to get a per-unit amount added to the unit price. For example, with
                // PCIO_VEN 100, IMP1_REG 32, IMP2_REG 0 and CAN_ART 2, the result is 100 + 16 =
                // 116 per unit, and cc5 becomes 232.00. A CAN_ART of zero throws
                // DivideByZeroException.
                PrecioConImp = PrecioConImp + ((Convert.ToDecimal(ren["IMP1_REG"].ToString()) + Convert.ToDecimal(ren["IMP2_REG"].ToString())) / cEQVUnidad);

                // cc2 receives the stored quantity, cc4 the stored unit, cc3 the per-unit price
                // with tax and cc5 the line total. The later methods read these same cells back by
                // name.
                this.dgvAbonoCancelar.Rows[i].Cells["cc2"].Value = cEQVUnidad.ToString("#,##0.0000");
                this.dgvAbonoCancelar.Rows[i].Cells["cc4"].Value = ren["COD_UND"].ToString();
                this.dgvAbonoCancelar.Rows[i].Cells["cc3"].Value = PrecioConImp.ToString("#,##0.0000");
                vTot = PrecioConImp * cEQVUnidad;
                this.dgvAbonoCancelar.Rows[i].Cells["cc5"].Value = vTot.ToString("#,##0.00");

                // The raw stored price and taxes are kept in hidden columns. cPCIO_ORIG keeps the
                // formatted cc3 text as the row's starting price with tax.
                this.dgvAbonoCancelar.Rows[i].Cells["cPCIO_VEN"].Value = ren["PCIO_VEN"].ToString();
                this.dgvAbonoCancelar.Rows[i].Cells["cIMP1_REG"].Value = ren["IMP1_REG"].ToString();
                this.dgvAbonoCancelar.Rows[i].Cells["cIMP2_REG"].Value = ren["IMP2_REG"].ToString();
                this.dgvAbonoCancelar.Rows[i].Cells["cPCIO_ORIG"].Value = this.dgvAbonoCancelar.Rows[i].Cells["cc3"].Value;
            }
            //aprobaciones
            DataTable mDataSet = Conexiones.DevuelveDataTable(conn, "SELECT * FROM tblApartadosRen WHERE REF_DOC='" + ValorSql(Folio) + "';");
            decimal ptjeDescto;
            // A second pass runs once all rows exist. Descuento1Cancelar and
            // CambiarPrecio1Cancelar address rows by grid index and recalculate the totals from
            // the whole grid.
            for (int i = 0; i < this.dgvAbonoCancelar.Rows.Count; i++)
            {
                // filasRen maps grid row i to its detail row, so the discount is read from the
                // same detail line that filled the row.
                ptjeDescto = Convert.ToDecimal(mDataSet.Rows[filasRen[i]]["POR_DES"].ToString());

                // A nonzero POR_DES sends the percentage to Descuento1Cancelar as its cTotFactura
                // argument. Only rows without a discount are checked for a changed price.
                if (ptjeDescto != 0)
                {
                    this.Descuento1Cancelar(ptjeDescto,i);
                }
                else
                {
                    PrecioCon = 0;

                    // This rebuilds the unit price with tax as PCIO_VEN plus each tax divided by
                    // the quantity in cc2. The same example as above gives 100 + 32/2 + 0/2 = 116.
                    PrecioCon = Convert.ToDecimal(mDataSet.Rows[filasRen[i]]["PCIO_VEN"].ToString()) +
                                (Convert.ToDecimal(mDataSet.Rows[filasRen[i]]["IMP1_REG"].ToString()) / Convert.ToDecimal(this.dgvAbonoCancelar.Rows[i].Cells["cc2"].Value.ToString())) +
                                (Convert.ToDecimal(mDataSet.Rows[filasRen[i]]["IMP2_REG"].ToString()) / Convert.ToDecimal(this.dgvAbonoCancelar.Rows[i].Cells["cc2"].Value.ToString()));
                    // cPCIO_VEN holds the raw PCIO_VEN without tax, and decimal equality ignores
                    // trailing zeros. The call is therefore skipped only when the rebuilt price
                    // equals the raw price, which happens when both taxes are zero.
                    if (Convert.ToDecimal(this.dgvAbonoCancelar.Rows[i].Cells["cPCIO_VEN"].Value.ToString()) != PrecioCon)
                        this.CambiarPrecio1Cancelar(PrecioCon, i);
                }
            }

            DataTable mDatos = (DataTable)Conexiones.DevuelveDataTable(conn, "SELECT SUB_DOC, IVA_DOC, TOT_DOC FROM tblApartadosEnc WHERE REF_DOC='" + ValorSql(Folio) + "'");
            conn.Close();

            // Each stored total is read as text and its last two characters are dropped. For
            // example, "1234.5600" becomes "1234.56". Text shorter than two characters makes
            // Substring throw.
            this.ctxtSubT =  mDatos.Rows[0]["SUB_DOC"].ToString().Substring(0, mDatos.Rows[0]["SUB_DOC"].ToString().Length-2);
            this.ctxtImp = mDatos.Rows[0]["IVA_DOC"].ToString().Substring(0, mDatos.Rows[0]["IVA_DOC"].ToString().Length-2);
            this.ctxtTotal = mDatos.Rows[0]["TOT_DOC"].ToString().Substring(0, mDatos.Rows[0]["TOT_DOC"].ToString().Length-2);
            // The target's stored totals just read are reformatted with thousands separators.
            this.ctxtSubT = Convert.ToDecimal(ctxtSubT).ToString("#,##0.00");
            this.ctxtImp = Convert.ToDecimal(ctxtImp).ToString("#,##0.00");
            this.ctxtTotal = Convert.ToDecimal(ctxtTotal).ToString("#,##0.00");
        }

   
        /// <summary>
        /// Prices one article for the given quantity and unit and, on success, appends one row to
        /// the grid. Without a unit, the article's base unit is used. The price and discount
        /// buttons are enabled even when no row is added.
        /// </summary>
        void ArticuloCancelacion(string Codigo, string Cantidad, string unidad)
        {       
            this.btnCambiarPrecio.Enabled = true;
            this.btnDescuento.Enabled = true; 

            // An empty code skips all database work, and only the header-cell step at the end
            // runs.
            if (Codigo != "")
            {
                System.Data.Common.DbConnection conn = null;
                conn = Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
                // An article code missing from tblCatArticulos adds nothing and shows no message.
                // The connection is still closed.
                if (Convert.ToInt32(Conexiones.DevuelveValorConSentencia(conn, "SELECT COUNT(COD1_ART) FROM tblCatArticulos WHERE COD1_ART='" + ValorSql(Codigo) + "'")) > 0)
                {
                    string scodEmpresa;

                    // COD_Empresa is taken from the first article priced while it is 0, with an
                    // empty COD_EMPRESA treated as company 1. It keeps that value afterwards, so
                    // later articles are compared against it.
                    if (COD_Empresa == 0)
                    {
                        scodEmpresa = Conexiones.DevuelveValorConSentencia(conn, "SELECT COD_EMPRESA FROM tblCatArticulos WHERE COD1_ART='" + ValorSql(Codigo) + "'");

                        if (scodEmpresa.Length == 0)
                        {
                            scodEmpresa = "1";
                        }

                        COD_Empresa = Convert.ToInt16(scodEmpresa);
                    }

                    Decimal Precio, Importe, PrecioRegistrado;
                    object[] Datos = new object[25];
                    LansaNix PDLL = new LansaNix();
                    
                    int mListaDePrecios;
                    // The same default of 1 applies to an empty COD_EMPRESA here.
                    string sCodEmp = Conexiones.DevuelveValorConSentencia(conn, "SELECT COD_EMPRESA FROM tblCatArticulos WHERE COD1_ART='" + ValorSql(Codigo) + "'");
                    // This article's company, with an empty value mapped to 1. It must match
                    // COD_Empresa for the article to be added.
                    short SCODEMPRESA = Convert.ToInt16(sCodEmp.Length == 0 ? "1" : sCodEmp);
                    DataTable mTabla = new DataTable();

                    string ruta = Apartado.sCadenaConexion;
                    string strCodCli = txtClaveC.Text;

                    PDLL.EvalInicia();
                    Importe = 0;                    

                    // A client not found in tblCatClientes is priced with list 1. Otherwise the
                    // client's COD_LISTA is used and must parse as an integer.
                    mTabla = Conexiones.DevuelveDataTable(conn, "SELECT COD_LISTA FROM tblCatClientes WHERE COD_CLI='" + ValorSql(strCodCli) + "';");
                    if (mTabla.Rows.Count == 0)
                    {
                        mListaDePrecios = 1;
                    }
                    else
                    {
                        mListaDePrecios = Convert.ToInt32(mTabla.Rows[0]["COD_LISTA"].ToString());
                    }
                    
                    if (SCODEMPRESA == Convert.ToInt16(COD_Empresa))
                    {
                        // Only articles whose ART_CAD reads exactly "0" are priced. Any other
                        // value silently adds no row.
                        if (Conexiones.DevuelveValorConSentencia(conn, "SELECT ART_CAD FROM tblCatArticulos WHERE COD1_ART='" + ValorSql(Codigo) + "';") == "0")
                        {
                            string cImp1_Integ, cImp2_Integ;
                            decimal Imp1Reg;

                            string cUnidad = "";
                            if (unidad.Length > 0)
                            {
                                cUnidad = unidad;
                            }
                            else
                            {
                                // With no unit passed in, the unit whose EQV_UND is 1 for the
                                // article is used.
                                cUnidad = Conexiones.DevuelveValorConSentencia(conn, "SELECT COD_UND FROM tblUndCosPreArt WHERE COD1_ART = '" + ValorSql(Codigo) + "' AND EQV_UND = 1");
                            }

                            Importe = 0;
                            bool GRABLE = false;
                            Array mArray = LlenaArregloPartidas();

                            // A return value of 0 means the article was priced. The static
                            // accessors on DevuelvePrecios used below read the result of this
                            // call, so they must come after it.
                            if (DevuelvePrecios.DevuelvePrecio(ref strCodCli, Codigo, Convert.ToDecimal(Cantidad), cUnidad, mListaDePrecios, ref PDLL, ref ruta, Apartado.bytManejadorBD, mArray, ref GRABLE) == 0)
                            {
                                bool bGrabable, bImp1Int, bImp2Int;
                                Decimal dImplRegistrado, dImp2Registrado, dEQVUnidad;

                                bGrabable = false;
                                bImp1Int = false;
                                bImp2Int = false;

                                // COD_IMP and IMP2_ART give the article's two tax codes. Each code
                                // is looked up in tblImpuestos, where INTEGRA_IMP of "1" marks the
                                // tax as integrated.
                                cImp1_Integ = Conexiones.DevuelveValorConSentencia(conn, "SELECT COD_IMP FROM tblCatArticulos WHERE COD1_ART='" + ValorSql(Codigo) + "'");
                                cImp2_Integ = Conexiones.DevuelveValorConSentencia(conn, "SELECT IMP2_ART FROM tblCatArticulos WHERE COD1_ART='" + ValorSql(Codigo) + "'");

                                cImp1_Integ = Conexiones.DevuelveValorConSentencia(conn, "SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP=" + Convert.ToInt16(cImp1_Integ) + ";");
                                cImp2_Integ = Conexiones.DevuelveValorConSentencia(conn, "SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP=" + Convert.ToInt16(cImp2_Integ) + ";");

                                dEQVUnidad = Convert.ToDecimal(Conexiones.DevuelveValorConSentencia(conn, "SELECT EQV_UND FROM tblUndCosPreart WHERE (COD_UND='" + ValorSql(cUnidad) + "') AND (COD1_ART='" + ValorSql(Codigo) + "');"));

                                if (cImp1_Integ == "1"){ bImp1Int = true; }
                                if (cImp2_Integ == "1") { bImp2Int = true; }

                                Decimal mImpoII1, mImpuestoII1_2, mImpuestoII1, mImpuestoII2;
                                
                                mImpoII1 = DevuelvePrecios.PrecioConImpuestos();
                                mImpuestoII1_2 = DevuelvePrecios.ImpuestoEnImporte();
                                bGrabable = DevuelvePrecios.Impuesto1Gravable();
                                mImpuestoII1 = DevuelvePrecios.PorcentajeImpuesto1();
                                mImpuestoII2 = DevuelvePrecios.PorcentajeImpuesto2();

                                // A zero or negative unit equivalence is stored as 1.
                                if (dEQVUnidad <= 0)
                                {
                                    dEQVUnidad = 1;
                                }

                                PS_DevuelvePrecio.clsDevuelvePrecio mCalculoAbonoII = new PS_DevuelvePrecio.clsDevuelvePrecio();

                                //calucala impuestos y a partirde los que encontro establece el precio
                                mCalculoAbonoII.CalculaPrecios_Impuestos(Apartado.sCadenaConexion, Codigo,
                                                                            mImpoII1, 
                                                                            mImpuestoII1_2, 
                                                                            mImpuestoII1, 
                                                                            mImpuestoII2, 
                                                                            bGrabable, 
                                                                            bImp1Int, 
                                                                            bImp2Int, 
                                                                            -1,-1);

                                dImplRegistrado = mCalculoAbonoII.ImpuestoRegistrado1;
                                dImp2Registrado = mCalculoAbonoII.ImpuestoRegistrado2;
                                Precio = mCalculoAbonoII.PrecioSinImpuestos;
                                
                                mCalculoAbonoII = null;

                                Imp1Reg = 0;
                                // The per-unit registered taxes are scaled to the line quantity.
                                // Only integrated taxes are summed into Imp1Reg. For example, a
                                // registered tax of 16 per unit, quantity 3, tax 1 integrated and
                                // tax 2 not, gives Imp1Reg = 48.
                                dImplRegistrado = dImplRegistrado * Convert.ToDecimal(Cantidad);
                                dImp2Registrado = dImp2Registrado * Convert.ToDecimal(Cantidad);

                                if (cImp1_Integ == "1")
                                {
                                    Imp1Reg = dImplRegistrado;
                                }

                                if (cImp2_Integ == "1")
                                {
                                    Imp1Reg = Imp1Reg + dImp2Registrado;
                                }

                                Precio = Precio * Convert.ToDecimal(Cantidad);
                                Precio = Precio + Imp1Reg;
                                Precio = Convert.ToDecimal(String.Format("{0:##0.0000}", Precio));
               
                                Importe = Importe + Imp1Reg;
                                // cImpInt accumulates integrated tax across all articles added
                                // since DespliegaAbonoCancelar reset it to 0.
                                cImpInt += Imp1Reg;

                                string cTipCambio, cImp1, cImp2;

                                cTipCambio = Conexiones.DevuelveValorConSentencia(conn, "SELECT TIP_CAM FROM tblCatArticulos INNER JOIN tblMonedas ON tblCatArticulos.COD_MON=tblMonedas.COD_MON WHERE tblCatArticulos.COD1_ART='" + ValorSql(Codigo) + "';");

                                cImp1 = Conexiones.DevuelveValorConSentencia(conn, "SELECT COD_IMP FROM tblCatArticulos WHERE COD1_ART='" + ValorSql(Codigo) + "';");
                                cImp2 = Conexiones.DevuelveValorConSentencia(conn, "SELECT IMP2_ART FROM tblCatArticulos WHERE COD1_ART='" + ValorSql(Codigo) + "';");

                                // This must run before Rows.Add, so that a grid whose first row
                                // has an empty cC1 is cleared instead of getting the new row
                                // appended after it.
                                ValidaDataGridCancelar();

                                // Rows.Add fills cells in column order, so each Datos index must
                                // match the grid's column positions. Datos[22] is left null, and
                                // Datos[25] would be out of range.
                                Datos[0] = DevuelvePrecios.Descripcion1Articulo();
                                Datos[1] = Cantidad;

                                Datos[2] = DevuelvePrecios.PrecioConImpuestos().ToString("#,##0.0000");
                                Datos[3] = cUnidad;
                                       
                                // The line amount is the library's unit price with tax times the
                                // quantity. For example, 116 × 2 shows as 232.00.
                                Precio = (DevuelvePrecios.PrecioConImpuestos()) * Convert.ToDecimal(Cantidad);
                                Datos[4] = Precio.ToString("#,##0.00");

                                Datos[5] = Codigo;

                                Datos[6] = (mImpuestoII1_2 * Convert.ToDecimal(Cantidad)).ToString("#,##0.0000");
                            
                                Datos[7] = Imp1Reg.ToString();
                                Datos[8] = DevuelvePrecios.PrecioSinImpuestos().ToString();
                                Datos[9] = mImpuestoII1;
                                Datos[10] = mImpuestoII2;
                                Datos[11] = dEQVUnidad.ToString();
                                Datos[12] = Conexiones.DevuelveValorConSentencia(conn, "SELECT COD_MON FROM tblCatArticulos WHERE (COD1_ART='" + ValorSql(Codigo) + "');");
                                PrecioRegistrado = Convert.ToDecimal(dImplRegistrado);
                                Datos[13] = PrecioRegistrado.ToString("#,##0.0000");
                                PrecioRegistrado = Convert.ToDecimal(dImp2Registrado);                            
                                Datos[14] = PrecioRegistrado.ToString("#,##0.0000");
                                Datos[15] = cTipCambio;
                                Datos[16] = cImp1;
                                Datos[17] = cImp2;
                            
                                //variables para aprobacion
                                Datos[18] = mImpuestoII1_2.ToString("#,##0.0000");
                                Datos[19] = Importe;
                                Precio = (DevuelvePrecios.ImpuestoEnImporte()) * Convert.ToDecimal(Cantidad);
                                Datos[20] = Precio.ToString("#,##0.0000");
                                // The gravable flag is stored as the text "1" or "0".
                                if (DevuelvePrecios.Impuesto1Gravable() == true)
                                {
                                    Datos[21] = "1";
                                }
                                else
                                {
                                    Datos[21] = "0";
                                }
                                Datos[23] = 0;

                                Datos[24] = DevuelvePrecios.PrecioSinImpuestos();
                            
                                //fin aprobacion
                                this.dgvAbonoCancelar.Rows.Add(Datos); //Add the data row.

                                // Totals are recalculated after every added row, so they are
                                // current even while the load loop is still adding articles.
                                this.CalcularTotalesAbonoCanc();                            

                               // The quantity string is summed into CantidadArts, and CantidadRen
                               // counts added rows.
                               this.CantidadArts = this.CantidadArts + Convert.ToDecimal(Cantidad);
                                this.CantidadRen = this.CantidadRen + 1;
                            }

                            // This runs even when pricing failed, so it is skipped while the grid
                            // is empty.
                            if (this.dgvAbonoCancelar.Rows.Count > 0)
                            {
                                this.dgvAbonoCancelar.Rows[this.dgvAbonoCancelar.Rows.Count - 1].Selected = true;

                                this.dgvAbonoCancelar.CurrentCell = this.dgvAbonoCancelar.Rows[this.dgvAbonoCancelar.Rows.Count - 1].Cells[0];
                            }
                        }
                    }
                    else
                    {
                        // On a company mismatch, the code box is cleared and focused and no row is
                        // added.
                        System.Windows.Forms.MessageBox.Show("El artículo no pertenece a la misma empresa", "Artículo", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        this.txtCodigo.Text = "";
                        this.txtCodigo.Focus();
                    }
                }
                conn.Close();
            }
            // Marks the current row's header when the grid has a current cell.
            if (this.dgvAbonoCancelar.CurrentCellAddress.Y >= 0)
            {
                this.dgvAbonoCancelar.Rows[this.dgvAbonoCancelar.CurrentCellAddress.Y].HeaderCell.Value = " ";
            }
        }
       

        /// <summary>
        /// If the first row's cC1 cell is empty, the whole grid is cleared. A null cC1 value throws
        /// on ToString. A grid with no rows is left as is.
        /// </summary>
        void ValidaDataGridCancelar()
        {
            if (this.dgvAbonoCancelar.Rows.Count > 0)
            {
                if (this.dgvAbonoCancelar.Rows[0].Cells["cC1"].Value.ToString() == "")
                {
                    this.dgvAbonoCancelar.Rows.Clear();
                }
            }
        }

       
        /// <summary>
        /// Applies a price change to one grid row through the price-policy library and rewrites
        /// that row's tax and amount cells. It then recalculates the totals. If the library rejects
        /// the price, or cost validation fails, the row is left untouched.
        /// </summary>
        private void CambiarPrecio1Cancelar(Decimal cTotFactura, int renglon)
        {
            int Respuesta;
            decimal Precio, costoArticulo;
            string strPrecio;
            string cUsuarioAut = "";
            decimal dImpto1, dImpto2;
            decimal dTipCambio;        

            // cIMP1_ART and cIMP2_ART hold the tax percentages placed in the row when the article
            // was added.
            decimal dImpuesto1 = Convert.ToDecimal(this.dgvAbonoCancelar.Rows[renglon].Cells["cIMP1_ART"].Value.ToString());
            decimal dImpuesto2 = Convert.ToDecimal(this.dgvAbonoCancelar.Rows[renglon].Cells["cIMP2_ART"].Value.ToString());

            PS_FormasVB.clsFormsAutorizaciones clase = new PS_FormasVB.clsFormsAutorizaciones();

            // Respuesta is set to 1, so the block below always runs.
            Respuesta = 1;
            if (Respuesta != 0)
            {
                int aprobacion = 98;
                Decimal cCostoRemision = Convert.ToDecimal(this.dgvAbonoCancelar.Rows[renglon].Cells["cc3"].Value);              

                string mUsuario = Apartado.sCodUsuario;
                if (cUsuarioAut.Length > 0)
                {
                    mUsuario = cUsuarioAut;
                }

                cUsuarioAut = "";
                string cod_Articulo = this.dgvAbonoCancelar.Rows[renglon].Cells["cc6"].Value.ToString();

                // strPrecio is read from cc4, the cell that DespliegaAbonoCancelar fills with
                // COD_UND. It is passed by reference to the policy call.
                strPrecio = this.dgvAbonoCancelar.Rows[renglon].Cells["cc4"].Value.ToString();
                dImpto2 = Convert.ToDecimal(this.dgvAbonoCancelar.Rows[renglon].Cells["cIMPTO_IMP"].Value.ToString());
                Precio = Convert.ToDecimal(this.dgvAbonoCancelar.Rows[renglon].Cells["cPCIO_VEN"].Value.ToString());

                // VALIDA_PCIO in the AUTORIZACION section of Delfin.ini turns cost validation on
                // only when it reads exactly "1".
                string cValidaPrecio = (PS_ArchivosTexto.ArchivosTexto.LeerArchivoINI("AUTORIZACION", "VALIDA_PCIO", Apartado.sRutaApp + @"\Delfin.ini"));
                bool bValida = false;
                if (cValidaPrecio == "1")
                {
                    bValida = true;
                }

                PS_PoliticasPrecios.clsPrecios mPreciosIVA = new PS_PoliticasPrecios.clsPrecios();
                // All the reference arguments may be changed by the library. A false result
                // returns at once, leaving the row and totals as they were.
                if (mPreciosIVA.PrecioModificadoConImpuesto(ref Apartado.sCadenaConexion, ref mUsuario, ref cod_Articulo, ref strPrecio, ref Precio, ref dImpto2, ref cTotFactura, false, bValida, false) == false)
                {
                    return;
                }

                bool Grabable, bImp1Int, bImp2Int;
                
                Grabable = false;
                bImp1Int = false;
                bImp2Int = false;

                Precio = mPreciosIVA.PrecioSinImpuesto;
                decimal PrecioConImp = mPreciosIVA.PrecioConImpuesto;
                // dTipCambio here holds the article cost returned by the library. It is used only
                // for the below-cost check.
                dTipCambio = mPreciosIVA.CostoArticulo;

                PS_Mensajes.clsMensajes mMsg = new PS_Mensajes.clsMensajes();
                // With validation on, a price without tax below that cost shows message 904 and
                // stops before any cell changes.
                if (bValida == true && Precio < dTipCambio)
                {
                    mMsg.MensajePS(904, PS_Mensajes.TipoIdiomaPacific.Idioma_Spanish, "", 0, PS_Mensajes.IconosMensaje.Icono_Exclamacion);
                    return;
                }

                PS_PoliticasPrecios.clsArticulo mArticulo = new PS_PoliticasPrecios.clsArticulo();

                // The gravable and integration flags are taken from the article's definition, not
                // from the grid row.
                mArticulo.DefinicionArticulo(Apartado.sCadenaConexion, ref cod_Articulo);

                Grabable = mArticulo.Impuesto1Gravable;
                bImp1Int = mArticulo.Impuesto1Integrado;
                bImp2Int = mArticulo.Impuesto2Integrado;
                mArticulo = null;

                PS_DevuelvePrecio.clsDevuelvePrecio mImpuestoAbono = new PS_DevuelvePrecio.clsDevuelvePrecio();
                // The registered per-unit taxes are recomputed from the new price with tax, then
                // scaled by the quantity in cc2.
                mImpuestoAbono.CalculaPrecios_Impuestos(Apartado.sCadenaConexion, cod_Articulo,
                                                           PrecioConImp, 
                                                           dImpto2, 
                                                           dImpuesto1, 
                                                           dImpuesto2, Grabable,
                                                           bImp1Int, bImp2Int, -1, -1);
                decimal mImpuesto1 = mImpuestoAbono.ImpuestoRegistrado1;
                decimal mImpuesto2 = mImpuestoAbono.ImpuestoRegistrado2;
                mImpuestoAbono = null;

                Decimal cantidad = Convert.ToDecimal(this.dgvAbonoCancelar.Rows[renglon].Cells["cc2"].Value.ToString());

                mImpuesto1 = mImpuesto1 * cantidad;
                mImpuesto2 = mImpuesto2 * cantidad;

                // cc8 receives only the integrated taxes. For example, taxes of 32 and 8 with only
                // tax 1 integrated store 32.0000.
                Decimal cImporteINT = 0;
                if (bImp1Int == true)
                {
                    cImporteINT = mImpuesto1;
                }

                if (bImp2Int == true)
                {
                    cImporteINT = cImporteINT + mImpuesto2;
                }

                this.dgvAbonoCancelar.Rows[renglon].Cells["cIMP1_REG"].Value = mImpuesto1.ToString("#,##0.0000");
                this.dgvAbonoCancelar.Rows[renglon].Cells["cIMP2_REG"].Value = mImpuesto2.ToString("#,##0.0000");
                this.dgvAbonoCancelar.Rows[renglon].Cells["cc8"].Value = cImporteINT.ToString("#,##0.0000");

                // The line amount becomes quantity times the new price with tax. For example,
                // quantity 2 at 120 gives cc5 = 240.00.
                Decimal costoPromedio = Convert.ToDecimal(this.dgvAbonoCancelar.Rows[renglon].Cells["cc2"].Value.ToString()) * PrecioConImp;
                this.dgvAbonoCancelar.Rows[renglon].Cells["cc3"].Value = PrecioConImp.ToString("#,##0.0000");
                this.dgvAbonoCancelar.Rows[renglon].Cells["cc5"].Value = costoPromedio.ToString("#,##0.00");
                      
                // cPCIO_VEN receives the new price without tax, so a later comparison against it
                // uses the changed value. ccTotFactura is reset to "0".
                this.dgvAbonoCancelar.Rows[renglon].Cells["cPCIO_VEN"].Value = Precio.ToString("#,##0.0000");
                this.dgvAbonoCancelar.Rows[renglon].Cells["ccTotFactura"].Value = "0";

                CalcularTotalesAbonoCanc();

                return;
            }
            cUsuarioAut = "";
        }
        

        /// <summary>
        /// Applies a discount to one grid row. From DespliegaAbonoCancelar, cTotFactura carries the
        /// stored POR_DES percentage. It rewrites the row's tax, price and amount cells the same
        /// way CambiarPrecio1Cancelar does, then recalculates the totals. The only exit that leaves
        /// the row unchanged is the below-cost check.
        /// </summary>
        private void Descuento1Cancelar(decimal cTotFactura, int renglon)
        {
            int Respuesta;
            decimal Precio;
            string strPrecio;

            string cUsuarioAut = "";
            decimal dImpto1, dImpto2;
            Decimal dTipCambio, dCostoPromedio;            

            decimal dImpuesto1 = Convert.ToDecimal(this.dgvAbonoCancelar.Rows[renglon].Cells["cIMP1_ART"].Value.ToString());
            decimal dImpuesto2 = Convert.ToDecimal(this.dgvAbonoCancelar.Rows[renglon].Cells["cIMP2_ART"].Value.ToString());

            PS_FormasVB.clsFormsAutorizaciones clase = new PS_FormasVB.clsFormsAutorizaciones();
            PS_Mensajes.clsMensajes mMensaje = new PS_Mensajes.clsMensajes();

            string mUsuario = Apartado.sCodUsuario;
            if (cUsuarioAut.Length > 0)
            {
                mUsuario = cUsuarioAut;
            }

            cUsuarioAut = "";
            string cod_Articulo = dgvAbonoCancelar.Rows[renglon].Cells["cc6"].Value.ToString();

            // As in CambiarPrecio1Cancelar, strPrecio comes from cc4, and the current raw price
            // comes from cPCIO_VEN.
            strPrecio = this.dgvAbonoCancelar.Rows[renglon].Cells["cc4"].Value.ToString();
            dImpto2 = Convert.ToDecimal(this.dgvAbonoCancelar.Rows[renglon].Cells["cIMPTO_IMP"].Value.ToString());
            Precio = Convert.ToDecimal(this.dgvAbonoCancelar.Rows[renglon].Cells["cPCIO_VEN"].Value.ToString());

            string cValidaPrecio = (PS_ArchivosTexto.ArchivosTexto.LeerArchivoINI("AUTORIZACION", "VALIDA_PCIO", Apartado.sRutaApp + @"\Delfin.ini"));
            bool bValida = false;
            if (cValidaPrecio == "1")
            {
                bValida = true;
            }        

            bool Grabable, bImp1Int, bImp2Int;

            Grabable = false;
            bImp1Int = false;
            bImp2Int = false;
 
            PS_PoliticasPrecios.clsPrecios mPreciosIVA = new PS_PoliticasPrecios.clsPrecios();
            // The boolean result of this call is not checked. bValida is passed by reference, so
            // the cost check below uses whatever value the call leaves in it.
            mPreciosIVA.PrecioDescuentoConImpuesto(ref Apartado.sCadenaConexion, ref cod_Articulo, ref strPrecio, ref Precio, ref dImpto2, ref cTotFactura, ref bValida);
            Precio = mPreciosIVA.PrecioSinImpuesto;
            decimal PrecioConImp = mPreciosIVA.PrecioConImpuesto;
            dTipCambio = mPreciosIVA.CostoArticulo;

            // With validation on, a discounted price without tax below the article cost shows
            // message 904 and leaves the row unchanged.
            if (bValida == true && Precio < dTipCambio)
            {
                mMensaje.MensajePS(904, PS_Mensajes.TipoIdiomaPacific.Idioma_Spanish, "", 0, PS_Mensajes.IconosMensaje.Icono_Exclamacion);
                return;
            }

            // Gravable comes from the row's cGravable cell rather than the article definition.
            // That cell's text must parse as a Boolean, or Convert.ToBoolean throws.
            Grabable = Convert.ToBoolean(this.dgvAbonoCancelar.Rows[renglon].Cells["cGravable"].Value.ToString());

            PS_PoliticasPrecios.clsArticulo mArticulo = new PS_PoliticasPrecios.clsArticulo();

            mArticulo.DefinicionArticulo(Apartado.sCadenaConexion, ref cod_Articulo);

            bImp1Int = mArticulo.Impuesto1Integrado;
            bImp2Int = mArticulo.Impuesto2Integrado;
            mArticulo = null;

            PS_DevuelvePrecio.clsDevuelvePrecio mImpuestoAbono = new PS_DevuelvePrecio.clsDevuelvePrecio();
            // The registered taxes are recomputed from the discounted price with tax and then
            // scaled by the quantity in cc2.
            mImpuestoAbono.CalculaPrecios_Impuestos(Apartado.sCadenaConexion, cod_Articulo,
                                                       PrecioConImp, 
                                                       dImpto2, 
                                                       dImpuesto1, 
                                                       dImpuesto2, 
                                                       Grabable,
                                                       bImp1Int, 
                                                       bImp2Int, -1, -1);       
            decimal mImpuesto1 = mImpuestoAbono.ImpuestoRegistrado1;
            decimal mImpuesto2 = mImpuestoAbono.ImpuestoRegistrado2;
            mImpuestoAbono = null;

            Decimal cantidad = Convert.ToDecimal(this.dgvAbonoCancelar.Rows[renglon].Cells["cc2"].Value.ToString());

            mImpuesto1 = mImpuesto1 * cantidad;
            mImpuesto2 = mImpuesto2 * cantidad;

            // Only integrated taxes are summed into cc8, as in CambiarPrecio1Cancelar.
            Decimal cImporteINT = 0;
            if (bImp1Int == true)
            {
                cImporteINT = mImpuesto1;
            }

            if (bImp2Int == true)
            {
                cImporteINT = cImporteINT + mImpuesto2;
            }

            this.dgvAbonoCancelar.Rows[renglon].Cells["cIMP1_REG"].Value = mImpuesto1.ToString("#,##0.0000");
            this.dgvAbonoCancelar.Rows[renglon].Cells["cIMP2_REG"].Value = mImpuesto2.ToString("#,##0.0000");
            this.dgvAbonoCancelar.Rows[renglon].Cells["cc8"].Value = cImporteINT.ToString("#,##0.0000");
            this.dgvAbonoCancelar.Rows[renglon].Cells["cc3"].Value = PrecioConImp.ToString("#,##0.0000");

            // The line amount is quantity times the discounted price with tax. For example,
            // quantity 3 at 104.40 gives 313.20.
            dCostoPromedio = Convert.ToDecimal(this.dgvAbonoCancelar.Rows[renglon].Cells["cc2"].Value.ToString()) * PrecioConImp;

            this.dgvAbonoCancelar.Rows[renglon].Cells["cc5"].Value = dCostoPromedio.ToString("#,##0.00");
            this.dgvAbonoCancelar.Rows[renglon].Cells["cPCIO_VEN"].Value = Precio.ToString("#,##0.0000");
            // ccTotFactura keeps the value received as cTotFactura, which is the discount
            // percentage when called from DespliegaAbonoCancelar.
            this.dgvAbonoCancelar.Rows[renglon].Cells["ccTotFactura"].Value = cTotFactura.ToString();

            CalcularTotalesAbonoCanc();
        }
    }
}
