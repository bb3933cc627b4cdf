namespace BelvaLix.Membership
{
    /// <summary>
    /// The outcome of adding a user; UserRepeat means the UserID already exists.
    /// </summary>
    public enum CreateUserStatus
    {
        Succeed,
        UserRepeat
    }
}
