namespace Pacific
{
    /// <summary>
    /// Movement type of a concept, kept by its name in tblConceptos.TIP_MOV (ManagerConceptos.GetConceptos
    /// concatenates the name into its query): the types the books of this library write.
    /// </summary>
    public enum TypeMovimiento
    {
        EALM,   // warehouse entry (Almacenista)
        SALM,   // warehouse output (Almacenista)
        CCLI,   // charge to a customer (sale note)
        ACLI,   // customer credit or payment
        CLIQ,   // charge to a courier or seller (tblMovRepartidor, tblMovVendedor)
        ALIQ    // payment of a courier or seller (Liquidador.AddPagos)
    }
}
