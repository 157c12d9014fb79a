/*
 * Builds and saves layaways from the item grid, and records later payments against a saved
 * layaway. Each row of dgvArticulos holds per-item values in named cells, and the shared fields
 * Subtotal, Impuesto, TOTAL, CantidadRen and CantidadArts hold totals derived from those rows.
 * Deleting a row needs authorization and then recomputes the totals. Saving runs from
 * btnGrabar_Click into Graba, which writes a header, then one record per grid row, then an
 * optional down payment, then a ticket. Payments run through AbonoDelCliente or AbonoCancelar,
 * which compare the amount with the stored balance to choose a final or a partial payment;
 * Verifica and VerificaCancelar set the Almacen and Saldado flags that those paths read afterward.
 */
namespace EllaZo
{
    using LansaNixDLL;
    using PS_Conexiones;
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Windows.Forms;

    public partial class frmApartados : Form
    {
        /// <summary>
        /// Returns a 3 by RowCount string array with one column per grid row: index 0 holds the c6
        /// value, 1 the c2 value and 2 the c4 value. A row whose c6 cell is null leaves its column
        /// unset, so its entries stay null, except column 0, which is pre-filled with empty
        /// strings. With zero rows the result is an empty 3 by 0 array.
        /// </summary>
        private Array LlenaArregloPartidas()
        {
            int rowCount = this.dgvArticulos.RowCount;
            Array partidas = new string[3, rowCount];
            if (rowCount > 0)
            {
                // Column 0 starts as empty strings, so it is not null even when the first row has
                // no c6 value; the loop overwrites it when c6 is present.
                partidas.SetValue("", 0, 0);
                partidas.SetValue("", 1, 0);
                partidas.SetValue("", 2, 0);
                for (int i = 0; i < rowCount; i++)
                {
                    if (this.dgvArticulos.Rows[i].Cells["c6"].Value != null)
                    {
                        // Only c6 is checked for null; c2 and c4 must be non-null on any row whose
                        // c6 is set, because ToString is called on them.
                        string codigo = this.dgvArticulos.Rows[i].Cells["c6"].Value.ToString();
                        string cantidad = this.dgvArticulos.Rows[i].Cells["c2"].Value.ToString();
                        string unidad = this.dgvArticulos.Rows[i].Cells["c4"].Value.ToString();
                        partidas.SetValue(codigo, 0, i);
                        partidas.SetValue(cantidad, 1, i);
                        partidas.SetValue(unidad, 2, i);
                    }
                }
            }
            return partidas;
        }

        private void ValidaDataGrid()
        {
            // Clears every row when the first row's C1 is an empty string. C1 of row 0 must be
            // non-null here, because ToString is called on it directly.
            if ((this.dgvArticulos.Rows.Count > 0) && (this.dgvArticulos.Rows[0].Cells["C1"].Value.ToString() == ""))
            {
                this.dgvArticulos.Rows.Clear();
            }
        }

        /// <summary>
        /// Does nothing unless the grid has rows and btnArticulos is enabled, so in other states
        /// the delete button and the counter label keep their previous values.
        /// </summary>
        private void ActivaF3()
        {
            if ((this.dgvArticulos.Rows.Count > 0) && this.btnArticulos.Enabled)
            {
                // Both conditions must hold to show the empty state: no item in the first row and
                // no loaded layaway folio. When a folio is loaded, the counters keep their values
                // and deletion stays enabled. Mono enters the first row's cell before the row's
                // values are set, so an empty C1 may still be null here.
                if ((Convert.ToString(this.dgvArticulos.Rows[0].Cells["C1"].Value) == "") && (frmBusquedaAbono.FolioNota == ""))
                {
                    this.btnBorrar.Enabled = false;
                    this.CantidadRen = 0;
                    this.CantidadArts = 0M;
                    // In this branch the label reads "Renglón: 0 de 0   Artículo(s): 0", because
                    // both counters were just reset.
                    this.grbCantidad.Text = "Renglón: " + this.CantidadRen + " de " + this.CantidadRen + "   Artículo(s): " + this.CantidadArts;
                }
                else
                {
                    this.btnBorrar.Enabled = true;
                    // The row number is the zero-based current row plus one, so with the cursor on
                    // index 2, CantidadRen 5 and CantidadArts 7 the label reads "Renglón: 3 de 5
                    // Artículo(s): 7".
                    this.grbCantidad.Text = "Renglón: " + (this.dgvArticulos.CurrentCellAddress.Y + 1) + " de " + this.CantidadRen + "   Artículo(s): " + this.CantidadArts;
                }
            }
        }

