using System;
using System.Data.Common;
using System.IO;
using Dortavex;
using Pacific;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 003 data access: DataBase reaches the company database (enterprise_test_pacific) through the Delfin.mdb that
    /// db/setup.sh makes in a folder of its own; FunctionStatic's INI settings and folio counters.
    /// </summary>
    public partial class PacificTests
    {
        static readonly Lazy<string> DataAccessPath = new Lazy<string>(() => Prepara("pacific_data_tests", "enterprise_test_pacific"));

        static string LeeUno(DataBase db, string sql)
        {
            DbConnection cnx = db.CreateDBConnection();
            cnx.Open();
            DbDataReader rs = db.ExecuteReader(sql, cnx);
            string valor = rs.Read() ? rs.GetString(0) : null;
            rs.Close();
            cnx.Close();
            return valor;
        }

        [Fact]
        public void CompanyLookedUpByNumberOrGivenByConnectionStringOpens()
        {
            // ProcesarMovimientos passes the company number with seekCompany; ManagerProducts passes the connection string.
            DataBase porNumero = new DataBase(DataAccessPath.Value, "1", true, "");
            Assert.Equal("01", LeeUno(porNumero, "SELECT COD_SUCU FROM tblParametrosGenerales"));
            DataBase porCadena = new DataBase(DataAccessPath.Value, porNumero.ConnectionString, "");
            Assert.Equal("01", LeeUno(porCadena, "SELECT COD_SUCU FROM tblParametrosGenerales"));
            // A company Delfin.mdb does not hold: once its message is closed, the error reaches the caller.
            using (var cierra = new System.Windows.Forms.Timer { Interval = 200 })
            {
                cierra.Tick += (s, e) => { foreach (System.Windows.Forms.Form f in System.Windows.Forms.Application.OpenForms) { f.Close(); break; } };
                cierra.Start();
                Assert.ThrowsAny<Exception>(() => new DataBase(DataAccessPath.Value, 99, "").CreateDBConnection());
            }
        }

        [Fact]
        public void ConceptFolioIsTakenAndAdvanced()
        {
            new DataBase(DataAccessPath.Value, 1, "").ExecuteCommand("INSERT INTO tblConceptos (COD_CON, DES_CON, FOL_CON) VALUES ('NVR', 'NOTA DE VENTA RUTA', '0000000041')");
            Assert.Equal("01NVR0000000042", FunctionStatic.GeneraFolio(true, "NVR", DataAccessPath.Value, 1, ""));
            Assert.Equal("01NVR0000000042", FunctionStatic.GeneraFolio(false, "NVR", DataAccessPath.Value, 1, ""));
            // an all-digit folio carries into its first digit
            new DataBase(DataAccessPath.Value, 1, "").ExecuteCommand("INSERT INTO tblConceptos (COD_CON, DES_CON, FOL_CON) VALUES ('NVC', 'NOTA DE VENTA CREDITO', '199')");
            Assert.Equal("01NVC200", FunctionStatic.GeneraFolio(true, "NVC", DataAccessPath.Value, 1, ""));
        }

        [Fact]
        public void IniKeyIsReadAndMissingKeyGivesDefault()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            Assert.Equal("SUPERVISOR", FunctionStatic.ReadIni("VTA EN RUTA", "USUARIOVR", bin));
            Assert.Equal("(error)", FunctionStatic.ReadIni("VTA EN RUTA", "NO_EXISTE", bin));
        }

        [Fact]
        public void IniValueWrittenIsReadBack()
        {
            string carpeta = Path.Combine(Path.GetTempPath(), "pacific_ini_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(carpeta);
            // WriteIni creates Delfin.ini, which ReadIni opens as DELFIN.INI.
            FunctionStatic.WriteIni("VTA EN RUTA", "ALMRUTA", "R01", carpeta);
            Assert.Equal("R01", FunctionStatic.ReadIni("VTA EN RUTA", "ALMRUTA", carpeta));
        }
    }
}
