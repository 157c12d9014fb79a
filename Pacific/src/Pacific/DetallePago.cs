/*
 * Holds one payment detail: an amount paid and the reference folio it applies to, both changeable
 * after construction. ToString joins the two with one space, and a null folio makes it throw.
 */
namespace Pacific
{
    public class DetallePago
    {
        private decimal abono;
        private string folioReferencia = "";

        public DetallePago(decimal abono, string folioReferencia)
        {
            this.abono = abono;
            this.folioReferencia = folioReferencia;
        }
        public decimal Abono
        {
            get { return abono; }
            set { abono = value; }
        }
        public string FolioReferencia
        {
            get { return folioReferencia; }
            set { folioReferencia = value; }
        }
        public override string ToString()
        {
            return abono.ToString() + " " + folioReferencia.ToString();
        }
    }
}
