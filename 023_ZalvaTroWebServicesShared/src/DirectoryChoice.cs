namespace ZalvaTro.WebServicesShared
{
    public enum DirectoryChoice
    {
        Deployment = 0,
        Upload = 1,
        LogErrors = 2,
        RootedDirectory = 3,
        // The same folder under the name the log client uses.
        Log = LogErrors,
    }
}
