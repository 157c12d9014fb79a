/*
 * Builds a plain-text printout of a layaway in a monospaced, read-only text box and shows it
 * modally. Report looks up the company header and the customer name through the connection it is
 * given. It takes the article lines straight from the caller's grid and the totals from the
 * strings passed in, then blocks in ShowDialog until the user closes the form.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace EllaZo
{
    /// <summary>
    /// The layaway's printout on screen, for a cash register that prints no ticket: the company
    /// (tblEmpresa), the customer, the folio, the articles of the grid, the notes, the total, the
    /// term, what is paid and the balance. Report builds it and shows it modally.
    /// </summary>
    public class frmPreliminar : Form
    {
        readonly TextBox txtReporte = new TextBox();

        public frmPreliminar()
        {
            Text = "Vista preliminar del apartado";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(560, 520);
            txtReporte.Name = "txtReporte";
            txtReporte.Multiline = true;
            txtReporte.ReadOnly = true;
            txtReporte.ScrollBars = ScrollBars.Both;
            txtReporte.WordWrap = false;
            txtReporte.Font = new Font(FontFamily.GenericMonospace, 9f);
            txtReporte.Dock = DockStyle.Fill;
            Button btnCerrar = new Button { Name = "btnCerrar", Text = "Cerrar", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(txtReporte);
            Controls.Add(btnCerrar);
            CancelButton = btnCerrar;
        }

        public void Report(DbConnection cnn, short iEmpresa, string sCodCli, DataGridView dgvArticulos, string sNotas, string sTotal, string sPlazo, string sFolio, string sSaldo, string sPagado)
        {
            StringBuilder r = new StringBuilder();
            // iEmpresa is a short, so it can only add a number to the query. With no matching row,
            // the two header lines are left out.
            DataTable empresa = PS_Conexiones.Conexiones.DevuelveDataTable(cnn, "SELECT NOM_EMP, DIR1_EMP, COL_EMP, CP_EMP FROM tblEmpresa WHERE COD_EMPRESA=" + iEmpresa);
            if (empresa.Rows.Count > 0)
            {
                r.AppendLine(empresa.Rows[0]["NOM_EMP"].ToString());
                r.AppendLine((empresa.Rows[0]["DIR1_EMP"] + " " + empresa.Rows[0]["COL_EMP"] + " CP " + empresa.Rows[0]["CP_EMP"]).Trim());
            }
            r.AppendLine();
            r.AppendLine("APARTADO " + sFolio + "          " + DateTime.Now.ToString("dd/MM/yyyy HH:mm"));
            // Single quotes in the customer code are doubled to keep the literal intact, and a
            // null code becomes an empty one.
            r.AppendLine("Cliente: " + sCodCli + " " + PS_Conexiones.Conexiones.DevuelveValorConSentencia(cnn, "SELECT NOM_CLI FROM tblCatClientes WHERE COD_CLI='" + (sCodCli ?? "").Replace("'", "''") + "'"));
            r.AppendLine("Plazo: " + sPlazo + " días");
            r.AppendLine(new string('-', 64));
            // Fixed-width columns: quantity right-aligned in 10, unit left-aligned in 6, article
            // left-aligned in 30 and amount right-aligned in 14. Longer text is not cut and makes
            // the row wider.
            r.AppendLine(string.Format("{0,10} {1,-6} {2,-30} {3,14}", "Cantidad", "Unidad", "Artículo", "Importe"));
            r.AppendLine(new string('-', 64));
            foreach (DataGridViewRow renglon in dgvArticulos.Rows)
            {
                // Grid cells are read by column name: c2 under Cantidad, c4 under Unidad, c6 and
                // C1 joined under Artículo, and c5 under Importe. The grid must have every one of
                // these columns, or the indexer throws.
                r.AppendLine(string.Format("{0,10} {1,-6} {2,-30} {3,14}", renglon.Cells["c2"].Value, renglon.Cells["c4"].Value, (renglon.Cells["c6"].Value + " " + renglon.Cells["C1"].Value).Trim(), renglon.Cells["c5"].Value));
            }
            r.AppendLine(new string('-', 64));
            // TOTAL is printed as given, while PAGADO and SALDO go through Importe.
            r.AppendLine(string.Format("{0,49} {1,14}", "TOTAL", sTotal));
            r.AppendLine(string.Format("{0,49} {1,14}", "PAGADO", Importe(sPagado)));
            r.AppendLine(string.Format("{0,49} {1,14}", "SALDO", Importe(sSaldo)));
            if ((sNotas ?? "").Trim().Length > 0)
            {
                r.AppendLine();
                r.AppendLine("Notas: " + sNotas);
            }
            txtReporte.Text = r.ToString();
            ShowDialog();
        }

        /// <summary>
        /// Reformats an amount that parses, adding group separators and two decimals, so "1500"
        /// becomes "1,500.00" in an English culture. Text that does not parse is returned
        /// unchanged.
        /// </summary>
        static string Importe(string valor)
        {
            decimal importe;
            return decimal.TryParse(valor, out importe) ? importe.ToString("#,##0.00") : valor;
        }
    }
}
