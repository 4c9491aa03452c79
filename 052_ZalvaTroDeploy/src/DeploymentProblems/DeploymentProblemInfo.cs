/*
 * Copies a DeploymentProblem into readonly fields so that problems can be compared and hashed by
 * value rather than by reference. Resolutions are kept as their runtime types, not as instances,
 * so two snapshots match when they offer the same kinds of resolution. Equals, ==, and GetHashCode
 * all work over the same eight fields through EqualsHelpers.
 */
using System;
using System.Collections.Generic;
using ZalvaTro.Base;

namespace ZalvaTro.Deploy.DeploymentProblems
{
    public class DeploymentProblemInfo
    {
        public readonly ContentManager.DataModel.Machine Machine;
        public readonly string SourceText;
        public readonly string Description;
        public readonly int Severity;
        public readonly IEnumerable<Type> PossibleResolutions;
        public readonly IEnumerable<string> DisplayParameters;
        public readonly Type SelectedResolution;
        public readonly Type ProblemType;

        public DeploymentProblemInfo(DeploymentProblem problem)
        {
            Machine = problem.TargetPlayer;
            SourceText = problem.SourceText;
            // This field holds the problem's ToString() text, which is its short title, not the
            // value of its Description property.
            Description = problem.ToString();
            Severity = problem.Severity;
            var displayParameters = problem.GetDisplayParameters();
            // A null parameter list becomes an empty one, so a problem without parameters is
            // stored with an empty list.
            DisplayParameters = displayParameters != null
                ? new List<string>(displayParameters)
                : new List<string>();

            ProblemType = problem.GetType();
            var possibleResolutions = new List<Type>();
            foreach (var resolution in problem.PossibleResolutions)
            {
                possibleResolutions.Add(resolution.GetType());
            }
            PossibleResolutions = possibleResolutions;
            // This is null when the problem has no selected resolution.
            SelectedResolution = problem.SelectedResolution?.GetType();
        }

        public override bool Equals(object obj)
        {
            // The exact same runtime type is required, so an instance of a subclass does not equal
            // a base-class instance.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = obj as DeploymentProblemInfo;
            return Matches(other);
        }

        public override int GetHashCode()
        {
            // The hash combines, by XOR, the hashes of exactly the fields that Matches compares.
            return EqualsHelpers.ObjectGetHashCode(Machine)
                   ^ EqualsHelpers.ObjectGetHashCode(SourceText)
                   ^ EqualsHelpers.ObjectGetHashCode(Description)
                   ^ Severity.GetHashCode()
                   ^ EqualsHelpers.ListGetHashCode(PossibleResolutions)
                   ^ EqualsHelpers.ObjectGetHashCode(SelectedResolution)
                   ^ EqualsHelpers.ObjectGetHashCode(ProblemType)
                   ^ EqualsHelpers.ListGetHashCode(DisplayParameters);
        }

        public static bool operator ==(DeploymentProblemInfo a, DeploymentProblemInfo b)
        {
            // If both are null, the references are equal.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // Both operands are non-null here. Casting them to object above keeps the null test
            // from calling this operator again.
            return a.Matches(b);
        }

        public static bool operator !=(DeploymentProblemInfo a, DeploymentProblemInfo b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Compares field by field and stops at the first mismatch. Machine is compared through
        /// EqualsHelpers, so whatever equality Machine defines decides that field.
        /// </summary>
        private bool Matches(DeploymentProblemInfo other)
        {
            return (EqualsHelpers.ObjectEquals(Machine, other.Machine)
                    && EqualsHelpers.ObjectEquals(SourceText, other.SourceText)
                    && EqualsHelpers.ObjectEquals(Description, other.Description)
                    && Severity == other.Severity
                    && EqualsHelpers.ListEquals(PossibleResolutions, other.PossibleResolutions)
                    && EqualsHelpers.ObjectEquals(SelectedResolution, other.SelectedResolution)
                    && EqualsHelpers.ObjectEquals(ProblemType, other.ProblemType)
                    && EqualsHelpers.ListEquals(DisplayParameters, other.DisplayParameters));
        }
    }
}
