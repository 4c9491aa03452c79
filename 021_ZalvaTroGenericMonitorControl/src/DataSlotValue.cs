/*
 * Holds one generated value for a data slot: placeholder, slot name, encoding type, raw bytes,
 * target text with its approximation, and generation notes or an error.
 */
namespace ZalvaTro.GenericMonitorControl
{
    public struct DataSlotValue
    {
        public string Placeholder { get; }
        public ValueEncodingType ValueType { get; }
        public string DataSlotName { get; }
        public byte[] ValueBytes { get; }
        public string TargetValue { get; }
        /// <summary>
        /// Because this is a struct, setting this or GenerationError on a copy leaves the original
        /// unchanged.
        /// </summary>
        public string TargetValueApproximated { get; set; }
        public string GenerationInfo { get; }
        public string GenerationError { get; set; }

        /// <summary>
        /// Parameters run slot name before value type, unlike the properties. The target value,
        /// generation info and generation error may be passed as null.
        /// </summary>
        public DataSlotValue(
            string placeholder,
            string valueSlotName,
            ValueEncodingType valueType,
            byte[] valueBytes,
            string? targetValue,
            string targetValueApproximated,
            string? generationInfo,
            string? generationError)
        {
            Placeholder = placeholder;
            DataSlotName = valueSlotName;
            ValueType = valueType;
            ValueBytes = valueBytes;
            TargetValue = targetValue;
            TargetValueApproximated = targetValueApproximated;
            GenerationInfo = generationInfo;
            GenerationError = generationError;
        }
    }
}
