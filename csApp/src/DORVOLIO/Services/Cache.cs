namespace DORVOLIO.Services
{
    /// <summary>
    /// Declares no members, so it carries no state or behaviour of its own.
    /// </summary>
    public class Cache
    { }
}
