/*
 * Event data whose settable Username and Password start out null, for a handler to fill in.
 */
using System;

namespace ContentManager.Loader;
public class ShowCredentialsDialogEventArgs : EventArgs
{
    public ShowCredentialsDialogEventArgs()
    {
    }

    public String Username { get; set; }
    public String Password { get; set; }
}
