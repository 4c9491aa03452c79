/*
 * Sign-in regions; the explicit values fix each member's integer regardless of declaration order.
 */
namespace ContentManager.UI;

public enum LoginRegion
{
    Usa = 0,
    Europe = 1,
    Apac = 2
}
