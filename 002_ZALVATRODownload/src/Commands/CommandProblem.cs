/*
 * Base of per-machine command problems; by default it supplies no display parameters.
 */
using System.Collections.Generic;

namespace ZalvaTro.Download.Commands
{
    public abstract class CommandProblem
    {
        public virtual IList<string> GetDisplayParameters() => new List<string>();
    }
}
