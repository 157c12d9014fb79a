/*
 * Checks a version-4 CFDi invoice request before it is processed, reporting each problem found
 * through Windows Forms message boxes instead of stopping at the first. Execute walks the
 * emitter's fiscal regimes, the customs entries of the line items, required text fields, then any
 * payroll and local-tax complements, and finally the totals, clearing one shared result flag on
 * each failure. One payroll case also resets fields in place, so the request can change during
 * validation. When any check fails, a last summary box names emitter and receiver, and the flag is
 * returned.
 */
using System;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Linq;

namespace LorroRo
{
    public class CFDiValidatorV4 : CFDiValidatorBase, ICFDiValidatorV4
    {
        /// <summary>
        /// Runs the full validation, including the subtotal and total checks, by delegating with
        /// validarTotales set to true.
        /// </summary>
        public bool Execute(CFDiRequestV4 request)
        {
            return this.Execute(request, true);
        }

        /// <summary>
        /// Checks keep running after an earlier one fails, so the user can see several boxes for
        /// one request; passing validarTotales as false skips only the positive-amount checks near
        /// the end.
        /// </summary>
        public bool Execute(CFDiRequestV4 request, bool validarTotales)
        {
            bool result = true;

            // An emitter with no fiscal regimes is rejected, but validation still continues with
            // the remaining checks.
            if (request.Emisor.RegimenesFiscales.Count == 0)
            {
                MessageBox.Show("Debe especificar al menos un Régimen Fiscal.");
                result = false;
            }

            //  Valida formato del NumeroPedimento
            var regex = new Regex("[0-9]{2}  [0-9]{2}  [0-9]{4}  [0-9]{7}");
            // The pattern needs two digits, two spaces, two digits, two spaces, four digits, two
            // spaces and seven digits, for example "15  47  3807  0001234"; the {ESP} placeholders
            // in the message stand for those spaces.
            Match match;

            // Only line items that carry customs information are scanned, and each entry that
            // fails the pattern gets its own message box.
            foreach (Concepto c in request.Conceptos.Where(artx => artx.InformacionDeAduana != null))
            {
                foreach (InformacionAduanal info in c.InformacionDeAduana)
                {
                    match = regex.Match(info.NumeroPedimento);
                    if (!match.Success)
                    {
                        MessageBox.Show(string.Format("NúmeroPedimento: {0} no concuerda con el formato: ##{{ESP}}{{ESP}}##{{ESP}}{{ESP}}####{{ESP}}{{ESP}}#######", info.NumeroPedimento), "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        result = false;
                    }
                }
            }

            //  Valida Datos Generales
            if (!ValidaMensaje(request.Emisor.RFC, "Emisor: RFC")) result = false;
            // Each ValidaMensaje call that returns false clears result; the second argument is a
            // label naming the field being checked.
            if (!ValidaMensaje(request.Emisor.RazonSocial, "Emisor: Razón Social")) result = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.Calle, "Emisor: Calle")) result = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.NumeroExterior, "Emisor: No.Exterior")) result = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.Colonia, "Emisor: Colonia")) result = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.CodigoPostal, "Emisor: Código Postal")) result = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.Localidad, "Emisor: Localidad")) result = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.Ciudad, "Emisor: Ciudad")) result = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.EntidadFederativa, "Emisor: Estado")) result = false;
            if (!ValidaMensaje(request.Emisor.DomicilioFiscal.Pais, "Emisor: País")) result = false;

            // Receptor is cast to the concrete Receptor type to reach RFC and RazonSocial; the
            // same cast is repeated for the final summary.
            if (!ValidaMensaje(((Receptor)request.Receptor).RFC, "Receptor: RFC")) result = false;
            if (!ValidaMensaje(((Receptor)request.Receptor).RazonSocial, "Receptor: Razón Social")) result = false;

            foreach (Concepto c in request.Conceptos)
            {
                if (!ValidaMensaje(c.Clave, "Artículo: Clave")) result = false;
                if (!ValidaMensaje(c.Unidad, "Artículo: Unidad")) result = false;
                if (!ValidaMensaje(c.Descripcion, "Artículo: Descripción")) result = false;

                if (c.InformacionDeAduana != null)
                {
                    foreach (InformacionAduanal info in c.InformacionDeAduana)
                    {
                        // The item description is placed in the label so a failure can be tied to
                        // its line item; this check is separate from the pattern test above.
                        if (!ValidaMensaje(info.NumeroPedimento, "Artículo: " + c.Descripcion + ", InfoAduana: No.Pedimento")) result = false;
                        if (!ValidaMensaje(info.NombreAduana, "Artículo: " + c.Descripcion + ", InfoAduana: NombreAduana")) result = false;
                    }
                }
            }

            if (!ValidaMensaje(request.Folio, "Folio")) result = false;
            if (!ValidaMensaje(request.FormaDePagoFactura, "Forma De Pago")) result = false;
            if (!ValidaMensaje(request.CondicionesDePago, "Condiciones De Pago")) result = false;
            if (!ValidaMensaje(request.MetodoDePago, "Método De Pago")) result = false;
            if (!ValidaMensaje(request.NumeroCuentaPago, "Número De Cuenta Pago")) result = false;

            if (request.Complemento != null)
            {
                // Only the first complement of each type (Nomina, NominaV2, ImpuestosLocales) is
                // examined, and the runtime type-name test admits only instances whose type is
                // named exactly Nomina.
                Nomina neo = request.Complemento.Complementos.OfType<Nomina>().FirstOrDefault();
                if (neo != null && neo.GetType().Name.Equals("Nomina"))
                {
                    //  Validación preliminar...
                    if (neo.TipoRegimen.Equals(1))
                    {
                        // For TipoRegimen 1 the employer registration, job risk and start date are
                        // cleared on the request itself rather than checked, so those values do
                        // not survive this call.
                        neo.RegistroPatronal = null;
                        neo.RiesgoPuesto = 0;
                        neo.FechaInicioRelLaboral = DateTime.MinValue;
                    }
                    else
                    {
                        // For every regime other than 1, a RiesgoPuesto whose text form is "0" is
                        // rejected.
                        if (neo.RiesgoPuesto.ToString() == "0")
                        {
                            MessageBox.Show("Información de Riesgo Puesto no puede ser Clave CERO.", "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            result = false;
                        }
                    }

                    if (neo.CLABE != null)
                    {
                        // CLABE must be empty or exactly 18 characters; the else-if means a wrong
                        // length is reported without also testing the characters.
                        long cLaBe = 0;
                        if (neo.CLABE.Length > 0 && neo.CLABE.Length != 18)
                        {
                            MessageBox.Show("La longitud de la CLABE debe ser 0 ó 18 dígitos." + Environment.NewLine +
                                            "CLABE: " + neo.CLABE, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            result = false;
                        }
                        else if (!long.TryParse("0" + neo.CLABE, out cLaBe))
                        {
                            // Prefixing "0" lets an empty CLABE parse as zero, and 18 digits still
                            // fit in a long (at most 999,999,999,999,999,999, below about 9.2e18);
                            // a letter or sign makes TryParse fail and leads here.
                            MessageBox.Show("La CLABE debe contener sólo dígitos 0-9." + Environment.NewLine +
                                            "CLABE: " + neo.CLABE, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            result = false;
                        }
                    }

                    if (!ValidaMensaje(request.NumeroCuentaPago, "Número De Cuenta Pago")) result = false;

                    //  Validación de campos Clave y Concepto en las percepciones
                    foreach (NominaPercepcionesPercepcion nppp in neo.Percepciones.Percepcion)
                    {
                        // Each percepción and each deducción must have both a key and a
                        // description.
                        if (!ValidaMensaje(nppp.Clave, "Clave De Percepción")) result = false;
                        if (!ValidaMensaje(nppp.Concepto, "Descripción De Percepción")) result = false;
                    }

                    //  Validación de campos Clave y Concepto en las deducciones
                    foreach (NominaDeduccionesDeduccion nplsdp in neo.Deducciones.Deduccion)
                    {
                        if (!ValidaMensaje(nplsdp.Clave, "Clave De Deducción")) result = false;
                        if (!ValidaMensaje(nplsdp.Concepto, "Descripción De Deducción")) result = false;
                    }
                }

                NominaV2 neo2 = request.Complemento.Complementos.OfType<NominaV2>().FirstOrDefault();
                if (neo2 != null && neo2.GetType().Name.Equals("NominaV2"))
                {
                    // Ordinary payroll ("O") may not use periodicity "99", extraordinary payroll
                    // ("E") must use it, and any other TipoNomina skips this check.
                    switch (neo2.TipoNomina)
                    {
                        case "O":
                            if (neo2.Receptor.PeriodicidadPago.Equals("99"))
                            {
                                MessageBox.Show("El valor PeriodicidadPago no puede ser '99'" + Environment.NewLine +
                                               "para la nómina Ordinaria.", "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                result = false;
                            }
                            break;
                        case "E":
                            // In this branch the message is shown and result is set to false, so
                            // this case makes the request invalid.
                            if (!neo2.Receptor.PeriodicidadPago.Equals("99"))
                            {
                                MessageBox.Show("El valor PeriodicidadPago debe ser '99'" + Environment.NewLine +
                                               "para la nómina Extraordinaria.", "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                result = false;
                            }
                            break;
                        default:
                            break;
                    }

                    //  Validación de campos Clave y Concepto en las percepciones
                    foreach (NominaPercepcionesPercepcion_v33 nppp33 in neo2.Percepciones.Percepcion ?? new NominaPercepcionesPercepcion_v33[0])
                    {
                        // A null Percepcion or Deduccion array is replaced by an empty one, so a
                        // NominaV2 without them simply has nothing to check.
                        if (!ValidaMensaje(nppp33.Clave, "Clave De Percepción")) result = false;
                        if (!ValidaMensaje(nppp33.Concepto, "Descripción De Percepción")) result = false;
                    }

                    //  Validación de campos Clave y Concepto en las deducciones
                    foreach (NominaDeduccionesDeduccion_v33 nplsdio in neo2.Deducciones.Deduccion ?? new NominaDeduccionesDeduccion_v33[0])
                    {
                        if (!ValidaMensaje(nplsdio.Clave, "Clave De Deducción")) result = false;
                        if (!ValidaMensaje(nplsdio.Concepto, "Descripción De Deducción")) result = false;
                    }
                }

                ImpuestosLocales impLocal = request.Complemento.Complementos.OfType<ImpuestosLocales>().FirstOrDefault();
                if (impLocal != null)
                {
                    // Each local withholding and each local transfer entry must name its tax.
                    foreach (ImpuestosLocalesRetencionesLocales impLocRetLocal in impLocal.RetencionesLocales)
                    {
                        if (!ValidaMensaje(impLocRetLocal.ImpLocRetenido, "Impuesto Local Retenido")) result = false;
                    }
                    foreach (ImpuestosLocalesTrasladosLocales impLocTrasaLocal in impLocal.TrasladosLocales)
                    {
                        if (!ValidaMensaje(impLocTrasaLocal.ImpLocTrasladado, "Impuesto Local Trasladado")) result = false;
                    }
                }
            }

            if (validarTotales)
            {
                // Zero is rejected along with negative amounts, and the offending value is echoed
                // in the message.
                if (request.SubTotal <= 0)
                {
                    MessageBox.Show("El monto de Subtotal de la Factura no puede" + Environment.NewLine +
                                        "ser Cero o Negativo. Valor: '" + request.SubTotal.ToString() + "'.", "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    result = false;
                }

                if (request.TotalFacturar <= 0)
                {
                    MessageBox.Show("El monto de Total de la Factura no puede" + Environment.NewLine +
                                        "ser Cero o Negativo. Valor: '" + request.TotalFacturar.ToString() + "'.", "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    result = false;
                }
            }

            if (!result)
            {
                // Shown once at the end if any check failed, naming emitter and receiver so the
                // earlier boxes can be tied to one invoice.
                string msg = "Se mostró un mensaje de Error para el" + Environment.NewLine +
                                 "Emisor: " + request.Emisor.RazonSocial + "." + Environment.NewLine +
                                 "Receptor: " + ((Receptor)request.Receptor).RazonSocial + ".";
                MessageBox.Show(msg, "Contoso FE (DLL)", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            // True only when no check cleared the flag.
            return result;
        }
    }
}
