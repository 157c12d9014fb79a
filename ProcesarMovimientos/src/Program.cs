/*
 * Imports one route-sales XML file from a configured folder into the database. Main reads the
 * folder and user code from the ini and opens the Delfin.mdb connection. It then checks that the
 * user exists in tblUsuarios. If the user is unknown, or any import step fails, the XML moves into
 * "Archivos con error" beside a text note. Otherwise ReadXmlVentaRuta applies payments, returns,
 * orders, sales and visits in that order, and the XML moves to "Archivos procesados".
 */
using System;
using System.Xml;
using Pacific;
using System.Data.Common;
using System.Data;
using System.IO;

namespace ProcesarMovimientos
{
    class Program
    {
        /// <summary>
        /// Expects args[0] as the file name without extension and args[1] as the application name;
        /// with fewer arguments GetValue throws and the outer catch only prints the message.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                string usuarioVR = "";
                string defaultPath = FunctionStatic.ReadIni("VTA EN RUTA", "PATHXML", System.Windows.Forms.Application.StartupPath);


                // The ".Xml" suffix is added here, so a name such as R01 loads R01.Xml from the
                // PATHXML folder; the same args[0] later builds the moved file names.
                string fileName = args.GetValue(0).ToString() + ".Xml";
                XmlDocument doc = new XmlDocument();
                doc.Load(defaultPath + "\\" + fileName);

                string appName = args.GetValue(1).ToString();

                // Jet OLE DB string for Delfin.mdb in the startup folder; it goes to both DataBase
                // and the reader, and is unrelated to the configured XML folder.
                string appVR = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + System.Windows.Forms.Application.StartupPath + "\\Delfin.mdb";

                
                usuarioVR = FunctionStatic.ReadIni("VTA EN RUTA", "USUARIOVR", System.Windows.Forms.Application.StartupPath);

                

                DataBase ConStatic = new DataBase(System.Windows.Forms.Application.StartupPath, appName, true, appVR);
                DbConnection Con = ConStatic.CreateDBConnection();

                Con.Open();

                // Single quotes in the user code are doubled so it stays one SQL literal, and a
                // null code is queried as an empty one.
                DbDataReader rdrUsuario = ConStatic.ExecuteReader("SELECT COD_USU FROM tblUsuarios WHERE COD_USU='" + (usuarioVR ?? "").Replace("'", "''") + "'", Con);

                // No matching row means the user is unknown, so nothing is imported and the XML
                // only goes to the error folder.
                if (!rdrUsuario.HasRows)
                {
                    if (!Directory.Exists(defaultPath + "\\Archivos con error"))
                    {
                        Directory.CreateDirectory(defaultPath + "\\Archivos con error");
                    }
                    // The base name is args[0], an underscore, the day as dd-MM-yyyy, a space and
                    // the time as HHmmss; the .Txt note and the moved .Xml share it.
                    string path = defaultPath + "\\Archivos con error\\" + args.GetValue(0).ToString() + "_" + DateTime.Now.Date.ToString("dd-MM-yyyy") + " " + DateTime.Now.ToString("HHmmss");
                    StreamWriter sw = File.AppendText(path + ".Txt"); sw.WriteLine("El usuario no es válido o no existe, abra el Sistema Venta en Ruta y Liquidaciones y defina un usuario en los parámetros");
                    sw.Close();
                    // The note is handed to the desktop's opener (xdg-open): Mono's Process.Start
                    // of a plain file fails ("Access denied") and the file would not be moved.
                    System.Diagnostics.Process.Start("xdg-open", "\"" + path.Replace('\\', '/') + ".Txt\"");
                    File.Move(defaultPath + "\\" + fileName, path + ".Xml");
                    
                }
                else
                {
                    // Any exception from a reader step sends the file to the error folder with a
                    // note holding the message, and steps that already ran are not undone, so a file
                    // can be partly applied.
                    try
                    {

                        //Realiza la lectura del archivo XML
                        ReadXmlVentaRuta readXml = new ReadXmlVentaRuta(doc, System.Windows.Forms.Application.StartupPath, ConStatic.CompanyID, appVR);

                        Console.WriteLine("Procesando Pagos...");
                        // The user code goes to payments, returns and sales; orders and visits
                        // take none.
                        readXml.ReadAbonos(usuarioVR);
                        Console.WriteLine("Pagos procesados.");

                        Console.WriteLine("Procesando Devoluciones...");
                        readXml.ReadDevoluciones(usuarioVR);
                        Console.WriteLine("Devoluciones procesadas.");

                        Console.WriteLine("Procesando Pedidos...");
                        readXml.ReadPedidos();
                        Console.WriteLine("Pedidos procesados.");

                        Console.WriteLine("Procesando Ventas...");
                        readXml.ReadVentas(usuarioVR);
                        Console.WriteLine("Ventas procesadas.");

                        Console.WriteLine("Procesando Visitas...");
                        readXml.ReadVisitas();
                        Console.WriteLine("Visitas procesadas.");
                        //Mueve el archivo leído a la carpeta "archivos procesados"
                        if (Directory.Exists(defaultPath + "\\Archivos procesados"))
                        {
                            File.Move(defaultPath + "\\" + fileName, defaultPath + "\\Archivos procesados\\" + args.GetValue(0).ToString() + "_" + DateTime.Now.Date.ToString("dd-MM-yyyy") + " " + DateTime.Now.ToString("HHmmss") + ".Xml");
                        }
                        else
                        {
                            // File.Move needs the destination folder to exist, so it is created
                            // first; both branches build the same name.
                            Directory.CreateDirectory(defaultPath + "\\Archivos procesados");
                            File.Move(defaultPath + "\\" + fileName, defaultPath + "\\Archivos procesados\\" + args.GetValue(0).ToString() + "_" + DateTime.Now.Date.ToString("dd-MM-yyyy") + " " + DateTime.Now.ToString("HHmmss") + ".Xml");
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        // The timestamp is taken again here, so it reflects the failure time; the
                        // .Txt note gets the full exception text with stack trace, while the
                        // console only gets the message.
                        string pathError = defaultPath + "\\Archivos con error\\" + args.GetValue(0).ToString() + "_" + DateTime.Now.Date.ToString("dd-MM-yyyy") + " " + DateTime.Now.ToString("HHmmss");
                        if (Directory.Exists(defaultPath + "\\Archivos con error"))
                        {
                            File.Move(defaultPath + "\\" + fileName, pathError + ".Xml");
                        }
                        else
                        {
                            Directory.CreateDirectory(defaultPath + "\\Archivos con error");
                            File.Move(defaultPath + "\\" + fileName, pathError + ".Xml");
                        }
                        File.AppendAllText(pathError + ".Txt", ex.ToString() + Environment.NewLine);
                    }
                }

                // The user reader stays open for the whole import and is closed only once either
                // branch finishes.
                rdrUsuario.Close();
                Con.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
