/*
 * Carries a directory choice and one path within it as a request.
 */
namespace ZalvaTro.WebServicesShared
{
    public class ChoicePathRequest
    {
        public DirectoryChoice Choice { get; set; }
        public string Path { get; set; }
    }
}
