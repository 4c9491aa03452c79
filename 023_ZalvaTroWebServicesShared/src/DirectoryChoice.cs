namespace ZalvaTro.WebServicesShared
{
    public enum DirectoryChoice
    {
        Deployment = 0,
        Upload = 1,
        LogErrors = 2,
    }
}
