/*
 * Builds up the visit, movement, sale-row and payment-row records of one liquidation in a
 * five-table in-memory DataSet and saves that DataSet as XML. Callers first set the working fields
 * through the properties, then call an Add or Update method, which copies the current field values
 * into a new row or an existing row. The Update methods and AddPaymentRows then rewrite the whole
 * DataSet to a file named after liquidationFolio, in a directory read from an INI setting. LoadXml
 * brings a saved DataSet back and recounts its visits and movements. The tables are tied together
 * only by matching IdVisit and IdMovement text.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace Pacific
{
    /// <summary>
    /// One instance carries the values for the record being built. Each Add or Update method reads
    /// straight from these fields, so every field it uses must be set before the call.
    /// </summary>
    public class GlobalContainer
    {
        /// <summary>
        /// Used as the XML file name by SaveFile and LoadXml, so it must be set before saving or
        /// loading.
        /// </summary>
        private string liquidationFolio;
        /// <summary>
        /// The five document folios are picked by movementType: AddSaleRows uses the matching one
        /// as the movement id of sale rows, and UpdateMovement writes it into IdMovement.
        /// </summary>
        private string orderFolio;
        private string saleFolio;
        private string articleReturnFolio;
        private string articleChangeFolio;
        private string paymentFolio;
        private string idVisit;
        /// <summary>
        /// Set in this class only by LoadXml, to the number of Visits rows.
        /// </summary>
        private int visitsNumber;
        private DateTime visitDate;
        private DateTime arrivalHour;
        private DateTime exitHour;
        private string report;
        private string note;
        /// <summary>
        /// Written to a visit's MovementNumber column by AddNewVisit and UpdateVisit. It is
        /// separate from movementsNumber, which LoadXml sets to the Movements row count.
        /// </summary>
        private int movementsCount;
        private string idMovement;
        private int movementsNumber;
        private decimal saleAmount;
        /// <summary>
        /// Decides which folio AddSaleRows and UpdateMovement use, and which columns UpdateMovement
        /// clears.
        /// </summary>
        private MovementsType movementType;
        /// <summary>
        /// Stored as 0 for Cash and 1 for any other form. UpdateMovement keeps it only for Sale
        /// movements.
        /// </summary>
        private PaymentsForms paymentForm;
        private string idSeller;
        private string idClient;
        private string clientName;
        private int idPriceList;
        private decimal clientCredit;
        private decimal clientBalance;
        private string idArticle;
        private string articleDescription;
        private int articlesAmount;
        private decimal articlePrice;
        private decimal articlePriceSub;
        private string articleUnit;
        private bool onlyInteger;
        private string debtFolio;
        private decimal debtAmount;
        /// <summary>
        /// The DataSet that every Add and Update method writes to and that SaveFile serializes.
        /// LoadXml(DataSet) replaces it wholesale, and VRFileSchema rebuilds it.
        /// </summary>
        private DataSet movementsStructure;
        /// <summary>
        /// Kept apart from movementsStructure, so SaveFile never writes it. Its four columns are
        /// added by name only and so hold strings.
        /// </summary>
        private DataTable pricesTable = new DataTable("Prices");

        /// <summary>
        /// Builds the empty five-table structure first, so the Add methods always have tables to
        /// write into.
        /// </summary>
        public GlobalContainer()
        {
            this.CreateStructureMovements();
            pricesTable.Columns.Add("PRICE");
            pricesTable.Columns.Add("PRICESUB");
            pricesTable.Columns.Add("UNIT");
            pricesTable.Columns.Add("ONLYINTEGER");
        }

        #region Properties get and set

        public string LiquidationFolio
        {
            get { return liquidationFolio; }
            set { this.liquidationFolio = value; }
        }
        public string OrderFolio
        {
            get { return orderFolio; }
            set { this.orderFolio = value; }
        }
        public string SaleFolio
        {
            get { return saleFolio; }
            set { this.saleFolio = value; }
        }
        public string ArticleReturnFolio
        {
            get { return articleReturnFolio; }
            set { this.articleReturnFolio = value; }
        }
        public string ArticleChangeFolio
        {
            get { return articleChangeFolio; }
            set { this.articleChangeFolio = value; }
        }
        public string PaymentFolio
        {
            get { return paymentFolio; }
            set { this.paymentFolio = value; }
        }
        public string IdVisit
        {
            get { return idVisit; }
            set { this.idVisit = value; }
        }
        public int VisitsNumber
        {
            get { return visitsNumber; }
            set { this.visitsNumber = value; }
        }
        public DateTime VisitDate
        {
            get { return visitDate; }
            set { this.visitDate = value; }
        }
        public DateTime ArrivalHour
        {
            get { return arrivalHour; }
            set { this.arrivalHour = value; }
        }
        public DateTime ExitHour
        {
            get { return exitHour; }
            set { this.exitHour = value; }
        }
        public string Report
        {
            get { return report; }
            set { this.report = value; }
        }
        public string Note
        {
            get { return note; }
            set { this.note = value; }
        }
        public int MovementsCount
        {
            get { return movementsCount; }
            set { this.movementsCount = value; }
        }
        public string IdMovement
        {
            get { return idMovement; }
            set { this.idMovement = value; }
        }
        public int MovementsNumber
        {
            get { return movementsNumber; }
            set { this.movementsNumber = value; }
        }
        public decimal SaleAmount
        {
            get { return saleAmount; }
            set { this.saleAmount = value; }
        }
        public MovementsType MovementType
        {
            get { return movementType; }
            set { this.movementType = value; }
        }
        public PaymentsForms PaymentForm
        {
            get { return paymentForm; }
            set { this.paymentForm = value; }
        }
        public string IdSeller
        {
            get { return idSeller; }
            set { this.idSeller = value; }
        }
        public string IdClient
        {
            get { return idClient; }
            set { this.idClient = value; }
        }
        public string ClientName
        {
            get { return clientName; }
            set { this.clientName = value; }
        }
        public int IdPriceList
        {
            get { return idPriceList; }
            set { this.idPriceList = value; }
        }
        public decimal ClientCredit
        {
            get { return clientCredit; }
            set { this.clientCredit = value; }
        }
        public decimal ClientBalance
        {
            get { return clientBalance; }
            set { this.clientBalance = value; }
        }
        public string IdArticle
        {
            get { return idArticle; }
            set { this.idArticle = value; }
        }
        public string ArticleDescription
        {
            get { return articleDescription; }
            set { this.articleDescription = value; }
        }
        public int ArticlesAmount
        {
            get { return articlesAmount; }
            set { this.articlesAmount = value; }
        }
        public decimal ArticlePrice
        {
            get { return articlePrice; }
            set { this.articlePrice = value; }
        }
        public decimal ArticlePriceSub
        {
            get { return articlePriceSub; }
            set { this.articlePriceSub = value; }
        }
        public string ArticleUnit
        {
            get { return articleUnit; }
            set { this.articleUnit = value; }
        }
        public bool OnlyInteger
        {
            get { return onlyInteger; }
            set { this.onlyInteger = value; }
        }
        public string DebtFolio
        {
            get { return debtFolio; }
            set { this.debtFolio = value; }
        }
        public decimal DebtAmount
        {
            get { return debtAmount; }
            set { this.debtAmount = value; }
        }
        public DataTable PricesTable
        {
            get { return pricesTable; }
            set { this.pricesTable = value; }
        }
        #endregion

        /************ Creamos la estructura de los movimientos por visita *************/
        private void CreateStructureMovements()
        {
            // Each call replaces the DataSet with a new empty one and drops every row held before.
            // Columns are added by name only, so all are string-typed and numbers or dates written
            // to them are kept as text.
            movementsStructure = new DataSet("StructTransation");

            // No keys or relations are defined, so duplicate ids are accepted and nothing checks
            // that a movement's IdVisit matches an existing visit.
            movementsStructure.Tables.Add("LiquidationFolio");
            movementsStructure.Tables.Add("Visits");
            movementsStructure.Tables.Add("Movements");
            movementsStructure.Tables.Add("SaleRows");
            movementsStructure.Tables.Add("PaymentRows");

            movementsStructure.Tables["LiquidationFolio"].Columns.Add("Folio");

            movementsStructure.Tables["Visits"].Columns.Add("IdVisit");
            movementsStructure.Tables["Visits"].Columns.Add("IdClient");
            movementsStructure.Tables["Visits"].Columns.Add("IdSeller");
            movementsStructure.Tables["Visits"].Columns.Add("VisitDate");
            movementsStructure.Tables["Visits"].Columns.Add("ArrivalHour");
            movementsStructure.Tables["Visits"].Columns.Add("ExitHour");
            movementsStructure.Tables["Visits"].Columns.Add("Report");
            movementsStructure.Tables["Visits"].Columns.Add("Note");
            movementsStructure.Tables["Visits"].Columns.Add("MovementNumber");

            movementsStructure.Tables["Movements"].Columns.Add("IdMovement");
            movementsStructure.Tables["Movements"].Columns.Add("IdVisit");
            movementsStructure.Tables["Movements"].Columns.Add("MovementType");
            movementsStructure.Tables["Movements"].Columns.Add("SaleAmount");
            movementsStructure.Tables["Movements"].Columns.Add("PaymentForm");

            movementsStructure.Tables["SaleRows"].Columns.Add("IdMovement");
            movementsStructure.Tables["SaleRows"].Columns.Add("IdArticle");
            movementsStructure.Tables["SaleRows"].Columns.Add("Amount");
            movementsStructure.Tables["SaleRows"].Columns.Add("Unit");
            movementsStructure.Tables["SaleRows"].Columns.Add("Price");

            movementsStructure.Tables["PaymentRows"].Columns.Add("IdMovement");
            movementsStructure.Tables["PaymentRows"].Columns.Add("DebtFolio");
            movementsStructure.Tables["PaymentRows"].Columns.Add("DebtAmount");
        }
        /************ Agregamos una nueva liquidacion *************/
        public void AddLiquidationFolio()
        {
            // Only adds the row and does not save. UpdateLiquidationFolio later writes to row 0,
            // so this or a load must come first.
            movementsStructure.Tables["LiquidationFolio"].Rows.Add
                (
                    this.liquidationFolio
                );
        }
        /************ Agregamos una nueva visita *************/
        public void AddNewVisit()
        {
            // The date is stored as day, abbreviated month and year text, and the hours as 24-hour
            // HH:mm:ss. The month name and date separator follow the current culture. No file is
            // written here; the next save records the new visit.
            movementsStructure.Tables["Visits"].Rows.Add
                (
                    this.idVisit,
                    this.idClient,
                    this.idSeller,
                    this.visitDate.ToString("dd/MMM/yyyy"),
                    this.arrivalHour.ToString("HH:mm:ss"),
                    this.exitHour.ToString("HH:mm:ss"),
                    this.report,
                    this.note,
                    this.movementsCount
                );
        }
        /************ Agregamos un movimiento nuevo *************/
        public void AddNewMovement()
        {
            // The type and payment form are stored as the numbers UpdateMovement and the reader
            // use (cash 0, any other form 1).
            movementsStructure.Tables["Movements"].Rows.Add
                (
                    this.idMovement,
                    this.idVisit,
                    (int)this.movementType,
                    Convert.ToString(this.saleAmount),
                    (paymentForm == PaymentsForms.Cash) ? 0 : 1
                );
        }
        /************ Agregamos filas al Movimiento de Ventas *************/
        public void AddSaleRows(DataTable saleRows)
        {
            // A movementType outside the five cases leaves the folio null, and the rows are added
            // with no movement id.
            string folio_docto = null;

            switch (this.movementType)
            {
                case MovementsType.ArticleChange:
                    folio_docto = this.articleChangeFolio;
                    break;
                case MovementsType.ArticleReturn:
                    folio_docto = this.articleReturnFolio;
                    break;
                case MovementsType.CollectMoney:
                    folio_docto = this.paymentFolio;
                    break;
                case MovementsType.Order:
                    folio_docto = this.orderFolio;
                    break;
                case MovementsType.Sale:
                    folio_docto = this.saleFolio;
                    break;
            }


            // Columns are read by position: 0 is the article id (must be a string), 2 the
            // quantity, 3 the unit (string) and 4 the price, while column 1 is ignored. The price
            // text loses its first character, so "$12.50" becomes 12.50, but "12.50" would become
            // 2.50.
            foreach (DataRow row in saleRows.Rows)
            {
                // el precio se debe tomar sin el signo de pesos $
                this.AddNewSaleRow(
                    folio_docto, (string)row[0],
                    System.Convert.ToDecimal(row[2]), (string)row[3],
                    System.Convert.ToDecimal(row[4].ToString().Substring(1)));
            }
        }
        /// <summary>
        /// Unlike the overload above, the price is parsed whole, so pass prices here without a
        /// currency sign.
        /// </summary>
        public void AddSaleRows(DataTable saleRows, string idMovement)
        {
            // Tags each row with the given idMovement instead of a folio picked by movementType.
            // Columns are read by position exactly as in the first overload.
            foreach (DataRow row in saleRows.Rows)
            {
                this.AddNewSaleRow(
                    idMovement, (string)row[0],
                    System.Convert.ToDecimal(row[2]), (string)row[3],
                    System.Convert.ToDecimal(row[4].ToString()));
            }
        }
        /// <summary>
        /// Adds one row and does not save. The quantity and price go into string columns, so they
        /// are kept as their text form.
        /// </summary>
        private void AddNewSaleRow(string idMovement, string idArticle, decimal articleAmount, string articleUnit, decimal articlePrice)
        {
            movementsStructure.Tables["SaleRows"].Rows.Add(
                    idMovement, idArticle,
                    articleAmount, articleUnit, articlePrice);
        }
        /// <summary>
        /// Column 0 of each row must be the debt folio as a string and column 1 the amount. Every
        /// row is tagged with the current idMovement field. Unlike AddSaleRows, this writes the
        /// file once all rows are in.
        /// </summary>
        public void AddPaymentRows(DataTable debtPayment)
        {
            foreach (DataRow row in debtPayment.Rows)
            {
                AddNewPaymentRow(
                    this.idMovement, (string)row[0],
                    Convert.ToDecimal(row[1]));

            }
            {
                // ReadIni is given the application startup path along with the section and key. A
                // backslash is appended because SaveFile joins directory and file name directly.
                string Path = FunctionStatic.ReadIni("VTA EN RUTA", "PATHXML", Application.StartupPath);
                this.SaveFile(Path + "\\");
            }
        }
        /// <summary>
        /// Public single-row add that does not save. The AddPaymentRows loop calls it for each row.
        /// </summary>
        public void AddNewPaymentRow(string idMovement, string debtFolio, decimal debtAmount)
        {
            movementsStructure.Tables["PaymentRows"].Rows.Add(
                    idMovement, debtFolio, debtAmount);
        }

        /************ Actualizamos una Liquidación folio *************/
        public void UpdateLiquidationFolio()
        {
            // Row 0 must already exist through AddLiquidationFolio or a load, otherwise Rows[0]
            // throws. A new folio also renames the target file, and a file saved under the old
            // folio is left in place.
            this.movementsStructure.Tables["LiquidationFolio"].Rows[0]["Folio"] = this.liquidationFolio;
            string Path = FunctionStatic.ReadIni("VTA EN RUTA", "PATHXML", Application.StartupPath);
            this.SaveFile(Path + "\\");
        }
        /************ Actualizamos uan visita *************/
        public void UpdateVisit(int rowNumber)
        {
            // rowNumber is a position in the Visits table, such as the one GetNumberRowVisit
            // returns. If it is out of range, the first assignment throws and nothing changes or
            // is saved.
            this.movementsStructure.Tables["Visits"].Rows[rowNumber]["IdVisit"] = this.idVisit;
            this.movementsStructure.Tables["Visits"].Rows[rowNumber]["IdClient"] = this.idClient;
            this.movementsStructure.Tables["Visits"].Rows[rowNumber]["IdSeller"] = this.idSeller;
            this.movementsStructure.Tables["Visits"].Rows[rowNumber]["VisitDate"] = this.visitDate.ToString("dd/MMM/yyyy");
            this.movementsStructure.Tables["Visits"].Rows[rowNumber]["ArrivalHour"] = this.arrivalHour.ToString("HH:mm:ss");
            this.movementsStructure.Tables["Visits"].Rows[rowNumber]["ExitHour"] = this.exitHour.ToString("HH:mm:ss");
            this.movementsStructure.Tables["Visits"].Rows[rowNumber]["Report"] = this.report;
            this.movementsStructure.Tables["Visits"].Rows[rowNumber]["Note"] = this.note;
            this.movementsStructure.Tables["Visits"].Rows[rowNumber]["MovementNumber"] = this.movementsCount;
            string Path = FunctionStatic.ReadIni("VTA EN RUTA", "PATHXML", Application.StartupPath);
            this.SaveFile(Path + "\\");
        }
        /************ Actualizamos un movimiento *************/
        public void UpdateMovement(int rowNumber)
        {
            // PaymentForm is cleared first and only the Sale case sets it again. SaleAmount is
            // written, then cleared again for ArticleChange and ArticleReturn. For example, a
            // CollectMoney movement paid in cash ends with MovementType 3, IdMovement set to
            // paymentFolio, SaleAmount kept and PaymentForm empty.
            this.movementsStructure.Tables["Movements"].Rows[rowNumber]["IdVisit"] = this.idVisit;
            this.movementsStructure.Tables["Movements"].Rows[rowNumber]["SaleAmount"] = this.saleAmount;
            this.movementsStructure.Tables["Movements"].Rows[rowNumber]["PaymentForm"] = DBNull.Value;
            // Stores the type as a number (Sale 1, Order 2, CollectMoney 3, ArticleReturn 4,
            // ArticleChange 5), as AddNewMovement does.
            switch (this.movementType)
            {
                case MovementsType.ArticleChange:
                    this.movementsStructure.Tables["Movements"].Rows[rowNumber]["MovementType"] = 5;
                    this.movementsStructure.Tables["Movements"].Rows[rowNumber]["IdMovement"] = this.articleChangeFolio;
                    this.movementsStructure.Tables["Movements"].Rows[rowNumber]["SaleAmount"] = DBNull.Value;
                    break;
                case MovementsType.ArticleReturn:
                    this.movementsStructure.Tables["Movements"].Rows[rowNumber]["MovementType"] = 4;
                    this.movementsStructure.Tables["Movements"].Rows[rowNumber]["IdMovement"] = this.articleReturnFolio;
                    this.movementsStructure.Tables["Movements"].Rows[rowNumber]["SaleAmount"] = DBNull.Value;
                    break;
                case MovementsType.CollectMoney:
                    this.movementsStructure.Tables["Movements"].Rows[rowNumber]["MovementType"] = 3;
                    this.movementsStructure.Tables["Movements"].Rows[rowNumber]["IdMovement"] = this.paymentFolio;
                    break;
                case MovementsType.Order:
                    this.movementsStructure.Tables["Movements"].Rows[rowNumber]["MovementType"] = 2;
                    this.movementsStructure.Tables["Movements"].Rows[rowNumber]["IdMovement"] = this.orderFolio;
                    break;
                case MovementsType.Sale:
                    this.movementsStructure.Tables["Movements"].Rows[rowNumber]["MovementType"] = 1;
                    this.movementsStructure.Tables["Movements"].Rows[rowNumber]["IdMovement"] = this.saleFolio;
                    this.movementsStructure.Tables["Movements"].Rows[rowNumber]["PaymentForm"] = (paymentForm == PaymentsForms.Cash) ? 0 : 1;
                    break;
            }
            // The file is rewritten after every update, so the saved XML always reflects the last
            // change.
            string Path = FunctionStatic.ReadIni("VTA EN RUTA", "PATHXML", Application.StartupPath);
            this.SaveFile(Path + "\\");
        }
        /************ Actualizamos los pagos *************/
        public void UpdatePayment(int rowNumber)
        {
            // rowNumber is a position in PaymentRows. The row takes the current idMovement,
            // debtFolio and debtAmount fields, not values from a table.
            this.movementsStructure.Tables["PaymentRows"].Rows[rowNumber]["IdMovement"] = this.idMovement;
            this.movementsStructure.Tables["PaymentRows"].Rows[rowNumber]["DebtFolio"] = this.debtFolio;
            this.movementsStructure.Tables["PaymentRows"].Rows[rowNumber]["DebtAmount"] = this.debtAmount;
            string Path = FunctionStatic.ReadIni("VTA EN RUTA", "PATHXML", Application.StartupPath);
            this.SaveFile(Path + "\\");
        }

        /************ Generamos archivo XML *************/
        public void SaveFile()
        {
            // Uses a relative file name, so the file lands in the process's current directory
            // rather than the INI directory.
            movementsStructure.WriteXml(this.liquidationFolio + ".Xml");
        }
         public void SaveFile(string Path)
        {
            // Path must end with a separator, because the file name is appended directly: "out\\"
            // with folio "L7" gives "out\\L7.Xml". A missing directory is created.
            if (!System.IO.Directory.Exists(Path))
            {
                System.IO.Directory.CreateDirectory(Path);
            }
            // Any earlier file for this folio is removed, so a write always starts from an absent
            // file.
            if (System.IO.File.Exists(Path + this.liquidationFolio + ".Xml"))
            {
                System.IO.File.Delete(Path + this.liquidationFolio + ".Xml");

            }
            // WriteXml with only a file name writes the data without an inline schema, so reading
            // it back relies on the tables the loading DataSet already has.
            movementsStructure.WriteXml(Path + this.liquidationFolio + ".Xml");
        }
        public DataRow GetVisit(string idVisit)
        {
            // Linear scan comparing IdVisit as text. It returns the first matching row, or null
            // when no row matches.
            DataRow returnRow= null;
            foreach( DataRow tmpVisit in movementsStructure.Tables["Visits"].Rows)
            {
                if (tmpVisit["IdVisit"].ToString() == idVisit)
                {
                    returnRow = tmpVisit;
                    break;
                }
            }
            return returnRow;
        }
        public short GetNumberRowVisit(string idVisit)
        {
            // Returns the index of the first matching visit. When nothing matches it returns the
            // row count, one past the last row. For example, with visits A, B and C, "B" gives 1
            // and "Z" gives 3, and UpdateVisit(3) would then throw.
            short rowIndex = 0;
            foreach (DataRow tmpVisit in movementsStructure.Tables["Visits"].Rows)
            {
                if (tmpVisit["IdVisit"].ToString() == idVisit)
                {
                    break;
                }
                rowIndex++;
            }
            return rowIndex;
        }
        /************ Cargamos archivo XML*************/
        public void LoadXml(String Path)
        {
            // Does nothing if no file exists for the current liquidationFolio. Only the
            // LiquidationFolio rows are cleared before reading. ReadXml appends to the existing
            // tables, so visits, movements and other rows already in memory stay alongside the
            // loaded ones.
            if (System.IO.File.Exists(Path + this.liquidationFolio + ".Xml"))
            {
                if (this.movementsStructure.Tables["LiquidationFolio"].Rows.Count >= 1)
                {
                    this.movementsStructure.Tables["LiquidationFolio"].Rows.Clear();
                }

                this.movementsStructure.ReadXml(Path + this.liquidationFolio + ".Xml");
                // Both counts are taken after the read, so they include rows that were in memory
                // before the load.
                this.movementsNumber = this.movementsStructure.Tables["Movements"].Rows.Count;
                this.visitsNumber = this.movementsStructure.Tables["Visits"].Rows.Count;
            }
        }
        public void LoadXml(DataSet DS)
        {
            // Clears the LiquidationFolio rows of the DataSet that is about to be replaced, so the
            // clear has no effect on DS itself.
            if (this.movementsStructure.Tables["LiquidationFolio"].Rows.Count >= 1)
            {
                this.movementsStructure.Tables["LiquidationFolio"].Rows.Clear();
            }

            // DS is held by reference, so later Add and Update calls change the caller's DataSet.
            // DS must have Movements and Visits tables, or the counts below throw.
            this.movementsStructure = DS;
            this.movementsNumber = this.movementsStructure.Tables["Movements"].Rows.Count;
            this.visitsNumber = this.movementsStructure.Tables["Visits"].Rows.Count;
        }

        public DataSet VRFileSchema()
        {
            // Rebuilds the empty structure, discarding every row currently held. It returns the
            // live DataSet, so the caller's changes to it also affect this instance.
            this.CreateStructureMovements();
            return this.movementsStructure;
        }
    }
}
