/*
 * Easing modes as bit values, where EaseInOut combines both bits into the value 3.
 */
namespace Signage {
   public enum AnimationEasingMode { 
      None = 0,
      EaseIn = 1 << 0,
      EaseOut = 1 << 1,
      EaseInOut = EaseIn | EaseOut
   }
}
