/*
 * An Intercambio is a Movimiento whose + operator returns a changed copy instead of altering the
 * left operand. Clone copies the client, folio, total and each detail entry, by index, into a new
 * instance.
 */
namespace Pacific
{
  public class Intercambio : Movimiento
  {
    public static Intercambio operator +(Intercambio intercambio, Detalle detalle)
    {
      Intercambio copy = intercambio.Clone();
      // The new detail is stored at the index equal to the copy's current count.
      copy.detalles[copy.detalles.Count] = detalle; 
      return copy;
    }

    public Intercambio Clone()
    {
      Intercambio copy = new Intercambio();
      copy.codigoCliente = this.codigoCliente;
      copy.nombreCliente = this.nombreCliente;
      copy.folio = this.folio;
      copy.total = this.total; 
      for (short indexDetail = 0; indexDetail < this.detalles.Count; indexDetail++)
      {
        copy.detalles[indexDetail] = this.detalles[indexDetail];
      }
      return copy;
    }

    public override string ToString()
    {
      string sLineBreak = "\n";
      return nombreCliente.ToString() + " " + folio.ToString() + " " + total.ToString() + sLineBreak + detalles.ToString() + sLineBreak;
    }
  }
}
