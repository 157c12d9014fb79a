/*
 * Prints layaway receipts on a Pacific ticket printer. TicketApartado and TicketApartadoR list the
 * items of a grid with the total, initial payment and balance, and TicketAbono prints one payment
 * against an existing layaway. Each public method opens a connection with the settings in
 * Apartado's static fields and reads the company row with COD_EMPRESA 1. It also reads the ticket
 * width and the quantity and price format strings from Delfin.ini under rutaAPP. It then fills a
 * fresh TicketLiquidacion for each copy, prints it, and closes the connection after the last copy.
 * Column alignment comes from calculaespacio, which returns runs of spaces sized against fixed
 * widths of 22 and 30 characters.
 */
using System;
using Pacific;

namespace EllaZo
{
    /// <summary>
    /// Holds no fields; each call reads the database and the ini file afresh.
    /// </summary>
    class clsImprime
    {
        /// <summary>
        /// Prints two copies of a new layaway ticket, and only the first copy carries the company
        /// name and address. Total is printed as given, but PagoInicial is reformatted with
        /// FORMATOPREC before the balance is computed.
        /// </summary>
        public void TicketApartado(String rutaAPP, String Folio, String NombreCajero, String NombreCliente, System.Windows.Forms.DataGridView tabla, String Total, String PagoInicial)
        {
            int intCont = 0, intCont2;
            System.Data.DataTable consulta = null;
            System.Data.Common.DbConnection con = null;
            String cadena = null, genCant, genprec, lora, CHAR_RECIVO, iespac, iespac3;
            decimal subtotal, tot;

            // The query must return at least one row, because every header line indexes Rows[0].
            con = PS_Conexiones.Conexiones.Conexion(EllaZo.Apartado.sCadenaConexion, EllaZo.Apartado.bytManejadorBD);
            consulta = PS_Conexiones.Conexiones.DevuelveDataTable(con, "SELECT * FROM tblEmpresa WHERE COD_EMPRESA= 1;");
            // LONGTICKET must parse as an integer. It only sets the length of the dashed rules;
            // the item and total columns use calculaespacio's fixed widths instead.
            int iCharT = Convert.ToInt32(PS_ArchivosTexto.ArchivosTexto.LeerArchivoINI(@"TICKET", @"LONGTICKET", rutaAPP + "\\Delfin.ini"));

            genCant = PS_ArchivosTexto.ArchivosTexto.LeerArchivoINI(@"TICKET", @"FORMATOCANT", rutaAPP + "\\Delfin.ini");
            genprec = PS_ArchivosTexto.ArchivosTexto.LeerArchivoINI(@"TICKET", @"FORMATOPREC", rutaAPP + "\\Delfin.ini");
            do
            {
                // A new printer and ticket object is built on each pass, so the second copy starts
                // with none of the first copy's lines.
                Pacific.Printer Ticket1 = new Pacific.Printer(rutaAPP);
                Pacific.TicketLiquidacion head = new Pacific.TicketLiquidacion(rutaAPP, Ticket1);
                
                // Company name and address are added on the first pass only. Each address part is
                // appended only when its column text is non-empty.
                if (intCont == 0)
                {
                    head.AddHeaderLine(consulta.Rows[0][@"NOM_EMP"].ToString());
                    cadena = consulta.Rows[0][@"DIR1_EMP"].ToString();
                    if (consulta.Rows[0][@"EXT_EMP"].ToString().Length > 0)
                        cadena += " #Ext. " + consulta.Rows[0][@"EXT_EMP"].ToString();
                    if (consulta.Rows[0][@"INT_EMP"].ToString().Length > 0)
                        cadena += " #Int. " + consulta.Rows[0][@"INT_EMP"].ToString();
                    if (consulta.Rows[0][@"COL_EMP"].ToString().Length > 0)
                        cadena += " " + consulta.Rows[0][@"COL_EMP"].ToString();
                    if (consulta.Rows[0][@"CP_EMP"].ToString().Length > 0)
                        cadena += " CP " + consulta.Rows[0][@"CP_EMP"].ToString();
                    head.AddHeaderLine(cadena);
                }
                head.AddHeaderLine("          APARTADOS     ");
                head.AddHeaderLine("Folio: " + Folio + "     CAJA: " + Apartado.iNumCaja.ToString());
                head.AddHeaderLine("Fecha: " + DateTime.Now.ToShortDateString() + "     Hora: " + DateTime.Now.ToShortTimeString());
                head.AddHeaderLine("Cajero: " + NombreCajero);
                head.AddHeaderLine("Cliente: " + NombreCliente);
                head.AddHeaderLine(" ");
                head.AddHeaderLine(consulta.Rows[0][@"NOM_COM"].ToString());
                head.AddHeaderLine(" ");
                head.AddHeaderLine(new string('-', iCharT));
                head.AddHeaderLine("Cant.    Descripcion/Codigo    Importe  ");
                head.AddHeaderLine(new string('-', iCharT));

                // Every grid row needs non-null values in c2, c6, c5 and C1, since ToString() is
                // called on each Value. c2 is parsed as a decimal under the current culture and
                // then reformatted with FORMATOCANT.
                for (intCont2 = 0; intCont2 < tabla.Rows.Count; intCont2++)
                {
                    subtotal = System.Convert.ToDecimal(tabla.Rows[intCont2].Cells["c2"].Value.ToString());
                    
                    lora = subtotal.ToString(genCant);
                    // Example: quantity "2.00" gets 6 spaces (its length plus 2). With c6
                    // "ABC123", the second pad is 30 - 10 - 6 = 14 spaces, so c5 starts at column
                    // 30. If the prefix is already 30 or more characters, the pad is empty and c5
                    // shifts right.
                    iespac = calculaespacio(lora, tabla.Rows[intCont2].Cells["c6"].Value.ToString(), 3);
                    iespac3 = calculaespacio(lora + iespac, tabla.Rows[intCont2].Cells["c6"].Value.ToString(), 2);
                    head.AddHeaderLine(lora + iespac + tabla.Rows[intCont2].Cells["c6"].Value.ToString() + iespac3 + tabla.Rows[intCont2].Cells["c5"].Value.ToString());
                    // C1 is printed on its own line under the quantity row.
                    head.AddHeaderLine(tabla.Rows[intCont2].Cells["C1"].Value.ToString());
                }

                head.AddHeaderLine(" ");
                head.AddHeaderLine(" ");

                // Case 4 pads to 30 characters, so with the 10-character label each total line is
                // 40 characters wide with the value right-aligned. For example, Total "150.00"
                // gets 24 spaces.
                CHAR_RECIVO = calculaespacio(Total, "", 4);
                head.AddHeaderLine("TOTAL    :" + CHAR_RECIVO + Total);
                // PagoInicial is overwritten with its formatted text, so SALDO below subtracts the
                // payment as printed, not the raw input.
                subtotal = System.Convert.ToDecimal(PagoInicial);
                PagoInicial = subtotal.ToString(genprec);
                CHAR_RECIVO = calculaespacio(PagoInicial, "", 4);
                head.AddHeaderLine("PAGO     :" + CHAR_RECIVO + PagoInicial);
                tot = System.Convert.ToDecimal(Total) - System.Convert.ToDecimal(PagoInicial);
                CHAR_RECIVO = calculaespacio(tot.ToString(genprec), "", 4);
                head.AddHeaderLine("SALDO    :" + CHAR_RECIVO + tot.ToString(genprec));



                head.AddHeaderLine(" ");
                head.AddHeaderLine(" ");
                head.Print();
                // The do-while ends once intCont reaches 2, after the second copy.
                intCont++;
            }
            while (intCont < 2);

            // The connection is closed only after every copy has been printed.
            con.Close();

        }
        /// <summary>
        /// Reprint variant that produces one copy, because the loop ends when intCont reaches 1;
        /// that copy always includes the company header. The folio line adds Estatus, and each item
        /// line also carries c4.
        /// </summary>
        public void TicketApartadoR(String rutaAPP, String Folio, String NombreCajero, String NombreCliente, System.Windows.Forms.DataGridView tabla, String Total, String PagoInicial, String Estatus)
        {
            int intCont = 0, intCont2;
            System.Data.DataTable consulta = null;
            System.Data.Common.DbConnection con = null;
            String cadena = null, genCant, genprec, lora, CHAR_RECIVO, iespac, iespac3;
            // These four spaces stand in for the separator and c4 when the padding before the
            // importe is sized.
            String comilla = "    ";
            decimal subtotal, tot;

            con = PS_Conexiones.Conexiones.Conexion(EllaZo.Apartado.sCadenaConexion, EllaZo.Apartado.bytManejadorBD);
            consulta = PS_Conexiones.Conexiones.DevuelveDataTable(con, "SELECT * FROM tblEmpresa WHERE COD_EMPRESA= 1;");
            int iCharT = Convert.ToInt32(PS_ArchivosTexto.ArchivosTexto.LeerArchivoINI(@"TICKET", @"LONGTICKET", rutaAPP + "\\Delfin.ini"));

            genCant = PS_ArchivosTexto.ArchivosTexto.LeerArchivoINI(@"TICKET", @"FORMATOCANT", rutaAPP + "\\Delfin.ini");
            genprec = PS_ArchivosTexto.ArchivosTexto.LeerArchivoINI(@"TICKET", @"FORMATOPREC", rutaAPP + "\\Delfin.ini");
            do
            {
                Pacific.Printer Ticket1 = new Pacific.Printer(rutaAPP);
                Pacific.TicketLiquidacion head = new Pacific.TicketLiquidacion(rutaAPP, Ticket1);
                
                if (intCont == 0)
                {
                    head.AddHeaderLine(consulta.Rows[0][@"NOM_EMP"].ToString());
                    cadena = consulta.Rows[0][@"DIR1_EMP"].ToString();
                    if (consulta.Rows[0][@"EXT_EMP"].ToString().Length > 0)
                        cadena += " #Ext. " + consulta.Rows[0][@"EXT_EMP"].ToString();
                    if (consulta.Rows[0][@"INT_EMP"].ToString().Length > 0)
                        cadena += " #Int. " + consulta.Rows[0][@"INT_EMP"].ToString();
                    if (consulta.Rows[0][@"COL_EMP"].ToString().Length > 0)
                        cadena += " " + consulta.Rows[0][@"COL_EMP"].ToString();
                    if (consulta.Rows[0][@"CP_EMP"].ToString().Length > 0)
                        cadena += " CP " + consulta.Rows[0][@"CP_EMP"].ToString();
                    head.AddHeaderLine(cadena);
                }
                head.AddHeaderLine("        APARTADOS     CAJA: " + Apartado.iNumCaja.ToString());
                head.AddHeaderLine("Folio: " + Folio + "     " + Estatus);
                head.AddHeaderLine("Fecha: " + DateTime.Now.ToShortDateString() + "     Hora: " + DateTime.Now.ToShortTimeString());
                head.AddHeaderLine("Cajero: " + NombreCajero);
                head.AddHeaderLine("Cliente: " + NombreCliente);
                head.AddHeaderLine(" ");
                head.AddHeaderLine(consulta.Rows[0][@"NOM_COM"].ToString());
                head.AddHeaderLine(" ");
                head.AddHeaderLine(new string('-', iCharT));
                head.AddHeaderLine("Cant.    Codigo          Unidad  Importe");
                head.AddHeaderLine("  Descripcion");
                head.AddHeaderLine(new string('-', iCharT));

                for (intCont2 = 0; intCont2 < tabla.Rows.Count; intCont2++)
                {
                    subtotal = System.Convert.ToDecimal(tabla.Rows[intCont2].Cells["c2"].Value.ToString());
                    
                    lora = subtotal.ToString(genCant);
                    iespac = calculaespacio(lora, tabla.Rows[intCont2].Cells["c6"].Value.ToString(), 3);
                    // The pad up to column 30 is computed from c6 plus four characters, while the
                    // line then inserts one space and the actual c4 text. So the importe lands at
                    // column 30 only when c4 is three characters. Example: quantity "1" gets 3
                    // spaces, and c6 "A1" gives 30 - 4 - 6 = 20 spaces.
                    iespac3 = calculaespacio(lora + iespac, tabla.Rows[intCont2].Cells["c6"].Value.ToString() + comilla, 2);
                    head.AddHeaderLine(lora + iespac + tabla.Rows[intCont2].Cells["c6"].Value.ToString() + " " + tabla.Rows[intCont2].Cells["c4"].Value.ToString() + iespac3 + tabla.Rows[intCont2].Cells["c5"].Value.ToString());
                    head.AddHeaderLine(tabla.Rows[intCont2].Cells["C1"].Value.ToString());
                }

                head.AddHeaderLine(" ");
                head.AddHeaderLine(" ");

                CHAR_RECIVO = calculaespacio(Total, "", 4);
                head.AddHeaderLine("TOTAL    :" + CHAR_RECIVO + Total);
                // As in TicketApartado, the balance is computed from the formatted payment text.
                subtotal = System.Convert.ToDecimal(PagoInicial);
                PagoInicial = subtotal.ToString(genprec);
                CHAR_RECIVO = calculaespacio(PagoInicial, "", 4);
                head.AddHeaderLine("PAGO     :" + CHAR_RECIVO + PagoInicial);
                tot = System.Convert.ToDecimal(Total) - System.Convert.ToDecimal(PagoInicial);
                CHAR_RECIVO = calculaespacio(tot.ToString(genprec), "", 4);
                head.AddHeaderLine("SALDO    :" + CHAR_RECIVO + tot.ToString(genprec));

                head.AddHeaderLine(" ");
                head.AddHeaderLine(" ");
                head.Print();
                // Only one pass is made, since the loop condition is intCont < 1.
                intCont++;
            }
            while (intCont < 1);

            con.Close();

        }
        /// <summary>
        /// Prints a single ticket for one payment on a layaway. Pagado is the amount paid before
        /// this payment, and the printed accumulated total and balance both include ABONO.
        /// </summary>
        public void TicketAbono(String rutaAPP, String Folio, String NombreCajero, String NombreCliente, String Total, String ABONO, String Pagado)
        {
            System.Data.DataTable consulta = null;
            System.Data.Common.DbConnection con = null;
            String cadena = null, genCant, genprec, CHAR_RECIVO;
            decimal subtotal, tot;

            con = PS_Conexiones.Conexiones.Conexion(EllaZo.Apartado.sCadenaConexion, EllaZo.Apartado.bytManejadorBD);
            consulta = PS_Conexiones.Conexiones.DevuelveDataTable(con, "SELECT * FROM tblEmpresa WHERE COD_EMPRESA=1;");
            int iCharT = Convert.ToInt32(PS_ArchivosTexto.ArchivosTexto.LeerArchivoINI(@"TICKET", @"LONGTICKET", rutaAPP + "\\Delfin.ini"));

            genCant = PS_ArchivosTexto.ArchivosTexto.LeerArchivoINI(@"TICKET", @"FORMATOCANT", rutaAPP + "\\Delfin.ini");
            genprec = PS_ArchivosTexto.ArchivosTexto.LeerArchivoINI(@"TICKET", @"FORMATOPREC", rutaAPP + "\\Delfin.ini");

            // subtotal keeps the unformatted ABONO and then has Pagado added, so the accumulated
            // amount uses the raw payment while the ABONO text is the formatted one. Example
            // before formatting: ABONO 100, Pagado 250 and Total 500 give PAGOS ACUMULADOS 350 and
            // SALDO 150.
            subtotal = System.Convert.ToDecimal(ABONO);
            ABONO = subtotal.ToString(genprec);
            

            subtotal += System.Convert.ToDecimal(Pagado);
            Pagado = subtotal.ToString(genprec);
            // The loop body runs exactly once, and the company header is added without any
            // condition.
            for (int i = 0; i < 1; i++)
            {
                Pacific.Printer Ticket1 = new Pacific.Printer(rutaAPP);
                Pacific.TicketLiquidacion head = new Pacific.TicketLiquidacion(rutaAPP, Ticket1);

                    head.AddHeaderLine(consulta.Rows[0][@"NOM_EMP"].ToString());
                    cadena = consulta.Rows[0][@"DIR1_EMP"].ToString();
                   
                    if (consulta.Rows[0][@"EXT_EMP"].ToString().Length > 0)
                        cadena += " #Ext. " + consulta.Rows[0][@"EXT_EMP"].ToString();
                    if (consulta.Rows[0][@"INT_EMP"].ToString().Length > 0)
                        cadena += " #Int. " + consulta.Rows[0][@"INT_EMP"].ToString();
                    if (consulta.Rows[0][@"COL_EMP"].ToString().Length > 0)
                        cadena += " " + consulta.Rows[0][@"COL_EMP"].ToString();
                    if (consulta.Rows[0][@"CP_EMP"].ToString().Length > 0)
                        cadena += " CP " + consulta.Rows[0][@"CP_EMP"].ToString();

                    head.AddHeaderLine(cadena);
                
                head.AddHeaderLine("              ABONO     ");
                head.AddHeaderLine("Folio Apartado: " + Folio + "");
                // The payment's own folio comes from Apartado.sFolioDocNota, which has to be set
                // before this call; the layaway folio is on the line above.
                head.AddHeaderLine("Folio: " + Apartado.sFolioDocNota + "     CAJA: " + Apartado.iNumCaja.ToString() + "");
                head.AddHeaderLine("Fecha: " + DateTime.Now.ToShortDateString() + "     Hora: " + DateTime.Now.ToShortTimeString());
                head.AddHeaderLine("Cajero: " + NombreCajero);
                head.AddHeaderLine("Cliente: " + NombreCliente);
                head.AddHeaderLine(" ");
                head.AddHeaderLine(consulta.Rows[0][@"NOM_COM"].ToString());
                head.AddHeaderLine(" ");
                head.AddHeaderLine(new string('-', iCharT));
                head.AddHeaderLine(" ");

                // Case 1 pads to 22 characters, and each label here is 18 characters, so these
                // lines are 40 characters wide with the value right-aligned.
                CHAR_RECIVO = calculaespacio(Total, "", 1);
                head.AddHeaderLine("TOTAL    APARTADO:" + CHAR_RECIVO + Total);
                CHAR_RECIVO = calculaespacio(ABONO, "", 1);
                head.AddHeaderLine("ABONO            :" + CHAR_RECIVO + ABONO);
                CHAR_RECIVO = calculaespacio(Pagado, "", 1);
                head.AddHeaderLine("PAGOS  ACUMULADOS:" + CHAR_RECIVO + Pagado);
                // The balance subtracts the formatted accumulated amount from Total.
                tot = System.Convert.ToDecimal(Total) - System.Convert.ToDecimal(Pagado);
                CHAR_RECIVO = calculaespacio(tot.ToString(genprec), "", 1);
                head.AddHeaderLine("SALDO            :" + CHAR_RECIVO + tot.ToString(genprec));

                head.AddHeaderLine(" ");
                head.AddHeaderLine(" ");
                head.Print();
            }

            con.Close();

        }
        /// <summary>
        /// Returns a run of spaces whose count depends on caso. Case 1 gives 22 minus the length of
        /// variable, case 2 gives 30 minus both lengths, case 3 gives the length of variable plus
        /// 2, and case 4 gives 30 minus the length of variable. A count of zero or less gives an
        /// empty string because the loop never runs, and any other caso also returns empty.
        /// </summary>
        private string calculaespacio(string variable, string variable2, int caso)
        {
            string cadena = "";
            int i = 0;

            switch (caso)
            {
                case 1:
                    i = 22;
                    i -= variable.Length;
                    for (int intCont = 0; intCont < i; intCont++)
                        cadena += " ";
                    break;
                case 2:
                    cadena = "";
                    // Case 2 makes the text after the pad start at column 30, given that variable
                    // already holds everything before variable2.
                    i = 30 - variable.Length - variable2.Length;
                    for (int intCont2 = 0; intCont2 < i; intCont2++)
                        cadena += " ";
                    break;
                case 3:
                    cadena = "";
                    // Case 3 ignores variable2, so the gap after the quantity grows with the
                    // quantity text; for example, "12.5" gives 6 spaces.
                    i = variable.Length;
                    i += 2;
                    for (int intCont2 = 0; intCont2 < i; intCont2++)
                        cadena += " ";
                    break;
                case 4:
                    i = 30;
                    i -= variable.Length;
                    for (int intCont = 0; intCont < i; intCont++)
                        cadena += " ";
                    break;
                    
                default:
                    break;
            }
            return cadena;
        }
    }
}
