using System;
using System.Linq.Expressions;
using System.Text;
using ZalvaTro.Base;

namespace Signage.LiveData
{
    /// <summary>Represents a constraint holding between two quantities.</summary>
    public class Constraint : ICloneable
    {
        /// <summary>The name of the special source pseudo variable "row".</summary>
        public const string SourceNameRow = "_row";

        /// <summary>Gets the name of the target property.</summary>
        public readonly ConstraintProperty TargetProperty;

        /// <summary>Gets the name of the source item to which the constraint refers.</summary>
        public readonly string SourceName;

        /// <summary>Gets the name of the source property.</summary>
        public readonly ConstraintProperty SourceProperty;

        /// <summary>Constructs a Constraint.</summary>
        /// <param name="targetProperty">Denotes the quantity to which the constraint is being applied.</param>
        /// <param name="sourceName">The item with which the constraint is associated.</param>
        /// <param name="sourceProperty">The property of sourceItem with which the constraint is associated.</param>
        public Constraint(ConstraintProperty targetProperty, string sourceName, ConstraintProperty sourceProperty)
        {
            TargetProperty = targetProperty;
            SourceName = sourceName;
            SourceProperty = sourceProperty;
        }

        /// <summary>Gets whether SourceName represents the "_row"" pseudo item.</summary>
        public bool IsSourceRow => SourceName == SourceNameRow;

        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(TargetProperty, SourceName, SourceProperty);
        }

        /// <summary>Tests equality.</summary>
        /// <param name="obj">Object against which to test equality.</param>
        /// <returns>True if equal.</returns>
        public override bool Equals(object obj)
        {
            var other = obj as Constraint;
            return other != null && TargetProperty == other.TargetProperty && string.Equals(SourceName, other.SourceName) && SourceProperty == other.SourceProperty;
        }

        public override string ToString()
        {
            var s = new StringBuilder();
            s.Append(TargetProperty);
            s.Append('=');
            s.Append(SourceName);
            s.Append('.');
            s.Append(SourceProperty);
            return s.ToString();
        }

        public object Clone()
        {
            return new Constraint(TargetProperty, SourceName, SourceProperty);
        }
    }

    /// <summary>Parses constraint strings.</summary>
    public class ConstraintParser
    {
        private const char EqualsToken = '=';
        private const char DotToken = '.';

        public ConstraintParser() { }

        /// <summary>Attempts to parse the specified constraint expression, which must take the form "TP=SN.SP",
        /// where TP is the target property, SN the source name of another band item, and SP the source property.</summary>
        /// <param name="expr">The expression to parse, which must take the form "TP=SN.SP".</param>
        /// <param name="result">When this method returns, contains a Constraint instance equivalent to expr if the expression was parsed
        /// successfully, or null otherwise. This is passed uninitialized.</param>
        /// <returns>True if expr was successfully parsed, or false otherwise.</returns>
        public static bool TryParse(string expr, out Constraint result)
        {
            result = null;

            if (string.IsNullOrWhiteSpace(expr))
            {
                LogWarning(expr, "Expression was empty.");
                return false;
            }

            // Splits at the first '=' only, so "Top=a=b.Left" gives the source "a=b.Left".
            var tokens = expr.Split(new[] {EqualsToken}, 2);
            if (tokens.Length != 2)
            {
                LogWarning(expr, "Expression did not yield two operands.");
                return false;
            }

            string targetPropertyToken = tokens[0].Trim();
            string sourceToken = tokens[1].Trim();

            ConstraintProperty targetProperty;
            if (!TryParseProperty(targetPropertyToken, out targetProperty))
            {
                LogWarning(expr, string.Format("Target property \"{0}\" was not understood.", targetPropertyToken));
                return false;
            }

            string sourceName;
            ConstraintProperty sourceProperty;
            if (!TryParseSource(sourceToken, out sourceName, out sourceProperty))
            {
                LogWarning(expr, string.Format("Source expression \"{0}\" was not understood.", sourceToken));
                return false;
            }

            result = new Constraint(targetProperty, sourceName, sourceProperty);
            return true;
        }

        private static bool TryParseProperty(string expr, out ConstraintProperty result)
        {
            // Case-insensitive; Enum.TryParse also accepts numeric strings, such as "0", as a
            // property.
            return Enum.TryParse(expr, true, out result);
        }

        private static bool TryParseSource(string expr, out string sourceName, out ConstraintProperty sourceProperty)
        {
            sourceName = null;
            // Left is only a placeholder for the out parameter; the return value tells whether it
            // was parsed.
            sourceProperty = ConstraintProperty.Left;

            // Splits at the first '.', so a source name cannot contain a dot while the property
            // part can; the property part is still checked against the enum.
            var tokens = expr.Split(new[] {DotToken}, 2);
            if (tokens.Length != 2)
                return false;

            sourceName = tokens[0].Trim();
            string sourcePropertyToken = tokens[1].Trim();

            if (string.IsNullOrEmpty(sourceName))
                return false;

            return TryParseProperty(sourcePropertyToken, out sourceProperty);
        }

        private static void LogWarning(string expr, string reason)
        {
            Logging.Logger.Warn(WarningMessage(expr, reason));
        }

        private static string WarningMessage(string expr, string reason)
        {
            return string.Format("ConstraintParser: Unable to parse constraint \"{0}\": {1}.", expr, reason);
        }

        /// <summary>
        /// Builds the same "TP=SN.SP" text as Constraint.ToString, so parsing it again gives an
        /// equal constraint.
        /// </summary>
        public static string ConstraintAsExpr(Constraint constraint)
        {
            var s = new StringBuilder();
            s.Append(constraint.TargetProperty);
            s.Append('=');
            s.Append(constraint.SourceName);
            s.Append('.');
            s.Append(constraint.SourceProperty);
            return s.ToString();
        }
    }
}
