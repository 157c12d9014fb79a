/*
 * Abstract base for movements, holding a client code and name, folio, total and a detail
 * collection. Subclasses such as Intercambio read the internal fields directly.
 */
namespace Pacific
{
  public abstract class Movimiento
  {
    internal decimal total;
    internal string nombreCliente = "";
    internal string codigoCliente = "";
    internal string folio = "";
    internal Detalles detalles = new Detalles();

    public string NombreCliente
    {
      get { return nombreCliente; }
      set { nombreCliente = value; }
    }

    public string CodigoCliente
    {
      get { return codigoCliente; }
      set { codigoCliente = value; }
    }

    public string Folio
    {
      get { return folio; }
      set { folio = value; }
    }

    public decimal Total
    {
      get { return total; }
      set { total = value; }
    }

    /// <summary>
    /// Has no setter, so the collection object can only be replaced through the internal field.
    /// </summary>
    public Detalles Detalles
    {
      get { return detalles; }
    }
  }
}
