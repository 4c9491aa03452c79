/*
 * Three lock actions, none, lock or unlock, numbered by default from zero.
 */
namespace ContentManager.Services.WebApiDataService
{
    public enum LockOperation
    {
        None,
        Lock,
        Unlock,
    }
}