        /// <summary>
        /// Removes the row under the current cell and, if any rows remain, rebuilds every total
        /// from the remaining rows and moves the cursor. If the grid becomes empty, limpia resets
        /// the form instead of computing totals.
        /// </summary>
        private void EliminaRenglon()
        {
            // The row index is read before removal because RemoveAt shifts the rows below it up by
            // one.
            int renglon = this.dgvArticulos.CurrentCellAddress.Y;
            this.dgvArticulos.Rows.RemoveAt(renglon);
            if (this.dgvArticulos.Rows.Count > 0)
            {
                // Keeps the cursor at the same index, or on the new last row when the removed row
                // was last: deleting index 4 of 5 rows leaves 4 rows, so the cursor goes to index
                // 3.
                this.dgvArticulos.CurrentCell = this.dgvArticulos.Rows[Math.Min(renglon, this.dgvArticulos.Rows.Count - 1)].Cells[0];
                LansaNix soft = new LansaNix();
                new DataTable();
                string sCadenaConexion = Apartado.sCadenaConexion;
                soft.EvalInicia();
                Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
                this.Subtotal = 0M;
                this.Impuesto = 0M;
                this.TOTAL = 0M;
                this.LlenaArregloPartidas();
                this.CantidadArts = 0M;
                // Every remaining row adds its c2 quantity to CantidadArts, its c8 value plus
                // quantity times PCIO_VEN to Subtotal, and its c5 value to TOTAL; c2, c5, c8 and
                // PCIO_VEN must all hold values that convert to decimal.
                for (int i = 0; i < this.dgvArticulos.Rows.Count; i++)
                {
                    string impuestoIntegrado = "";
                    impuestoIntegrado = this.dgvArticulos.Rows[i].Cells["c8"].Value.ToString();
                    this.CantidadArts += Convert.ToDecimal(this.dgvArticulos.Rows[i].Cells["c2"].Value);
                    // The base amount is quantity times unit price: a quantity of 2 at a price of
                    // 50 adds 100 to Subtotal before that row's c8 value is added.
                    decimal importeBase = Convert.ToDecimal(this.dgvArticulos.Rows[i].Cells["c2"].Value.ToString()) * Convert.ToDecimal(this.dgvArticulos.Rows[i].Cells["PCIO_VEN"].Value.ToString());
                    this.Subtotal = (this.Subtotal + Convert.ToDecimal(impuestoIntegrado)) + importeBase;
                    this.TOTAL += Convert.ToDecimal(this.dgvArticulos.Rows[i].Cells["c5"].Value.ToString());
                }
                // Formatting with two decimals and parsing back rounds each total to cents, so
                // 123.456 becomes 123.46; both steps use the current culture, so the round trip is
                // consistent.
                this.TOTAL = Convert.ToDecimal(string.Format("{0:##0.00}", this.TOTAL));
                this.Subtotal = Convert.ToDecimal(string.Format("{0:##0.00}", this.Subtotal));
                // Tax is taken as the difference of the two rounded totals, so Subtotal plus
                // Impuesto always equals TOTAL: a TOTAL of 116.00 with a Subtotal of 100.00 gives
                // 16.00.
                this.Impuesto = this.TOTAL - this.Subtotal;
                this.txtSubT.Text = this.Subtotal.ToString("#,##0.00");
                this.txtImp.Text = this.Impuesto.ToString("#,##0.00");
                this.txtTotal.Text = this.TOTAL.ToString("#,##0.00");
                // Resets the quantity entry to one unit and returns focus to the code entry, ready
                // for the next item.
                this.txtCantidad.Text = "1.0000";
                this.txtCodigo.Focus();
                // CantidadRen is decremented instead of recounted, so it matches the row count
                // after removal only if it matched before.
                this.CantidadRen--;
                this.grbCantidad.Text = "Renglón: " + (this.dgvArticulos.CurrentCellAddress.Y + 1) + " de " + this.CantidadRen + "   Artículo(s): " + this.CantidadArts;
            }
            else
            {
                // With no rows left, no totals are computed; limpia resets the form instead.
                this.limpia();
            }
        }

