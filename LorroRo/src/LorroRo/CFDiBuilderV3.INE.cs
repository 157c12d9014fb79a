/*
 * Builds a CFDI request for an invoice folio and attaches an INE complement carrying electoral
 * process, committee, entity and accounting data. The invoice is first generated by
 * GeneraFactura_PACIFIC with "01", false and empty strings fixed for some arguments. A version 1.1
 * ComplementoINE is then filled with one entity holding one accounting entry and added to the
 * request's complements.
 */
using LorroRo.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using LansaNix.Framework.CFDi.Business.Entity.Contract;



namespace LorroRo
{
	public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3
	{
		//INICIO Generacion de complemento INE
		private LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiRequestV3 GeneraINE_PACIFIC(string strFacturaFolio, string strEmails, bool bDescuentoDesglosado, bool bImprimirNotasVenta, string tipoProceso, 
			string tipoComite, int idContabilidad, string claveEntidad, string ambito, bool integrarImptos, bool desglosarIEPS)
		{
			LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiRequestV3 res = new LansaNix.Framework.CFDi.Business.Entity.Contract.CFDiRequestV3();

			// The INE data is layered onto this result, so complements the invoice already has are
			// kept.
			res = GeneraFactura_PACIFIC(strFacturaFolio, "01", strEmails, false, bDescuentoDesglosado, "", "", bImprimirNotasVenta, integrarImptos, desglosarIEPS);

			// The Specified flags decide whether optional values are serialized, e.g.
			// idContabilidad 0 gives IdContabilidadSpecified false and an empty tipoComite leaves
			// TipoComite out.
			LansaNix.Framework.CFDi.Business.Entity.Contract.ComplementoINE conINE = new LansaNix.Framework.CFDi.Business.Entity.Contract.ComplementoINE
			{
				Version         = "1.1", 
				TipoProceso     = tipoProceso,
				TipoComite      = tipoComite,
				TipoComiteSpecified       = (tipoComite.Equals(string.Empty) ? 0 : 1) != 0,
				IdContabilidad  = idContabilidad,
				IdContabilidadSpecified   = (idContabilidad.Equals(0)      ? 0 : 1) != 0,
			};

			LorroRo.Models.ParametrosGenerales parametrosGenerales = Repository.GetEmpresaParametrosGenerales();
			Repository repository = new Repository(_connectionStringDSN, _connectionStringAsistencia);
			System.String strCadenaOriginalTimbre = System.String.Empty;

			INEEntidadContabilidad Contabilidad = new INEEntidadContabilidad();
			INEEntidad   Entidad      = new INEEntidad();
			
			Contabilidad.IdContabilidad = idContabilidad;
			List<INEEntidadContabilidad> lstContabilidad = new List<INEEntidadContabilidad>();
			lstContabilidad.Add(Contabilidad);

			// Null becomes empty and other values are trimmed, so "  " counts as absent below.
			if (ambito == null) ambito = String.Empty; else ambito = ambito.Trim();

			Entidad.ClaveEntidad    = claveEntidad;
			Entidad.Ambito          = !ambito.Equals(string.Empty) ? ambito : string.Empty;
			// True only for a non-empty trimmed ambito.
			Entidad.AmbitoSpecified = (ambito.Equals(string.Empty) ? 0 : 1) != 0;
			Entidad.Contabilidad    = lstContabilidad.ToArray();

			List<INEEntidad> lstEntidad = new List<INEEntidad>();
			lstEntidad.Add(Entidad);

			conINE.Entidad = lstEntidad.ToArray();

			LansaNix.Framework.CFDi.Business.Entity.Contract.Complemento complmero = new LansaNix.Framework.CFDi.Business.Entity.Contract.Complemento();

			// A new Complemento is attached only when the invoice came back without one.
			if (res.Complemento == null)
				res.Complemento = complmero;

			res.Complemento.Complementos.Add(conINE);

			return res;
		}
		//TERMINA generacion de complemento INE
	}
}
