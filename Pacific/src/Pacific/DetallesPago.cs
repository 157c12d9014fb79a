using System;

namespace Pacific
{
    /// <summary>
    /// Indexed list of DetallePago items, with the rules of Detalles: reading out of range throws,
    /// a null assignment removes, any other value replaces the item at index or is appended at
    /// index Count.
    /// </summary>
    public class DetallesPago
    {
        private System.Collections.ArrayList detalles = new System.Collections.ArrayList();

        public int Count
        {
            get
            {
                return this.detalles.Count;
            }
        }

        public DetallePago this[int index]
        {
            get
            {
                if (detalles.Count == 0 || index >= this.detalles.Count || index < 0)
                {
                    throw new Exception("No se encontró");
                }
                return (DetallePago)this.detalles[index];
            }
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
