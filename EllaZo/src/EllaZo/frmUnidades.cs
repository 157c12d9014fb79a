/*
 * Picks one unit of an article from a grid. The caller sets codArt, and the current unit in
 * unidad, before showing the form. Load saves and empties unidad and moves the cursor to the row
 * of the saved unit. Any close other than a pick therefore returns an empty string.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;

namespace EllaZo
{
    /// <summary>
    /// Lists the units of article codArt (tblUndCosPreArt: unit, equivalence, price with taxes) and
    /// returns the one chosen in unidad, which comes in holding the row's unit. Closing without
    /// choosing leaves unidad empty.
    /// </summary>
    public class frmUnidades : Form
    {
        public string unidad = "";
        public string codArt = "";
        readonly DbConnection conexion;
        readonly DataGridView dgvUnidades = new DataGridView();

        public frmUnidades(DbConnection conexion)
        {
            this.conexion = conexion;
            Text = "Unidades";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 240);
            dgvUnidades.Name = "dgvUnidades";
            dgvUnidades.Dock = DockStyle.Fill;
            dgvUnidades.ReadOnly = true;
            dgvUnidades.AllowUserToAddRows = false;
            dgvUnidades.RowHeadersVisible = false;
            dgvUnidades.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvUnidades.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            // RowIndex is -1 on the header row, which picks nothing.
            dgvUnidades.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) Elige(); };
            dgvUnidades.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { e.Handled = true; Elige(); } };
            Controls.Add(dgvUnidades);
            KeyPreview = true;
            // Escape closes after Load has emptied unidad, so it reports no choice.
            KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) Close(); };
            Load += frmUnidades_Load;
        }

        void frmUnidades_Load(object sender, EventArgs e)
        {
            string actual = unidad;
            unidad = "";
            // Rows come ordered by equivalence, smallest first.
            DataTable tabla = PS_FuncionesVB.Conexion.Tabla(conexion, "SELECT COD_UND AS Unidad, EQV_UND AS Equivalencia, PRE_IVA AS Precio FROM tblUndCosPreArt WHERE COD1_ART=? ORDER BY EQV_UND", codArt);
            PS_ControlesNET.ControlesNetGeneral.LlenaGrid(dgvUnidades, tabla);
            // When no row matches the incoming unit, the cursor stays where filling the grid left
            // it.
            foreach (DataGridViewRow fila in dgvUnidades.Rows)
                if (fila.Cells[0].Value.ToString() == actual)
                    dgvUnidades.CurrentCell = fila.Cells[0];
        }

        void Elige()
        {
            if (dgvUnidades.CurrentRow == null)
                return;
            // Column 0 is the Unidad column of the query.
            unidad = dgvUnidades.CurrentRow.Cells[0].Value.ToString();
            Close();
        }
    }
}
