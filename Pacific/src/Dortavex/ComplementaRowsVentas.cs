/*
 * Does all of its work in the constructor: it walks the rows of a two-dimensional sale-item array,
 * looks up each article's exchange rate and fixed per-unit tax, and splits each line's gross
 * amount into a net part and an integrated tax. The resulting totals are exposed through read-only
 * properties. One database connection is opened first, shared by every lookup in the loop, and
 * closed after the loop. Several derived values are written back into the caller's array, so the
 * array is both input and output. Total and SubTotal are rounded to two digits only after all rows
 * are summed, and Iva is their difference.
 */
namespace Dortavex
{
	internal class ComplementaRowsVentas
	{
		private string AppPath;

		private string connectionString = "";

		internal string conexionDelfinEmpresas = "";

		private short companyId;

		/// <summary>
		/// Running sums across all rows; they stay unrounded until the loop ends.
		/// </summary>
		private decimal total;

		private decimal subTotal;

		private decimal iva;

		private decimal integradoImpuesto;

		public decimal Total
		{
			get
			{
				return total;
			}
		}

		public decimal SubTotal
		{
			get
			{
				return subTotal;
			}
		}

		public decimal Iva
		{
			get
			{
				return iva;
			}
		}

		public decimal IntegradoImpuesto
		{
			get
			{
				return integradoImpuesto;
			}
		}

