/*
 * Holds a unit's code, description and a byte flag as plain properties; ToString returns the code,
 * which is null until assigned, so wherever the object is shown as text the code appears.
 */
namespace Pacific
{
    public class Unidad
    {
        private string codigo;
        private string descripcion;
        private byte permiteSoloEnteros;

        public string Codigo
        {
            get { return codigo; }
            set { codigo = value; }
        }
        public string Descripcion
        {
            get { return descripcion; }
            set { descripcion = value; }
        }
        public byte PermiteSoloEnteros
        {
            get { return permiteSoloEnteros; }
            set { permiteSoloEnteros = value; }
        }
        public override string ToString()
        {
            return codigo;
        }

    }
}
