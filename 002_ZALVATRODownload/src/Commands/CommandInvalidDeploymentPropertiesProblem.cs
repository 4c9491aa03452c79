/*
 * Problem recorded for a machine whose remote connection properties fail validation. It carries no
 * data, so every instance equals every other and all instances share one hash code.
 */
namespace ZalvaTro.Download.Commands
{
    public class CommandInvalidDeploymentPropertiesProblem : CommandProblem
    {
        public override bool Equals(object obj)
        {
            if (!(obj is CommandInvalidDeploymentPropertiesProblem)) return false;

            return true;
        }

        public override int GetHashCode()
        {
            return typeof(CommandInvalidDeploymentPropertiesProblem).GetHashCode();
        }

        public override string ToString()
        {
            return "Invalid deployment properties";
        }
    }
}
