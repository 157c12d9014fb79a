// Stand-in for the cloud self-invoicing service "Factura Web": serves on the address of its config. Each line read
// from the console is a customer invoicing a ticket on the web:
//   facturar <issuer RFC> <ticket> <customer RFC> <customer name> <postal code> <tax regime> <CFDI use> [PUE|PPD]
// (the name with '_' for spaces).
using System;
using System.Configuration;
using System.Threading;
using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace FacturaWeb
{
    public static class Program
    {
        public static void Main()
        {
            string direccion = ConfigurationManager.AppSettings["Direccion"];
            var host = new FacturaWebHost(direccion, ConfigurationManager.AppSettings["Usuario"], ConfigurationManager.AppSettings["Password"]);
            host.Open();
            Console.WriteLine("FacturaWeb escuchando en " + direccion);
            string linea;
            while ((linea = Console.ReadLine()) != null)
            {
                string[] p = linea.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length < 8 || p[0] != "facturar")
                {
                    Console.WriteLine("Uso: facturar <rfcEmisor> <ticket> <rfcCliente> <nombre> <cp> <regimen> <usoCfdi> [PUE|PPD]");
                    continue;
                }
                try
                {
                    var cliente = new ReceptorV4 { RFC = p[3], RazonSocial = p[4].Replace('_', ' '), DomicilioFiscalReceptor = p[5], RegimenFiscalReceptor = p[6], UsoCFDi = p[7] };
                    Console.WriteLine("Ticket " + p[2] + " facturado con el folio " + host.Facturar(p[1], p[2], cliente, p.Length > 8 ? p[8] : null));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error: " + ex.Message);
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
