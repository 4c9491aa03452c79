/*
 * Read-only input change: translation, scale and expansion per axis, plus a single rotation value.
 */
namespace ZalvaTro.Contracts.Gestures
{
    public interface IInputDelta
    {
        double TranslationX { get; }
        double TranslationY { get; }
        double Rotation { get; }
        double ScaleX { get; }
        double ScaleY { get; }
        double ExpansionX { get; }
        double ExpansionY { get; }
    }
}
