/*
 * Turns a ValidationMessage value into user-facing text by indexing a fixed list of format
 * templates with the enum's integer value and filling in any arguments.
 */
using System.Collections.Generic;

namespace ContentManager.UI.ViewModels.Cloud.Apps;

public static class ValidationMessages
{
    /// <summary>
    /// With no arguments, the raw template is returned and any "{0}" stays literal. With arguments,
    /// string.Format fills them in; for example, the template "Invalid \"{0}\" value \"{1}\"." with
    /// ("size", "x") yields Invalid "size" value "x".
    /// </summary>
    public static string Get(ValidationMessage messageId, params object[] args)
    {
        if ( args == null || args.Length == 0 )
        {
            return Messages[ (int)messageId ];
        }

        return string.Format( Messages[ (int)messageId ], args );
    }

    /// <summary>
    /// Each entry's position must equal the integer value of its enum member; inserting or
    /// reordering entries shifts every later message.
    /// </summary>
    private static List<string> Messages { get; } = new List<string>
    {
        "Empty array for \"{0}\".",
        "Invalid JSON.",
        "Missing JSON property \"{0}\".",
        "Definition required.",
        "Invalid \"{0}\" value \"{1}\".",
        "Duplicate \"{0}\" value \"{1}\".",
        "A non-empty array for \"{0}\" is required.",
        "The value for \"{0}\" must be 0 <= {0} < {1}.Count.",
        "The value for \"{0}\" should be >= 0.",
        "The value for \"{0}\" should be > 0.",
        "Default value required.",
        "Invalid value \"{0}\".",
        "{0} should not be with other media types.",
        "Default value outside of min/max range.",
        "Default should be consistent with multiplier.",
        "Minimum is greater than maximum.",
        "Multiple is greater than min-max range.",
        "Value is longer than \"{0}\".",
        "Value does not conform to regex.",
        "Only one visibility item permitted.",
        "Visibility not supported.",
        "Display title required.",
        "Name required.",
        "Name contains invalid characters.",
        "Duplicate name.",
        "Target is the same as the source \"{0}\".",
        "Target \"{0}\" is not in the group.",
        "Target \"{0}\" is a hidden parameter.",
        "Row {0}: name \"{1}\" not in definition.",
        "Row {0}, field \"{1}\": invalid \"{2}\" value \"{3}\".",
        "Row {0}, field \"{1}\": invalid value \"{2}\".",
        "Value required for one of \"{0}\" and \"{1}\".",
        "Item {0}: missing JSON property \"{1}\".",
        "Cycle found for target \"{0}\".",
        "TimeSpan format must be 0, hh:mm or hh:mm:ss",
        "Row {0}, field \"{1}\": time value must be hh:mm format \"{2}\".",
        "Name cannot start with \"{0}\".",
        "Duplicate column name \"{0}\"."
    };
}
