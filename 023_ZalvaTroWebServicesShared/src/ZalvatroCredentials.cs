namespace ZalvaTro.WebServicesShared
{
    /// <summary>
    /// Container for user name, password and company.
    /// </summary>
    public class ZalvatroCredentials
    {
        /// <summary>
        /// User name.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Company.
        /// </summary>
        public string Company { get; set; }

        public string CompleteUsername()
        {
            if (!string.IsNullOrWhiteSpace(Company))
            {
                return Company + "\\" + UserName;
            }

            return UserName;
        }
    }
}
