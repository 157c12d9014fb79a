/*
 * Handles the layaway form's user events: cancelling a layaway and settling its paid amount,
 * keyboard shortcuts, folio validation, ticket printing and price changes on the selected grid
 * row. Most handlers open their own connection from Apartado.sCadenaConexion and
 * Apartado.bytManejadorBD, run SQL text built by concatenation with each text value passed through
 * SqlTexto, and close it again. Modal dialogs hand their results back through fields read after
 * ShowDialog returns, such as the static frmAutoriza.Autorizado and frmBusquedaAbono.FolioNota.
 * Form fields Almacen, Saldado and F7Bandera carry state between the steps, and limpia resets the
 * screen once an operation finishes.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace EllaZo
{
    public partial class frmApartados : System.Windows.Forms.Form
    {

        /// <summary>
        /// Cancels the layaway in txtFolio once a mode-2 authorization succeeds. Every path that
        /// cancels sets STS_DOC=4 on the header. The amount shown in lblPR picks the route: with
        /// nothing paid the layaway is simply cancelled; otherwise the frmMensaje choice either
        /// moves the payments to another layaway or records them as a customer advance.
        /// </summary>
        private void btnCancelar_Click(System.Object sender, System.EventArgs e)
        {

            // MODULO DE CANCELACION
            frmAutoriza frmAutorizar = new frmAutoriza(2);
            // ShowDialog blocks until the authorization dialog closes, so the static Autorizado
            // flag tested below already holds this dialog's result.
            frmAutorizar.ShowDialog();
            System.Data.Common.DbConnection con = null;
            con = PS_Conexiones.Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);

            if (frmAutoriza.Autorizado)
            {
                // The first character of lblPR is dropped before parsing, so "$150.00" gives
                // 150.00. An empty label or text that is not a number throws here.
                decimal devolucionAbono = System.Convert.ToDecimal(lblPR.Text.Substring(1));
                System.Data.DataTable dt;
                decimal montoAbonosMax = 0;

                // A paid amount of zero or less skips the choice dialog and goes to the plain
                // cancellation in the else branch.
                if (devolucionAbono > 0)
                {


                    frmMensaje frmMensaje = new frmMensaje();
                    frmMensaje.ShowDialog();

                    // Loads every ACLI payment row that references this folio. Case 2 uses the
                    // summed amounts and each row's FOL_DOC; case 1 does not read this table.
                    dt = PS_Conexiones.Conexiones.DevuelveDataTable(con, "SELECT IMP_DOC, FOL_DOC FROM tblRenCargosAbonos WHERE (CON_GRL='ACLI') AND (FOL_REF='" + SqlTexto(this.txtFolio.Text) + "');");

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Adds each IMP_DOC to the total, so rows of 100 and 50 give
                        // montoAbonosMax = 150. This sum is computed separately from the lblPR
                        // amount.
                        montoAbonosMax += Convert.ToDecimal(dt.Rows[i]["IMP_DOC"].ToString());
                    }

                    // Dispatches on frmMensaje.accion: 0 leaves the layaway unchanged, 1 transfers
                    // the payments to another layaway and 2 turns them into an advance. Any other
                    // value does nothing.
                    switch (frmMensaje.accion)
                    {
                        case 0:
                            {

                                break;
                            }

                        case 1:
                            {

                                // The search dialog opens in cancel mode and receives the folio
                                // being cancelled and the amount to move. Its Folio comes back
                                // empty when no target is picked, and then nothing changes.
                                frmBusquedaAbono frmBuscaAbono = new frmBusquedaAbono();
                                frmBuscaAbono.busqueda = true;
                                frmBuscaAbono.FolioCancelar = this.txtFolio.Text;
                                frmBuscaAbono.saldo = devolucionAbono;
                                frmBuscaAbono.ShowDialog();

                                if (frmBuscaAbono.Folio.Length > 0)
                                {

                                    DialogResult result;
                                    result = MessageBox.Show("¿Deseas aplicar el abono al apartado: " + frmBuscaAbono.Folio + " ?", "MENSAJE", MessageBoxButtons.YesNo);

                                    if (result == DialogResult.Yes)
                                    {
                                        // The amount is applied to the chosen layaway before this
                                        // one is marked cancelled. Verifica then runs before
                                        // Almacen is tested.
                                        DespliegaAbonoCancelar(frmBuscaAbono.Folio);
                                        AbonoCancelar(devolucionAbono, frmBuscaAbono.Folio);
                                        PS_Conexiones.Conexiones.EjecutaSentencia(con, "UPDATE tblApartadosEnc SET STS_DOC=4 WHERE REF_DOC='" + SqlTexto(this.txtFolio.Text) + "';");
                                        Verifica();


                                        if (Almacen == true)
                                        {
                                            // When Almacen is set, devolucion runs, and both
                                            // Almacen and Saldado are cleared so a later
                                            // cancellation on this form does not repeat it.
                                            devolucion(con, con);
                                            Almacen = false;
                                            Saldado = false;
                                        }

                                        //Act ENC ABAGROB
                                        string Sentencia = "UPDATE tblenccargosabonos as a INNER JOIN tblrencargosabonos as b ON a.FOL_DOC = b.FOL_DOC SET a.COD_STS = 2 WHERE b.FOL_REF = '" + SqlTexto(this.txtFolio.Text) + "'; ";
                                        PS_Conexiones.Conexiones.EjecutaSentencia(con, Sentencia);

                                        //Act ENC Abono Notas
                                        Sentencia = "UPDATE tblenccargosabonos as a INNER JOIN tblrencargosabonos as b ON a.FOL_DOC = b.FOL_DOC SET a.NOTA = 'Traspaso de abono de: " + SqlTexto(this.txtFolio.Text) + "' WHERE b.FOL_REF = '" + SqlTexto(frmBuscaAbono.Folio) + "';";
                                        PS_Conexiones.Conexiones.EjecutaSentencia(con, Sentencia);
                                        
                                        //Act DET Abono
                                        Sentencia = "UPDATE tblrencargosabonos SET FOL_REF = '" + SqlTexto(frmBuscaAbono.Folio) + "' WHERE FOL_DOC = '" + SqlTexto(this.txtFolio.Text) + "' ;";
                                        PS_Conexiones.Conexiones.EjecutaSentencia(con, Sentencia);

                                        MessageBox.Show("Apartado Cancelado", "Apartado", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                                        limpia();
                                    }
                                }
                                break;
                            }

                        case 2:
                            {
                                DialogResult result;
                                // The prompt shows the lblPR amount, but the advance recorded
                                // below and the client balance change both use montoAbonosMax, the
                                // sum of the rows loaded above.
                                result = MessageBox.Show("¿Deseas aplicar el anticipo de : $" + devolucionAbono + " ?", "MENSAJE", MessageBoxButtons.YesNo);

                                if (result == DialogResult.Yes)
                                {
                                    PS_Conexiones.Conexiones.EjecutaSentencia(con, "UPDATE tblApartadosEnc SET STS_DOC=4 WHERE REF_DOC='" + SqlTexto(this.txtFolio.Text) + "';");
                                    // Each payment loaded into dt gets COD_STS=2 in both its
                                    // header and its detail rows.
                                    for (int i = 0; i < dt.Rows.Count; i++)
                                    {
                                        PS_Conexiones.Conexiones.EjecutaSentencia(con, "UPDATE tblEncCargosAbonos SET COD_STS=2 WHERE FOL_DOC='" + SqlTexto(dt.Rows[i]["FOL_DOC"].ToString()) + "';");
                                        PS_Conexiones.Conexiones.EjecutaSentencia(con, "UPDATE tblRenCargosAbonos SET COD_STS=2 WHERE FOL_DOC='" + SqlTexto(dt.Rows[i]["FOL_DOC"].ToString()) + "';");
                                    }
                                    DateTime fecha = DateTime.Now;
                                    string fechahoy = fecha.ToString("yyyy-MM-dd");
                                    clsOperaciones Operaciones = new clsOperaciones();
                                    // Records the advance under the customer name with
                                    // montoAbonosMax and today's date, formatted as yyyy-MM-dd
                                    // text.
                                    Operaciones.GrabaAnticipo(2, montoAbonosMax, 0, fechahoy, this.txtNombreC.Text);
                                    Verifica();

                                    if (Almacen == true)
                                    {
                                        devolucion(con, con);
                                        Almacen = false;
                                        Saldado = false;
                                    }

                                    // Lowers the client's SAL_CLI by the summed payments. For
                                    // example, a balance of 500 with payments of 150 leaves 350.
                                    PS_Conexiones.Conexiones.EjecutaSentencia(con, "UPDATE tblCatClientes SET SAL_CLI=SAL_CLI-" + montoAbonosMax + " WHERE COD_CLI='" + SqlTexto(Apartado.sCodCliente) + "';");

                                    MessageBox.Show("Apartado Cancelado", "Apartado", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                    limpia();
                                }
                                break;
                            }
                    }
                }
                else
                {
                    // With no paid amount there is nothing to settle: the header is only marked
                    // cancelled, and the Almacen step still runs after Verifica.
                    PS_Conexiones.Conexiones.EjecutaSentencia(con, "UPDATE tblApartadosEnc SET STS_DOC=4 WHERE REF_DOC='" + SqlTexto(this.txtFolio.Text) + "';");
                    Verifica();

                    if (Almacen == true)
                    {
                        devolucion(con, con);
                        Almacen = false;
                        Saldado = false;
                    }

                    MessageBox.Show("Apartado Cancelado", "Apartado", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    limpia();
                }
                con.Close();
            }
        }

        /// <summary>
        /// Each key is tested in its own if block, and KeyCode holds a single key, so at most one
        /// action runs per key press.
        /// </summary>
        private void frmApartados_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // The screen is cleared before the form closes.
                limpia();
                Close();
            }

            if (e.KeyCode == Keys.F2)
            {
                // MODULO PARA LIMPIAR PANTALLA
                limpia();
            }

            if (e.KeyCode == Keys.F3)
            {
                // MODULO PARA ELIMINAR RENGLON
                frmAutoriza frmAutorizar = new frmAutoriza(1);
                frmAutorizar.ShowDialog();
                if (frmAutoriza.Autorizado)
                {
                    EliminaRenglon();
                }
            }

            if (e.KeyCode == Keys.F4)
            {
                // MODULO BÚSQUEDA DE ANTICIPOS
                frmBusquedaAbono frmAbonos = new frmBusquedaAbono();
                frmAbonos.ShowDialog();

                // FolioNota is static, so its value outlives this dialog instance.
                // btnImprime_Click also tests it; an empty value means nothing was selected.
                if (frmBusquedaAbono.FolioNota.Length > 0)
                {
                    DespliegaAbono(frmBusquedaAbono.FolioNota);
                }
            }

            if (e.KeyCode == Keys.F5)
            { //Despliega caja para ingresar notas
                // F5 swaps the notes box and the quantity group, so only one of them shows at a
                // time, and moves focus to whichever control fits the new state.
                if (this.txtNotas.Visible == true)
                {
                    this.txtNotas.Visible = false;
                    this.grbCantidad.Visible = true;
                    this.txtCodigo.Focus();
                }
                else
                {
                    this.txtNotas.Visible = true;
                    this.grbCantidad.Visible = false;
                    this.txtNotas.Focus();
                }
            }

            if (e.KeyCode == Keys.F7)
            {
                // MODULO PARA DESPLEGAR LISTA CON ARTICULOS

                System.Data.Common.DbConnection cnnBusca = null;
                cnnBusca = PS_Conexiones.Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
                // When F7Bandera is set and a code is typed, the search filters descriptions with
                // LIKE on that text; otherwise it lists the whole catalogue. Both queries leave
                // out COD_TIPO 2 and 3 and the same reserved codes. F7Bandera is cleared when
                // txtCodigo loses focus.
                if ((F7Bandera == true) && (this.txtCodigo.Text.Trim().Length > 0))
                {
                    FrmBusqueda busqueda = new FrmBusqueda("SELECT COD1_ART AS 'Codigo', DES1_ART AS 'Nombre' FROM tblCatArticulos WHERE (COD_TIPO NOT IN(2,3)) AND (COD1_ART NOT IN('VTADIA','DEPURADO','PSECOMISION','PS_CFDI33_GLOBAL_SAT','PS_PEDIDO_CARGO_SERV','PS_CFDI_PUBLICOG_SAT')) AND DES1_ART LIKE '%" + SqlTexto(this.txtCodigo.Text) + "%' ORDER BY COD1_ART", cnnBusca);
                    busqueda.ShowDialog();
                    // Whatever the search returns replaces txtCodigo. An empty result falls
                    // through to the branch that clears the box and refocuses it.
                    this.txtCodigo.Text = busqueda.idSeleccionado;
                    busqueda = null;
                }
                else
                {
                    FrmBusqueda busqueda = new FrmBusqueda("SELECT COD1_ART AS 'Codigo', DES1_ART AS 'Nombre' FROM tblCatArticulos WHERE (COD_TIPO NOT IN(2,3)) AND (COD1_ART NOT IN('VTADIA','DEPURADO','PSECOMISION','PS_CFDI33_GLOBAL_SAT','PS_PEDIDO_CARGO_SERV','PS_CFDI_PUBLICOG_SAT')) ORDER BY COD1_ART", cnnBusca);
                    busqueda.ShowDialog();
                    this.txtCodigo.Text = busqueda.idSeleccionado;
                    busqueda = null;
                }
                cnnBusca.Close();


                if (this.txtCodigo.Text.Trim().Length > 0)
                {
                    // Repeats the query's reserved-code exclusion with ToUpper, so a reserved code
                    // in any letter case is refused before Articulo runs.
                    if (this.txtCodigo.Text.ToUpper() != "DEPURADO" && this.txtCodigo.Text.ToUpper() != "VTADIA" && this.txtCodigo.Text.ToUpper() != "PSECOMISION" && txtCodigo.Text.ToUpper() != "PS_CFDI33_GLOBAL_SAT" && txtCodigo.Text.ToUpper() != "PS_CFDI_PUBLICOG_SAT" && txtCodigo.Text.ToUpper() != "PS_PEDIDO_CARGO_SERV")
                    {
                        // Adds the article using the code and the quantity text as typed. The
                        // third argument is always empty here.
                        this.Articulo(this.txtCodigo.Text, this.txtCantidad.Text, "");
                    }
                    else
                    {
                        MessageBox.Show("El código " + this.txtCodigo.Text.ToUpper() + " es reservado", "Artículo", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        this.txtCodigo.Text = "";
                        this.txtCodigo.Focus();
                    }
                }
                else
                {
                    this.txtCodigo.Text = "";
                    this.txtCodigo.Focus();
                }
            }


            if (e.KeyCode == Keys.F10)
            { // MODULO PARA GRABAR APARTADO NUEVO
                // Saving runs only when the grid's first row has a non-empty C1 cell.
                if (this.dgvArticulos.Rows.Count > 0 && this.dgvArticulos.Rows[0].Cells["C1"].Value.ToString() != "")
                {
                    System.Data.Common.DbConnection cnn;
                    cnn = null;
                    // lblEstatus picks the save: for ABIERTO only the notes are written to the
                    // existing header; for NUEVO Graba stores a new layaway. Any other status does
                    // nothing.
                    switch (this.lblEstatus.Text)
                    {
                        case "ABIERTO":
                            {
                                cnn = PS_Conexiones.Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
                                PS_Conexiones.Conexiones.EjecutaSentencia(cnn, "UPDATE tblApartadosEnc SET NOTA='" + SqlTexto(this.txtNotas.Text) + "' WHERE REF_DOC='" + SqlTexto(this.txtFolio.Text) + "'");
                                cnn.Close();
                                limpia();
                                break;
                            }
                        case "NUEVO":
                            {
                                Graba();
                                break;
                            }
                    }
                }
            }


        }

        private void txtCodigo_Leave(System.Object sender, System.EventArgs e)
        {
            // Leaving the code box clears the flag, so the next F7 lists the full catalogue unless
            // something sets the flag again.
            this.F7Bandera = false;
        }


        private void txtFolio_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                //Valida que el folio exista en la base de datos de apartados, con el cliente que se le asigno
                System.Data.Common.DbConnection cnn;
                cnn = null;
                string sentencia;
                cnn = PS_Conexiones.Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
                // The count comes back as text. "0" means no layaway with this folio belongs to
                // the current client Apartado.sCodCliente.
                sentencia = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn, "SELECT COUNT(REF_DOC) FROM tblApartadosEnc WHERE (REF_DOC='" + SqlTexto(this.txtFolio.Text) + "') AND (COD_CLI ='" + SqlTexto(Apartado.sCodCliente) + "')");
                cnn.Close();
                if (sentencia == "0")
                {
                    MessageBox.Show("El folio no pertenece a ningún apartado de este cliente", "Apartado", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    // NUEVO FOLIO
                    this.txtFolio.Text = objFolios.GeneraFolio(false, "APAR", Apartado.sCadenaConexion, 1, false);
                    return;
                }
                // The folio belongs to this client, so its data is shown.
                DespliegaAbono(this.txtFolio.Text);
            }
        }

        private void txtCantidad_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Enter moves on to the code box only when a quantity has been typed; with an
                // empty box focus stays put.
                if ((this.txtCantidad.Text.Length > 0))
                {
                    this.txtCodigo.Focus();
                }
            }
        }


        /// <summary>
        /// Builds the preview report from the grid, the notes, the total and the term, plus SAL_DOC
        /// and TOT_PAG read as text for the given folio. Both queries run as arguments, so they
        /// finish before Report is called, and the connection is closed afterwards.
        /// </summary>
        private void NoTicket(string Folio)
        {
            frmPreliminar objpreliminar = new frmPreliminar();

            System.Data.Common.DbConnection cnn = null;
            cnn = PS_Conexiones.Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);

            objpreliminar.Report(cnn, System.Convert.ToInt16(Apartado.iNumeroEmpresaActiva), this.txtClaveC.Text, this.dgvArticulos, this.txtNotas.Text, this.txtTotal.Text, this.txtPlazo.Text, Folio, PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn, "SELECT SAL_DOC FROM tblApartadosEnc WHERE REF_DOC='" + SqlTexto(Folio) + "';"), PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn, "SELECT TOT_PAG FROM tblApartadosEnc WHERE REF_DOC='" + SqlTexto(Folio) + "';"));
            cnn.Close();
        }

        private void btnNuevo_MouseMove(System.Object sender, System.Windows.Forms.MouseEventArgs e)
        {

        }

        private void btnImprime_Click(System.Object sender, System.EventArgs e)
        {
            // Printing runs only after a payment folio was picked with F4, because it tests the
            // static FolioNota. The document printed is still the one in txtFolio.
            if (frmBusquedaAbono.FolioNota.Length > 0)
            {

                System.Data.Common.DbConnection cnn;
                cnn = null;
                string sentencia;
                cnn = PS_Conexiones.Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
                sentencia = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn, "SELECT IMP_APTICKET FROM tblCajas WHERE COD_CAJ =" + Apartado.iNumCaja);
                cnn.Close();

                // IMP_APTICKET of register Apartado.iNumCaja decides the output: any value other
                // than "0" prints a ticket, and "0" opens the preview report instead.
                if (sentencia != "0")
                {
                    clsImprime Ticket = new clsImprime();
                    // As in cancellation, the first character of lblPR is dropped to pass the bare
                    // amount.
                    Ticket.TicketApartadoR(Apartado.sRutaApp, this.txtFolio.Text, this.txtNombreV.Text, this.txtNombreC.Text, this.dgvArticulos, this.txtTotal.Text, this.lblPR.Text.Substring(1), this.lblEstatus.Text);
                    Ticket = null;
                }
                else
                {
                    NoTicket(this.txtFolio.Text);
                }
            }
        }


        private void btnCambiarPrecio_Click(System.Object sender, System.EventArgs e)
        {
            // MODULO PARA CAMBIAR PRECIO
            if (this.dgvArticulos.Rows.Count > 0 && this.dgvArticulos.Rows[0].Cells["C1"].Value.ToString() != "")
            {
                CambiarPrecio();
            }
        }

        /// <summary>
        /// Changes the price of the grid row that holds the current cell, CurrentCellAddress.Y. The
        /// steps are an optional authorization, capturing the new price, a discount check,
        /// price-policy validation, a cost check in strict mode and tax recalculation; then the row
        /// cells are rewritten and the totals recalculated. Any failed check returns with the row
        /// unchanged.
        /// </summary>
        private void CambiarPrecio()
        {
            bool autorizado;
            decimal totalfactura;
            decimal precioofertamin;
            string unidadbase = "";
            decimal impuesto1registradoAR, impuesto2registradoAR;

            // The row's tax values are read before any dialog opens; an empty or non-numeric cell
            // throws here.
            decimal Imp1Art = Convert.ToDecimal(this.dgvArticulos.Rows[this.dgvArticulos.CurrentCellAddress.Y].Cells["IMP1_ART"].Value.ToString());
            decimal Imp2Art = Convert.ToDecimal(this.dgvArticulos.Rows[this.dgvArticulos.CurrentCellAddress.Y].Cells["IMP2_ART"].Value.ToString());

            PS_FormasVB.clsFormsAutorizaciones autorizacion = new PS_FormasVB.clsFormsAutorizaciones();
            PS_FormasVB.PSProyectos Proyecto = PS_FormasVB.PSProyectos.DelFin_cx;


            // Authorization is required when the CAMBIO_DE_PRECIO key reads "(error)" or 1; any
            // other number skips it. Because || short-circuits, "(error)" never reaches
            // Convert.ToInt16, but other non-numeric text would throw there.
            if (PS_ArchivosTexto.ArchivosTexto.LeerArchivoINI("AUTORIZACION", "CAMBIO_DE_PRECIO", Apartado.sRutaApp + @"\Delfin.ini") == "(error)" || Convert.ToInt16(PS_ArchivosTexto.ArchivosTexto.LeerArchivoINI("AUTORIZACION", "CAMBIO_DE_PRECIO", Apartado.sRutaApp + @"\Delfin.ini")) == 1)
            {
                autorizacion.MostrarPasswordAutorizacion(Apartado.sCadenaConexion, false, Proyecto, PS_FormasVB.PSOpcionesDeAutorizacion.PV_CambiarPreciosVenta);
                autorizado = autorizacion.AutorizacionExitosa;
                // The authorizing user is kept in unidadbase and later replaces the current user
                // for the discount and price checks.
                unidadbase = autorizacion.UsuarioAutoriza;
                if (!autorizado)
                {
                    unidadbase = "";
                    return;
                }
            }


            int opcion = 3;
            frmCaptura frmCaptura2 = new frmCaptura(opcion);
            // frmCaptura opens in mode 3. A NumOpcion of 0 afterwards means the capture was
            // abandoned, so nothing changes.
            frmCaptura2.ShowDialog();
            decimal PrecioNuevo = frmCaptura2.ImporteTotal;
            opcion = frmCaptura2.NumOpcion;

            if (opcion != 0)
            {
                opcion = 98;

                var _with1 = this.dgvArticulos.Rows;
                decimal DescMaximo = System.Convert.ToDecimal(_with1[this.dgvArticulos.CurrentCellAddress.Y].Cells["c3"].Value);
                string usuario = Apartado.sCodUsuario;
                if (unidadbase.Length > 0)
                {
                    usuario = unidadbase;
                }
                unidadbase = "";
                bool DescRestrictivo = false;

                // A new price below the current c3 value counts as a restrictive discount that
                // PermitirDescuento must allow. For example, 120 lowered to 100 needs that
                // permission. usuario is passed by ref.
                if (DescMaximo > PrecioNuevo)
                {
                    DescRestrictivo = true;
                    PS_PoliticasPrecios.clsDescuentos objDescuentos = new PS_PoliticasPrecios.clsDescuentos();
                    if (objDescuentos.PermitirDescuento(Apartado.sCadenaConexion, ref usuario) == false)
                    {
                        return;
                    }
                }



                var _with2 = this.dgvArticulos.Rows;
                string codart = _with2[this.dgvArticulos.CurrentCellAddress.Y].Cells["c6"].Value.ToString();

                var _with3 = this.dgvArticulos.Rows;
                string codund = _with3[this.dgvArticulos.CurrentCellAddress.Y].Cells["c4"].Value.ToString();

                var _with4 = this.dgvArticulos.Rows;
                totalfactura = System.Convert.ToDecimal(_with4[this.dgvArticulos.CurrentCellAddress.Y].Cells["IMPTO_IMP"].Value.ToString());

                var _with5 = this.dgvArticulos.Rows;
                precioofertamin = System.Convert.ToDecimal(_with5[this.dgvArticulos.CurrentCellAddress.Y].Cells["PCIO_VEN"].Value.ToString());

                bool modoEstricto = true;
                // Strict mode is on only when VALIDA_PCIO reads exactly "1". It goes to the price
                // policy and also turns on the cost check below.
                if ((PS_ArchivosTexto.ArchivosTexto.LeerArchivoINI("AUTORIZACION", "VALIDA_PCIO", Apartado.sRutaApp + @"\Delfin.ini") == "1" ? 1 : 0) == 0)
                {
                    modoEstricto = false;
                }
                else
                {
                    modoEstricto = true;
                }
                PS_PoliticasPrecios.clsPrecios PrecFinArt = new PS_PoliticasPrecios.clsPrecios();

                // The policy receives the article, unit, current prices and new price by ref.
                // False aborts; on success its PrecioSinImpuesto, PrecioConImpuesto and
                // CostoArticulo are read.
                if (PrecFinArt.PrecioModificadoConImpuesto(ref Apartado.sCadenaConexion, ref usuario, ref codart, ref codund, ref precioofertamin, ref totalfactura, ref PrecioNuevo, DescRestrictivo, modoEstricto, true) == false)
                {
                    return;
                }

                bool Imp1Gravable = false;
                bool Imp1Integrado = false;
                bool Imp2Integrado = false;


                decimal precioSinImpuesto = PrecFinArt.PrecioSinImpuesto;
                decimal precioConImpuesto = PrecFinArt.PrecioConImpuesto;
                decimal costo = PrecFinArt.CostoArticulo;

                //Validar que el precio sea mayor o igual al costo
                PS_Mensajes.clsMensajes Mensajes = new PS_Mensajes.clsMensajes();
                // In strict mode a pre-tax price below cost is refused. For example, a price of 80
                // against a cost of 90 shows message 904 and changes nothing.
                if (modoEstricto == true & precioSinImpuesto < costo)
                {
                    Mensajes.MensajePS(904, PS_Mensajes.TipoIdiomaPacific.Idioma_Spanish, "", 0, PS_Mensajes.IconosMensaje.Icono_Exclamacion);
                    return;
                }



                System.Data.Common.DbConnection cnn;
                cnn = null;
                cnn = PS_Conexiones.Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
                string EQV_UND = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn, "SELECT EQV_UND FROM tblUndCosPreArt WHERE COD1_ART='" + SqlTexto(codart) + "' AND COD_UND='" + SqlTexto(codund) + "';");
                cnn.Close();
                cnn = null;


                PS_PoliticasPrecios.clsArticulo descripcion = new PS_PoliticasPrecios.clsArticulo();
                // The article definition supplies the taxable and tax-included flags that the tax
                // calculation below needs.
                descripcion.DefinicionArticulo(Apartado.sCadenaConexion, ref codart);
                Imp1Gravable = descripcion.Impuesto1Gravable;
                Imp1Integrado = descripcion.Impuesto1Integrado;
                Imp2Integrado = descripcion.Impuesto2Integrado;
                descripcion = null;

                //Obtiene Impuesto registrado
                PS_DevuelvePrecio.clsDevuelvePrecio objdevprecio = new PS_DevuelvePrecio.clsDevuelvePrecio();
                // Gets the registered taxes per unit at the new price, then multiplies them by the
                // row's c2 value. For example, 16 per unit over 3 units gives 48.
                objdevprecio.CalculaPrecios_Impuestos(Apartado.sCadenaConexion, codart, precioConImpuesto, totalfactura, Imp1Art, Imp2Art, Imp1Gravable, Imp1Integrado, Imp2Integrado, -1, -1);
                impuesto1registradoAR = objdevprecio.ImpuestoRegistrado1;
                impuesto2registradoAR = objdevprecio.ImpuestoRegistrado2;
                objdevprecio = null;
                decimal cantidad = System.Convert.ToDecimal(this.dgvArticulos.Rows[this.dgvArticulos.CurrentCellAddress.Y].Cells["c2"].Value.ToString());
                impuesto1registradoAR *= cantidad;
                impuesto2registradoAR *= cantidad;

                // Only included taxes count toward the c8 total. If only tax 1 is included, c8
                // gets tax 1 alone; if only tax 2 is, the += adds it to 0.
                decimal impuestototalAR = 0;
                if (Imp1Integrado == true)
                {
                    impuestototalAR = impuesto1registradoAR;
                }
                if (Imp2Integrado == true)
                {
                    impuestototalAR += impuesto2registradoAR;
                }


                // Tax values are stored as text with four decimals and thousands grouping, such as
                // "1,234.5600".
                this.dgvArticulos.Rows[this.dgvArticulos.CurrentCellAddress.Y].Cells["IMP1_REG"].Value = impuesto1registradoAR.ToString("#,##0.0000");
                this.dgvArticulos.Rows[this.dgvArticulos.CurrentCellAddress.Y].Cells["IMP2_REG"].Value = impuesto2registradoAR.ToString("#,##0.0000");
                this.dgvArticulos.Rows[this.dgvArticulos.CurrentCellAddress.Y].Cells["c8"].Value = impuestototalAR.ToString("#,##0.0000");


                this.dgvArticulos.Rows[this.dgvArticulos.CurrentCellAddress.Y].Cells["c3"].Value = precioConImpuesto.ToString("#,##0.0000");

                // c5 becomes c2 times the new tax-included price with two decimals. For example, 3
                // times 116.0000 gives "348.00".
                decimal total = System.Convert.ToDecimal((this.dgvArticulos.Rows[this.dgvArticulos.CurrentCellAddress.Y].Cells["c2"].Value.ToString())) * precioConImpuesto;
                this.dgvArticulos.Rows[this.dgvArticulos.CurrentCellAddress.Y].Cells["c5"].Value = total.ToString("#,##0.00");

                this.dgvArticulos.Rows[this.dgvArticulos.CurrentCellAddress.Y].Cells["PCIO_VEN"].Value = precioSinImpuesto.ToString("#,##0.0000");

                // cTotFactura is reset to "0" for the changed row.
                this.dgvArticulos.Rows[this.dgvArticulos.CurrentCellAddress.Y].Cells["cTotFactura"].Value = "0";

                // Totals are recalculated only after every cell of the row has been rewritten, so
                // they reflect the new price.
                this.CalcularTotalesApartado();
                this.txtCodigo.Focus();
            }
            else
            {
                unidadbase = "";
            }

        }


        private void btnDescuento_Click(System.Object sender, System.EventArgs e)
        {
            // MODULO PARA DESCUENTO
            if (this.dgvArticulos.Rows.Count > 0 && this.dgvArticulos.Rows[0].Cells["C1"].Value.ToString() != "")
            {
                Descuento();
            }

        }

        /// <summary>
        /// Doubles backslashes and single quotes so the value can sit inside a quoted SQL literal.
        /// For example, O'Neil\x becomes O''Neil\\x. Null becomes "".
        /// </summary>
        private static string SqlTexto(string valor)
        {
            return valor == null ? "" : valor.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