        /// <summary>
        /// Deleting a row needs approval: frmAutoriza is shown modally, and its static Autorizado
        /// flag is read only after the dialog closes.
        /// </summary>
        private void btnBorrar_Click(object sender, EventArgs e)
        {
            new frmAutoriza(1).ShowDialog();
            if (frmAutoriza.Autorizado)
            {
                this.EliminaRenglon();
            }
        }

        /// <summary>
        /// Checks run in order: an empty total, a total of zero, then a grid with no item in its
        /// first row. Any failed check stops the save, and the last one does so without a message.
        /// </summary>
        private void btnGrabar_Click(object sender, EventArgs e)
        {
            // The length check comes first so that Convert.ToDecimal in the next branch never
            // receives an empty string; non-numeric text would still throw there.
            if (this.txtTotal.Text.ToString().Length == 0)
            {
                MessageBox.Show("El total no puede ser igual a cero", "Apartados", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else if (Convert.ToDecimal(this.txtTotal.Text) == 0M)
            {
                MessageBox.Show("El total no puede ser igual a cero", "Apartados", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else if ((this.dgvArticulos.Rows.Count > 0) && (this.dgvArticulos.Rows[0].Cells["C1"].Value.ToString() != ""))
            {
                // A status of "ABIERTO" marks an already saved layaway, so only its notes are
                // rewritten; any other status saves a new layaway through Graba.
                if (this.lblEstatus.Text != "ABIERTO")
                {
                    this.Graba();
                }
                else
                {
                    DbConnection cnn = null;
                    using (cnn = Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD))
                    {
                        // Single quotes in the notes and the folio are doubled so that they stay
                        // inside the SQL string literals.
                        Conexiones.EjecutaSentencia(cnn, "UPDATE tblApartadosEnc SET NOTA='" + this.txtNotas.Text.Replace("'", "''") + "' WHERE REF_DOC='" + this.txtFolio.Text.Replace("'", "''") + "'");
                    }
                    // The form is cleared after the notes update, so the user starts a new
                    // capture.
                    this.limpia();
                }
            }
        }

        /// <summary>
        /// Sets two shared flags: Almacen is true when the query for a warehouse with a nonzero
        /// AP_ALM returns a non-empty value, and Saldado is true when the stored balance for
        /// txtFolio reads as zero. Graba and AbonoDelCliente call it before they read Almacen.
        /// </summary>
        private void Verifica()
        {
            string valorConsulta = "";
            DbConnection conecta = null;
            conecta = Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
            valorConsulta = Conexiones.DevuelveValorConSentencia(conecta, "SELECT COD_ALM FROM tblCatalmacenes WHERE AP_ALM <> 0;");
            if (valorConsulta.Length > 0)
            {
                this.Almacen = true;
            }
            else
            {
                this.Almacen = false;
            }
            valorConsulta = "";
            valorConsulta = Conexiones.DevuelveValorConSentencia(conecta, "SELECT SAL_DOC FROM tblApartadosEnc WHERE REF_DOC='" + this.txtFolio.Text.Replace("'", "''") + "';");
            conecta.Close();
            // This is a text comparison, so only the exact string "0.0000" sets Saldado; a zero
            // balance returned in any other format leaves it false.
            if (valorConsulta == "0.0000")
            {
                this.Saldado = true;
            }
            else
            {
                this.Saldado = false;
            }
        }

        /// <summary>
        /// Saves a new layaway only when the grid has an item and no existing folio is loaded
        /// through frmBusquedaAbono.FolioNota. It asks whether a down payment is taken, writes the
        /// header, then one record per row, then the payment if any, then transfers stock and
        /// prints.
        /// </summary>
        private void Graba()
        {
            if (this.dgvArticulos.Rows[0].Cells["C1"].Value.ToString() != "")
            {
                // A loaded folio means the grid shows an existing layaway, so null and empty both
                // count as "no folio" and anything else falls through to the message at the end.
                if ((frmBusquedaAbono.FolioNota == "") || (frmBusquedaAbono.FolioNota == null))
                {
                    bool conEnganche = false;
                    // Answering No, or answering Yes and then cancelling the capture dialog, leads
                    // to the branch that saves without a down payment.
                    DialogResult result = MessageBox.Show("¿Deseas capturar enganche?", "Apartado", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    decimal enganche = 0M;
                    clsOperaciones operaciones = new clsOperaciones();
                    if (result == DialogResult.Yes)
                    {
                        MessageBox.Show("Favor de capturar el monto del abono", "Abonos", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        // frmCaptura is created with option 3 and shown modally; its ImporteTotal
                        // and NumOpcion are read only after it closes, and NumOpcion 0 counts as
                        // cancelled.
                        this.ventana1 = new frmCaptura(3);
                        this.ventana1.ShowDialog();
                        enganche = this.ventana1.ImporteTotal;
                        int numOpcion = this.ventana1.NumOpcion;
                        if (numOpcion == 0)
                        {
                            conEnganche = false;
                        }
                        else
                        {
                            conEnganche = true;
                        }
                    }
                    else
                    {
                        enganche = 0M;
                    }
                    if (conEnganche)
                    {
                        // The down payment must be strictly below the total: for a total of 500, a
                        // payment of 500 or more is refused with a message and nothing is written.
                        if (enganche < Convert.ToDecimal(this.txtTotal.Text))
                        {
                            decimal impuestoTotal;
                            decimal impuestoRenglon;
                            decimal impuestoIntegrado;
                            decimal totalPagar;
                            int renglon = 0;
                            string fechaHoy = DateTime.Now.ToString("yyyy-MM-dd");
                            // The due date is today plus txtPlazo days, so a term of 30 gives a
                            // date 30 days ahead. txtPlazo must also fit in Int16, because the
                            // header call converts it again.
                            DateTime vencimiento = DateTime.Now.AddDays(Convert.ToDouble(this.txtPlazo.Text));
                            string fechaVencimiento = vencimiento.ToString("yyyy-MM-dd");
                            totalPagar = Convert.ToDecimal(this.txtTotal.Text);
                            impuestoTotal = 0M;
                            impuestoRenglon = 0M;
                            impuestoIntegrado = 0M;
                            // Adds each row's c7 into impuestoTotal and its c8 into
                            // impuestoIntegrado, and both sums go to the header.
                            for (renglon = 0; renglon < this.dgvArticulos.Rows.Count; renglon++)
                            {
                                impuestoRenglon = Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["c7"].Value.ToString());
                                impuestoTotal += impuestoRenglon;
                                impuestoRenglon = Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["c8"].Value.ToString());
                                impuestoIntegrado += impuestoRenglon;
                            }
                            // The header must be written before the rows and the payment, because
                            // a successful GuardaEncAbono sets clsOperaciones.sFolioDoc, which
                            // every later call uses. The total is passed both as the document
                            // total and as the amount to pay.
                            if (operaciones.GuardaEncAbono(this.txtFolio.Text, fechaHoy, Apartado.sCodCliente, Convert.ToDecimal(this.txtSubT.Text), Convert.ToDecimal(this.txtImp.Text), Convert.ToDecimal(this.txtTotal.Text), totalPagar, 9, Convert.ToInt16(this.txtPlazo.Text), this.objFolios.RegresaFolioGrl(false, "APAR", Apartado.sCadenaConexion), this.txtNotas.Text, Apartado.sCodUsuario, fechaVencimiento, fechaHoy, impuestoTotal, impuestoIntegrado))
                            {
                                // txtFolio gets the new folio here, and the Verifica call below
                                // depends on it because it looks up the balance by txtFolio.
                                this.txtFolio.Text = clsOperaciones.sFolioDoc;
                                // Writes one detail record for every grid row under the new folio,
                                // with the general folio from clsOperaciones.sFolioGral. Every
                                // named cell on the call must hold a value, and the code cells
                                // must convert to Int16.
                                for (renglon = 0; renglon < this.dgvArticulos.Rows.Count; renglon++)
                                {
                                    operaciones.GuardaRenAbono(clsOperaciones.sFolioDoc, this.dgvArticulos.Rows[renglon].Cells["c6"].Value.ToString(), Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["c2"].Value.ToString()), this.dgvArticulos.Rows[renglon].Cells["c4"].Value.ToString(), Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["PCIO_VEN"].Value.ToString()), Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["IMP1_ART"].Value.ToString()), Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["IMP2_ART"].Value.ToString()), Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["EQV_UND"].Value.ToString()), clsOperaciones.sFolioGral, Convert.ToInt16(this.dgvArticulos.Rows[renglon].Cells["COD_MON"].Value.ToString()), Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["IMP1_REG"].Value.ToString()), Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["IMP2_REG"].Value.ToString()), Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["TIP_CAM"].Value.ToString()), Convert.ToInt16(this.dgvArticulos.Rows[renglon].Cells["COD1_IMP"].Value.ToString()), Convert.ToInt16(this.dgvArticulos.Rows[renglon].Cells["COD2_IMP"].Value.ToString()), Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["IMPTO_IMP"].Value.ToString()), Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["cTotFactura"].Value.ToString()), 0, 0M, 0M);
                                }
                                // The down payment is recorded against the new folio, which is
                                // passed as both reference arguments, with the layaway total as
                                // the last argument.
                                if (operaciones.Pago(0, fechaHoy, this.txtNombreC.Text, clsOperaciones.sFolioDoc, clsOperaciones.sFolioDoc, enganche, Convert.ToDecimal(this.txtTotal.Text)))
                                {
                                    // Verifica runs after the rows are saved, so Almacen reflects
                                    // the current warehouse settings before the transfer decision.
                                    this.Verifica();
                                    DbConnection conecta = null;
                                    using (conecta = Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD))
                                    {
                                        if (this.Almacen)
                                        {
                                            // The stock transfer runs only when a warehouse
                                            // qualifies, with the same open connection passed for
                                            // both arguments; both flags are then reset so a later
                                            // operation starts clear.
                                            this.traspaso(conecta, conecta);
                                            this.Almacen = false;
                                            this.Saldado = false;
                                        }
                                        clsImprime print = new clsImprime();
                                        // A ticket prints only when this cash register's
                                        // IMP_APTICKET setting is not "0"; otherwise NoTicket
                                        // receives the folio.
                                        if (Conexiones.DevuelveValorConSentencia(conecta, "SELECT IMP_APTICKET FROM tblCajas WHERE COD_CAJ =" + Apartado.iNumCaja) != "0")
                                        {
                                            print.TicketApartado(Apartado.sRutaApp, clsOperaciones.sFolioDoc, this.txtNombreV.Text, this.txtNombreC.Text, this.dgvArticulos, this.txtTotal.Text, enganche.ToString());
                                        }
                                        else
                                        {
                                            this.NoTicket(clsOperaciones.sFolioDoc);
                                        }
                                    }
                                    MessageBox.Show("Apartado y abono realizado", "Abonos", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                    this.limpia();
                                }
                                else
                                {
                                    // If the payment fails, the header and rows are already
                                    // written, and the form is still cleared.
                                    MessageBox.Show("El enganche no se completó", "Abonos", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                    this.limpia();
                                }
                            }
                            else
                            {
                                // If the header fails, nothing else is written and the form keeps
                                // its data, so the user can retry.
                                MessageBox.Show("No se pudo realizar el Apartado", "Apartado", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                        }
                        else
                        {
                            // Reached when the down payment equals or exceeds the total.
                            MessageBox.Show("El monto para el abono es mayor o igual al total del apartado" + Environment.NewLine + "No corresponde a un movimiento de apartado", "Abonos", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                    else
                    {
                        // Saves without a payment: the same header and row writes as the
                        // down-payment branch, followed by the transfer and the ticket, with no
                        // Pago call.
                        decimal impuestoTotal;
                        decimal impuestoRenglon;
                        decimal impuestoIntegrado;
                        decimal totalPagar;
                        int renglon = 0;
                        string fechaHoy = DateTime.Now.ToString("yyyy-MM-dd");
                        DateTime vencimiento = DateTime.Now.AddDays(Convert.ToDouble(this.txtPlazo.Text));
                        string fechaVencimiento = vencimiento.ToString("yyyy-MM-dd");
                        totalPagar = Convert.ToDecimal(this.txtTotal.Text);
                        impuestoTotal = 0M;
                        impuestoRenglon = 0M;
                        impuestoIntegrado = 0M;
                        for (renglon = 0; renglon < this.dgvArticulos.Rows.Count; renglon++)
                        {
                            impuestoRenglon = Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["c7"].Value.ToString());
                            impuestoTotal += impuestoRenglon;
                            impuestoRenglon = Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["c8"].Value.ToString());
                            impuestoIntegrado += impuestoRenglon;
                        }
                        // If this header write fails, no message is shown and the form keeps its
                        // data.
                        if (operaciones.GuardaEncAbono(this.txtFolio.Text, fechaHoy, Apartado.sCodCliente, Convert.ToDecimal(this.txtSubT.Text), Convert.ToDecimal(this.txtImp.Text), Convert.ToDecimal(this.txtTotal.Text), totalPagar, 9, Convert.ToInt16(this.txtPlazo.Text), this.objFolios.RegresaFolioGrl(false, "APAR", Apartado.sCadenaConexion), this.txtNotas.Text, Apartado.sCodUsuario, fechaVencimiento, fechaHoy, impuestoTotal, impuestoIntegrado))
                        {
                            this.txtFolio.Text = clsOperaciones.sFolioDoc;
                            for (renglon = 0; renglon < this.dgvArticulos.Rows.Count; renglon++)
                            {
                                operaciones.GuardaRenAbono(clsOperaciones.sFolioDoc, this.dgvArticulos.Rows[renglon].Cells["c6"].Value.ToString(), Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["c2"].Value.ToString()), this.dgvArticulos.Rows[renglon].Cells["c4"].Value.ToString(), Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["PCIO_VEN"].Value.ToString()), Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["IMP1_ART"].Value.ToString()), Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["IMP2_ART"].Value.ToString()), Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["EQV_UND"].Value.ToString()), clsOperaciones.sFolioGral, Convert.ToInt16(this.dgvArticulos.Rows[renglon].Cells["COD_MON"].Value.ToString()), Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["IMP1_REG"].Value.ToString()), Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["IMP2_REG"].Value.ToString()), Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["TIP_CAM"].Value.ToString()), Convert.ToInt16(this.dgvArticulos.Rows[renglon].Cells["COD1_IMP"].Value.ToString()), Convert.ToInt16(this.dgvArticulos.Rows[renglon].Cells["COD2_IMP"].Value.ToString()), Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["IMPTO_IMP"].Value.ToString()), Convert.ToDecimal(this.dgvArticulos.Rows[renglon].Cells["cTotFactura"].Value.ToString()), 0, 0M, 0M);
                            }
                            // Runs after the rows are saved and looks up the balance by the new
                            // folio now in txtFolio.
                            this.Verifica();
                            DbConnection conecta = null;
                            using (conecta = Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD))
                            {
                                if (this.Almacen)
                                {
                                    this.traspaso(conecta, conecta);
                                    this.Almacen = false;
                                    this.Saldado = false;
                                }
                                clsImprime print = new clsImprime();
                                // Uses the same register setting as the down-payment branch to
                                // choose between a printed ticket and NoTicket.
                                if (Conexiones.DevuelveValorConSentencia(conecta, "SELECT IMP_APTICKET FROM tblCajas WHERE COD_CAJ =" + Apartado.iNumCaja) != "0")
                                {
                                    // enganche is always 0 on this path, so the ticket shows no down
                                    // payment.
                                    print.TicketApartado(Apartado.sRutaApp, clsOperaciones.sFolioDoc, this.txtNombreV.Text, this.txtNombreC.Text, this.dgvArticulos, this.txtTotal.Text, enganche.ToString());
                                }
                                else
                                {
                                    this.NoTicket(clsOperaciones.sFolioDoc);
                                }
                            }
                            // The form is cleared only after a successful header write in this
                            // branch.
                            MessageBox.Show("Apartado realizado", "Abonos", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            this.limpia();
                        }
                    }
                }
                else
                {
                    // Reached when a folio is loaded, so a new layaway cannot be saved over it.
                    MessageBox.Show("No hay artículo para realizar el abono", "Abonos", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            else
            {
                // Reached when the first grid row has no item in C1.
                MessageBox.Show("No hay artículo para realizar el abono", "Abonos", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Closes the form without saving.
        /// </summary>
        private void button10_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnAbonar_Click(object sender, EventArgs e)
        {
            this.AbonoDelCliente();
        }

        /// <summary>
        /// Records a payment on the loaded layaway. The amount is captured in frmCaptura and
        /// checked against the balance shown in lblS, then compared with the stored SAL_DOC: an
        /// exact match settles the account through PagoFinal, and anything less goes through Pago.
        /// </summary>
        private void AbonoDelCliente()
        {
            string sToday = DateTime.Now.ToString("yyyy-MM-dd");
            clsOperaciones operaciones = new clsOperaciones();
            this.ventana1 = new frmCaptura(3);
            this.ventana1.ShowDialog();
            // NumOpcion 0 means the capture was cancelled, and the method then does nothing.
            if (this.ventana1.NumOpcion != 0)
            {
                decimal decEfectivo = this.ventana1.ImporteTotal;
                // The first character of lblS is dropped and the rest is parsed as the displayed
                // balance.
                string saldoTexto = this.lblS.Text.Substring(1).ToString();
                bool abonoRealizado = false;
                // The payment may equal the displayed balance but not exceed it; a larger amount
                // only shows a message.
                if (decEfectivo <= Convert.ToDecimal(saldoTexto))
                {
                    this.Verifica();
                    decimal saldoDoc = 0M;
                    DbConnection cnn = null;
                    cnn = Conexiones.Conexion(Apartado.sCadenaConexion);
                    // The balance is read again from tblApartadosEnc by folio, so the choice
                    // between a final and a partial payment rests on the stored value, not the
                    // label.
                    saldoDoc = Convert.ToDecimal(Conexiones.DevuelveValorConSentencia(cnn, "SELECT SAL_DOC FROM tblApartadosEnc WHERE REF_DOC='" + this.txtFolio.Text.Replace("'", "''") + "';"));
                    // Only an exact match settles the account: with a stored balance of 300, a
                    // payment of 300 goes to PagoFinal and a payment of 100 goes to Pago.
                    if ((saldoDoc - decEfectivo) == 0M)
                    {
                        // bCancelar false marks a regular payment; AbonoCancelar sets it true
                        // before making the same calls.
                        operaciones.bCancelar = false;
                        // PagoFinal also receives the item grid, the Almacen flag set by Verifica,
                        // the totals parsed from the text boxes, and cImpInt.
                        if (operaciones.PagoFinal(0, sToday, this.txtNombreC.Text, this.txtFolio.Text, this.txtFolio.Text, decEfectivo, Convert.ToDecimal(saldoTexto), this.dgvArticulos, this.Almacen, Convert.ToDecimal(this.txtTotal.Text), Convert.ToDecimal(this.txtSubT.Text), Convert.ToDecimal(this.txtImp.Text), this.txtFolio.Text, this.cImpInt))
                        {
                            MessageBox.Show("Cuenta saldada", "Abonos", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            abonoRealizado = true;
                        }
                        else
                        {
                            MessageBox.Show("No se realizó el abono", "Abonos", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            abonoRealizado = false;
                        }
                    }
                    else
                    {
                        operaciones.bCancelar = false;
                        if (operaciones.Pago(0, sToday, this.txtNombreC.Text, this.txtFolio.Text, this.txtFolio.Text, decEfectivo, Convert.ToDecimal(saldoTexto)))
                        {
                            MessageBox.Show("Abono realizado", "Abonos", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            abonoRealizado = true;
                        }
                        else
                        {
                            MessageBox.Show("No se realizó el abono", "Abonos", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            abonoRealizado = false;
                        }
                    }
                    // A receipt is printed and the form cleared only after a successful payment;
                    // on failure the form keeps its data.
                    if (abonoRealizado)
                    {
                        // The receipt depends on this register's IMP_GRAFICA setting, unlike the
                        // layaway ticket, which uses IMP_APTICKET.
                        if (Conexiones.DevuelveValorConSentencia(cnn, "SELECT IMP_GRAFICA FROM tblCajas WHERE COD_CAJ =" + Apartado.iNumCaja) != "0")
                        {
                            clsImprime print = new clsImprime();
                            // The amount is formatted with thousands separators and two decimals,
                            // and lblPR is passed with its first character dropped.
                            print.TicketAbono(Apartado.sRutaApp, this.txtFolio.Text, this.txtNombreV.Text, this.txtNombreC.Text, this.txtTotal.Text, decEfectivo.ToString("#,##0.00"), this.lblPR.Text.Substring(1));
                        }
                        this.limpia();
                    }
                    // The connection is closed whether or not the payment succeeded.
                    cnn.Close();
                }
                else
                {
                    MessageBox.Show("El monto para el abono es mayor al total del apartado", "Abonos", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
        }

        /// <summary>
        /// Pays the whole given balance against the given folio with bCancelar set true, and uses
        /// dgvAbonoCancelar and the ctxt totals in place of the main grid and text boxes.
        /// </summary>
        private void AbonoCancelar(decimal saldo, string folio)
        {
            string sToday = DateTime.Now.ToString("yyyy-MM-dd");
            clsOperaciones operaciones = new clsOperaciones();
            // The amount and the balance it is checked against both come from saldo.
            decimal decEfectivo = saldo;
            string saldoTexto = saldo.ToString();
            if (decEfectivo <= Convert.ToDecimal(saldoTexto))
            {
                // Sets Almacen and Saldado for the given folio before PagoFinal reads Almacen.
                this.VerificaCancelar(folio);
                decimal saldoDoc = 0M;
                DbConnection cnn = null;
                cnn = Conexiones.Conexion(Apartado.sCadenaConexion);
                // A null folio is treated as empty in the query, while the value passed to
                // PagoFinal and Pago is the folio as given.
                saldoDoc = Convert.ToDecimal(Conexiones.DevuelveValorConSentencia(cnn, "SELECT SAL_DOC FROM tblApartadosEnc WHERE REF_DOC='" + (folio ?? "").Replace("'", "''") + "';"));
                // When the stored balance equals saldo, the account is settled through PagoFinal;
                // otherwise the amount goes through Pago as a partial payment.
                if ((saldoDoc - decEfectivo) == 0M)
                {
                    operaciones.bCancelar = true;
                    // ctxtTotal, ctxtSubT and ctxtImp are converted directly and must hold numeric
                    // values.
                    if (operaciones.PagoFinal(0, sToday, this.txtNombreC.Text, folio, folio, decEfectivo, Convert.ToDecimal(saldoTexto), this.dgvAbonoCancelar, this.Almacen, Convert.ToDecimal(this.ctxtTotal), Convert.ToDecimal(this.ctxtSubT), Convert.ToDecimal(this.ctxtImp), folio, this.cImpInt))
                    {
                        MessageBox.Show("Cuenta saldada", "Abonos", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show("No se realizó el abono", "Abonos", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
                else
                {
                    operaciones.bCancelar = true;
                    if (operaciones.Pago(0, sToday, this.txtNombreC.Text, folio, folio, decEfectivo, Convert.ToDecimal(saldoTexto)))
                    {
                        MessageBox.Show("Abono realizado", "Abonos", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show("No se realizó el abono", "Abonos", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
                // Closes the connection in both branches, and no form reset follows.
                cnn.Close();
            }
            else
            {
                MessageBox.Show("El monto para el abono es mayor al total del apartado", "Abonos", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Sets the same Almacen and Saldado flags as Verifica, but looks up the balance by the
        /// Folio argument instead of txtFolio.
        /// </summary>
        private void VerificaCancelar(string Folio)
        {
            string valorConsulta = "";
            DbConnection conecta = null;
            conecta = Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
            valorConsulta = Conexiones.DevuelveValorConSentencia(conecta, "SELECT COD_ALM FROM tblCatalmacenes WHERE AP_ALM <> 0;");
            if (valorConsulta.Length > 0)
            {
                this.Almacen = true;
            }
            else
            {
                this.Almacen = false;
            }
            valorConsulta = "";
            // A null Folio becomes an empty string before its quotes are doubled, so the lookup
            // finds no folio instead of throwing.
            valorConsulta = Conexiones.DevuelveValorConSentencia(conecta, "SELECT SAL_DOC FROM tblApartadosEnc WHERE REF_DOC='" + (Folio ?? "").Replace("'", "''") + "';");
            conecta.Close();
            // As in Verifica, only the exact text "0.0000" sets Saldado.
            if (valorConsulta == "0.0000")
            {
                this.Saldado = true;
            }
            else
            {
                this.Saldado = false;
            }
        }
    }
}
