using System;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using Pacific;
using PS_FuncionesVB;

namespace Controles
{
    /// <summary>
    /// The screen both route controls share: a settlement folio, its route, seller, truck and
    /// warehouse, and a grid of articles. Typing a folio and Enter looks it up in tblLiquidaciones:
    /// an unknown folio is a new load (EN_RUTA 0) and lists every article with its price; a load
    /// not yet out keeps its saved quantities; a settlement out on the route lists what it took
    /// (tblCargas). The derived control then enables what its EN_RUTA allows. The grid's columns
    /// are in the order Functions.FillArray and Almacenista read them: 1 quantity, 2 article,
    /// 4 unit, 5 price, 10 average cost, 11 concept.
    /// </summary>
    public abstract partial class ControlRegistraCarga : UserControl
    {
        protected internal const string MSK01 = "#,##0.00";
        protected internal string CodUser = "";
        protected internal string AppPath = "";
        protected internal string conexionDelfinEmpresas = "";
        protected internal short companyId;
        protected internal bool FillingControl;
        protected internal bool salidaRuta;

        protected ControlRegistraCarga()
        {
            InitializeComponent();
        }

        public abstract void FillControl(string appPath, string codUser, short companyId, string conexionBDEmpresas);

        protected internal abstract void EnabledCells();

        protected internal abstract void EnabledSalidaRuta(byte EN_RUTA);

        protected internal abstract void dataGrid_CellLeave(object sender, DataGridViewCellEventArgs e);

        /// <summary>
        /// A list cell (the concept) is committed as soon as it is picked.
        /// </summary>
        protected internal virtual void dataGrid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (dataGrid.CurrentCell is DataGridViewComboBoxCell && dataGrid.IsCurrentCellDirty)
                dataGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        public abstract void DeleteRows();

        protected internal decimal CalculaImporte()
        {
            decimal importe = 0;
            foreach (DataGridViewRow row in dataGrid.Rows)
                importe += Convert.ToDecimal(row.Cells[Importe.Name].Value);
            return importe;
        }

