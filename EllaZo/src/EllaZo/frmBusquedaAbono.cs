/*
 * Shows a grid of the customer's layaways and records the folio of the row picked by double click
 * or Enter. The caller sets busqueda, FolioCancelar and saldo before showing the form, because the
 * Load handler reads them to choose the query and the title. Afterwards the caller reads Folio or
 * the static FolioNota. Escape closes without picking and leaves both as they were.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace EllaZo
{
    /// <summary>
    /// Lists the layaways of the screen's customer (tblApartadosEnc). Normally the one chosen goes to
    /// the static FolioNota. With busqueda set it picks where the money of the cancelled layaway
    /// FolioCancelar goes: only the customer's other open layaways (STS_DOC 9) whose balance takes
    /// saldo are offered, and the one chosen goes to Folio.
    /// </summary>
    public class frmBusquedaAbono : Form
    {
        /// <summary>
        /// Static, so it outlives each dialog, and nothing here clears it. A caller whose dialog
        /// closes without a pick still sees the folio from an earlier pick.
        /// </summary>
        public static string FolioNota { get; set; } = "";
        public bool busqueda;
        public string FolioCancelar = "";
        public decimal saldo;
        public string Folio = "";
        readonly DataGridView dgvApartados = new DataGridView();

        public frmBusquedaAbono()
        {
            Text = "Apartados del cliente";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(620, 300);
            dgvApartados.Name = "dgvApartados";
            dgvApartados.Dock = DockStyle.Fill;
            dgvApartados.ReadOnly = true;
            dgvApartados.AllowUserToAddRows = false;
            dgvApartados.RowHeadersVisible = false;
            dgvApartados.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvApartados.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            // RowIndex is -1 on the header row, so double-clicking a column header picks nothing.
            dgvApartados.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) Elige(); };
            dgvApartados.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { e.Handled = true; Elige(); } };
            Controls.Add(dgvApartados);
            // KeyPreview lets Escape reach the form while the grid has the focus.
            KeyPreview = true;
            KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) Close(); };
            Load += frmBusquedaAbono_Load;
        }

        void frmBusquedaAbono_Load(object sender, EventArgs e)
        {
            string sql = "SELECT e.REF_DOC AS Folio, e.FEC_DOC AS Fecha, e.TOT_DOC AS Total, e.SAL_DOC AS Saldo, s.DES_STS AS Estatus " +
                "FROM tblApartadosEnc e LEFT JOIN tblStatusDoc s ON s.COD_STS=e.STS_DOC WHERE e.COD_CLI=?";
            DataTable tabla;
            if (busqueda)
            {
                Text = "Apartado que recibe " + saldo.ToString("#,##0.00");
                // The three values fill the ? marks in order: the customer, the folio being
                // cancelled (so it cannot receive its own money) and the amount. A layaway with a
                // balance of 800 is offered for a saldo of 500 but not for one of 900.
                tabla = PS_PoliticasPrecios.Datos.Tabla(Apartado.sCadenaConexion, sql + " AND e.STS_DOC=9 AND e.REF_DOC<>? AND e.SAL_DOC>=? ORDER BY e.REF_DOC",
                    Apartado.sCodCliente, FolioCancelar, saldo);
            }
            else
            {
                tabla = PS_PoliticasPrecios.Datos.Tabla(Apartado.sCadenaConexion, sql + " ORDER BY e.REF_DOC", Apartado.sCodCliente);
            }
            PS_ControlesNET.ControlesNetGeneral.LlenaGrid(dgvApartados, tabla);
        }

        void Elige()
        {
            if (dgvApartados.CurrentRow == null)
                return;
            // Cell 0 is the Folio column, the first one in the SELECT list.
            string folio = dgvApartados.CurrentRow.Cells[0].Value.ToString();
            if (busqueda)
                Folio = folio;
            else
                FolioNota = folio;
            Close();
        }
    }
}
