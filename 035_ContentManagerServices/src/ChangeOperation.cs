/*
 * Four change kinds with explicit integer values 0 to 3, so each keeps its number even if the
 * members are reordered.
 */
namespace ContentManager.Services
{
    public enum ChangeOperation
    {
        Add = 0,
        Delete = 1,
        Update = 2,
        IntentionallyIgnored = 3
    }
}
