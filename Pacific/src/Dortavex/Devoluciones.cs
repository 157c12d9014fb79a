/*
 * Keeps Devolucion objects in an ArrayList behind an index property. Reads outside the range show
 * a message and yield null; writes replace an item, append at index Count, or remove when null is
 * assigned. ToString lists every item, one per line.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data.Common;

namespace Dortavex
{
    #region CLASE DEVOLUCIONES

    public class Devoluciones
    {
        private System.Collections.ArrayList devoluciones = new System.Collections.ArrayList();
        public int Count
        {
            get
            {
                return devoluciones.Count;
            }
        }
        public Devolucion this[int index]
        {

            get
            {
                // With Count 2, for example, index 2 or -1 shows "No se encontró" and returns null
                // instead of throwing.
                if (devoluciones.Count == 0 || index >= devoluciones.Count || index < 0)
                {
                    System.Windows.Forms.MessageBox.Show("No se encontró", "Información", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    return null;
                }
                return (Devolucion)devoluciones[index];
            }
            // Assigning null removes the item at index. Any other value replaces the item at index,
            // or is appended when index equals Count. The check lets index equal Count for a
            // non-null value, so for example Count=3 with index 3 passes.
            set
            {
                if (index > devoluciones.Count || index < 0 || (value == null && index == devoluciones.Count))
                {
                    System.Windows.Forms.MessageBox.Show("No existe", "Información", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    return;
                }
                if (value == null)
                {
                    // ArrayList.Remove deletes the first element equal to the one at index, which
                    // is an earlier position if an equal item sits before it.
                    devoluciones.Remove(devoluciones[index]);
                }
                else if (index == devoluciones.Count)
                {
                    devoluciones.Add(value);
                }
                else
                {
                    devoluciones[index] = value;
                }
            }
        }

        /// <summary>
        /// Each item's text is followed by "\n"; an empty collection gives "".
        /// </summary>
        public override string ToString()
        {
            string lst = "";
            string sl = "\n";
            for (short i = 0; i < this.Count; i++)
            {
                lst += this[i].ToString() + sl;
            }
            return lst;
        }

    }
    #endregion

}
