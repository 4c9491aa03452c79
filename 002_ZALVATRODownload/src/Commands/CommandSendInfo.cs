using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;

namespace ZalvaTro.Download.Commands
{
    /// <summary>
    /// Describes a command sent to a machine.
    ///
    /// Currently only the machine uploaded to is described, but the event handlers get a reference to the instance;
    /// additional fields can be added in the future if necessary.
    /// </summary>
    public class CommandSendInfo
    {
        /// <summary>
        /// The command list is copied so later changes to the source do not change what handlers
        /// see.
        /// </summary>
        internal CommandSendInfo(Machine machine, IEnumerable<PlayerCommand> commands)
        {
            if (machine == null)
            {
                throw new ArgumentNullException("machine");
            }

            Machine = machine;
            Commands = commands == null ? null : commands.ToList();
        }

        /// <summary>
        /// Machine the command set is associated with.
        /// </summary>
        public readonly Machine Machine;

        /// <summary>
        /// Set or get the set of commands for this send operation.
        /// </summary>
        public IEnumerable<PlayerCommand> Commands { get; set; }
    }
}
