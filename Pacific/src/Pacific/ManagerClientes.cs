/*
 * Reads one customer record from tblCatClientes by its code and copies each column into a Cliente
 * object. Each call to GetCliente creates its own DataBase and connection and closes them before
 * returning.
 */
using System;
using System.Data.Common;

namespace Pacific
{
    public class ManagerClientes
    {
        private short companyId = 0;
        private string appPath = "";
        internal string conexionDelfinEmpresas = "";

        /// <summary>
        /// The conexionBDEmpresas argument is ignored, because the connection string field is
        /// always set to an empty string.
        /// </summary>
        public ManagerClientes(string appPath, short companyId, string conexionBDEmpresas)
        {
            this.appPath = appPath;
            this.companyId = companyId;
            conexionDelfinEmpresas = "";
        }

        /// <summary>
        /// Returns null when no row matches the code, including when the code is 'PUBLIC', which
        /// the query always excludes.
        /// </summary>
        public Cliente GetCliente(string codigo)
        {
            Cliente c = null;
            DataBase DB = new DataBase(appPath, companyId, conexionDelfinEmpresas);
            DbConnection Cnx = DB.CreateDBConnection();
            Cnx.Open();
            // Doubles single quotes in the code before it is placed inside the SQL literal; a null
            // code stays null.
            string codigoSeguro = codigo == null ? codigo : codigo.Replace("'", "''");
            DbDataReader DR = DB.ExecuteReader(@"SELECT COD_CLI, NOM_CLI, CALL_NUM, COL_CLI, COP_CLI, COD_CID, COD_EST, COD_PAIS, TEL1_CLI, TEL2_CLI, FAX_CLI, RFC_CLI, MAIL_CLI, GPO_CLI, LIM_CRE, PLA_CRE, FEC_ING, FEC_UVEN, FEC_UPAG, FEC_LCRE, POR_DES, COD_STS, SAL_CLI, ARCHIVO, COD_RUTA, COD_LISTA, CONTACTO1, PUESTO1, CONTACTO2, PUESTO2, CONTACTO3, PUESTO3, CONTACTO4, PUESTO4, CURP_CLI FROM tblCatClientes WHERE COD_CLI ='" + codigoSeguro + "' AND COD_CLI<>'PUBLIC' ;", Cnx);
            // If several rows were returned, each one replaces c, so the last row read is the one
            // returned.
            while (DR.Read())
            {
                c = new Cliente();
                c.Codigo = DR["COD_CLI"].ToString();
                c.Nombre = DR["NOM_CLI"].ToString();
                c.Calle = DR["CALL_NUM"].ToString();
                c.Colonia = DR["COL_CLI"].ToString();
                c.CodigoPostal = DR["COP_CLI"].ToString();
                c.Ciudad = DR["COD_CID"].ToString();
                c.Estado = DR["COD_EST"].ToString();
                c.Pais = DR["COD_PAIS"].ToString();
                c.Telefono1 = DR["TEL1_CLI"].ToString();
                c.Telefono2 = DR["TEL2_CLI"].ToString();
                c.Fax = DR["FAX_CLI"].ToString();
                c.RFC = DR["RFC_CLI"].ToString();
                c.Mail = DR["MAIL_CLI"].ToString();
                c.ClienteMatriz = DR["GPO_CLI"].ToString();
                // Convert.ToDecimal, ToInt16 and ToDateTime throw on a DBNull value, so a null in
                // any of these columns makes the whole lookup fail.
                c.LimiteCredito = Convert.ToDecimal(DR["LIM_CRE"]);
                c.PlazoCredito = Convert.ToInt16(DR["PLA_CRE"]);
                c.FechaAlta = Convert.ToDateTime(DR["FEC_ING"]);
                c.FechaUltimaVenta = Convert.ToDateTime(DR["FEC_UVEN"]);
                c.FechaUltimoPago = Convert.ToDateTime(DR["FEC_UPAG"]);
                
                // FEC_LCRE is the only column with a fallback: if it cannot be converted, for
                // example when it is null, the registration date FEC_ING is used.
                try
                {
                    c.FechaCambioLimiteCredito = Convert.ToDateTime(DR["FEC_LCRE"]);
                }
                catch
                {
                    c.FechaCambioLimiteCredito = Convert.ToDateTime(DR["FEC_ING"]);
                }

                c.PorcentajeDescuento = Convert.ToDecimal(DR["POR_DES"]);
                c.Estatus = Convert.ToInt16(DR["COD_STS"]);
                c.Saldo = Convert.ToDecimal(DR["SAL_CLI"]);
                c.Imagen = DR["ARCHIVO"].ToString();
                c.Ruta = DR["COD_RUTA"].ToString();
                c.ListadePrecio = Convert.ToInt16(DR["COD_LISTA"]);
                c.Contacto1 = DR["CONTACTO1"].ToString();
                c.Puesto1 = DR["PUESTO1"].ToString();
                c.Contacto2 = DR["CONTACTO2"].ToString();
                c.Puesto2 = DR["PUESTO2"].ToString();
                c.Contacto3 = DR["CONTACTO3"].ToString();
                c.Puesto3 = DR["PUESTO3"].ToString();
                c.Contacto4 = DR["CONTACTO4"].ToString();
                c.Puesto4 = DR["PUESTO4"].ToString();
                c.CURP = DR["CURP_CLI"].ToString();
            }
            // The reader is closed before the connection, and both are closed only when no
            // conversion above has thrown.
            DR.Close();
            Cnx.Close();
            return c;
        }
    }
}
