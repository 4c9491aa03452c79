// Stand-in for SecureBlackbox's string list (not served by any registry): the type of the keyboard-interactive
// prompts and responses the SSH client hands its caller.
using System.Collections.Generic;

namespace SBStringList
{
    public class TElStringList : List<string>
    {
    }
}
