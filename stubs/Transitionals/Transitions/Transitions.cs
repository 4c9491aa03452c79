// Stand-in for the named transitions of the Transitionals library (not served by any registry): each is the plain
// cut of the stand-in Transition base.
namespace Transitionals.Transitions
{
    public class CheckerboardTransition : Transition { }
    public class DiagonalWipeTransition : Transition { }
    public class DiamondsTransition : Transition { }
    public class DoorTransition : Transition { }
    public class DotsTransition : Transition { }
    public class DoubleRotateWipeTransition : Transition { }
    public class ExplosionTransition : Transition { }
    public class FadeAndBlurTransition : Transition { }
    public class FadeAndGrowTransition : Transition { }
    public class FlipTransition : Transition { }
    public class HorizontalBlindsTransition : Transition { }
    public class HorizontalWipeTransition : Transition { }
    public class MeltTransition : Transition { }
    public class PageTransition : Transition { }
    public class RollTransition : Transition { }
    public class RotateTransition : Transition { }
    public class RotateWipeTransition : Transition { }
    public class StarTransition : Transition { }
    public class VerticalBlindsTransition : Transition { }
    public class VerticalWipeTransition : Transition { }
}
