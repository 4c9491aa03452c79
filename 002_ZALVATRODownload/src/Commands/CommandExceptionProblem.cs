/*
 * Wraps an exception as a per-machine command problem. The exception's message is the only display
 * parameter, and the message is also the string form, with "Error" used when there is no
 * exception.
 */
using System;
using System.Collections.Generic;

namespace ZalvaTro.Download.Commands
{
    public class CommandExceptionProblem : CommandProblem
    {
        public CommandExceptionProblem(Exception ex)
        {
            Exception = ex;
        }

        public override IList<string> GetDisplayParameters()
        {
            return new List<string> { Exception.Message };
        }

        public Exception Exception { get; private set; }

        /// <summary>
        /// Two instances are equal when their wrapped exceptions are equal. The type check on the
        /// argument comes first, and a reference match returns true before the exceptions are
        /// compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is CommandExceptionProblem)) return false;

            if (this == obj) return true;

            var casted = (CommandExceptionProblem)obj;
            return casted.Exception.Equals(Exception);
        }

        public override int GetHashCode()
        {
            int returnValue = typeof(CommandExceptionProblem).GetHashCode();

            if (Exception != null)
            {
                returnValue ^= Exception.GetHashCode();
            }

            return returnValue;
        }

        public override string ToString()
        {
            return Exception?.Message ?? "Error";
        }
    }
}
