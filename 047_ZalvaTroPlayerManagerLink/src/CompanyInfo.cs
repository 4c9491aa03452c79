namespace ZalvaTro.PlayerManagerLink
{
    /// <summary>
    /// Provides general information about the company.
    /// </summary>
    public static class CompanyInfo
    {
        /// <summary>
        /// Gets the company name. 
        /// </summary>
        public static string Company { get; } = "Example Displays, LLC";

        /// <summary>
        /// Gets the company's primary URL.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This property is primarily intended to be used to point
        /// the user to the website to find more information.
        /// </para>
        /// </remarks>
        public static string WebsiteUrl { get; } = "http://www.exampledisplays.example";
    }
}
