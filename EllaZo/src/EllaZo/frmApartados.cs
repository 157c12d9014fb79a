/*
 * Runs a Windows Forms screen that starts a document under folio series "APAR" for the seller and
 * client held in EllaZo.Apartado, and builds a grid of articles for it. On load, the client's
 * status code picks the mode: codes 3 and 4 (and a client with no status, which defaults to 3)
 * lock capture and only let an existing record be opened through frmBusquedaAbono. Articles arrive
 * through the Enter key in txtCodigo or the search button. Both resolve a code and hand it to
 * Articulo, which checks stock with ValidarExistencia, then company, ART_CAD and price, before it
 * adds a 25-slot row and recalculates totals. Each method opens its own connection from
 * EllaZo.Apartado's connection string and driver byte and closes it at its end; string values
 * placed inside SQL quotes pass through TextoSql first.
 */
#pragma warning disable 1591

using System;
using System.Windows.Forms;

namespace EllaZo
{


public partial class frmApartados : System.Windows.Forms.Form
{

	  	private System.Data.DataTable tablaPago = new System.Data.DataTable();
		/// <summary>
		/// One folio generator is shared by Load and limpia. On the normal load path a folio is
		/// requested twice in a row, first by Load and then by limpia, and the one left on screen
		/// is limpia's.
		/// </summary>
		PS_Folios.clsFolios objFolios = new PS_Folios.clsFolios();
        /// <summary>
        /// These cached text values are only reset to empty strings, which limpia does at its end.
        /// </summary>
        string ctxtFolio = "";
        string ctxtCodigoV = "";
        string ctxtNombreV = "";
        string ctxtClaveC = "";
        string ctxtNombreC = "";
        string ctxtNotas = "";
        string ctxtPlazo = "";
        string clblPR = "";
        string clblS = "";
        string ctxtSubT = "";
        string ctxtImp = "";
        string ctxtTotal = "";

    public frmApartados()
		{
		InitializeComponent();
		// Lets the form receive key presses before the focused control gets them.
		KeyPreview = true;
		}

	private void frmApartados_Load(object sender, System.EventArgs e)
	{
        System.Data.Common.DbConnection cnn = null;
        cnn = PS_Conexiones.Conexiones.Conexion(EllaZo.Apartado.sCadenaConexion, EllaZo.Apartado.bytManejadorBD);

        // The caption shows the box number and its DES_CAJ description. limpia rebuilds it from
        // the same query when it runs.
        this.Text = "[Caja " + EllaZo.Apartado.iNumCaja + " " + PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn,"SELECT DES_CAJ FROM tblCajas WHERE COD_CAJ=" + EllaZo.Apartado.iNumCaja);
        string sStatus = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn,"SELECT COD_STS FROM tblCatClientes WHERE COD_CLI='" + TextoSql(EllaZo.Apartado.sCodCliente) + "'");

