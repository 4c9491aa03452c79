/*
 * Region subclass that starts with text scrolling switched on.
 */
namespace ContentManager.DataModel
{
	public class ScrollingFormatTemplateRegion : FormatTemplateRegion
	{
		public ScrollingFormatTemplateRegion()
		{
			ScrollsText = true;
		}
	}
}
