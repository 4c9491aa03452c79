namespace ZalvaTro.Wayfinding.Spine;

/// <summary>
/// A rule that is met or not. ZalvaTro.Download's LiveDataEvaluator imports this namespace and keeps
/// its boolean results consistent with SpineRule.IsMet().
/// </summary>
public abstract class SpineRule
{
    public abstract bool IsMet();
}
