namespace Bentley.ProjectWise.PowerShell.Common
{
    /// <summary>
    /// The kind of a user account: Windows (W) and logical (D) accounts, Synced with an identity
    /// provider (S), Standard, and FederatedIdentity for accounts with an identity row.
    /// </summary>
    public enum UserType
    {
        Standard,
        Logical,
        Windows,
        Synced,
        FederatedIdentity
    }
}
