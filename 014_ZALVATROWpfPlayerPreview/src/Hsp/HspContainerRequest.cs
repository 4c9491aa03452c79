/*
 * Declares an abstract base type with no members, state or behavior.
 */
namespace ZALVATRO.WpfPlayerPreview.Hsp;

public abstract class HspContainerRequest
{
}
