/*
 * Wraps an ArrayList of Venta objects with an index-based API that reports bad indexes through an
 * information message box instead of throwing. Reads, replacements, appends and removals all go
 * through the indexer, and ToString joins the text of every sale.
 */
using System.Collections;
using System.Windows.Forms;

namespace Pacific
{
    public class Ventas
    {
       
        private ArrayList ventas = new ArrayList();
        public Ventas()
        {

        }
        public int Count
        {
            get
            {
                return ventas.Count;
            }
        }
        public Venta this[int index]
        {
            get
            {
                // Out of range, including any index on an empty list, shows the message and yields
                // null, so callers must check for null.
                if (ventas.Count == 0 || index >= ventas.Count || index < 0)
                {
                    MessageBox.Show("No se encontró", "Información", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return null;
                }
                else
                {
                    return (Venta)ventas[index];
                }
            }
            set
            {
                // Index equal to Count passes this check only for a non-null value.
                if (index > ventas.Count || index < 0 || (value == null && index == ventas.Count))
                {
                    MessageBox.Show("No existe", "Información", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                if (value == null)
                {
                    // ArrayList.Remove drops the first occurrence of that object, which is this
                    // index unless the same instance also sits earlier; later items shift down by
                    // one.
                    ventas.Remove(ventas[index]);
                    return;
                }
                // A non-null value replaces the item at that index, or is appended when the
                // index equals Count.
                if (index == ventas.Count)
                {
                    ventas.Add(value);
                }
                else
                {
                    ventas[index] = value;
                }
            }
        }
        public override string ToString()
        {
            string complete = "";
            string sp = "\n";
            // Each sale is followed by a newline, so two sales give "a\nb\n" and an empty list
            // gives an empty string.
            for (short cont = 0; cont < Count; cont++)
            {
                complete += this[cont].ToString() + sp;
            }
            return complete;
        }
    }
}
