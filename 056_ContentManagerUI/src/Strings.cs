namespace ContentManager.UI
{
    /// <summary>
    /// Message texts shared with the programs built on this library (the loader's message box defaults).
    /// </summary>
    public static class Strings
    {
        public const string UnexpectedError = "An unexpected error occurred.";
        public const string HumanErrorTitle = "Error";
    }
}
