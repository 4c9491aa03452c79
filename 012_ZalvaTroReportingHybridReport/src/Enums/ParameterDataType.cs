/*
 * Type categories a report parameter's value can take.
 */
namespace ZalvaTro.Reporting.HybridReport.Enums
{
    public enum ParameterDataType
    {
        Boolean,
        DateTime,
        Float,
        Integer,
        String
    }
}
