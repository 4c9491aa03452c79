/*
 * Adds nothing to PlayerCommandRs232, inheriting its display type, port and ID attributes.
 */
namespace ContentManager.DataModel
{
    public class PlayerCommandDisplayOff : PlayerCommandRs232
    {
    }
}
