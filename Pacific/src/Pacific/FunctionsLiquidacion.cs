using System;
using System.Data;
using System.Windows.Forms;

namespace Pacific
{
    /// <summary>
    /// Fills the lists of the settlement screens (truck loading, route reception) with ItemData
    /// items: name shown, code kept.
    /// </summary>
    public class FunctionsLiquidacion
    {
        private string AppPath = "";
        short companyId;
        internal string conexionDelfinEmpresas = "";

        public FunctionsLiquidacion(string appPath, short companyId, string conexionBDEmpresas)
        {
            AppPath = appPath;
            this.companyId = companyId;
            this.conexionDelfinEmpresas = "";
        }

        public void FillListAlmacenes(ref ComboBox lista)
        {
            Llena(lista, "SELECT COD_ALM, DES_ALM FROM tblCatAlmacenes ORDER BY COD_ALM");
        }

        /// <summary>
        /// The trucks that are not out on a route (a settlement with EN_RUTA 1).
        /// </summary>
        public void FillListCamionesDisponibles(ref ComboBox lista)
        {
            Llena(lista, "SELECT NUM_CAM, DES_CAM FROM tblCamiones WHERE NUM_CAM NOT IN (SELECT COD_VEH FROM tblLiquidaciones WHERE EN_RUTA=1 AND COD_VEH IS NOT NULL) ORDER BY NUM_CAM");
        }

        public void FillListRutas(ref ComboBox lista)
        {
            Llena(lista, "SELECT COD_RUTA, DES_RUTA FROM tblRutas ORDER BY COD_RUTA");
        }

        private void Llena(ComboBox lista, string sql)
        {
            DataBase DB = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            lista.Items.Clear();
            foreach (DataRow row in DB.FillDataset(sql).Tables[0].Rows)
                lista.Items.Add(new ItemData(row[1].ToString(), row[0].ToString()));
        }
    }
}
