namespace ContentManager.DataModel
{
    /// <summary>
    /// Name keys of the external properties that several levels share (see ExternalPropertyAttribute.NameKey).
    /// Each key is "property_" followed by the property name in camel case.
    /// </summary>
    public static class ExternalProperties
    {
        public const string BandGap = "property_bandGap";
        public const string BandHeight = "property_bandHeight";
        public const string BandWidth = "property_bandWidth";
        public const string BuiltInData = "property_builtInData";
        public const string DayOffset = "property_dayOffset";
        public const string DetailFieldName = "property_detailFieldName";
        public const string DetailRule = "property_detailRule";
        public const string FieldName = "property_fieldName";
        public const string Height = "property_height";
        public const string HighlightedItemData = "property_highlightedItemData";
        public const string Interactivity = "property_interactivity";
        public const string LayoutConstraints = "property_layoutConstraints";
        public const string LiteralValue = "property_literalValue";
        public const string MasterFieldName = "property_masterFieldName";
        public const string MasterRule = "property_masterRule";
        public const string MultiHighlightEnabled = "property_multiHighlightEnabled";
        public const string PaginationAnimation = "property_paginationAnimation";
        public const string PaginationAnimationDuration = "property_paginationAnimationDuration";
        public const string PaginationPageDuration = "property_paginationPageDuration";
        public const string TimeOffset = "property_timeOffset";
        public const string UseMasterRecord = "property_useMasterRecord";
        public const string Variable = "property_variable";
        public const string Width = "property_width";
    }
}
