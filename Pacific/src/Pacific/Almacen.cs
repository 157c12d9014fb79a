/*
 * Carries five values as get/set properties over private fields: a code, a description, a type
 * byte, a sucursal string and a SinExistencia byte. No property checks its input, so any value,
 * null strings included, is stored and returned as given.
 */
namespace Pacific
{
    public class Almacen
    {
        private string codigo;
        private string descripcion;
        private byte tipo;
        private string sucursal;
        private byte sinExistencia;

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

        public byte Tipo
        {
            get { return tipo; }
            set { tipo = value; }
        }

        public string Sucursal
        {
            get { return sucursal; }
            set { sucursal = value; }
        }

        public byte SinExistencia
        {
            get { return sinExistencia; }
            set { sinExistencia = value; }
        }
    }
}
