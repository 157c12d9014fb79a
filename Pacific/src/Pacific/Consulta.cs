/*
 * Holds the company header data and report filters shared by report previews. Callers set routes,
 * vendor, vehicle and date range through the public members, and subclasses override Preview to
 * draw a report. GetDatosEmpresa loads the company name, address, RFC and phones into shared
 * fields. DrawEncabezado paints those fields at the top of the page and leaves iRen at the first
 * free row.
 */
using System;
using System.Collections;
using System.Data.Common;


namespace Pacific
{
  public class Consulta
  {
    internal string AppPath = "";
    internal short companyId;
    internal string conexionDelfinEmpresas = "";
    internal ReportView objPreview = new ReportView();
    internal string sPrefijoVP = ""; 
    /// <summary>
    /// Has no initializer here, so it must be assigned before GetDatosEmpresa runs.
    /// </summary>
    internal DataBase DB;
    /// <summary>
    /// Filled through AddRuta; duplicates are kept, in call order.
    /// </summary>
    internal ArrayList rutas = new ArrayList();
    internal string vendedor = "";
    internal string vehiculo = "";
    /// <summary>
    /// Both dates default to the moment the instance is created.
    /// </summary>
    internal DateTime fechaInicial = DateTime.Now;
    internal DateTime fechaFinal = DateTime.Now;

    internal string empresa = "";
    internal string direccion = "";
    internal string RFC = "";
    internal string telefonos = "";
    /// <summary>
    /// Current vertical drawing position; DrawEncabezado resets it to 0 and leaves it at 1100.
    /// </summary>
    internal short iRen = 0;
    internal int iNumPags = 0;

    public void AddRuta(string ruta)
    {
      this.rutas.Add(ruta);
    }

    public string Vendedor
    {
      get { return vendedor; }
      set { vendedor = value; }
    }
 
    public string Vehiculo
    {
      get { return vehiculo; }
      set { vehiculo = value; }
    }

    public DateTime FechaInicial
    {
      get { return fechaInicial; }
      set { fechaInicial = value; }
    }

    public DateTime FechaFinal
    {
      get { return fechaFinal; }
      set { fechaFinal = value; }
    }

    /// <summary>
    /// Empty in the base; subclasses override it to build their report.
    /// </summary>
    public virtual void Preview()
    {
    }


    internal void GetDatosEmpresa()
    {
      System.Data.Common.DbConnection connection = DB.CreateDBConnection();
      connection.Open();
      // Only the row with COD_EMPRESA 1 is read, whatever companyId holds.
      string consultaSQL = "SELECT NOM_EMP, DIR1_EMP,EXT_EMP,INT_EMP,COL_EMP,CP_EMP, RFC1_EMP, TEL1_EMP, TEL2_EMP FROM tblEmpresa WHERE COD_EMPRESA=1";
      System.Data.Common.DbDataReader reader = DB.ExecuteReader(consultaSQL, connection);
      // With no row, the header fields keep their previous values, which start empty.
      if (reader.HasRows)
      {
        reader.Read();
        empresa = reader["NOM_EMP"].ToString();
        direccion = reader["DIR1_EMP"].ToString();
        // Each address part is appended only when it is non-empty. With DIR1 "A", EXT "12", INT
        // "", COL "B" and CP "345" the result is "A #Ext. 12 B CP 345".
        if (reader["EXT_EMP"].ToString().Length > 0)
        {
          direccion = direccion + " #Ext. " + reader["EXT_EMP"].ToString();
        }
        if (reader["INT_EMP"].ToString().Length > 0)
        {
          direccion = direccion + " #Int. " + reader["INT_EMP"].ToString();
        }
        if (reader["COL_EMP"].ToString().Length > 0)
        {
          direccion = direccion + " " + reader["COL_EMP"].ToString();
        }
        if (reader["CP_EMP"].ToString().Length > 0)
        {
          direccion = direccion + " CP " + reader["CP_EMP"].ToString();
        }
        RFC = reader["RFC1_EMP"].ToString();
        // The two phones are joined with a space, so an empty TEL2_EMP leaves a trailing space.
        telefonos = reader["TEL1_EMP"].ToString() + " " + reader["TEL2_EMP"].ToString();
      }
      reader.Close();
      connection.Close();
    }

    internal virtual void DrawEncabezado(string Titulo)
    {
      // Saving here and restoring at the end gives back the caller's colour, font and alignment
      // after the header is drawn.
      objPreview.Preview.SaveAttributes();
      
        objPreview.Preview.ForeColor = System.Drawing.Color.Blue;
        objPreview.Preview.FontName = VIEWPR32Lib.enumFontName.LetterGothicStd111BT;

        objPreview.Preview.ObjectAlign = VIEWPR32Lib.enumObjectAlign.Left;
        objPreview.Preview.FontBold = false;
        objPreview.Preview.FontSize = 8;
        iRen = 0;
        // Left-column lines are 240 units apart. Call GetDatosEmpresa first, or these print empty
        // values.
        objPreview.Preview.DrawText(0, iRen, "Empresa   :" + empresa);
        objPreview.Preview.DrawText(0, iRen+240, "Dirección :" + direccion);
        objPreview.Preview.DrawText(0, iRen+480, "R.F.C.    :" + RFC);
        objPreview.Preview.DrawText(0, iRen+720, "Teléfonos :" + telefonos);

        objPreview.Preview.EraseArea(6900, iRen + 240, 2500, 200);
        objPreview.Preview.DrawText(7000, iRen, "Reporte :" + Titulo);
        objPreview.Preview.DrawText(7000, iRen + 480, "Fecha   :" + DateTime.Now.Date.ToShortDateString());

        // Two rules at 960 and 1000 close the header, and body drawing starts at 1100, just below
        // them.
        objPreview.Preview.DrawLine2(0, iRen + 960, 10500, iRen + 960);
        objPreview.Preview.DrawLine2(0, iRen + 1000, 10500, iRen + 1000);

        objPreview.Preview.RestoreAttributes();
        iRen = 1100;
    }



  }
}
