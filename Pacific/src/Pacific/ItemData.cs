/*
 * Pairs a display name with a code, for example as an entry in a list control: ToString returns
 * only the name, so the code travels with the item without being shown.
 */
namespace Pacific
{
    public class ItemData
    {
        private string Nombre = "";
        private string Codigo = "";
        public ItemData()
        {
            Nombre = "";
            Codigo = "";
        }
        public ItemData(string Name, string ID)
        {
            Nombre = Name;
            Codigo = ID;
        }
        public string Name
        {
            get { return Nombre; }
            set { Nombre = value; }
        }
        public string CodeItem
        {
            get { return Codigo; }
            set { Codigo = value; }
        }
        public override string ToString()
        {
            return Nombre;
        }
    }
}
