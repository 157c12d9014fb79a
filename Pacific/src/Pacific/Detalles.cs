using System;
using System.Collections.Generic;

namespace Pacific
{
    /// <summary>
    /// Indexed list of Detalle items.
    /// </summary>
    public class Detalles
    {

        private System.Collections.ArrayList detalles = new System.Collections.ArrayList();

        /// <summary>
        /// Devuelve el tamaño del arrayList detalles
        /// </summary>
        public int Count
        {
            get
            {
                return this.detalles.Count;
            }
        }

        /// <summary>
        /// propiedad encargada de guardar un determinado elemento en el arraylist detalles
        /// </summary>
        public Pacific.Detalle this[int index]
        {
            // Reading outside 0 to Count-1 throws.
            get
            {
                if (detalles.Count == 0 || index >= this.detalles.Count || index < 0)
                {
                    throw new Exception("No se encontró");
                }
                else
                {
                    return (Detalle)this.detalles[index];
                }
            }
            // A null value removes the item at index. Any other value replaces the item at index,
            // or is appended when index equals Count. An index out of range only writes a console
            // message.
            set
            {
                if (index > this.detalles.Count || index < 0 || (value == null && index == this.detalles.Count))
                {
                    System.Console.WriteLine("No existe");
                }
                else if (value == null)
                {
                    this.detalles.Remove(this.detalles[index]);
                }
                else if (index == this.detalles.Count)
                {
                    this.detalles.Add(value);
                }
                else
                {
                    this.detalles[index] = value;
                }
            }
        }

        /// <summary>
        /// devuelve el contenido del arrayList detalles en forma de string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string cadena = "";
            string salto = "\n";
            for (short i = 0; i < this.Count; i++)
            {
                cadena = cadena + this[i].ToString() + salto;
            }
            return cadena;
        }
    }
}
