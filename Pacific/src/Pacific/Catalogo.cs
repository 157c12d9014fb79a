/*
 * Declares Catalogo, an empty class with only a parameterless constructor.
 */
namespace Pacific
{
    public class Catalogo
    {
        public Catalogo()
        {
        }
    }
}
