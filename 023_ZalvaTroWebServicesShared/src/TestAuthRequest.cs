namespace ZalvaTro.WebServicesShared
{
    public class TestAuthRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
