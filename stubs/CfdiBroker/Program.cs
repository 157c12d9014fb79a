// Stand-in for the remote CFDi broker: starts the broker on the address of its config and serves until stopped.
using System;
using System.Configuration;
using System.Threading;

namespace CfdiBroker
{
    public static class Program
    {
        public static void Main()
        {
            string direccion = ConfigurationManager.AppSettings["Direccion"];
            var host = new BrokerHost(direccion, ConfigurationManager.AppSettings["Buzon"]);
            host.Open();
            Console.WriteLine("CfdiBroker escuchando en " + direccion + " (folios: " + host.Folios + ")");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
