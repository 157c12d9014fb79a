namespace Pacific
{
  /// <summary>
  /// A route sale read from the handheld file: customer, folio, total and lines. Tipo is the
  /// payment form the handheld sent (0 cash, 1 credit).
  /// </summary>
  public class Venta : Movimiento
  {
    internal byte tipo;

    public byte Tipo
    {
      get { return tipo; }
      set { tipo = value; }
    }

    /// <summary>
    /// Adding a line returns a new Venta, so the left operand keeps its own lines.
    /// </summary>
    public static Venta operator +(Venta venta, Detalle detalle)
    {
      Venta copy = venta.Clone();
      copy.detalles[copy.detalles.Count] = detalle;
      return copy;
    }

    public Venta Clone()
    {
      Venta copy = new Venta();
      copy.codigoCliente = this.codigoCliente;
      copy.nombreCliente = this.nombreCliente;
      copy.folio = this.folio;
      copy.total = this.total;
      copy.tipo = this.tipo;
      for (short indexDetail = 0; indexDetail < this.detalles.Count; indexDetail++)
      {
        copy.detalles[indexDetail] = this.detalles[indexDetail];
      }
      return copy;
    }

    public override string ToString()
    {
      string sLineBreak = "\n";
      return nombreCliente.ToString() + " " + folio.ToString() + " " + total.ToString() + " " + tipo.ToString() + sLineBreak + detalles.ToString() + sLineBreak;
    }
  }
}
