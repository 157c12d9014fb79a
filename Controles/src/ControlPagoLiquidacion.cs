/*
 * Implements a payment-entry grid in which each row holds a payment form, an amount, a currency,
 * its exchange rate and the amount in national currency (ImporteMN). FillControls clears the grid
 * and calls AddRow; the first AddRow loads the payment forms and currencies from the database into
 * two hidden drop-down lists and into the parallel arrays ArrayFormasPago and ArrayMonedas.
 * CellEnter places those drop-downs over columns 0 and 2, and their selection handlers write the
 * chosen text and code back into the current row. Key, dirty-state and end-edit handlers filter
 * the amount input, recompute ImporteMN as Importe × TC and refresh Total. Pressing Return on a
 * positive amount adds the next row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Pacific;

namespace Controles
{
    public partial class ControlPagoLiquidacion : UserControl
    {
        /// <summary>
        /// This holds the editing TextBox of the amount column once EditingControlShowing has run;
        /// the key filter reads its text to reject a second decimal point.
        /// </summary>
        private TextBox Cell = new TextBox();
        private String AppPath = "";
        /// <summary>
        /// FillControls does not assign this field, so it must already hold the connection value
        /// before the first AddRow runs its database queries.
        /// </summary>
        internal String conexionDelfinEmpresas = "";
        private ComboBox formasPago = new ComboBox();
        private ComboBox TiposMoneda = new ComboBox();
        private short companyId;
        const String MSK01 = "#,##0.00";
        const String MSK02 = "#,##0.0000";
        /// <summary>
        /// Column i is one currency: row 0 holds COD_MON, row 1 holds DES_MON and row 2 holds
        /// TIP_CAM, which is used as the TC multiplier.
        /// </summary>
        private String[,] ArrayMonedas;
        /// <summary>
        /// Column i is one payment form: row 0 holds COD_FRP and row 1 holds DES_FRP.
        /// </summary>
        private String[,] ArrayFormasPago;

        /// <summary>
        /// Both drop-downs start hidden and are added to groupBox1 rather than to the grid, so
        /// CellEnter positions them using groupBox1 coordinates.
        /// </summary>
        public ControlPagoLiquidacion()
        {
            InitializeComponent();

            formasPago.Visible = false;
            formasPago.DropDownStyle = ComboBoxStyle.DropDownList;
            formasPago.SelectedIndexChanged += new EventHandler(formasPago_SelectedIndexChanged);
            this.groupBox1.Controls.Add(formasPago);

            TiposMoneda.Visible = false;
            TiposMoneda.DropDownStyle = ComboBoxStyle.DropDownList;
            TiposMoneda.SelectedIndexChanged += new EventHandler(TiposMoneda_SelectedIndexChanged);
            this.groupBox1.Controls.Add(TiposMoneda);
        }

        /// <summary>
        /// Besides copying the currency text and code into the current row, the handler looks up
        /// the rate by code in row 0 of ArrayMonedas. TC is written only when the index returned is
        /// below the column count, and ImporteMN and Total are recomputed in every case.
        /// </summary>
        private void TiposMoneda_SelectedIndexChanged(object sender, EventArgs e)
        {
            dataGrid[Moneda.Name, dataGrid.CurrentCell.RowIndex].Value = TiposMoneda.Text;

            ItemData oItemData = (ItemData)TiposMoneda.SelectedItem;
            dataGrid[CodigoMoneda.Name, dataGrid.CurrentCell.RowIndex].Value = oItemData.CodeItem;

            int iIndex = FunctionStatic.SeekElementArray(ArrayMonedas, oItemData.CodeItem, 0);
            if (iIndex < ArrayMonedas.GetLength(1))
                dataGrid[TC.Name, dataGrid.CurrentCell.RowIndex].Value = ArrayMonedas.GetValue(2, iIndex);

            dataGrid[ImporteMN.Name, dataGrid.CurrentCell.RowIndex].Value =
                (Convert.ToDecimal(Convert.ToDecimal(dataGrid[Importe.Name, dataGrid.CurrentCell.RowIndex].Value) *
                Convert.ToDecimal(dataGrid[TC.Name, dataGrid.CurrentCell.RowIndex].Value)).ToString(MSK01));

            Total.Text = CalculaImporte().ToString(MSK01);
        }

        private void formasPago_SelectedIndexChanged(object sender, EventArgs e)
        {
            dataGrid[FormaPago.Name, dataGrid.CurrentCell.RowIndex].Value = formasPago.Text;

            ItemData oItemData = (ItemData)formasPago.SelectedItem;
            dataGrid[CodigoFP.Name, dataGrid.CurrentCell.RowIndex].Value = oItemData.CodeItem;
        }

        public decimal GetTotal
        {
            get
            {
                return CalculaImporte();
            }
        }

        public String SetPorLiquidar
        {
            set
            {
                this.Porliquidar.Text = value.ToString();
            }
        }

        public DataGridView GetFormasPago
        {
            get
            {
                return dataGrid;
            }
        }

        /// <summary>
        /// The method adds up the ImporteMN cells of every row. A null cell converts to 0, and the
        /// formatted strings are parsed back through Convert.ToDecimal.
        /// </summary>
        private decimal CalculaImporte()
        {
            decimal importe = 0;
            foreach (DataGridViewRow row in dataGrid.Rows)
            {
                importe += Convert.ToDecimal(row.Cells[ImporteMN.Name].Value);
            }

            return importe;
        }

        /// <summary>
        /// The query keeps only payment forms whose CTE_PTO is 0 and whose payment type COD_PAG is
        /// neither 0 nor 3, ordered by COD_FRP. The list items and ArrayFormasPago are filled in
        /// the same order, so the list index and the array column match.
        /// </summary>
        private void FillFormasPago()
        {
            formasPago.Items.Clear();
            DataBase oDataBase = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            DataSet oData = oDataBase.FillDataset("SELECT COD_FRP,DES_FRP FROM tblFormasPago INNER JOIN tblTiposPago ON tblFormasPago.COD_PAG=tblTiposPago.COD_PAG" +
                                                  " WHERE CTE_PTO=0 AND (tblTiposPago.COD_PAG<>0 AND tblTiposPago.COD_PAG<>3) ORDER BY COD_FRP;");

            String[,] Array = new String[2, oData.Tables[0].Rows.Count];
            short idArray = 0;
            foreach (DataRow row in oData.Tables[0].Rows)
            {
                formasPago.Items.Add(new ItemData(row["DES_FRP"].ToString(), row["COD_FRP"].ToString()));
                Array.SetValue(row["COD_FRP"].ToString(), 0, idArray);
                Array.SetValue(row["DES_FRP"].ToString(), 1, idArray);
                idArray++;
            }

            // The array is assigned before SelectedIndex is set to 0, because that selection
            // raises formasPago_SelectedIndexChanged, which writes into the current row.
            ArrayFormasPago = Array;

            if (formasPago.Items.Count > 0)
                formasPago.SelectedIndex = 0;
        }

        private void FillMonedas()
        {
            TiposMoneda.Items.Clear();
            DataBase oDataBase = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            DataSet oData = oDataBase.FillDataset("SELECT COD_MON, DES_MON, TIP_CAM FROM tblMonedas ORDER BY COD_MON");

            String[,] Array = new String[3, oData.Tables[0].Rows.Count];
            short idArray = 0;
            foreach (DataRow row in oData.Tables[0].Rows)
            {
                TiposMoneda.Items.Add(new ItemData(row["DES_MON"].ToString(), row["COD_MON"].ToString()));
                Array.SetValue(row["COD_MON"].ToString(), 0, idArray);
                Array.SetValue(row["DES_MON"].ToString(), 1, idArray);
                Array.SetValue(row["TIP_CAM"].ToString(), 2, idArray);
                idArray++;
            }

            // ArrayMonedas must be assigned before SelectedIndex is set, because
            // TiposMoneda_SelectedIndexChanged reads it to find the rate.
            ArrayMonedas = Array;

            if (TiposMoneda.Items.Count > 0)
                TiposMoneda.SelectedIndex = 0;
        }

        /// <summary>
        /// Rows are removed from last to first, and AddRow then sees a row count of 1, so the
        /// payment-form and currency lists are reloaded on every call.
        /// </summary>
        public void FillControls(String appPath, short companyId)
        {
            AppPath = appPath;
            this.companyId = companyId;

            short totalRows = Convert.ToInt16(dataGrid.RowCount - 1);
            for (short i = totalRows; i >= 0; i--)
            {
                dataGrid.Rows.Remove(dataGrid.Rows[i]);
            }

            AddRow();
            Total.Text = "0.00";
        }

        /// <summary>
        /// The edit is committed as soon as the cell becomes dirty so that the new value is
        /// readable immediately. In column 2 the rate is found by matching the currency description
        /// against row 1 of ArrayMonedas. In column 1 only ImporteMN and Total are recalculated.
        /// </summary>
        private void dataGrid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            dataGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);

            if (dataGrid.CurrentCell.ColumnIndex == 2)
            {
                dataGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
                int Iindex = FunctionStatic.SeekElementArray(ArrayMonedas, dataGrid[Moneda.Name, dataGrid.CurrentCell.RowIndex].Value.ToString(), 1);
                if (Iindex < ArrayMonedas.GetLength(1))
                    dataGrid[TC.Name, dataGrid.CurrentCell.RowIndex].Value = ArrayMonedas.GetValue(2, Iindex);

                dataGrid[ImporteMN.Name, dataGrid.CurrentCell.RowIndex].Value =
                (Convert.ToDecimal(Convert.ToDecimal(dataGrid[Importe.Name, dataGrid.CurrentCell.RowIndex].Value) *
                Convert.ToDecimal(dataGrid[TC.Name, dataGrid.CurrentCell.RowIndex].Value)).ToString(MSK01));

                Total.Text = CalculaImporte().ToString(MSK01);
            }

            if (dataGrid.CurrentCell.ColumnIndex == 1)
            {
                dataGrid[ImporteMN.Name, dataGrid.CurrentCell.RowIndex].Value =
                (Convert.ToDecimal(Convert.ToDecimal(dataGrid[Importe.Name, dataGrid.CurrentCell.RowIndex].Value) *
                Convert.ToDecimal(dataGrid[TC.Name, dataGrid.CurrentCell.RowIndex].Value)).ToString(MSK01));

                Total.Text = CalculaImporte().ToString(MSK01);
            }
        }

        /// <summary>
        /// In column 1 only digits, Backspace and a single decimal point get through; every other
        /// key is marked handled and dropped. Return recomputes ImporteMN when the cell has a
        /// value, and it adds a new row only when Importe is greater than 0.
        /// </summary>
        private void dataGrid_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (dataGrid.CurrentCell.ColumnIndex == 1)
            {
                if (Char.IsDigit(e.KeyChar))
                {
                    e.Handled = false;
                }
                else
                    if (e.KeyChar == Convert.ToChar("."))
                    {
                        if (Cell.Text.IndexOf(Convert.ToChar(".")) >= 0)
                            e.Handled = true;
                        else
                            e.Handled = false;
                    }
                    else
                        if (e.KeyChar == Convert.ToChar(Keys.Back))
                        {
                            e.Handled = false;
                        }
                        else
                        {
                            e.Handled = true;
                        }
            }

            if (e.KeyChar == Convert.ToChar(Keys.Return))
                if (dataGrid.CurrentCell.ColumnIndex == 1)
                {
                    if (dataGrid.CurrentCell.Value != null)
                    {
                        dataGrid[ImporteMN.Name, dataGrid.CurrentCell.RowIndex].Value =
                                    (Convert.ToDecimal(Convert.ToDecimal(dataGrid[Importe.Name, dataGrid.CurrentCell.RowIndex].Value) *
                                    Convert.ToDecimal(dataGrid[TC.Name, dataGrid.CurrentCell.RowIndex].Value)).ToString(MSK01));
                    }
                }

            Total.Text = CalculaImporte().ToString(MSK01);

            if (Convert.ToDecimal(dataGrid[Importe.Name, dataGrid.CurrentCell.RowIndex].Value) > 0)
            {
                if (e.KeyChar == Convert.ToChar(Keys.Return))
                {
                    AddRow();
                }
            }
        }

        /// <summary>
        /// CurrentCell is set to the new row before the first-time fills, so the selection handlers
        /// those fills raise write into this row. The lookups run afterwards and overwrite the row
        /// with the currency and payment form whose code is "1", when one exists.
        /// </summary>
        private void AddRow()
        {
            dataGrid.Rows.Add();
            dataGrid.CurrentCell = dataGrid[FormaPago.Name, dataGrid.Rows.Count - 1];
            
            if(dataGrid.Rows.Count == 1)
            {
                FillFormasPago();
                FillMonedas();
            }

            int Index = FunctionStatic.SeekElementArray(ArrayMonedas, "1", 0);
            if (Index < ArrayMonedas.GetLength(1))
            {
                dataGrid[Moneda.Name, dataGrid.RowCount - 1].Value = ArrayMonedas.GetValue(1, Index);
                dataGrid[TC.Name, dataGrid.RowCount - 1].Value = ArrayMonedas.GetValue(2, Index);
                dataGrid[CodigoMoneda.Name, dataGrid.RowCount - 1].Value = ArrayMonedas.GetValue(0, Index);
            }

            Index = FunctionStatic.SeekElementArray(ArrayFormasPago, "1", 0);
            if (Index < ArrayFormasPago.GetLength(1))
            {
                dataGrid[FormaPago.Name, dataGrid.RowCount - 1].Value = ArrayFormasPago.GetValue(1, Index);
                dataGrid[CodigoFP.Name, dataGrid.RowCount - 1].Value = ArrayFormasPago.GetValue(0, Index);
            }

            // Rows alternate colours: a new row is white after a LightGray row and LightGray
            // otherwise. The first row keeps the default colour.
            if (dataGrid.Rows.Count > 1)
            {
                if (dataGrid.Rows[dataGrid.RowCount - 2].DefaultCellStyle.BackColor == Color.LightGray)
                {
                    dataGrid.Rows[dataGrid.RowCount - 1].DefaultCellStyle.BackColor = Color.White;
                }
                else
                {
                    dataGrid.Rows[dataGrid.RowCount - 1].DefaultCellStyle.BackColor = Color.LightGray;
                }
            }
        }

        private void dataGrid_CellLeave(object sender, DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// The key filter is attached to the editing control so that typing inside a cell passes
        /// through dataGrid_KeyPress. The TextBox is kept only for column 1.
        /// </summary>
        private void dataGrid_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            dataGrid.EditingControl.KeyPress += new KeyPressEventHandler(dataGrid_KeyPress);

            if (dataGrid.CurrentCell.ColumnIndex == 1)
            {
                Cell = (TextBox)e.Control;
            }
        }

        /// <summary>
        /// Finishing any edit is treated as pressing Return, so leaving a positive amount by mouse
        /// also recomputes the row and adds a new one.
        /// </summary>
        private void dataGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            dataGrid_KeyPress(sender, new KeyPressEventArgs(Convert.ToChar(Keys.Return)));
        }

        /// <summary>
        /// Each row is treated as 21 pixels high, with the header taking the first 21, so row 2
        /// places a drop-down at dataGrid.Top + 63. The currency list is shifted right by the
        /// row-header width plus the widths of columns 0 and 1.
        /// </summary>
        private void dataGrid_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 0)
            {
                formasPago.Width = FormaPago.Width;
                formasPago.Left = dataGrid.Left + dataGrid.RowHeadersWidth;
                formasPago.Top = dataGrid.Top + 21 * (dataGrid.CurrentCell.RowIndex + 1);

                if (formasPago.Items.Count > 0 && dataGrid.CurrentCell.Value != null)
                    formasPago.Text = dataGrid.CurrentCell.Value.ToString();

                formasPago.Visible = true;
                formasPago.BringToFront();
                formasPago.Focus();
            }

            if (e.ColumnIndex == 2)
            {
                TiposMoneda.Width = Moneda.Width;
                TiposMoneda.Left = dataGrid.Left + dataGrid.Columns[0].Width + dataGrid.Columns[1].Width + dataGrid.RowHeadersWidth;
                TiposMoneda.Top = dataGrid.Top + 21 * (dataGrid.CurrentCell.RowIndex + 1);

                if (TiposMoneda.Items.Count > 0 && dataGrid.CurrentCell.Value != null)
                    TiposMoneda.Text = dataGrid.CurrentCell.Value.ToString();
                TiposMoneda.Visible = true;
                TiposMoneda.BringToFront();
                TiposMoneda.Focus();
            }
        }
    }
}
