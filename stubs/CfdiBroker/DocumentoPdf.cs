// Stand-in for the remote CFDi broker: writes its printable documents (pre-invoice, invoice, cancellation receipt)
// as plain PDF files, lines of Helvetica text, 60 lines a page.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CfdiBroker
{
    internal static class DocumentoPdf
    {
        private const int LineasPorPagina = 60;
        private const int AnchoDeLinea = 100;

        public static byte[] Escribir(IEnumerable<string> lineas)
        {
            var partidas = new List<string>();
            foreach (var linea in lineas)
                for (int i = 0; i == 0 || i < linea.Length; i += AnchoDeLinea)
                    partidas.Add(linea.Length > i ? linea.Substring(i, System.Math.Min(AnchoDeLinea, linea.Length - i)) : "");
            var paginas = Enumerable.Range(0, (partidas.Count + LineasPorPagina - 1) / LineasPorPagina)
                .Select(p => partidas.Skip(p * LineasPorPagina).Take(LineasPorPagina).ToList()).ToList();

            // Objects: 1 catalog, 2 pages, 3 font, then a page and its contents for each page.
            var objetos = new List<string>();
            objetos.Add("<</Type/Catalog/Pages 2 0 R>>");
            objetos.Add("<</Type/Pages/Count " + paginas.Count + "/Kids[" + string.Join(" ", paginas.Select((p, i) => (4 + 2 * i) + " 0 R")) + "]>>");
            objetos.Add("<</Type/Font/Subtype/Type1/BaseFont/Helvetica/Encoding/WinAnsiEncoding>>");
            for (int i = 0; i < paginas.Count; i++)
            {
                var texto = new StringBuilder("BT /F1 9 Tf 11 TL 36 756 Td\n");
                foreach (var linea in paginas[i])
                    texto.Append("(" + linea.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T*\n");
                texto.Append("ET");
                objetos.Add("<</Type/Page/Parent 2 0 R/MediaBox[0 0 612 792]/Resources<</Font<</F1 3 0 R>>>>/Contents " + (5 + 2 * i) + " 0 R>>");
                objetos.Add("<</Length " + Latin1.GetByteCount(texto.ToString()) + ">>\nstream\n" + texto + "\nendstream");
            }

            var salida = new MemoryStream();
            var desplazamientos = new List<long>();
            Agregar(salida, "%PDF-1.4\n");
            for (int i = 0; i < objetos.Count; i++)
            {
                desplazamientos.Add(salida.Length);
                Agregar(salida, (i + 1) + " 0 obj\n" + objetos[i] + "\nendobj\n");
            }
            long xref = salida.Length;
            Agregar(salida, "xref\n0 " + (objetos.Count + 1) + "\n0000000000 65535 f \n" + string.Concat(desplazamientos.Select(d => d.ToString("0000000000") + " 00000 n \n")));
            Agregar(salida, "trailer\n<</Size " + (objetos.Count + 1) + "/Root 1 0 R>>\nstartxref\n" + xref + "\n%%EOF\n");
            return salida.ToArray();
        }

        private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        private static void Agregar(Stream salida, string texto)
        {
            var bytes = Latin1.GetBytes(texto);
            salida.Write(bytes, 0, bytes.Length);
        }
    }
}
