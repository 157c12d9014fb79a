namespace Pacific
{
	/// <summary>
	/// Kind of route folio kept in tblRutas: each value picks the folio column that
	/// FunctionStatic.FolioRuta reads and advances.
	/// </summary>
	public enum TypeFolio : short
	{
		Venta = 0,       // FOL_VTA
		Pedido = 1,      // FOL_PED
		Pago = 2,        // FOL_PAG
		Devolucion = 3,  // FOL_DEV
		Cambio = 4       // FOL_CAM
	}
}
