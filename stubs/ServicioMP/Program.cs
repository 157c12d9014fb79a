// Console host of the ServicioMP stand-in: serves until Enter (or end of input), printing each movement it keeps.
//   mono ServicioMP.exe [address]     (default http://127.0.0.1:8008/MPTemp/ServicioMP.svc)
using System;
using System.Threading;

namespace ServicioMP
{
    static class Program
    {
        static void Main(string[] args)
        {
            string direccion = args.Length > 0 ? args[0] : "http://127.0.0.1:8008/MPTemp/ServicioMP.svc";
            using (Servicio servicio = new Servicio(direccion))
            {
                servicio.Recibido += m => Console.WriteLine("Movimiento " + servicio.Movimientos.Count + ":\n" + m);
                Console.WriteLine("ServicioMP en " + direccion);
                if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
                Console.WriteLine(servicio.Movimientos.Count + " movimientos guardados.");
            }
        }
    }
}
