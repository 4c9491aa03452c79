/*
 * Event data whose Username and Password subscribers fill in and the raiser then reads back.
 */
using System;

namespace ZalvaTro.PlayerViewChrome
{
    public class AuthCredentialsEventArgs : EventArgs
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
