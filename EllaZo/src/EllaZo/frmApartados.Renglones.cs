/*
 * Part of frmApartados that checks the article rows of dgvArticulos, where column c6 holds the
 * article code, c4 the unit and c2 the quantity. ValidaExisten compares warehouse stock against
 * every quantity of one article in the grid after converting each to base units. buscaArt reports
 * whether a code is already present. Both methods read the grid directly, and the two event
 * handlers pass grid events on to CambiaUnidad and ActivaF3.
 */
using System;
using System.Data;
using System.Windows.Forms;
using PS_Conexiones;
using MiteVo;



namespace EllaZo
{
    public partial class frmApartados : Form
    {
        /// <summary>
        /// Returns true only when stock covers the requested quantity plus that of every other row
        /// with the same article, each converted with EQV_UND. Example: 2 of a unit with EQV_UND 12
        /// gives 24, and another row with 5 of a unit with EQV_UND 1 adds 5, for 29 in total. Stock
        /// of 30 passes and stock of 28 fails. renglo is the grid index of the row being validated,
        /// which is skipped so it is not counted twice.
        /// </summary>
        private bool ValidaExisten(string CodArt, string unidad, decimal cantidadArt, Int32 renglo)
        {
            System.Data.Common.DbConnection cnnPublica = null;
            // Each call opens a new connection from Apartado's connection string and driver code.
            cnnPublica = PS_Conexiones.Conexiones.Conexion(Apartado.sCadenaConexion, Apartado.bytManejadorBD);
            bool ban_invalido = false;
            string sSQLExiArt = "SELECT * FROM tblExiPorAlmacen WHERE COD1_ART = '" + PS_Conexiones.Conexiones.EscapaCadena(CodArt) + "' AND COD_ALM = '" + PS_Conexiones.Conexiones.EscapaCadena(Apartado.sAlmacenMercancia) + "' ";
            DataTable dtExistencias;
            dtExistencias = PS_Conexiones.Conexiones.DevuelveDataTable(cnnPublica, sSQLExiArt);
            // An article with no stock row for this warehouse returns false.
            if (dtExistencias.Rows.Count == 0)
                return false;
            // Only the first stock row for this article and warehouse is read.
            decimal ExiActual = Convert.ToDecimal(dtExistencias.Rows[0]["EXI_ALM"].ToString());
            decimal ConvertedQTY = 0;
            string GetConvertedQuantity = "SELECT EQV_UND FROM tblundcospreart WHERE COD1_ART = '" + PS_Conexiones.Conexiones.EscapaCadena(CodArt) + "' AND COD_UND = '" + PS_Conexiones.Conexiones.EscapaCadena(unidad) + "'";
            dtExistencias = PS_Conexiones.Conexiones.DevuelveDataTable(cnnPublica, GetConvertedQuantity);
            decimal qty = 0;
            if (dtExistencias.Rows.Count > 0)
            {
                qty = Convert.ToDecimal(dtExistencias.Rows[0]["EQV_UND"].ToString());
                ConvertedQTY = qty * cantidadArt;
                Int32 indiceRenglon = 0;
                foreach (DataGridViewRow row in dgvArticulos.Rows)
                {
                    if (indiceRenglon != renglo && row.Cells["c6"].Value != null)
                    {
                        if (row.Cells["c6"].Value.ToString() == CodArt)
                        {
                            string Equivalencia = "SELECT EQV_UND FROM tblundcospreart WHERE COD1_ART = '" + PS_Conexiones.Conexiones.EscapaCadena(CodArt) + "' AND COD_UND = '" + PS_Conexiones.Conexiones.EscapaCadena(row.Cells["c4"].Value.ToString()) + "';";
                            dtExistencias = PS_Conexiones.Conexiones.DevuelveDataTable(cnnPublica, Equivalencia);
                            ConvertedQTY += Convert.ToDecimal(row.Cells["c2"].Value.ToString()) * Convert.ToDecimal(dtExistencias.Rows[0]["EQV_UND"].ToString());
                        }
                    }
                    indiceRenglon++;
                }
                if (ExiActual >= ConvertedQTY)
                    ban_invalido = true;
            }
            else
            {
                // If the unit has no equivalence, the method shows a message and returns false.
                MessageBox.Show("No existe equivalencia para la unidad " + unidad + " para el artículo " + CodArt, "Apartado", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            return ban_invalido;
        }
        private bool buscaArt(string codArt)
        {
            bool ban_yaEsta = false;
            // Rows whose c6 is null, such as an empty new row, are skipped, and the scan stops at
            // the first match.
            foreach (DataGridViewRow row in dgvArticulos.Rows)
            {
                if (row.Cells["c6"].Value != null)
                {
                    if (row.Cells["c6"].Value.ToString() == codArt)
                    {
                        ban_yaEsta = true;
                        break;
                    }
                }
            }
            return ban_yaEsta;
        }
        private void dgvArticulos_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            CambiaUnidad(e.RowIndex, e.ColumnIndex);
        }
        private void dgvArticulos_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            ActivaF3();
        }
    }
}
