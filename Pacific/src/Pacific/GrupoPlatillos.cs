/*
 * Holds a dish group: a short code, a description, a short sort order and the list of Platillo
 * items in it, all exposed as read-write properties without validation.
 */
using System.Collections.Generic;

namespace Pacific
{
    public class GrupoPlatillos
    {
        private short codigo;
        private string descripcion;
        private short orden;
        /// <summary>
        /// Starts as an empty list, so items can be added without assigning a list first.
        /// </summary>
        private List<Platillo> platillos = new List<Platillo>();
        public short Codigo
        {
            get { return codigo; }
            set { codigo = value; }
        }
        public string Descripcion
        {
            get { return descripcion; }
            set { descripcion = value; }
        }
        public short Orden
        {
            get { return orden; }
            set { orden = value; }
        }
        public List<Platillo> Platillos
        {
            get { return platillos; }
            set { platillos = value; }
        }
    }
}
