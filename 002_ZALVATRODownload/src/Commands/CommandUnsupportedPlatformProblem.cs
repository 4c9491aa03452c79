/*
 * Records that a machine's player platform cannot take commands at all. The platform is the only
 * display parameter and the only field compared in Equals, and the hash combines the type's hash
 * with the platform's.
 */
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ZalvaTro.Download.Commands
{
    public class CommandUnsupportedPlatformProblem : CommandProblem
    {
        public CommandUnsupportedPlatformProblem(PlayerPlatform platform)
        {
            PlayerPlatform = platform;
        }

        private PlayerPlatform PlayerPlatform { get; set; }

        public override IList<string> GetDisplayParameters()
        {
            return new List<string> {PlayerPlatform.ToString()};
        }

        public override bool Equals(object obj)
        {
            if (!(obj is CommandUnsupportedPlatformProblem)) return false;

            if (this == obj) return true;

            return this.PlayerPlatform == ((CommandUnsupportedPlatformProblem)obj).PlayerPlatform;
        }

        public override int GetHashCode()
        {
            return typeof(CommandUnsupportedPlatformProblem).GetHashCode() ^ PlayerPlatform.GetHashCode();
        }

        public override string ToString()
        {
            return "Unsupported platform";
        }
    }
}
