/*
 * Groups database helpers for one company. Each query method builds a DataBase from the stored
 * AppPath, CompanyId and ConexionDelfinEmpresas, opens its own connection, runs string-built SQL
 * through ExecuteReader, maps the rows, and closes the reader and connection before it returns
 * normally. ValidaAlmacen decides whether an article may be used with a warehouse type and a
 * warehouse. GetEmpresa, GetCiudad and GetEstado load single records into Empresa, Ciudad and
 * Estado objects. The two array helpers reshape grid or return data into string arrays without
 * touching the database.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Pacific
{
    public class Functions
    {
        internal short CompanyId;
        internal string ConexionDelfinEmpresas = string.Empty, AppPath = string.Empty;

        public Functions(string appPath, short companyId, string conexionBDEmpresas)
        {
            AppPath = appPath;
            CompanyId = companyId;
            ConexionDelfinEmpresas = "";
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example,
        /// a'b becomes a''b. Null is returned as null, which string concatenation then renders as
        /// nothing.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns false only when the article is listed in tblCatArticulos as not a service and
        /// lacks either a tblArtTiposAlmacen row for the warehouse type or a tblExiPorAlmacen row
        /// for the warehouse. An article with both rows, a service, or an article absent from the
        /// catalog yields true.
        /// </summary>
        public bool ValidaAlmacen(string sCodXArt, short iTipoAlmacen, string sCodAlmacen)
        {
            bool bValidateCode = true;
            DataBase dbManager = new DataBase(AppPath, CompanyId, ConexionDelfinEmpresas);
            System.Data.Common.DbConnection conexion = dbManager.CreateDBConnection();
            conexion.Open();
            ManagerProducts mgrProds = new ManagerProducts(AppPath, CompanyId, ConexionDelfinEmpresas);
            // The code is first mapped to the article's principal code, so every later lookup
            // matches on that code rather than on the one passed in.
            string codfabricante = mgrProds.CodigoPrincipalDeArticulo(sCodXArt);
            sCodXArt = codfabricante;
            System.Data.Common.DbDataReader rs = dbManager.ExecuteReader("SELECT COD1_ART FROM tblArtTiposAlmacen WHERE ((COD1_ART='" + EscapeSql(sCodXArt) + "') AND COD_TIP=" + iTipoAlmacen + ");", conexion);
            // With no row for this warehouse type, the warehouse check is skipped and the answer
            // depends only on ES_SERVICIO.
            if (!rs.HasRows)
            {
                rs.Close();
                rs = dbManager.ExecuteReader("SELECT ES_SERVICIO FROM tblCatArticulos WHERE (COD1_ART='" + EscapeSql(sCodXArt) + "');", conexion);
                if (rs.HasRows)
                {
                    rs.Read();
                    if (!Convert.ToBoolean(rs["ES_SERVICIO"]))
                    {
                        bValidateCode = false;
                    }
                }
                rs.Close();
                conexion.Close();
                return bValidateCode;
            }
            rs.Close();
            // This is reached only when a type row exists; the article must also have a row for
            // this specific warehouse code.
            rs = dbManager.ExecuteReader("SELECT COD1_ART FROM tblExiPorAlmacen WHERE (COD1_ART='" + EscapeSql(sCodXArt) + "') AND (COD_ALM='" + EscapeSql(sCodAlmacen) + "');", conexion);
            if (!rs.HasRows)
            {
                rs.Close();
                rs = dbManager.ExecuteReader("SELECT ES_SERVICIO FROM tblCatArticulos WHERE COD1_ART='" + EscapeSql(sCodXArt) + "';", conexion);
                if (rs.HasRows)
                {
                    rs.Read();
                    if (!Convert.ToBoolean(rs["ES_SERVICIO"]))
                    {
                        bValidateCode = false;
                    }
                }
            }
            rs.Close();
            conexion.Close();
            return bValidateCode;
        }

        public Array FillArray(DataGridView dataGrid)
        {
            // Dimensions are [column, row], so a value is read back as GetValue(columnIndex,
            // rowIndex). Convert.ToString turns any other null cell into an empty string.
            Array arrayArticulos = new string[dataGrid.ColumnCount, dataGrid.RowCount];
            foreach (DataGridViewRow renglon in dataGrid.Rows)
            {
                foreach (DataGridViewColumn columna in dataGrid.Columns)
                {
                    // An empty cell in column 1 is written back into the grid itself as "0.00"
                    // before copying, so both the grid and the array get "0.00".
                    if (columna.Index == 1)
                    {
                        if (renglon.Cells[columna.Index].Value == null)
                        {
                            renglon.Cells[columna.Index].Value = "0.00";
                        }
                    }
                    arrayArticulos.SetValue(Convert.ToString(renglon.Cells[columna.Index].Value), columna.Index, renglon.Index);
                }
            }
            return arrayArticulos;
        }

        /// <summary>
        /// Takes the leading rows up to the first row whose column 0 is null and reshapes them to
        /// [row, 6]. Source columns 1, 2, 4 and 5 go to columns 0 to 3, column 4 becomes an empty
        /// string and column 5 becomes "0". For example, three filled rows followed by a null row
        /// give a 3 by 6 result; if no row is null, every row is copied.
        /// </summary>
        public Array FillArrayDevolucion(Array arrayDevolucion)
        {
            short index = 0;
            for (index = 0; index <= arrayDevolucion.GetLength(0) - 1; index++)
            {
                if (arrayDevolucion.GetValue(index, 0) == null)
                {
                    break;
                }
            }
            Array arrayReturn = new string[index, 6];
            for (short count = 0; count <= arrayReturn.GetLength(0) - 1; count++)
            {
                // The source array needs at least six columns, since column 5 is read for each
                // copied row.
                arrayReturn.SetValue(arrayDevolucion.GetValue(count, 1), count, 0);
                arrayReturn.SetValue(arrayDevolucion.GetValue(count, 2), count, 1);
                arrayReturn.SetValue(arrayDevolucion.GetValue(count, 4), count, 2);
                arrayReturn.SetValue(arrayDevolucion.GetValue(count, 5), count, 3);
                arrayReturn.SetValue("", count, 4);
                arrayReturn.SetValue("0", count, 5);
            }
            return arrayReturn;
        }

        /// <summary>
        /// Builds one Empresa from tblEmpresa joined with tblParametrosGenerales for company code
        /// 1. It returns null when no row comes back; if several rows come back, each replaces the
        /// previous one, so the last one is returned.
        /// </summary>
        public Empresa GetEmpresa(string appPath, short companyId)
        {
            Empresa Company = null;
            DataBase dbManager = new DataBase(AppPath, CompanyId, ConexionDelfinEmpresas);
            var conexion = dbManager.CreateDBConnection();
            conexion.Open();
            System.Data.Common.DbDataReader rs = dbManager.ExecuteReader("SELECT NOM_EMP, NOM_COM, DIR1_EMP,EXT_EMP,INT_EMP,COL_EMP,CP_EMP, DESCRIP1, DESCRIP2, DESCRIP3, RFC1_EMP, RFC2_EMP, RFC3_EMP, TEL1_EMP, TEL2_EMP, TEL3_EMP, TEL4_EMP, IMAGEN_EMP, COD_CD, COD_EDO, COD_PAIS, COD_SUCU, FACT_MOSTRA, FACT_POREMP, COD_EMPRESA, FOLIO_NV, FOLIO_FACT, NOTA_FACTURA FROM tblEmpresa JOIN tblParametrosGenerales WHERE COD_EMPRESA=1", conexion);
            while (rs.Read())
            {
                Company = new Empresa();
                Company.NombreEmpresa = rs["NOM_EMP"].ToString();
                Company.NombreComercial = rs["NOM_COM"].ToString();
                Company.Direccion1 = rs["DIR1_EMP"].ToString();

                // Only the non-empty parts are appended, each with its label. For example, street
                // Centro, exterior 10 and postal code 12345 give "Centro #Ext. 10 CP 12345".
                if (rs["EXT_EMP"].ToString().Length > 0) { Company.Direccion1 = Company.Direccion1 + " #Ext. " + rs["EXT_EMP"].ToString(); }
                if (rs["INT_EMP"].ToString().Length > 0) { Company.Direccion1 = Company.Direccion1 + " #Int. " + rs["INT_EMP"].ToString(); }
                if (rs["COL_EMP"].ToString().Length > 0) { Company.Direccion1 = Company.Direccion1 + " " + rs["COL_EMP"].ToString(); }
                if (rs["CP_EMP"].ToString().Length > 0) { Company.Direccion1 = Company.Direccion1 + " CP " + rs["CP_EMP"].ToString(); }

                Company.Descripcion1 = rs["DESCRIP1"].ToString();
                Company.Descripcion2 = rs["DESCRIP2"].ToString();
                Company.Descripcion3 = rs["DESCRIP3"].ToString();
                Company.RFC1 = rs["RFC1_EMP"].ToString();
                Company.RFC2 = rs["RFC2_EMP"].ToString();
                Company.RFC3 = rs["RFC3_EMP"].ToString();
                Company.Telefono1 = rs["TEL1_EMP"].ToString();
                Company.Telefono2 = rs["TEL2_EMP"].ToString();
                Company.Telefono3 = rs["TEL3_EMP"].ToString();
                Company.Telefono4 = rs["TEL4_EMP"].ToString();
                Company.Imagen = rs["IMAGEN_EMP"].ToString();
                Company.Ciudad = rs["COD_CD"].ToString();
                Company.Estado = rs["COD_EDO"].ToString();
                Company.Pais = rs["COD_PAIS"].ToString();
                Company.Sucursal = rs["COD_SUCU"].ToString();
                // These conversions throw if the column holds a database null, unlike the ToString
                // mappings, which yield empty strings.
                Company.FacturaMostrador = Convert.ToByte(rs["FACT_MOSTRA"]);
                Company.FacturaporEmpresa = Convert.ToByte(rs["FACT_POREMP"]);
                Company.Codigo = Convert.ToInt16(rs["COD_EMPRESA"]);
                Company.FolioNotaVenta = rs["FOLIO_NV"].ToString();
                Company.FolioFactura = rs["FOLIO_FACT"].ToString();
                Company.NotaFactura = Convert.ToByte(rs["NOTA_FACTURA"]);
            }
            rs.Close();
            conexion.Close();
            return Company;
        }

        /// <summary>
        /// Looks up a city by code in tblCiudad and returns null when none matches, or the last row
        /// read when several match.
        /// </summary>
        public Ciudad GetCiudad(string codigo, string appPath, short companyId)
        {
            Ciudad City = null;
            DataBase dbManager = new DataBase(AppPath, CompanyId, ConexionDelfinEmpresas);
            var conexion = dbManager.CreateDBConnection();
            conexion.Open();
            System.Data.Common.DbDataReader rs = dbManager.ExecuteReader("SELECT COD_CID, NOM_CID, DES_CID, COD_AREA FROM tblCiudad WHERE COD_CID='" + EscapeSql(codigo) + "'", conexion);
            while (rs.Read())
            {
                City = new Ciudad();
                City.Codigo = rs["COD_CID"].ToString();
                City.Nomenclatura = rs["NOM_CID"].ToString();
                City.Descripcion = rs["DES_CID"].ToString();
                City.Area = rs["COD_AREA"].ToString();
            }
            rs.Close();
            conexion.Close();
            return City;
        }

        /// <summary>
        /// Looks up a state by code in tblEstado and returns null when none matches, or the last
        /// row read when several match.
        /// </summary>
        public Estado GetEstado(string codigo, string appPath, short companyId)
        {
            Estado State = null;
            DataBase dbManager = new DataBase(AppPath, CompanyId, ConexionDelfinEmpresas);
            var conexion = dbManager.CreateDBConnection();
            conexion.Open();
            System.Data.Common.DbDataReader rs = dbManager.ExecuteReader("SELECT COD_EST, NOM_EST, NUM_EST, DES_EST FROM tblEstado WHERE COD_EST='" + EscapeSql(codigo) + "'", conexion);
            while (rs.Read())
            {
                State = new Estado();
                State.Codigo = rs["COD_EST"].ToString();
                State.Nomenclatura = rs["NOM_EST"].ToString();
                State.Numero = rs["NUM_EST"].ToString();
                State.Descripcion = rs["DES_EST"].ToString();
            }
            rs.Close();
            conexion.Close();
            return State;
        }
    }
}