        // A warehouse with no row or an empty SIN_EXIST gets the default "1", so
        // VentaSinExistencia becomes true. For example, "0" goes through Convert.ToInt32 to 0 and
        // then to false. Non-numeric text makes Convert.ToInt32 throw a FormatException.
        string sIsSinExist = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn, "SELECT SIN_EXIST FROM tblCatAlmacenes WHERE COD_ALM = '" + TextoSql(EllaZo.Apartado.sAlmacenMercancia) + "'");
        if (sIsSinExist == "")
        {
            sIsSinExist = "1";
        }
        VentaSinExistencia = Convert.ToBoolean(Convert.ToInt32(sIsSinExist));

        // A client with no row or no status falls into status 3, so the restricted payment-only
        // branch below is taken.
        if (sStatus == "")
        {
            sStatus = "3";
        }


        // Convert.ToInt16 throws on non-numeric text or on a value outside the short range before
        // any branch is chosen.
        int iStatus = Convert.ToInt16(sStatus);
        // Any status other than 3 and 4 opens the form for normal capture. The two branches fill
        // the same header fields and differ only in what they enable afterward.
        if (iStatus != 3 && iStatus != 4)
        {

            Cancelado = false;
            txtFolio.Text = objFolios.GeneraFolio(false, "APAR", EllaZo.Apartado.sCadenaConexion, 1, false);
            txtCodigoV.Text = EllaZo.Apartado.sCodVendedor;
            btnAbonar.Enabled = false;
            txtNombreV.Text = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn,"SELECT NOM_VEN FROM tblVendedores WHERE COD_VEN='" + TextoSql(EllaZo.Apartado.sCodVendedor) + "';");
            txtClaveC.Text = EllaZo.Apartado.sCodCliente;
            txtNombreC.Text = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn,"SELECT NOM_CLI FROM tblCatClientes WHERE COD_CLI='" + TextoSql(EllaZo.Apartado.sCodCliente) + "';");
            // PLA_CRE is the client's term. An empty or null result shows as "0" so txtPlazo is
            // never left blank.
            valida = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn, "SELECT PLA_CRE FROM tblCatClientes WHERE COD_CLI='" + TextoSql(EllaZo.Apartado.sCodCliente) + "';");

            if (valida != "" && valida != null )
            {
                txtPlazo.Text = valida;
            }
            else
            {
                txtPlazo.Text = "0";
            }

                       
            // The connection is closed before limpia, because limpia opens its own connection and
            // regenerates the folio and names.
            cnn.Close();
            limpia();
        }
        else
        {
            // Cancelado must be set before any call to limpia, because limpia closes the form when
            // Cancelado is true. Disabling btnNuevo keeps the Nuevo button from reaching limpia in
            // this mode.
            Cancelado = true;
            lblEstatus.Text = "";
            btnNuevo.Enabled = false;
         
            txtFolio.Text = objFolios.GeneraFolio(false, "APAR", EllaZo.Apartado.sCadenaConexion, 1, false);
            txtCodigoV.Text = EllaZo.Apartado.sCodVendedor;
            btnAbonar.Enabled = false;
            txtNombreV.Text = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn,"SELECT NOM_VEN FROM tblVendedores WHERE COD_VEN='" + TextoSql(EllaZo.Apartado.sCodVendedor) + "';");
            txtClaveC.Text = EllaZo.Apartado.sCodCliente;
            txtNombreC.Text = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn,"SELECT NOM_CLI FROM tblCatClientes WHERE COD_CLI='" + TextoSql(EllaZo.Apartado.sCodCliente) + "';");
            valida = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn, "SELECT PLA_CRE FROM tblCatClientes WHERE COD_CLI='" + TextoSql(EllaZo.Apartado.sCodCliente) + "';");
            if (valida != "" && valida != null )
            {
                txtPlazo.Text = valida;
            }
            else
            {
                txtPlazo.Text = "0";
            }
            System.Windows.Forms.DialogResult Respuesta;
            // The status description comes from tblEstatusCli by numeric code. The connection
            // stays open while the Yes/No dialog waits and is closed only after the user answers.
            Respuesta = System.Windows.Forms.MessageBox.Show("El Estatus del usuario es: " + PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn,"SELECT DES_STS FROM tblEstatusCli WHERE COD_STS=" + iStatus) + "\nSolamente es posible realizar pagos a sus apartados. ¿Deseas Continuar?", "Apartado", MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                cnn.Close();
            if (Respuesta == System.Windows.Forms.DialogResult.Yes)
            {
                frmBusquedaAbono frmBuscaAbono = new frmBusquedaAbono();
                frmBuscaAbono.ShowDialog();
                // FolioNota is read through the frmBusquedaAbono type, so it is shared state.
                // limpia resets it to "". A non-empty value means a record was picked and is
                // loaded by DespliegaAbono.
                if (frmBusquedaAbono.FolioNota.Length > 0)
                {
                    DespliegaAbono(frmBusquedaAbono.FolioNota);
                }
                // Whether or not a record was loaded, the capture controls are disabled, so this
                // mode cannot add articles, save or cancel.
                btnNuevo.Enabled = false;
            
                btnArticulos.Enabled = false;
                btnGrabar.Enabled = false;
                btnCancelar.Enabled = false;
                btnNotas.Enabled = false;
                txtCodigo.Enabled = false;
            }
            else
            {
                // Answering No closes the form without loading anything.
                Close();
            }
           
        }
	}

	/// <summary>
	/// Starts over by calling limpia, which also fetches a new folio from objFolios.
	/// </summary>
	private void btnNuevo_Click(System.Object sender, System.EventArgs e)
	{
        limpia();
    }

	/// <summary>
	/// Switches between the notes box and the quantity group, which share the same space. Focus
	/// moves to whichever control becomes visible.
	/// </summary>
	private void button5_Click(System.Object sender, System.EventArgs e)
	{
        if (txtNotas.Visible == true)
        {
            txtNotas.Visible = false;
            grbCantidad.Visible = true;
            txtCodigo.Focus();
        }
        else
        {
            txtNotas.Visible = true;
            grbCantidad.Visible = false;
            txtNotas.Focus();
        }
    }

	/// <summary>
	/// Opens FrmBusqueda over tblCatArticulos. Types 2 and 3 and the reserved codes are excluded,
	/// and when txtCodigo has text, the description must contain that text through LIKE '%...%'.
	/// Whatever the dialog returns replaces txtCodigo.
	/// </summary>
	private void button7_Click(System.Object sender, System.EventArgs e)
	{
        System.Data.Common.DbConnection cnn = null;
        cnn = PS_Conexiones.Conexiones.Conexion(EllaZo.Apartado.sCadenaConexion, EllaZo.Apartado.bytManejadorBD);
        
        if (txtCodigo.Text.Trim().Length > 0)
        {
            string sSQL = "SELECT COD1_ART AS 'Codigo', DES1_ART AS 'Nombre' FROM tblCatArticulos WHERE (COD_TIPO NOT IN(2,3)) AND (COD1_ART NOT IN ('VTADIA','DEPURADO','PSECOMISION','PS_CFDI33_GLOBAL_SAT','PS_PEDIDO_CARGO_SERV','PS_CFDI_PUBLICOG_SAT')) AND DES1_ART LIKE '%" + TextoSql(txtCodigo.Text) + "%' ORDER BY COD1_ART";
            FrmBusqueda busqueda = new FrmBusqueda(sSQL, cnn);
            busqueda.ShowDialog();
            txtCodigo.Text = busqueda.idSeleccionado;
            busqueda = null;
        }
        else
        {
            string sSQL = "SELECT COD1_ART AS 'Codigo', DES1_ART AS 'Nombre' FROM tblCatArticulos WHERE (COD_TIPO NOT IN(2,3)) AND (COD1_ART NOT IN ('VTADIA','DEPURADO','PSECOMISION','PS_CFDI33_GLOBAL_SAT','PS_PEDIDO_CARGO_SERV','PS_CFDI_PUBLICOG_SAT')) ORDER BY COD1_ART";
            FrmBusqueda busqueda = new FrmBusqueda(sSQL, cnn);
            busqueda.ShowDialog();
            txtCodigo.Text = busqueda.idSeleccionado;
            busqueda = null;
        }
        // The search connection is closed before Articulo runs, because Articulo opens its own.
        cnn.Close();
        if (txtCodigo.Text.Trim().Length > 0)
        {
            // The reserved list is compared after ToUpper, so "vtadia" is rejected the same as
            // "VTADIA". Unlike the Enter path in txtCodigo_KeyDown, the chosen code goes straight
            // to Articulo with an empty unit, without the alternate-code, barcode or TA_AGR group
            // lookups.
            if (txtCodigo.Text.ToUpper() != "DEPURADO" && txtCodigo.Text.ToUpper() != "VTADIA" && txtCodigo.Text.ToUpper() != "PSECOMISION" && txtCodigo.Text.ToUpper() != "PS_CFDI33_GLOBAL_SAT" && txtCodigo.Text.ToUpper() != "PS_CFDI_PUBLICOG_SAT" && txtCodigo.Text.ToUpper() != "PS_PEDIDO_CARGO_SERV")
            {
                Articulo(txtCodigo.Text, txtCantidad.Text, "");
            }
            else
            {
                System.Windows.Forms.DialogResult Respuesta;
                Respuesta = System.Windows.Forms.MessageBox.Show("El código " + txtCodigo.Text.ToUpper() + " es reservado", "Artículo", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                txtCodigo.Text = "";
                txtCodigo.Focus();
            }
        }
        else
        {
            // An empty selection from the dialog only clears the box and returns focus, with no
            // message.
            txtCodigo.Text = "";
            txtCodigo.Focus();
        }
    }

    /// <summary>
    /// Resolves what was typed in txtCodigo into an article code and unit, then passes them to
    /// Articulo. Only the Enter key triggers the lookup.
    /// </summary>
    private void txtCodigo_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
        string sSQL, sCodArt, sCodArt2;




        // F7Bandera is set to true on every key press in txtCodigo, whatever the key.
        F7Bandera = true;
        if (e.KeyCode == System.Windows.Forms.Keys.Return)
        {
            // Pressing Enter on an empty code moves focus to the quantity box instead of
            // searching.
            if (txtCodigo.Text == "")
            {
                txtCantidad.Focus();
            }
            else
            {
                if (txtCodigo.Text.ToUpper() != "DEPURADO" && txtCodigo.Text.ToUpper() != "VTADIA" && txtCodigo.Text.ToUpper() != "PSECOMISION" && txtCodigo.Text.ToUpper() != "PS_CFDI33_GLOBAL_SAT" && txtCodigo.Text.ToUpper() != "PS_CFDI_PUBLICOG_SAT" && txtCodigo.Text.ToUpper() != "PS_PEDIDO_CARGO_SERV")
                {

                    System.Data.Common.DbConnection cnn = null;
                    cnn = PS_Conexiones.Conexiones.Conexion(EllaZo.Apartado.sCadenaConexion, EllaZo.Apartado.bytManejadorBD);

                    sCodArt = "";
                    sCodArt2 = "";
                    string sUnidad = "";

                    // The typed text is first looked up as an alternate code. Only when that
                    // lookup finds a match is it also tried as a barcode in tblundcospreart, and a
                    // barcode row overrides both the article code and the unit. For example,
                    // "7501" mapped to "X1" with a barcode row (COD_UND "CJ", COD1_ART "X1") ends
                    // in Articulo("X1", quantity, "CJ").
                    sSQL = "SELECT COD_ART FROM tblCodArticuloExtra WHERE CODART_EXTRA =  '" + TextoSql(txtCodigo.Text) + "'";
                    sCodArt = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn,sSQL);
                    
                    if (sCodArt.Length > 0)
                    {

                        sCodArt2 = sCodArt;

                       

                        sSQL = "SELECT COD_UND, COD1_ART FROM tblundcospreart WHERE COD_BARRAS = '" + TextoSql(txtCodigo.Text) + "';";

                        System.Data.DataTable dtUnidades = PS_Conexiones.Conexiones.DevuelveDataTable(cnn, sSQL);

                        if (dtUnidades.Rows.Count > 0)
                        {
                            sCodArt2 = dtUnidades.Rows[0]["COD1_ART"].ToString();
                            sUnidad = dtUnidades.Rows[0]["COD_UND"].ToString();
                        }
                    }
                    else
                    {
                        // With no alternate code, the text must be an existing COD1_ART outside
                        // the reserved list. Otherwise sCodArt2 stays empty and "El artículo no
                        // existe" is shown.
                        sSQL = "SELECT COD1_ART FROM tblCatArticulos WHERE COD1_ART='" + TextoSql(txtCodigo.Text) + "' AND (COD1_ART NOT IN ('VTADIA','DEPURADO','PSECOMISION','PS_CFDI33_GLOBAL_SAT','PS_PEDIDO_CARGO_SERV','PS_CFDI_PUBLICOG_SAT'))";
                        sCodArt2 = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn, sSQL);

                    }
                    if (sCodArt2.Length > 0)
                    {
                        // sCodArt is reused here to hold the type check. It is empty when the
                        // article's COD_TIPO is 2 or 3, which leads to the segmentables message.
                        sSQL = "SELECT COD1_ART FROM tblCatArticulos WHERE (COD1_ART='" + TextoSql(sCodArt2) + "') AND (COD_TIPO NOT IN (2,3))";
                        sCodArt = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn,sSQL);
                        if (sCodArt.Length > 0)
                        {
                            // TA_AGR from tblParametrosGenerales names a group in tblGpoArticulos.
                            // Articles in that group are refused with the tiempo aire message.
                            // Convert.ToInt16 throws if TA_AGR comes back empty or non-numeric.
                            string sCodigoAgr = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn,"SELECT TA_AGR FROM tblParametrosGenerales");
                            sSQL = "SELECT COD1_ART FROM tblGpoArticulos WHERE COD1_ART='" + TextoSql(sCodArt2) + "' AND COD_AGR=" + Convert.ToInt16(sCodigoAgr);
                            string sCodAgr = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn,sSQL);
                            if (sCodAgr.Length > 0)
                            {
                                System.Windows.Forms.DialogResult Respuesta;
                                Respuesta = System.Windows.Forms.MessageBox.Show("El artículo es del grupo de tiempo aire", "Artículo", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                                txtCodigo.Focus();
                            }
                            else
                            {
                                Articulo(sCodArt2, txtCantidad.Text, sUnidad);
                            }
                        }
                        else
                        {
                            System.Windows.Forms.DialogResult Respuesta;
                            Respuesta = System.Windows.Forms.MessageBox.Show("No se permite apartar segmentables/segmentos", "Artículo", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                            txtCodigo.Focus();
                        }
                    }                   
                    else
                    {
                        System.Windows.Forms.DialogResult Respuesta;
                        Respuesta = System.Windows.Forms.MessageBox.Show("El artículo no existe", "Artículo", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        txtCodigo.Focus();
                    }
                    cnn.Close();
                }
                else
                {
                    System.Windows.Forms.DialogResult Respuesta;
                    Respuesta = System.Windows.Forms.MessageBox.Show("El código " + txtCodigo.Text.ToUpper() + " es reservado", "Artículo", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    txtCodigo.Text = "";
                    txtCodigo.Focus();
                }
            }
        }
    
    }

	/// <summary>
	/// Both grid events refresh state through ActivaF3, the same call Articulo makes after it adds
	/// a row.
	/// </summary>
	private void dataGridView1_RowsRemoved(System.Object sender, System.Windows.Forms.DataGridViewRowsRemovedEventArgs e)
	{
        ActivaF3();
    }

	private void txtCantidad_Leave(System.Object sender, System.EventArgs e)
	{
        //' Da formato al numero sin importar lo que el usuario haya capturado omitiendo las "," y decimales sobrantes
        if (txtCantidad.Text == "")
        {
            txtCantidad.Focus();
        }
        else
        {
            // Convert.ToDecimal throws on text that is not a number. The "#,##0.0000" format turns
            // 1234.5 into 1,234.5000 under a culture that uses commas. Convert.ToDecimal accepts
            // those group separators, so ValidarExistencia and Articulo can parse the field again
            // later.
            decimal dCantidad = Convert.ToDecimal(txtCantidad.Text);
            txtCantidad.Text = dCantidad.ToString("#,##0.0000");
        }
    }
	private void dataGridView1_CellClick(System.Object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
	{
        ActivaF3();
    }

	/// <summary>
	/// Resets the form to a new, empty document: new folio, seller and client names, cleared grid,
	/// zeroed totals and counters, and the capture controls re-enabled.
	/// </summary>
	private void limpia()
	{
        System.Data.Common.DbConnection cnn = null;
                cnn = PS_Conexiones.Conexiones.Conexion(EllaZo.Apartado.sCadenaConexion, EllaZo.Apartado.bytManejadorBD);

                txtFolio.Text = objFolios.GeneraFolio(false, "APAR", EllaZo.Apartado.sCadenaConexion, 1, false);
                    txtCodigoV.Text = EllaZo.Apartado.sCodVendedor;
                    txtNombreV.Text = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn,"SELECT NOM_VEN FROM tblVendedores WHERE COD_VEN='" + TextoSql(EllaZo.Apartado.sCodVendedor) + "';");
                    txtClaveC.Text = EllaZo.Apartado.sCodCliente;
                    txtNombreC.Text = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn,"SELECT NOM_CLI FROM tblCatClientes WHERE COD_CLI='" + TextoSql(EllaZo.Apartado.sCodCliente) + "';");
                    // Clearing the shared FolioNota keeps a selection from an earlier search from
                    // being reused.
                    frmBusquedaAbono.FolioNota = "";
                    Text = "[Caja " + EllaZo.Apartado.iNumCaja + " " + PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn,"SELECT DES_CAJ FROM tblCajas WHERE COD_CAJ=" + EllaZo.Apartado.iNumCaja) + "]";
                    cnn.Close();
        // After the clear, one placeholder row of five values is added further down, so the grid
        // has a row even before any article is entered.
        dgvArticulos.Rows.Clear();
		lblEstatus.Text = "NUEVO";
		lblPR.Text = "$ 0.00";
		lblS.Text = "$ 0.00";
		txtSubT.Text = "0.00";
		txtImp.Text = "0.00";
		txtTotal.Text = "0.00";
		lblFecha.Text = "";
            txtCantidad.Text = "1.0000";
		txtCodigo.Text = "";
		txtNotas.Text = "";
		btnCancelar.Enabled = false;
        btnAbonar.Enabled = false;
		txtCantidad.Enabled = true;
		txtCodigo.Enabled = true;
		btnArticulos.Enabled = true;
		btnGrabar.Enabled = true;
		btnBorrar.Enabled = false;
		// Saldado, Almacen and the running totals start from zero. COD_Empresa set to 0 means the
		// next article that passes stock validation fixes the company for this document.
		Saldado = false;
		Almacen = false;
		txtNotas.Visible = false;
		btnImprime.Enabled = false;
		lblFNV1.Visible = false;
		lblFNV.Visible = false;
		btnCambiarPrecio.Enabled = false;
		btnDescuento.Enabled = false;
        Subtotal = 0;
		Impuesto = 0;
		TOTAL = 0;
		CantidadArts = 0;
		CantidadRen = 0;
		COD_Empresa = 0;
		cImpInt = 0;
        dgvArticulos.Rows.Add("", "0.000", "0.0000", "", "0.00");
                grbCantidad.Visible = true;
                // With both counters at zero, this reads "Renglón: 0 de 0   Artículo(s): 0".
                grbCantidad.Text = "Renglón: " + CantidadRen + " de " + CantidadRen + "   Artículo(s): " + CantidadArts;
        // In the restricted mode Cancelado is true, so reaching limpia there closes the form. The
        // statements after this point still run in the same call.
        if (Cancelado == true)
        {
            Close();
        }


        txtFolio.Focus();

        ctxtFolio = "";
        ctxtCodigoV = "";
        ctxtNombreV = "";
        ctxtClaveC = "";
        ctxtNombreC = "";
        ctxtNotas = "";
        ctxtPlazo = "";
        clblPR = "";
        clblS = "";
        ctxtSubT = "";
        ctxtImp = "";
        ctxtTotal = "";
        dgvAbonoCancelar.Rows.Clear();
    }

	/// <summary>
	/// Returns whether Codigo may be added at the quantity in txtCantidad, counting the units
	/// already in the grid. An empty code returns false without touching the database.
	/// </summary>
	private bool ValidarExistencia(string Codigo, string unidad)
	{
        bool res = false;
        string sSQL = "";
        if (Codigo != "")
        {
            System.Data.Common.DbConnection cnn = null;
            cnn = PS_Conexiones.Conexiones.Conexion(EllaZo.Apartado.sCadenaConexion, EllaZo.Apartado.bytManejadorBD);
            System.Data.DataTable dtDepend = new System.Data.DataTable();
            sSQL = "SELECT * FROM tblencpaquetes WHERE COD1_PAQ = '" + TextoSql(Codigo) + "' AND ES_DEPEND = 1";
            dtDepend = PS_Conexiones.Conexiones.DevuelveDataTable(cnn, sSQL);

            // The checks run in order and the first match decides. A package with ES_DEPEND = 1
            // passes. An article with no rows in tblArtTiposAlmacen passes. A missing warehouse
            // row fails, because res stays false. A warehouse with SIN_EXIST "1" passes. Any other
            // case compares stock.
            if (dtDepend.Rows.Count > 0)
            {
                res = true;
            }
            else
            {
                System.Data.DataTable dtPaqTipos = new System.Data.DataTable();
                sSQL = "SELECT * FROM tblArtTiposAlmacen WHERE COD1_ART = '" + TextoSql(Codigo) + "'";
                dtPaqTipos = PS_Conexiones.Conexiones.DevuelveDataTable(cnn, sSQL);

                if (dtPaqTipos.Rows.Count == 0)
                {
                    res = true;
                }
                else
                {
                    // SIN_EXIST is read again here from tblCatAlmacenes, separately from the
                    // VentaSinExistencia value set on load.
                    sSQL = "SELECT * FROM tblCatAlmacenes WHERE COD_ALM = '" + TextoSql(EllaZo.Apartado.sAlmacenMercancia) + "'";
                    dtPaqTipos = PS_Conexiones.Conexiones.DevuelveDataTable(cnn, sSQL);

                    if (dtPaqTipos.Rows.Count > 0)
                    {
                        if (dtPaqTipos.Rows[0]["SIN_EXIST"].ToString() == "1")
                        {
                            res = true;
                        }
                        else
                        {
                            sSQL = "SELECT * FROM tblExiPorAlmacen WHERE COD1_ART = '" + TextoSql(Codigo) + "' AND COD_ALM = '" + TextoSql(EllaZo.Apartado.sAlmacenMercancia) + "' ";
                            dtPaqTipos = PS_Conexiones.Conexiones.DevuelveDataTable(cnn, sSQL);

                            // An article with no stock row for this warehouse counts as zero stock.
                            decimal dExistencia = dtPaqTipos.Rows.Count > 0 ? Convert.ToDecimal(dtPaqTipos.Rows[0]["EXI_ALM"].ToString()) : 0;

                            decimal dTemporal = 0;

                            decimal dCantPedidoActual = 0;

                            // The requested quantity is converted to base units with EQV_UND for
                            // the given unit. If no EQV_UND row exists for that unit, Rows[0]
                            // throws.
                            if (unidad.Length > 0)
                            {
                                sSQL = "SELECT EQV_UND FROM tblundcospreart WHERE COD1_ART = '" + TextoSql(Codigo) + "' AND COD_UND = '" + TextoSql(unidad) + "';";

                                dtPaqTipos = PS_Conexiones.Conexiones.DevuelveDataTable(cnn, sSQL);

                                dCantPedidoActual = Convert.ToDecimal(txtCantidad.Text) * Convert.ToDecimal(dtPaqTipos.Rows[0]["EQV_UND"].ToString());
                            }
                            else
                            {
                                dCantPedidoActual = Convert.ToDecimal(txtCantidad.Text);
                            }

                            // Adds the units already in the grid for this code. Each row whose c6
                            // equals Codigo adds c2 times the EQV_UND of its c4 unit. Rows whose
                            // c6 is null are skipped.
                            foreach (System.Windows.Forms.DataGridViewRow dgvPedidos in dgvArticulos.Rows)
                            {
                                if (dgvPedidos.Cells["c6"].Value != null && dgvPedidos.Cells["c6"].Value.ToString() == Codigo)
                                {
                                    sSQL = "SELECT EQV_UND FROM tblundcospreart WHERE COD1_ART = '" + TextoSql(Codigo) + "' AND COD_UND = '" + TextoSql(dgvPedidos.Cells["c4"].Value.ToString()) + "';";
                
                                    dtPaqTipos = PS_Conexiones.Conexiones.DevuelveDataTable(cnn,sSQL);

                                    dTemporal += Convert.ToDecimal(dgvPedidos.Cells["c2"].Value.ToString()) * Convert.ToDecimal(dtPaqTipos.Rows[0]["EQV_UND"].ToString());

                                }
                            }

                            dTemporal += dCantPedidoActual;

                            // Worked example: EXI_ALM 20, one grid row of 1 unit with EQV_UND 12,
                            // and a request of 1 base unit gives 12 + 1 = 13, which is at most 20,
                            // so the result is true. A request of 1 more unit of 12 gives 24, so
                            // the result is false.
                            if (dExistencia >= dTemporal)
                            {
                                res = true;
                            }
                            else
                            {
                                res = false;
                            }
                        }
                    }
                }
            }
            cnn.Close();
        }

        return res;
    }

	/// <summary>
	/// Validates one article and, if every check passes, prices it, appends a row to dgvArticulos,
	/// updates totals and counters, and resets the quantity to 1.0000. Codigo must be a base
	/// article code. An empty unit means the article's base unit.
	/// </summary>
	private void Articulo(string Codigo, string Cantidad, string unidad)
	{
        // These two buttons are enabled before any check, so they stay enabled even when the
        // article is refused.
        btnCambiarPrecio.Enabled = true;
        btnDescuento.Enabled = true;

        if (Codigo != "")
        {
            // The stock check comes first. When it fails, no connection is opened and only the
            // stock message is shown.
            if (ValidarExistencia(Codigo, unidad) == true)
            {
                System.Data.Common.DbConnection cnn = null;
                cnn = PS_Conexiones.Conexiones.Conexion(EllaZo.Apartado.sCadenaConexion, EllaZo.Apartado.bytManejadorBD);

                if (Convert.ToInt32(PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn, "SELECT COUNT(COD1_ART) FROM tblCatArticulos WHERE COD1_ART='" + TextoSql(Codigo) + "'")) > 0)
                {
                    // The first article that reaches this point fixes COD_Empresa, with an empty
                    // COD_EMPRESA treated as 1. For example, if the first article has company 2, a
                    // later article with company 1 fails the comparison below and is refused.
                    if (COD_Empresa == 0)
                    {
                        string sEmpresa = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn, "SELECT COD_EMPRESA FROM tblCatArticulos WHERE COD1_ART='" + TextoSql(Codigo) + "'");
                        if (sEmpresa.Length == 0)
                        {
                            sEmpresa = "1";
                        }
                        COD_Empresa = Convert.ToInt16(sEmpresa);
                    }
                    // One slot per grid column, filled by position. Index 22 is never assigned and
                    // stays null.
                    object[] Fila = new object[25];
                    LansaNixDLL.LansaNix PsObj = new LansaNixDLL.LansaNix();
                    string sCnn;
                    decimal cPRR;
                    decimal Total;

                    int iListaP;
                    short iCodEmp;

                    // This second read uses the same default of 1 for an empty COD_EMPRESA.
                    string sCodEmp = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn, "SELECT COD_EMPRESA FROM tblCatArticulos WHERE COD1_ART='" + TextoSql(Codigo) + "'");
                    iCodEmp = System.Convert.ToInt16(sCodEmp.Length == 0 ? "1" : sCodEmp);
                    System.Data.DataTable dtCliente = new System.Data.DataTable();
                    sCnn = EllaZo.Apartado.sCadenaConexion;
                    string sCodCliente = txtClaveC.Text;

                    PsObj.EvalInicia();

                    cPRR = 0;

                    // A client with no row in tblCatClientes is priced with list 1.
                    dtCliente = PS_Conexiones.Conexiones.DevuelveDataTable(cnn, "SELECT COD_LISTA FROM tblCatClientes WHERE COD_CLI='" + TextoSql(sCodCliente) + "';");
                    if (dtCliente.Rows.Count == 0)
                    {
                        iListaP = 1;
                    }
                    else
                    {
                        iListaP = Convert.ToInt32(dtCliente.Rows[0]["COD_LISTA"].ToString());
                    }

                    if (iCodEmp == COD_Empresa)
                    {
                        // Only ART_CAD "0" continues. Any other value, including an empty result,
                        // shows the CADUCIDAD message.
                        if (PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn, "SELECT ART_CAD FROM tblCatArticulos WHERE COD1_ART='" + TextoSql(Codigo) + "';") == "0")
                        {
                            string sCodigoImp = "";
                            string sCodigoImp2 = "";
                            
                            string UnidadDeMedida = "";
                            
                            if (unidad.Length > 0)
                            {
                                UnidadDeMedida = unidad;
                            }
                            else
                            {
                                // Without an explicit unit, the unit whose EQV_UND is 1 for this
                                // article is used.
                                UnidadDeMedida = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn, "SELECT COD_UND FROM tblUndCosPreArt WHERE COD1_ART = '" + TextoSql(Codigo) + "' AND EQV_UND = 1");
                            }    

                            decimal nImporteImp = 0;
                            bool bDtoEsp = false;
                            System.Array Arreglo = LlenaArregloPartidas();
                            // DevuelvePrecio returning 0 means a price was found. The
                            // parameterless DevuelvePrecios getters below are read only after this
                            // call succeeds. Any other return value clears the code without adding
                            // a row.
                            if (DevuelvePrecios.DevuelvePrecio(ref sCodCliente, Codigo, Convert.ToDecimal(Cantidad), UnidadDeMedida, iListaP, ref PsObj, ref sCnn, EllaZo.Apartado.bytManejadorBD, Arreglo, ref bDtoEsp) == 0)
                            {
                                bool bIntegraImp1 = false;
                                bool bIntegraImp2 = false;
                                bool bGraImp1 = false;

                                sCodigoImp = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn, "SELECT COD_IMP FROM tblCatArticulos WHERE COD1_ART='" + TextoSql(Codigo) + "'");
                                sCodigoImp2 = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn, "SELECT IMP2_ART FROM tblCatArticulos WHERE COD1_ART='" + TextoSql(Codigo) + "'");
                                // sCodigoImp and sCodigoImp2 are reused to hold each tax's
                                // INTEGRA_IMP flag. They are overwritten again with the article's
                                // tax codes before those go into Fila[16] and Fila[17], so this
                                // order must be kept.
                                sCodigoImp = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn,"SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP=" + Convert.ToInt16(sCodigoImp) + ";");
                                sCodigoImp2 = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn,"SELECT INTEGRA_IMP FROM tblImpuestos WHERE COD_IMP=" + Convert.ToInt16(sCodigoImp2) + ";");


                                decimal factorConversionU = Convert.ToDecimal(PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn, "SELECT EQV_UND FROM tblUndCosPreart WHERE (COD_UND='" + TextoSql(UnidadDeMedida) + "') AND (COD1_ART='" + TextoSql(Codigo) + "');"));

                                if (sCodigoImp == "1")
                                {
                                    bIntegraImp1 = true;
                                }
                                if (sCodigoImp2 == "1")
                                {
                                    bIntegraImp2 = true;
                                }

                                decimal IP1 = DevuelvePrecios.PrecioConImpuestos();
                                decimal impFinal = DevuelvePrecios.ImpuestoEnImporte();
                                bGraImp1 = DevuelvePrecios.Impuesto1Gravable();
                                decimal pImp = DevuelvePrecios.PorcentajeImpuesto1();
                                decimal pImp2 = DevuelvePrecios.PorcentajeImpuesto2();

                                // A zero or negative unit factor is stored as 1.
                                if (factorConversionU <= 0)
                                {
                                    factorConversionU = 1;
                                }

                                PS_DevuelvePrecio.clsDevuelvePrecio ObjDevuelvePrecio = new PS_DevuelvePrecio.clsDevuelvePrecio();

                                // CalculaPrecios_Impuestos splits the price into a net price and
                                // the two registered tax amounts per unit, which are read from the
                                // object right after the call.
                                ObjDevuelvePrecio.CalculaPrecios_Impuestos(EllaZo.Apartado.sCadenaConexion, Codigo, IP1, impFinal, pImp, pImp2, bGraImp1, bIntegraImp1, bIntegraImp2, -1, -1);

                                decimal ImpuestoRegistrado = ObjDevuelvePrecio.ImpuestoRegistrado1;
                                decimal ImpuestoRegistrado2 = ObjDevuelvePrecio.ImpuestoRegistrado2;

                                cPRR = ObjDevuelvePrecio.PrecioSinImpuestos;

                                ObjDevuelvePrecio = null;
                                Total = 0;
                                // The per-unit tax amounts are scaled by the quantity. Only the
                                // taxes flagged by INTEGRA_IMP are added into Total.
                                ImpuestoRegistrado = ImpuestoRegistrado * System.Convert.ToDecimal(Cantidad);
                                ImpuestoRegistrado2 = ImpuestoRegistrado2 * System.Convert.ToDecimal(Cantidad);

                                if (bIntegraImp1 == true)
                                {
                                    Total = ImpuestoRegistrado;
                                }
                                if (bIntegraImp2 == true)
                                {
                                    Total += ImpuestoRegistrado2;
                                }

                                // Worked example: a net price of 100, a first integrated tax of 16
                                // and quantity 2 give Total 32 and cPRR 200 + 32 = 232.0000,
                                // rounded to four decimals through the format string.
                                cPRR = cPRR * Convert.ToDecimal(Cantidad);
                                cPRR += Total;
                                cPRR = Convert.ToDecimal(string.Format("{0:##0.0000}", cPRR));
                                nImporteImp += Total;
                               
                                // cImpInt accumulates integrated taxes across every row added
                                // since limpia reset it to 0.
                                cImpInt += Total;

                                string TipoCambio = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn, "SELECT TIP_CAM FROM tblCatArticulos INNER JOIN tblMonedas ON tblCatArticulos.COD_MON=tblMonedas.COD_MON WHERE tblCatArticulos.COD1_ART='" + TextoSql(Codigo) + "';");

                                sCodigoImp = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn,"SELECT COD_IMP FROM tblCatArticulos WHERE COD1_ART='" + TextoSql(Codigo) + "';");
                                sCodigoImp2 = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn,"SELECT IMP2_ART FROM tblCatArticulos WHERE COD1_ART='" + TextoSql(Codigo) + "';");

                                ValidaDataGrid();
                                Fila[0] = DevuelvePrecios.Descripcion1Articulo();
                                Fila[1] = Cantidad;
                                Fila[2] = DevuelvePrecios.PrecioConImpuestos().ToString("#,##0.0000");
                                Fila[3] = UnidadDeMedida;
                                // The amount shown is the price with taxes times the quantity at
                                // two decimals. For example, 116.00 × 2 gives "232.00".
                                decimal dImporte = DevuelvePrecios.PrecioConImpuestos() * System.Convert.ToDecimal(Cantidad);
                                Fila[4] = dImporte.ToString("#,##0.00");
                                Fila[5] = Codigo;
                                Fila[6] = (impFinal * Convert.ToDecimal(Cantidad)).ToString("#,##0.0000");
                                Fila[7] = Total.ToString();

                                Fila[8] = DevuelvePrecios.PrecioSinImpuestos().ToString();
                                Fila[9] = pImp;
                                Fila[10] = pImp2;
                                Fila[11] = factorConversionU.ToString();
                                Fila[12] = PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn, "SELECT COD_MON FROM tblCatArticulos WHERE (COD1_ART='" + TextoSql(Codigo) + "');");

                                decimal dTemporal = Convert.ToDecimal(ImpuestoRegistrado);
                                Fila[13] = dTemporal.ToString("#,##0.0000"); 
                                
                                dTemporal = Convert.ToDecimal(ImpuestoRegistrado2);
                                Fila[14] = dTemporal.ToString("#,##0.0000");
                                Fila[15] = TipoCambio;
                                Fila[16] = sCodigoImp;
                                Fila[17] = sCodigoImp2;
                                Fila[18] = impFinal.ToString("#,##0.0000");
                                
                                // nImporteImp starts at 0 on each call, so this slot holds the
                                // same integrated tax as Total.
                                Fila[19] = nImporteImp;

                                dImporte = DevuelvePrecios.ImpuestoEnImporte() * System.Convert.ToDecimal(Cantidad);
                                Fila[20] = dImporte.ToString("#,##0.0000");
                               
                                if (DevuelvePrecios.Impuesto1Gravable() == true)
                                {
                                    Fila[21] = "1";
                                }
                                else
                                {
                                    Fila[21] = "0";
                                }

                                Fila[23] = 0; //' Desc_Extra

                                Fila[24] = DevuelvePrecios.PrecioSinImpuestos(); //' PRecioSinImpuestosOriginal

                                dgvArticulos.Rows.Add(Fila);
                                // Totals are recalculated from the grid before the article and row
                                // counters are increased.
                                CalcularTotalesApartado();
                                txtCantidad.Text = "1.0000";
                                txtCodigo.Focus();
                                txtCodigo.SelectAll();
                                CantidadArts += Convert.ToDecimal(Cantidad);
                                CantidadRen = CantidadRen + 1;

                                ActivaF3();
                            }
                            else
                            {
                                txtCodigo.Text = "";
                                txtCodigo.Focus();
                            }

                            //'Establece la pocisión del curso al final del DataGridView
                            // Skipped while the grid is empty, as after a rejected first row of
                            // a reopened layaway.
                            if (dgvArticulos.Rows.Count > 0)
                            {
                                dgvArticulos.Rows[dgvArticulos.Rows.Count - 1].Selected = true;
                                dgvArticulos.CurrentCell = dgvArticulos.Rows[dgvArticulos.Rows.Count - 1].Cells[0];
                            }

                        }
                        else
                        {
                            System.Windows.Forms.DialogResult Respuesta;
                            Respuesta = System.Windows.Forms.MessageBox.Show("El artículo es de tipo CADUCIDAD", "Artículo", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                            txtCodigo.Text = "";
                            txtCodigo.Focus();
                        }
                    }
                    else
                    {
                        System.Windows.Forms.DialogResult Respuesta;
                        Respuesta = System.Windows.Forms.MessageBox.Show("El artículo no pertenece a la misma empresa", "Artículo", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        txtCodigo.Text = "";
                        txtCodigo.Focus();
                    }
                }
                else
                {
                    System.Windows.Forms.DialogResult Respuesta;
                    Respuesta = System.Windows.Forms.MessageBox.Show("No Existe el artículo", "Artículo", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    txtCodigo.Text = "";
                    txtCodigo.Focus();
                }
                cnn.Close();
            }
            else
            {
                // Reached when ValidarExistencia returns false. Nothing is added and txtCodigo
                // keeps its text.
                System.Windows.Forms.MessageBox.Show("No hay existencia suficiente en almacén.");
            }



        }
        else
        {
            System.Windows.Forms.DialogResult Respuesta;
            Respuesta = System.Windows.Forms.MessageBox.Show("Favor de capturar un artículo", "Artículo", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            txtCodigo.Focus();
        }
        // Runs after every path, including rejections, and blanks the header of the current row
        // when the grid has one.
        if (dgvArticulos.CurrentCellAddress.Y >= 0)
        {
            dgvArticulos.Rows[dgvArticulos.CurrentCellAddress.Y].HeaderCell.Value = " ";
        }
    }

	/// <summary>
	/// Doubles each single quote so text can sit inside a SQL string literal. For example, D'Art
	/// becomes D''Art. A null value is returned as null.
	/// </summary>
	private static string TextoSql(string valor)
	{
        if (valor == null)
        {
            return valor;
        }
        return valor.Replace("'", "''");
    }

}
}
#pragma warning restore 1591
