/*
 * Chooses whether encryption is tied to the current user or to the machine.
 */
namespace ContentManager.UI.Utilities
{
    public enum EncryptionScope
    {
        User,
        Machine
    }
}
