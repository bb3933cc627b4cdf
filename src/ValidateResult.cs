namespace BelvaLix.Membership
{
    /// <summary>
    /// The answer of a privilege check; Undefined means no rule matched.
    /// </summary>
    public enum ValidateResult
    {
        Allow,
        Deny,
        Undefined
    }
}
