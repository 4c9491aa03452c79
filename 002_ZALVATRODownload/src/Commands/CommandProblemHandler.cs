using System.Collections.Generic;
using ContentManager.DataModel;

namespace ZalvaTro.Download.Commands
{
    /// <summary>
    /// Keeps at most one problem per machine, shared by the senders that may run on worker threads.
    /// </summary>
    public class CommandProblemHandler
    {
        public CommandProblemHandler()
        {
            _problems = new Dictionary<Machine, CommandProblem>();
        }

        /// <summary>
        /// Add a problem to a machine
        /// </summary>
        public void AddProblem(Machine machine, CommandProblem problem)
        {
            // Locked because local sends report from pool threads; a later problem replaces an
            // earlier one for the same machine.
            lock (_problems)
            {
                _problems[machine] = problem;
            }
        }

        /// <summary>
        /// Get the problem associated with a machine.
        ///
        /// If the machine is not in the collection Null will be returned.
        /// </summary>
        public CommandProblem ProblemFor(Machine machine)
        {
            // The lock guards only the lookup; the returned problem itself is not copied.
            lock (_problems)
            {
                if (_problems.TryGetValue(machine, out var returnValue))
                {
                    return returnValue;
                }
            }

            return null;
        }

        private readonly Dictionary<Machine, CommandProblem> _problems;
    }
}
