/*
 * Wraps an ArrayList of Intercambio items behind an indexer whose setter edits, appends or removes
 * items. Bad indexes are reported on the console instead of throwing.
 */
using System.Collections;

namespace Pacific
{
    /// <summary>
    /// Collection of Intercambio objects, with the indexer rules of Ventas: a null assignment
    /// removes, any other value replaces the item at index or is appended at index Count.
    /// </summary>
    public class Intercambios
    {
        private ArrayList intercambios = new ArrayList();

        public int Count
        {
            get
            {
                return intercambios.Count;
            }
        }
        public Intercambio this[int index]
        {
            get
            {
                if (intercambios.Count == 0 || index >= intercambios.Count || index < 0)
                {
                    // An out-of-range read returns null, so callers must check the result.
                    System.Console.WriteLine("No se encontró");
                    return null;
                }
                return (Intercambio)intercambios[index];
            }
            set
            {
                // Index Count is accepted only for appending, so assigning null there is rejected
                // like any other out-of-range index.
                if (index > intercambios.Count || index < 0 || (value == null && index == intercambios.Count))
                {
                    System.Console.WriteLine("No existe");
                    return;
                }
                if (value == null)
                {
                    // ArrayList.Remove deletes the first item equal to the one at index, and the
                    // later items shift down by one.
                    intercambios.Remove(intercambios[index]);
                    return;
                }
                if (index == intercambios.Count)
                {
                    intercambios.Add(value);
                }
                else
                {
                    intercambios[index] = value;
                }
            }
        }
        public override string ToString()
        {
            string complete = "";
            string sp = "\n";
            for (short cont = 0; cont < Count; cont++)
            {
                complete += this[cont].ToString() + sp;
            }
            return complete;
        }
    }
}
