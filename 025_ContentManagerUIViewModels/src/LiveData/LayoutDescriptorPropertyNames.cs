/*
 * Layout descriptor property names held as spaced labels, so a lookup by string must match the
 * text exactly, including the hyphens in "Group-By Band" and "Band Multi-Highlight".
 */
namespace ContentManager.UI.ViewModels.LiveData;

public static class LayoutDescriptorPropertyNames
{
   #region Constants

   public const string BackgroundColorPropertyName = "Background Color";
   /// <summary>
   /// Both background constants say Url in their names, but their values say Image.
   /// </summary>
   public const string BackgroundUrlPropertyName = "Background Image";
   public const string BusyBackgroundUrlPropertyName = "Busy Background Image";
   public const string GroupByBandInfoPropertyName = "Group-By Band";
   public const string HeaderSpacingPropertyName = "Header Spacing";
   /// <summary>
   /// The value drops the "Is" and "Enabled" parts of the constant name.
   /// </summary>
   public const string IsBandMultiHighlightEnabledPropertyName = "Band Multi-Highlight";
   public const string ItemBandSizePropertyName = "Item Band Size";
   public const string ItemBandSpacingPropertyName = "Item Band Spacing";
   public const string LayoutBehaviorPropertyName = "Band Layout Behavior";
   public const string MarginsPropertyName = "Margins";
   /// <summary>
   /// The value reads "Rows Per Page" although the constant is named PageRows.
   /// </summary>
   public const string PageRowsPropertyName = "Rows Per Page";
   public const string PagingBehaviorPropertyName = "Paging Behavior";
   public const string RowButtonsPropertyName = "Row Buttons";
   public const string WeatherArrangementPropertyName = "Weather Arrangement";
   public const string WeatherShadingPropertyName = "Weather Shading";

   #endregion
}