		/// <summary>
		/// Dimension 0 of ArrayVentaItems holds fields and dimension 1 holds rows. Slots 0, 1, 9
		/// and 14 are read, and slots 2, 3, 4, 9, 12, 13 and 15 are written. A null in slot 0 or 14
		/// converts to zero, but a null in slot 1 or 9 throws on ToString.
		/// </summary>
		public ComplementaRowsVentas(System.Array ArrayVentaItems, string appPath, short companyId, string conexionBDEmpresas, string codigoCliente)
		{
			AppPath = appPath;
			this.companyId = companyId;
			DataBase dataBase = new DataBase(AppPath, companyId, conexionDelfinEmpresas);
			connectionString = dataBase.ConnectionString;
			System.Data.Common.DbConnection dbConnection = dataBase.CreateDBConnection();
			dbConnection.Open();
			string codigoArticulo = "";
			decimal cantidad = new decimal(0);
			string codigoUnidad = "";
			decimal precio = new decimal(0);
			decimal importeSinImpuesto = new decimal(0);
			decimal tipoCambio = new decimal(0);
			decimal impuestoImporte = new decimal(0);
			decimal importe = new decimal(0);
			decimal impuestoIntegrado = new decimal(0);
			ManagerProducts managerProducts = new ManagerProducts(AppPath, companyId, conexionDelfinEmpresas);
			string codigoPrincipal = "";
			System.Data.Common.DbDataReader dbDataReader;
			Impuestos impuestos;
			DevuelvePrecio devuelvePrecio;
			for (int i = 0; i < ArrayVentaItems.GetLength(1); i++)
			{
				codigoArticulo = ArrayVentaItems.GetValue(9, i).ToString();
				cantidad = System.Convert.ToDecimal(ArrayVentaItems.GetValue(0, i));
				codigoUnidad = ArrayVentaItems.GetValue(1, i).ToString();
				precio = System.Convert.ToDecimal(ArrayVentaItems.GetValue(14, i));
				// Gross line amount before any tax split, for example price 58 times quantity 2
				// gives 116.
				importe = precio * cantidad;
				codigoPrincipal = managerProducts.CodigoPrincipalDeArticulo(codigoArticulo);
				codigoArticulo = codigoPrincipal;
				// Writes the principal code back into slot 9, so the DevuelvePrecio call below and
				// the caller both see the normalized code.
				ArrayVentaItems.SetValue(codigoPrincipal, 9, i);
				// Single quotes in the code are doubled so the value stays a single SQL string
				// literal.
				dbDataReader = dataBase.ExecuteReader("SELECT tblCatArticulos.REST_PTOS, tblMonedas.TIP_CAM FROM tblCatArticulos INNER JOIN tblMonedas ON tblCatArticulos.COD_MON=tblMonedas.COD_MON WHERE (COD1_ART='" + codigoArticulo.Replace("'", "''") + "')", dbConnection);
				// When no row matches, tipoCambio keeps the previous row's value, which is zero
				// only on the first row.
				if (dbDataReader.HasRows)
				{
					dbDataReader.Read();
					tipoCambio = System.Convert.ToDecimal(dbDataReader["TIP_CAM"]);
					ArrayVentaItems.SetValue(dbDataReader["REST_PTOS"].ToString(), 15, i);
				}
				dbDataReader.Close();
				impuestoImporte = 0m;
				dbDataReader = dataBase.ExecuteReader("SELECT tblUndCosPreArt.IMPTO_IMP FROM tblUndCosPreArt WHERE COD1_ART='" + codigoArticulo.Replace("'", "''") + "' AND COD_UND='" + codigoUnidad.Replace("'", "''") + "'", dbConnection);
				if (dbDataReader.HasRows)
				{
					dbDataReader.Read();
					// Converts the unit's fixed tax amount by the article's exchange rate; when no
					// unit row matches, it stays at the zero set just above.
					impuestoImporte = System.Convert.ToDecimal(dbDataReader["IMPTO_IMP"]) * tipoCambio;
				}
				dbDataReader.Close();
				impuestoIntegrado = 0m;
				total += importe;
				importeSinImpuesto = importe - impuestoImporte;
				impuestos = new Impuestos(codigoArticulo, AppPath, companyId, conexionDelfinEmpresas);
				// With no second tax, or a non-taxable article, both rates come off in one
				// division. Importe 116 with p1 0.16 and p2 0 gives 100, and if tax 1 is
				// integrated, impuestoIntegrado becomes 16.
				if (impuestos.Gravable == 0 || impuestos.PorcentajeDivididoImpuesto2 == 0m)
				{
					importeSinImpuesto /= 1m + impuestos.PorcentajeDivididoImpuesto1 + impuestos.PorcentajeDivididoImpuesto2;
					if (impuestos.IntegradoImpuesto1 == 1)
					{
						// impuestoIntegrado is reset for each row, so with both flags off it stays
						// zero.
						impuestoIntegrado = importeSinImpuesto * impuestos.PorcentajeDivididoImpuesto1;
					}
					if (impuestos.IntegradoImpuesto2 == 1)
					{
						impuestoIntegrado += importeSinImpuesto * impuestos.PorcentajeDivididoImpuesto2;
					}
				}
				else
				{
					// Otherwise the taxes are removed in cascade, tax 2 first and then tax 1.
					// Importe 121.8 with p2 0.05 gives 116, and with p1 0.16 that gives 100.
					importeSinImpuesto /= 1m + impuestos.PorcentajeDivididoImpuesto2;
					if (impuestos.IntegradoImpuesto2 == 1)
					{
						impuestoIntegrado = importeSinImpuesto * impuestos.PorcentajeDivididoImpuesto2;
					}
					importeSinImpuesto /= 1m + impuestos.PorcentajeDivididoImpuesto1;
					if (impuestos.IntegradoImpuesto1 == 1)
					{
						impuestoIntegrado += importeSinImpuesto * impuestos.PorcentajeDivididoImpuesto1;
					}
				}
				integradoImpuesto += impuestoIntegrado;
				// Adds back the fixed and integrated taxes, so only non-integrated percentage
				// taxes fall outside SubTotal and show up in Iva.
				importeSinImpuesto = importeSinImpuesto + impuestoImporte + impuestoIntegrado;
				subTotal += importeSinImpuesto;
				// Receives the array after this row's slot 9 rewrite and the connection string
				// taken from DataBase.
				devuelvePrecio = new DevuelvePrecio(codigoCliente, cantidad, codigoArticulo, codigoUnidad, ArrayVentaItems, connectionString, AppPath, companyId);
				ArrayVentaItems.SetValue(devuelvePrecio.PrecioSinImpuesto.ToString(), 2, i);
				ArrayVentaItems.SetValue(impuestos.PorcentajeImpuesto1.ToString(), 3, i);
				ArrayVentaItems.SetValue(impuestos.PorcentajeImpuesto2.ToString(), 4, i);
				ArrayVentaItems.SetValue(impuestoImporte.ToString(), 12, i);
				ArrayVentaItems.SetValue(impuestos.Gravable.ToString(), 13, i);
			}
			dbConnection.Close();
			// Rounding happens once on the sums rather than on each row, so Iva absorbs any
			// rounding difference between Total and SubTotal.
			PS_FuncionesVB.clsFunctions clsFunctions = new PS_FuncionesVB.clsFunctions();
			double value = System.Convert.ToDouble(total);
			short digits = 2;
			total = System.Convert.ToDecimal(clsFunctions.RedondeaX(value, digits));
			value = System.Convert.ToDouble(subTotal);
			subTotal = System.Convert.ToDecimal(clsFunctions.RedondeaX(value, digits));
			iva = total - subTotal;
		}
	}
}
