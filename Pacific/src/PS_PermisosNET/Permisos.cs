using System;
using System.Data.Common;
using System.Security.Cryptography;
using System.Text;

namespace PS_PermisosNET
{
    /// <summary>
    /// Password checks of the product's programs. The password alone identifies the user: its SHA-256
    /// (hex, lower case) is kept in tblUsuarios.PASS_USU of the company database, and only users with
    /// ESTATUS 1 (active) pass. Menu access is the user's row of the option in the project's menu table
    /// (the table Dortavex.Menus edits) with ENABLE_MENU set; an authorization is a row of
    /// tblAutorizaciones(COD_USU, COD_AUT) holding the option's number.
    /// </summary>
    public partial class Permisos
    {
        /// <summary>Program whose menu is checked; the number is the MODULO_EDICION of tblPlantillaMenus.</summary>
        public enum PSProyectos : short
        {
            VentaEnRuta = 1
        }

        /// <summary>Actions that ask a supervisor's password; the number is tblAutorizaciones.COD_AUT.</summary>
        public enum OpcionesDeAutorizacion : short
        {
            ModificarAccesos = 1
        }

        string codigoDelUsuario = "";

        public Permisos()
        {
        }

        /// <summary>
        /// True when the password belongs to an active user who holds opcionMenu in the project's menu.
        /// connectionString is the company database's; conexionExterna tells that it was given by
        /// tblEmpresas.CONX_DP. With soloActivos false, inactive users pass too.
        /// </summary>
        public bool AccesoPassword(string connectionString, bool conexionExterna, PSProyectos proyecto, string opcionMenu, string password, bool soloActivos)
        {
            string sql = "SELECT u.COD_USU FROM tblUsuarios u INNER JOIN " + TablaDeMenus(proyecto) +
                " m ON m.COD_USUARIO=u.COD_USU WHERE u.PASS_USU=? AND m.NAME_MENU=? AND m.ENABLE_MENU<>0" +
                (soloActivos ? " AND u.ESTATUS=1" : "");
            return Busca(connectionString, sql, Hash(password), opcionMenu);
        }

        /// <summary>True when the password belongs to an active user who holds the authorization.</summary>
        public bool AutorizacionPassword(string connectionString, bool conexionExterna, OpcionesDeAutorizacion opcion, string password, bool soloActivos)
        {
            string sql = "SELECT u.COD_USU FROM tblUsuarios u INNER JOIN tblAutorizaciones a ON a.COD_USU=u.COD_USU " +
                "WHERE u.PASS_USU=? AND a.COD_AUT=?" + (soloActivos ? " AND u.ESTATUS=1" : "");
            return Busca(connectionString, sql, Hash(password), (short)opcion);
        }

        /// <summary>Code of the user found by the last check, "" when it failed.</summary>
        public string CodigoDelUsuario()
        {
            return codigoDelUsuario;
        }

        /// <summary>Menu table of each program, as the main program passes it to Dortavex.Menus.</summary>
        public static string TablaDeMenus(PSProyectos proyecto)
        {
            switch (proyecto)
            {
                case PSProyectos.VentaEnRuta:
                    return "tblMenusVentaRuta";
                default:
                    throw new ArgumentOutOfRangeException("proyecto");
            }
        }

        public static string Hash(string password)
        {
            byte[] bytes = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(password ?? ""));
            StringBuilder sb = new StringBuilder();
            foreach (byte b in bytes)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        bool Busca(string connectionString, string sql, params object[] values)
        {
            using (DbConnection cnn = new DataBase("", connectionString, "").CreateDBConnection())
            {
                cnn.Open();
                codigoDelUsuario = Convert.ToString(PS_FuncionesVB.Conexion.Valor(cnn, sql, values));
            }
            return codigoDelUsuario.Length > 0;
        }
    }
}
