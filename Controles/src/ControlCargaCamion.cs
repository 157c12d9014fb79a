/*
 * Specializes the ControlRegistraCarga base control for truck loading. FillControl resets the
 * header fields and grid, loads the warehouse, vehicle and route lists through
 * FunctionsLiquidacion, and leaves only Folio editable with the grid disabled. The overrides then
 * decide which cells of the last grid row can be edited, recompute a row amount and the total when
 * column 1 is left, and either enable the route-exit button or lock the whole group box. The hover
 * handlers only resize the picture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Pacific;

namespace Controles
{
    public partial class ControlCargaCamion : ControlRegistraCarga
    {
        public ControlCargaCamion()
        {
            InitializeComponent();
        }

        /// <summary>
        /// FillingControl stays true while the lists are filled and is cleared only after
        /// FillListRutas, so the list-filling calls happen under that flag.
        /// </summary>
        public override void FillControl(string appPath, string codUser, short companyId, string conexionBDEmpresas)
        {
            StatusLiquidacion.Text = "";
            dataGrid.Columns[Cant.Name].Visible = true;
            dataGrid.Columns[Codigo.Name].Visible = true;
            dataGrid.Columns[Descripcion.Name].Visible = true;
            dataGrid.Columns[Descripcion.Name].Width = 265;
            dataGrid.Columns[Und.Name].Visible = true;
            dataGrid.Columns[FolPed.Name].Visible = true;
            CodUser = codUser;
            FillingControl = true;
            AppPath = appPath;
            this.companyId = companyId;
            this.conexionDelfinEmpresas = conexionBDEmpresas;
            FunctionsLiquidacion oFunctionsLiquidacion = new FunctionsLiquidacion(AppPath, companyId, conexionDelfinEmpresas);
            oFunctionsLiquidacion.FillListAlmacenes(ref ListAlmacenes);
            oFunctionsLiquidacion.FillListCamionesDisponibles(ref ListVehiculos);

            Fecha.Format = DateTimePickerFormat.Short;
            Fecha.Value = DateTime.Today;
            Fecha.Enabled = false;
            Total.Text = "0.00";
            Folio.Text = "";

            // Rows are removed from the last index down to 0 so that each removal leaves the
            // remaining lower indices valid; one blank row is then added back.
            short totalRows = Convert.ToInt16(dataGrid.RowCount - 1);
            for (short i = totalRows; i >= 0; i--)
            {
                dataGrid.Rows.Remove(dataGrid.Rows[i]);
            }
            dataGrid.Rows.Add();

            oFunctionsLiquidacion.FillListRutas(ref ListRutas);
            FillingControl = false;
            SalidaRuta.Enabled = false;
            ListAlmacenes.Visible = false;
            label2.Visible = false;
            dataGrid.Enabled = false;
            Folio.Enabled = true;
            groupBox1.Enabled = true;
            salidaRuta = false;
            ListRutas.Enabled = false;
            SalidaRuta.Visible = false;
            Folio.Focus();
        }

        /// <summary>
        /// Only the last row is affected: the grid is enabled, but its Cliente, Codigo, Descripcion
        /// and FolPed cells are made read-only, so only the other columns of that row can be
        /// edited.
        /// </summary>
        protected internal override void EnabledCells()
        {
            dataGrid.Enabled = true;
            dataGrid[Cliente.Name, dataGrid.Rows.Count - 1].ReadOnly = true;
            dataGrid[Codigo.Name, dataGrid.Rows.Count - 1].ReadOnly = true;
            dataGrid[Descripcion.Name, dataGrid.Rows.Count - 1].ReadOnly = true;
            dataGrid[FolPed.Name, dataGrid.Rows.Count - 1].ReadOnly = true;
        }

        /// <summary>
        /// The edit is committed first so that the Cant cell holds the typed value. Importe is then
        /// Cant × Precio formatted with MSK01; for example, 3 × 12.5 gives 37.50. Total is
        /// refreshed from CalculaImporte.
        /// </summary>
        protected internal override void dataGrid_CellLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 1 && dataGrid[e.ColumnIndex, e.RowIndex].Value != null)
            {
                dataGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
                dataGrid[Importe.Name, e.RowIndex].Value = (Convert.ToDecimal(dataGrid[Cant.Name, e.RowIndex].Value) *
                    Convert.ToDecimal(dataGrid[Precio.Name, e.RowIndex].Value)).ToString(MSK01);
                Total.Text = CalculaImporte().ToString(MSK01);
            }
        }



        /// <summary>
        /// An EN_RUTA of 0 enables the SalidaRuta button. Any other value disables groupBox1 and
        /// every control inside it.
        /// </summary>
        protected internal override void EnabledSalidaRuta(byte EN_RUTA)
        {
            if (EN_RUTA == 0)
            {
                SalidaRuta.Enabled = true;
            }
            else
            {
                groupBox1.Enabled = false;
            }
        }

        /// <summary>
        /// The picture grows from the designer size of 123×48 to 158×83 while its top-left corner
        /// stays fixed, and MouseLeave restores the original size.
        /// </summary>
        private void pictureBox1_MouseEnter(object sender, EventArgs e)
        {
            pictureBox1.Location = new Point(679, 11);
            pictureBox1.Size = new Size(158, 83);
        }

        private void pictureBox1_MouseLeave(object sender, EventArgs e)
        {
            pictureBox1.Location = new Point(679, 11);
            pictureBox1.Size = new Size(123, 48);
        }

        /// <summary>
        /// This override has no body, so calling DeleteRows on this control leaves the grid rows as
        /// they are.
        /// </summary>
        public override void DeleteRows()
        {
        }
    }
}
