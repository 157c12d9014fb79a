namespace Pacific
{
    /// <summary>
    /// Layout of the "Ventas por Ruta" report: one line per document (Detallado), per route (Resumido),
    /// or a single line of totals (Global).
    /// </summary>
    public enum TypeReport
    {
        Detallado,
        Resumido,
        Global
    }
}
