namespace Pacific
{
    /// <summary>
    /// How a route sale is paid; the number is the PaymentForm written to the route file.
    /// </summary>
    public enum PaymentsForms
    {
        Cash = 0,
        Credit = 1
    }
}
