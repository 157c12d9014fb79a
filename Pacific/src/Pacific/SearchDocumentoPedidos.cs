/*
 * Order lookup with three Show variants that differ only in the WHERE clause: all orders, orders
 * of one type, or orders of one type and status. Each variant builds Sql ending in an open
 * BETWEEN, puts the date bounds in SqlFecha and the sort in SqlOrder, then calls ExecuteSearch and
 * shows the form as a modal dialog.
 */
using System;
using System.Windows.Forms;
using System.Data.OleDb;

namespace Pacific
{
    public class SearchDocumentoPedidos : SearchDocumentos
    {
        public SearchDocumentoPedidos(string appPath, short companyId,
            string conexionBDEmpresas) : base(appPath, companyId, conexionBDEmpresas)
        {
        }

        /// <summary>
        /// Lists every order type, with status text taken from tblStatusDoc.
        /// </summary>
        public override void Show()
        {
            conexionDelfinEmpresas = "";
            DataBase DB = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            DateTime fechaIni, fechaFin;
            byte providerNumber;

            fechaIni = FechaIni.Value;
            fechaFin = FechaFin.Value;
            // ProviderNumber from a new DataBase helper is passed to GenerarFecha with each bound.
            providerNumber = Convert.ToByte(DB.ProviderNumber);

            Sql = "SELECT FEC_PED,FOL_PED,COD_CLI,COD_VEN,HORA_DOC,TOT_PED,DES_STS FROM tblEncPedidos " +
                  "INNER JOIN tblStatusDoc ON tblEncPedidos.STS_PED=tblStatusDoc.COD_STS " +
                  "WHERE FEC_PED BETWEEN ";
            SqlFecha = MiteVo.Formatos.GenerarFecha(fechaIni, providerNumber) + " AND " +
                       MiteVo.Formatos.GenerarFecha(fechaFin, providerNumber);
            SqlOrder = " ORDER BY FEC_PED,FOL_PED;";

            ExecuteSearch();
            form.ShowDialog();
        }

        /// <summary>
        /// Filters TIPO_PED by the enum's numeric value; Convert.ToByte throws OverflowException if
        /// that value is above 255.
        /// </summary>
        public void Show(TypePedido tipoPedido)
        {
            conexionDelfinEmpresas = "";
            DataBase DB = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            DateTime fechaIni, fechaFin;
            byte providerNumber;

            fechaIni = FechaIni.Value;
            fechaFin = FechaFin.Value;
            providerNumber = Convert.ToByte(DB.ProviderNumber);

            // Home-delivery orders take their status text from tblEstatusED; every other type uses
            // tblStatusDoc.
            if (tipoPedido == TypePedido.EntregaDomicilio)
            {
                Sql = "SELECT FEC_PED,FOL_PED,COD_CLI,COD_VEN,HORA_DOC,TOT_PED,DES_STS FROM tblEncPedidos " +
                      "INNER JOIN tblEstatusED ON tblEncPedidos.STS_PED=tblEstatusED.COD_STS WHERE TIPO_PED=" +
                      Convert.ToByte(tipoPedido) + " AND FEC_PED BETWEEN ";
            }
            else
            {
                Sql = "SELECT FEC_PED,FOL_PED,COD_CLI,COD_VEN,HORA_DOC,TOT_PED,DES_STS FROM tblEncPedidos " +
                      "INNER JOIN tblStatusDoc ON tblEncPedidos.STS_PED=tblStatusDoc.COD_STS WHERE TIPO_PED=" +
                      Convert.ToByte(tipoPedido) + " AND FEC_PED BETWEEN ";
            }

            SqlFecha = MiteVo.Formatos.GenerarFecha(fechaIni, providerNumber) + " AND " +
                       MiteVo.Formatos.GenerarFecha(fechaFin, providerNumber);
            SqlOrder = " ORDER BY FEC_PED,FOL_PED;";

            ExecuteSearch();
            form.ShowDialog();
        }

        /// <summary>
        /// Adds COD_STS equal to the status value, so only orders in that state are listed. COD_STS
        /// belongs to the joined status table and equals STS_PED through the join.
        /// </summary>
        public void Show(TypePedido tipoPedido, EstatusPedido estatusPedido)
        {
            conexionDelfinEmpresas = "";
            DataBase DB = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
            DateTime fechaIni, fechaFin;
            byte providerNumber;

            fechaIni = FechaIni.Value;
            fechaFin = FechaFin.Value;
            providerNumber = Convert.ToByte(DB.ProviderNumber);

            // The status table picked by order type also sets which codes estatusPedido is
            // compared against.
            if (tipoPedido == TypePedido.EntregaDomicilio)
            {
                Sql = "SELECT FEC_PED,FOL_PED,COD_CLI,COD_VEN,HORA_DOC,TOT_PED,DES_STS FROM tblEncPedidos " +
                      "INNER JOIN tblEstatusED ON tblEncPedidos.STS_PED=tblEstatusED.COD_STS WHERE TIPO_PED=" +
                      Convert.ToByte(tipoPedido) + " AND COD_STS=" + Convert.ToByte(estatusPedido) +
                      " AND FEC_PED BETWEEN ";
            }
            else
            {
                Sql = "SELECT FEC_PED,FOL_PED,COD_CLI,COD_VEN,HORA_DOC,TOT_PED,DES_STS FROM tblEncPedidos " +
                      "INNER JOIN tblStatusDoc ON tblEncPedidos.STS_PED=tblStatusDoc.COD_STS WHERE TIPO_PED=" +
                      Convert.ToByte(tipoPedido) + " AND COD_STS=" + Convert.ToByte(estatusPedido) +
                      " AND FEC_PED BETWEEN ";
            }

            SqlFecha = MiteVo.Formatos.GenerarFecha(fechaIni, providerNumber) + " AND " +
                       MiteVo.Formatos.GenerarFecha(fechaFin, providerNumber);
            SqlOrder = " ORDER BY FEC_PED,FOL_PED;";

            ExecuteSearch();
            form.ShowDialog();
        }
    }
}
