/*
 * Records that a machine's player platform rejects some of the requested commands. The platform
 * and the set of command names make up both the display parameters and the values compared for
 * equality.
 */
using ContentManager.DataModel;
using System.Collections.Generic;

namespace ZalvaTro.Download.Commands
{
    public class CommandUnsupportedCommandsProblem : CommandProblem
    {
        public CommandUnsupportedCommandsProblem(PlayerPlatform platform, IEnumerable<string> unsupportedCommands)
        {
            PlayerPlatform = platform;
            // Copying into a HashSet drops duplicate names, so two lists that differ only by
            // repeats produce equal problems.
            UnsupportedCommands = new HashSet<string>(unsupportedCommands);
        }

        private PlayerPlatform PlayerPlatform { get; set; }
        private ISet<string> UnsupportedCommands { get; set; }

        public override IList<string> GetDisplayParameters()
        {
            var returnValue = new List<string> {PlayerPlatform.ToString()};

            returnValue.AddRange(UnsupportedCommands);

            return returnValue;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is CommandUnsupportedCommandsProblem)) return false;

            if (this == obj) return true;

            var casted = (CommandUnsupportedCommandsProblem)obj;

            if (this.PlayerPlatform != casted.PlayerPlatform) return false;

            // Equal counts plus one-way containment prove the two sets are equal, since neither
            // set holds duplicates.
            if (UnsupportedCommands.Count != casted.UnsupportedCommands.Count) return false;

            foreach (var command in UnsupportedCommands)
            {
                if (!casted.UnsupportedCommands.Contains(command)) return false;
            }

            return true;
        }

        /// <summary>
        /// XOR over the command hashes ignores order, which matches the order-free Equals; each
        /// name's hash is mixed in once because the set has no repeats.
        /// </summary>
        public override int GetHashCode()
        {
            var returnValue = typeof(CommandUnsupportedCommandsProblem).GetHashCode() ^ PlayerPlatform.GetHashCode();

            foreach (var command in UnsupportedCommands)
            {
                returnValue ^= command.GetHashCode();
            }

            return returnValue;
        }

        public override string ToString()
        {
            return "Unsupported commands";
        }
    }
}
