namespace BelvaLix.Membership.Configuration
{
    /// <summary>
    /// How SqlUserProvider stores passwords: an MD5 hash, or the plain text.
    /// </summary>
    public enum PasswordEncrypt
    {
        None,
        MD5
    }
}
