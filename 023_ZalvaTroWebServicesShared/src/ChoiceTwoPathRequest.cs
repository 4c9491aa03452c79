/*
 * Carries a directory choice with an old and a new path in one request.
 */
namespace ZalvaTro.WebServicesShared
{
    public class ChoiceTwoPathRequest
    {
        public DirectoryChoice Choice { get; set; }
        public string OldPath { get; set; }
        public string NewPath { get; set; }
    }
}
