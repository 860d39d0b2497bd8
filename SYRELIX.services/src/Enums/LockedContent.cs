namespace SYRELIX.services.Enums
{
    /// <summary>
    /// Access level of the locked content, as LockedContentService keeps it: 0 locked, 1 the
    /// authorized user, 2 the expert.
    /// </summary>
    public enum LockedContent
    {
        Locked = 0,
        AuthorizedUser = 1,
        Expert = 2
    }
}
