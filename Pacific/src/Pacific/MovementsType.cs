namespace Pacific
{
    /// <summary>
    /// Kind of a handheld movement; the number is the MovementType written to the route file.
    /// </summary>
    public enum MovementsType
    {
        Sale = 1,
        Order = 2,
        CollectMoney = 3,
        ArticleReturn = 4,
        ArticleChange = 5
    }
}
