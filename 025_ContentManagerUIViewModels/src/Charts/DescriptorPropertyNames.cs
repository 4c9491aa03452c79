/*
 * Chart descriptor property names; each value equals its constant name without the PropertyName
 * suffix, e.g. "ChartTitle".
 */
namespace ContentManager.UI.ViewModels.Charts;

public static class DescriptorPropertyNames
{
   #region Constants

   public const string BackgroundColorPropertyName = "BackgroundColor";
   public const string ChartTitlePropertyName = "ChartTitle";
   public const string ChartSubtitlePropertyName = "ChartSubtitle";
   public const string BaseFontPropertyName = "BaseFont";
   public const string LegendPropertyName = "Legend";

   #endregion
}
