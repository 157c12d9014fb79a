namespace Pacific
{
  /// <summary>
  /// A return of goods read from the handheld file: customer, folio and the returned lines.
  /// </summary>
  public class Devolucion : Movimiento
  {
    /// <summary>
    /// Adding a line returns a new Devolucion, so the left operand keeps its own lines.
    /// </summary>
    public static Devolucion operator +(Devolucion devolucion, Detalle detalle)
    {
      Devolucion copy = devolucion.Clone();
      copy.detalles[copy.detalles.Count] = detalle;
      return copy;
    }

    public Devolucion Clone()
    {
      Devolucion copy = new Devolucion();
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
