using System.Data;
using System.Windows.Forms;

namespace PS_ControlesNET
{
    public static partial class ControlesNetGeneral
    {
        /// <summary>Shows a table in a grid, one column per table column, and selects its first row.</summary>
        public static void LlenaGrid(DataGridView grid, DataTable tabla)
        {
            grid.DataSource = null;
            grid.Columns.Clear();
            grid.AutoGenerateColumns = true;
            grid.DataSource = tabla;
            if (grid.Rows.Count > 0)
                grid.CurrentCell = grid.Rows[0].Cells[0];
        }
    }
}
