/*
 * Contract for starting gesture handling on an element from given start information.
 */
namespace ZalvaTro.Contracts.Gestures
{
    public interface IGestureProvider
    {
        void Start(IGestureStartInfo info, object element);
    }
}
