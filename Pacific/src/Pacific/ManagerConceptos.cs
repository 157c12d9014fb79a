/*
 * Lists the concepts of one movement type from tblConceptos, building one Concepto per row and
 * returning them in the order the database gives.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Pacific
{
    public class ManagerConceptos
    {
        private short companyId = 0;
        private string appPath = "";
        internal string conexionDelfinEmpresas = "";

        public ManagerConceptos(string appPath, short companyId, string conexionBDEmpresas)
        {
            this.appPath = appPath;
            this.companyId = companyId;
            conexionDelfinEmpresas = "";
        }

        /// <summary>
        /// Returns an empty list, not null, when no concept has this movement type.
        /// </summary>
        public List<Concepto> GetConceptos(TypeMovimiento tipoMovimiento)
        {
            List<Concepto> l = new List<Concepto>();
            Concepto c = null;
            DataBase DB = new DataBase(appPath, companyId, conexionDelfinEmpresas);
            DbConnection Cnx = DB.CreateDBConnection();
            Cnx.Open();
            // The enum is turned into text by string concatenation, so TIP_MOV is compared with
            // the name of the enum member.
            DbDataReader DR = DB.ExecuteReader(@"SELECT COD_CON, DES_CON, FOL_CON, TIP_MOV, FOL_EXTRA, AGOTADO FROM tblConceptos WHERE TIP_MOV ='" + tipoMovimiento + "' ;", Cnx);
            while (DR.Read())
            {
                c = new Concepto();
                c.Codigo = DR["COD_CON"].ToString();
                c.Descripcion = DR["DES_CON"].ToString();
                c.Folio = DR["FOL_CON"].ToString();
                c.TipoMovimiento = DR["TIP_MOV"].ToString();
                c.FolioExtra = DR["FOL_EXTRA"].ToString();
                c.Agotado = Convert.ToByte(DR["AGOTADO"]);
                l.Add(c);
            }
            DR.Close();
            Cnx.Close();
            return l;
        }
    }
}
