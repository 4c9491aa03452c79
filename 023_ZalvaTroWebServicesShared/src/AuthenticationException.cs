namespace ZalvaTro.WebServicesShared
{
    /// <summary>
    /// Raised in place of ZalvatroServicesException when the reported status code names an
    /// authentication failure.
    /// </summary>
    public class AuthenticationException : ZalvatroServicesException
    {
        public AuthenticationException(string errorCode, string message) : base(errorCode, message)
        {
        }
    }

}
