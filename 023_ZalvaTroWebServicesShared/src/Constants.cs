/*
 * Holds two lowercase header names as shared read-only strings.
 */
namespace ZalvaTro.WebServicesShared
{
    public static class Constants
    {
        public static readonly string HeaderPlayerPublicId = "playerpublicid";
        public static readonly string HeaderWhenTaken = "whentaken";
    }
}
