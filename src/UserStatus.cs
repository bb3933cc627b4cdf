namespace BelvaLix.Membership
{
    /// <summary>
    /// A user's status, stored as an int in the Status column.
    /// </summary>
    public enum UserStatus
    {
        Normal
    }
}
