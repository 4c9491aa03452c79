/*
 * Frame shapes for formatted text: rectangle, square, ellipse and circle.
 */
namespace Signage {
   public enum TextFormatFrameType { 
      Rectangle,
	  Square,
      Ellipse,
	  Circle
   }
}
