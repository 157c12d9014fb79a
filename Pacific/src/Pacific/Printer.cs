/*
 * Holds the ticket printer settings read from the TICKET section of the ini file under appPath:
 * port, auto-cutter flag, and the drawer-opening, initialization, finalization and cutter code
 * strings. The constructor reads them once, and the properties only return the stored values, so a
 * changed ini file has no effect until a new Printer is created.
 */
using System;
using AxVIEWPR32Lib;
using Pacific;

namespace Pacific
{
    public class Printer
    {
        private bool autoCutter;
        private readonly string codeAutoCutter = "";

        private readonly string codeFinalization = "";

        private readonly string codeInitialization = "";

        private readonly string codeOpenDrawer = "";

        private readonly string name = "";

        private readonly string port = "";

        public Printer(string appPath)
        {
            port = Convert.ToString(FunctionStatic.ReadIni("TICKET", "PUERTO", appPath));
            // AUTOCUTTER is read as an integer: "0" gives false, any other number gives true, and
            // non-numeric text makes Convert.ToInt16 throw.
            autoCutter = Convert.ToBoolean(Convert.ToInt16(FunctionStatic.ReadIni("TICKET", "AUTOCUTTER", appPath)));
            codeOpenDrawer = Convert.ToString(FunctionStatic.ReadIni("TICKET", "ABRECAJON", appPath));
            codeInitialization = Convert.ToString(FunctionStatic.ReadIni("TICKET", "INICIALIZA", appPath));
            codeFinalization = Convert.ToString(FunctionStatic.ReadIni("TICKET", "FINALIZA", appPath));
            codeAutoCutter = Convert.ToString(FunctionStatic.ReadIni("TICKET", "CHARAUTOCUTTER", appPath));
        }

        public string Name
        {
            get { return name; }
        }

        public string Port
        {
            get { return port; }
        }

        public bool AutoCutter
        {
            get { return autoCutter; }
        }

        public string CodeOpenDrawer
        {
            get { return codeOpenDrawer; }
        }

        public string CodeInitilization
        {
            get { return codeInitialization; }
        }

        public string CodeFinalization
        {
            get { return codeFinalization; }
        }

        public string CodeAutoCutter
        {
            get { return codeAutoCutter; }
        }
    }
}
