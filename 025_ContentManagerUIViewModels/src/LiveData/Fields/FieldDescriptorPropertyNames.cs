/*
 * Field descriptor property names held as spaced labels such as "Align Functions" and "Size
 * Behavior"; a lookup by string must use this exact text.
 */
namespace ContentManager.UI.ViewModels.LiveData.Fields;

public static class FieldDescriptorPropertyNames
{
   #region Constants

   public const string AlignFunctionsPropertyName = "Align Functions";
   public const string AlignmentPropertyName = "Alignment";
   public const string AnchorPropertyName = "Anchor";
   public const string EffectPropertyName = "Effect";
   public const string FieldFunctionsPropertyName = "Field Functions";
   public const string FontPropertyName = "Font";
   public const string FramePropertyName = "Frame";
   public const string LabelPropertyName = "Label";
   public const string LeadingPropertyName = "Leading";
   public const string LocationPropertyName = "Location";
   public const string SizeBehaviorPropertyName = "Size Behavior";
   public const string SizePropertyName = "Size";
   public const string TextFormatVariablePropertyName = "Text Format Variable";
   /// <summary>
   /// Unlike the others, this value is not a spaced label but "TextProperty".
   /// </summary>
   public const string TextPropertyName = "TextProperty";

   #endregion
}
