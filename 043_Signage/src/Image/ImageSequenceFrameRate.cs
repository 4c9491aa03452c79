/*
 * The supported image sequence frame rates, where each value equals its frames per second.
 */
namespace Signage.Image {
   public enum ImageSequenceFrameRate {
      Fps5 = 5,
      Fps10 = 10,
      Fps12 = 12,
      Fps15 = 15,
      Fps20 = 20,
      Fps30 = 30
   }
}
