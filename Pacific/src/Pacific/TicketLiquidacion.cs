using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Pacific
{
    /// <summary>
    /// A 40-column ticket for the ticket printer that Printer describes: the company's data
    /// centred, the header lines, the detail lines and the footer lines, sent by Print to the port
    /// of DELFIN.INI [TICKET] PUERTO (a device or a file; a relative name is taken in appPath),
    /// after the printer's initialization code and followed by its cutter, drawer and
    /// finalization codes. The codes are kept in DELFIN.INI as decimal bytes separated by commas,
    /// e.g. INICIALIZA=27,64.
    /// </summary>
    public partial class TicketLiquidacion
    {
        private const int Ancho = 40;
        private readonly string appPath;
        private readonly Printer printer;
        private readonly List<string> datosEmpresa = new List<string>();
        private readonly List<string> encabezado = new List<string>();
        private readonly List<string> pie = new List<string>();
        private readonly List<string> detalles = new List<string>();

        public TicketLiquidacion(string appPath, Printer printer)
        {
            this.appPath = appPath;
            this.printer = printer;
        }

        /// <summary>
        /// The ticket's body, printed between the header and the footer, one line per item.
        /// </summary>
        public List<string> Detalles
        {
            get { return detalles; }
        }

        /// <summary>
        /// A line of the company's data; it is printed centred, cut to the ticket's width.
        /// </summary>
        public void AddDatoEmpresa(string linea)
        {
            linea = (linea ?? "").Trim();
            if (linea.Length > Ancho)
                linea = linea.Substring(0, Ancho);
            datosEmpresa.Add(new string(' ', (Ancho - linea.Length) / 2) + linea);
        }

        public void AddHeaderLine(string linea)
        {
            encabezado.Add(linea ?? "");
        }

        public void AddFooterLine(string linea)
        {
            pie.Add(linea ?? "");
        }

        /// <summary>
        /// Sends the ticket to the printer's port. Without a port in DELFIN.INI nothing is printed.
        /// </summary>
        public void Print()
        {
            string puerto = printer.Port;
            if (puerto == "(error)" || puerto.Trim().Length == 0)
                return;

            Encoding cp850 = Encoding.GetEncoding(850);
            StringBuilder texto = new StringBuilder();
            foreach (List<string> parte in new[] { datosEmpresa, encabezado, detalles, pie })
                foreach (string linea in parte)
                    texto.Append(linea).Append("\r\n");
            texto.Append("\r\n\r\n\r\n");

            List<byte> ticket = new List<byte>(Codigos(printer.CodeInitilization));
            ticket.AddRange(cp850.GetBytes(texto.ToString()));
            if (printer.AutoCutter)
                ticket.AddRange(Codigos(printer.CodeAutoCutter));
            ticket.AddRange(Codigos(printer.CodeOpenDrawer));
            ticket.AddRange(Codigos(printer.CodeFinalization));

            string archivo = Path.IsPathRooted(puerto) ? puerto : appPath + Path.DirectorySeparatorChar + puerto;
            using (FileStream salida = new FileStream(archivo, FileMode.Append, FileAccess.Write))
                salida.Write(ticket.ToArray(), 0, ticket.Count);
        }

        /// <summary>
        /// "27,64" gives ESC @. An absent key ("(error)") or an empty one gives no code.
        /// </summary>
        private static List<byte> Codigos(string codigos)
        {
            List<byte> bytes = new List<byte>();
            if (codigos == null || codigos == "(error)")
                return bytes;
            foreach (string codigo in codigos.Split(','))
            {
                if (codigo.Trim().Length > 0)
                    bytes.Add(Convert.ToByte(codigo.Trim()));
            }
            return bytes;
        }
    }
}
