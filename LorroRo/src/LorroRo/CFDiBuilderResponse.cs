namespace LorroRo
{
    /// <summary>Outcome of stamping a pre-invoice: the stamped XML, or the EI/INVOICES/INVOICE error XML and its message.</summary>
    public class CFDiBuilderResponse
    {
        public bool ProcesoExitoso { get; set; }
        public string XmlResponse { get; set; }
        public string ErrorMessage { get; set; }
    }
}