        private void Folio_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Return && Folio.Text.Trim().Length > 0)
            {
                e.Handled = true;
                BuscaLiquidacion();
            }
        }

        /// <summary>
        /// Loads the folio typed in Folio (see the class summary).
        /// </summary>
        internal void BuscaLiquidacion()
        {
            FillingControl = true;
            DataBase dataBase = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            DbConnection cnn = dataBase.CreateDBConnection();
            cnn.Open();
            byte EN_RUTA = 0;
            DataTable liquidacion = Conexion.Tabla(cnn, "SELECT FEC_LIQ, RUTA, COD_VEN, COD_VEH, ALM_ENT, EN_RUTA, DES_STS FROM tblLiquidaciones LEFT JOIN tblEstatusLiq ON tblLiquidaciones.EN_RUTA=tblEstatusLiq.COD_STS WHERE FOL_LIQ=?", Folio.Text);
            if (liquidacion.Rows.Count > 0)
            {
                DataRow liq = liquidacion.Rows[0];
                EN_RUTA = Convert.ToByte(liq["EN_RUTA"]);
                StatusLiquidacion.Text = liq["DES_STS"].ToString();
                if (liq["FEC_LIQ"] != DBNull.Value)
                    Fecha.Value = Convert.ToDateTime(liq["FEC_LIQ"]);
                Selecciona(ListRutas, liq["RUTA"].ToString(), cnn, null);
                FillListVendedores(cnn);
                Selecciona(ListVendedores, liq["COD_VEN"].ToString(), cnn, null);
                Selecciona(ListVehiculos, liq["COD_VEH"].ToString(), cnn, "SELECT DES_CAM FROM tblCamiones WHERE NUM_CAM=?");
                Selecciona(ListAlmacenes, liq["ALM_ENT"].ToString(), cnn, null);
            }
            else
            {
                StatusLiquidacion.Text = "NUEVA";
                FillListVendedores(cnn);
            }

            dataGrid.Rows.Clear();
            DataTable articulos;
            if (EN_RUTA == 0)
                articulos = Conexion.Tabla(cnn, "SELECT '' AS COD_CTE, tblUndCosPreArt.COD1_ART, DES1_ART, tblUndCosPreArt.COD_UND, PRE_UND, COS_PRO, CAN_REC FROM (tblCatArticulos INNER JOIN tblUndCosPreArt ON tblCatArticulos.COD1_ART=tblUndCosPreArt.COD1_ART) LEFT JOIN tblCargas ON tblCargas.FOL_LIQ=? AND tblCargas.COD1_ART=tblUndCosPreArt.COD1_ART AND tblCargas.COD_UND=tblUndCosPreArt.COD_UND WHERE ES_SERVICIO=0 ORDER BY tblUndCosPreArt.COD1_ART, EQV_UND", Folio.Text);
            else
                articulos = Conexion.Tabla(cnn, "SELECT COD_CTE, tblCargas.COD1_ART, DES1_ART, tblCargas.COD_UND, PRE_UND, COS_PRO, CAN_REC FROM (tblCargas LEFT JOIN tblCatArticulos ON tblCargas.COD1_ART=tblCatArticulos.COD1_ART) LEFT JOIN tblUndCosPreArt ON tblCargas.COD1_ART=tblUndCosPreArt.COD1_ART AND tblCargas.COD_UND=tblUndCosPreArt.COD_UND WHERE FOL_LIQ=? ORDER BY tblCargas.COD1_ART", Folio.Text);
            cnn.Close();

            foreach (DataRow articulo in articulos.Rows)
            {
                int i = dataGrid.Rows.Add();
                dataGrid[Cliente.Name, i].Value = articulo["COD_CTE"].ToString();
                dataGrid[Codigo.Name, i].Value = articulo["COD1_ART"].ToString();
                dataGrid[Descripcion.Name, i].Value = articulo["DES1_ART"].ToString();
                dataGrid[Und.Name, i].Value = articulo["COD_UND"].ToString();
                dataGrid[Precio.Name, i].Value = Convert.ToDecimal(articulo["PRE_UND"] == DBNull.Value ? 0 : articulo["PRE_UND"]).ToString("0.00##");
                dataGrid[CostoPromedio.Name, i].Value = Convert.ToString(articulo["COS_PRO"] == DBNull.Value ? 0 : articulo["COS_PRO"]);
                dataGrid[Cargado.Name, i].Value = articulo["CAN_REC"] == DBNull.Value ? "" : Convert.ToDecimal(articulo["CAN_REC"]).ToString("0.##");
                // A load being made shows its quantities; a returning truck starts with none.
                if (EN_RUTA == 0 && articulo["CAN_REC"] != DBNull.Value)
                {
                    dataGrid[Cant.Name, i].Value = dataGrid[Cargado.Name, i].Value;
                    dataGrid[Importe.Name, i].Value = (Convert.ToDecimal(dataGrid[Cant.Name, i].Value) * Convert.ToDecimal(dataGrid[Precio.Name, i].Value)).ToString(MSK01);
                }
            }
            // The blank last row: Almacenista sums the average cost of every row.
            dataGrid[CostoPromedio.Name, dataGrid.Rows.Add()].Value = "0";
            Cargado.Visible = EN_RUTA != 0;
            Total.Text = CalculaImporte().ToString(MSK01);

            label2.Visible = true;
            ListAlmacenes.Visible = true;
            ListRutas.Enabled = EN_RUTA == 0;
            ListVendedores.Enabled = EN_RUTA == 0;
            ListVehiculos.Enabled = EN_RUTA == 0;
            Folio.Enabled = false;
            FillingControl = false;
            EnabledSalidaRuta(EN_RUTA);
            EnabledCells();
        }

        /// <summary>
        /// The sellers of the route picked in ListRutas.
        /// </summary>
        private void FillListVendedores(DbConnection cnn)
        {
            ListVendedores.Items.Clear();
            if (ListRutas.SelectedIndex < 0)
                return;
            foreach (DataRow row in Conexion.Tabla(cnn, "SELECT COD_VEN, NOM_VEN FROM tblVendedores WHERE COD_RUTA=? ORDER BY COD_VEN", ((ItemData)ListRutas.SelectedItem).CodeItem).Rows)
                ListVendedores.Items.Add(new ItemData(row["NOM_VEN"].ToString(), row["COD_VEN"].ToString()));
            if (ListVendedores.Items.Count > 0)
                ListVendedores.SelectedIndex = 0;
        }

        private void ListRutas_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (FillingControl)
                return;
            DbConnection cnn = new DataBase(AppPath, companyId, conexionDelfinEmpresas).CreateDBConnection();
            cnn.Open();
            FillListVendedores(cnn);
            cnn.Close();
        }

        /// <summary>
        /// Selects the item of that code; one missing from the list (the truck a settlement took
        /// out) is added, named by the query given.
        /// </summary>
        private void Selecciona(ComboBox lista, string codigo, DbConnection cnn, string sqlNombre)
        {
            for (int i = 0; i < lista.Items.Count; i++)
            {
                if (((ItemData)lista.Items[i]).CodeItem == codigo)
                {
                    lista.SelectedIndex = i;
                    return;
                }
            }
            if (sqlNombre != null && codigo.Length > 0)
            {
                DataTable nombre = Conexion.Tabla(cnn, sqlNombre, codigo);
                lista.SelectedIndex = lista.Items.Add(new ItemData(nombre.Rows.Count > 0 ? nombre.Rows[0][0].ToString() : codigo, codigo));
            }
        }

        /// <summary>
        /// Saves the load of a settlement not yet out: the settlement (route, seller, truck, the
        /// warehouse it leaves from, IMPORTE and SALDO = Total), one tblCargas row per article
        /// with a quantity, and the charge to the seller (its amount follows a saved load again).
        /// </summary>
        public bool GuardaCarga()
        {
            if (ListRutas.SelectedIndex < 0 || ListVendedores.SelectedIndex < 0 || ListVehiculos.SelectedIndex < 0 || ListAlmacenes.SelectedIndex < 0)
            {
                MessageBox.Show("Debe seleccionar ruta, vendedor, camión y almacén", "Información", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            decimal total = CalculaImporte();
            string vendedor = ((ItemData)ListVendedores.SelectedItem).CodeItem;
            DataBase dataBase = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            DbConnection cnn = dataBase.CreateDBConnection();
            cnn.Open();
            DataTable liquidacion = Conexion.Tabla(cnn, "SELECT EN_RUTA FROM tblLiquidaciones WHERE FOL_LIQ=?", Folio.Text);
            bool nueva = liquidacion.Rows.Count == 0;
            if (!nueva && Convert.ToInt16(liquidacion.Rows[0][0]) != 0)
            {
                cnn.Close();
                MessageBox.Show("La carga ya salió a ruta", "Información", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            if (nueva)
                Conexion.Ejecuta(cnn, "INSERT INTO tblLiquidaciones (FOL_LIQ, FEC_LIQ, RUTA, COD_VEN, COD_VEH, ALM_ENT, IMPORTE, SALDO, EN_RUTA) VALUES (?, ?, ?, ?, ?, ?, ?, ?, 0)",
                    Folio.Text, Fecha.Value.Date, ((ItemData)ListRutas.SelectedItem).CodeItem, vendedor, ((ItemData)ListVehiculos.SelectedItem).CodeItem, ((ItemData)ListAlmacenes.SelectedItem).CodeItem, total, total);
            else
                Conexion.Ejecuta(cnn, "UPDATE tblLiquidaciones SET RUTA=?, COD_VEN=?, COD_VEH=?, ALM_ENT=?, IMPORTE=?, SALDO=? WHERE FOL_LIQ=?",
                    ((ItemData)ListRutas.SelectedItem).CodeItem, vendedor, ((ItemData)ListVehiculos.SelectedItem).CodeItem, ((ItemData)ListAlmacenes.SelectedItem).CodeItem, total, total, Folio.Text);
            Conexion.Ejecuta(cnn, "DELETE FROM tblCargas WHERE FOL_LIQ=?", Folio.Text);
            foreach (DataGridViewRow row in dataGrid.Rows)
            {
                decimal cantidad = Convert.ToDecimal(row.Cells[Cant.Name].Value);
                if (cantidad > 0 && Convert.ToString(row.Cells[Codigo.Name].Value).Length > 0)
                    Conexion.Ejecuta(cnn, "INSERT INTO tblCargas (FOL_LIQ, COD1_ART, COD_UND, COD_CTE, CAN_REC, CAN_VTA) VALUES (?, ?, ?, ?, ?, ?)",
                        Folio.Text, row.Cells[Codigo.Name].Value.ToString(), row.Cells[Und.Name].Value.ToString(), Convert.ToString(row.Cells[Cliente.Name].Value), cantidad, cantidad);
            }
            cnn.Close();

            Liquidador liquidador = new Liquidador(AppPath, companyId, conexionDelfinEmpresas);
            if (nueva)
                liquidador.GeneraCargoVendedor(vendedor, Folio.Text, total);
            else
                liquidador.ModificaCargoVendedor(Folio.Text, total);
            StatusLiquidacion.Text = "CARGADA";
            return true;
        }

        /// <summary>
        /// Confirms the departure: the load is saved, its articles move from the warehouse it
        /// leaves from to the route warehouse (DELFIN.INI [VTA EN RUTA] ALMRUTA) and EN_RUTA goes
        /// from 0 to 1; then the load's ticket is printed. A settlement already out is refused.
        /// </summary>
        public bool ConfirmarSalida()
        {
            if (!GuardaCarga())
                return false;
            DataBase dataBase = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            Almacenista almacenista = new Almacenista(AppPath, companyId, conexionDelfinEmpresas);
            Functions funciones = new Functions(AppPath, companyId, conexionDelfinEmpresas);
            string almacenRuta = FunctionStatic.ReadIni("VTA EN RUTA", "ALMRUTA", AppPath);
            almacenista.TraspasoAlmacen(CodUser, AppPath, Fecha.Value, funciones.FillArray(dataGrid), almacenRuta, ((ItemData)ListAlmacenes.SelectedItem).CodeItem);
            DbConnection cnn = dataBase.CreateDBConnection();
            cnn.Open();
            Conexion.Ejecuta(cnn, "UPDATE tblLiquidaciones SET EN_RUTA=1 WHERE FOL_LIQ=? AND EN_RUTA=0", Folio.Text);
            cnn.Close();
            salidaRuta = true;
            StatusLiquidacion.Text = "EN RUTA";
            PrintDocument();
            groupBox1.Enabled = false;
            return true;
        }

        private void SalidaRuta_Click(object sender, EventArgs e)
        {
            ConfirmarSalida();
        }

        /// <summary>
        /// The load's ticket: folio, date, route, seller and truck, then quantity, description and
        /// unit of each article loaded, and the total.
        /// </summary>
        protected internal virtual void PrintDocument()
        {
            TicketLiquidacion ticket = new TicketLiquidacion(AppPath, new Printer(AppPath));
            ticket.AddHeaderLine("     CARGA DE CAMION");
            ticket.AddHeaderLine("     Folio: " + Folio.Text);
            ticket.AddHeaderLine("     Fecha: " + Fecha.Value.ToShortDateString() + "   " + DateTime.Now.ToShortTimeString());
            ticket.AddHeaderLine("     Ruta: " + ListRutas.Text);
            ticket.AddHeaderLine("     " + ListVendedores.Text);
            ticket.AddHeaderLine("     Camion: " + ListVehiculos.Text);
            ticket.AddHeaderLine("Cant.   Descripcion               Unidad");
            ticket.AddHeaderLine("----------------------------------------");
            foreach (DataGridViewRow row in dataGrid.Rows)
            {
                if (Convert.ToDecimal(row.Cells[Cant.Name].Value) > 0)
                {
                    string descripcion = Convert.ToString(row.Cells[Descripcion.Name].Value);
                    if (descripcion.Length > 24)
                        descripcion = descripcion.Substring(0, 24);
                    ticket.Detalles.Add(Convert.ToDecimal(row.Cells[Cant.Name].Value).ToString("0.##").PadLeft(7) + " " + descripcion.PadRight(24) + " " + Convert.ToString(row.Cells[Und.Name].Value).PadLeft(7));
                }
            }
            ticket.AddFooterLine("----------------------------------------");
            ticket.AddFooterLine("Importe Total Cargado:        " + Total.Text.PadLeft(10));
            ticket.Print();
        }
    }
}
