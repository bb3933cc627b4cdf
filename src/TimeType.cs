namespace BelvaLix.Membership
{
    /// <summary>
    /// The time column that SqlUserProvider.GetUsers(begin, end, timeType) compares; each name is
    /// a column of the [User] table.
    /// </summary>
    public enum TimeType
    {
        RegisterTime,
        LastLoginTime,
        LastUpdateTime
    }
}
