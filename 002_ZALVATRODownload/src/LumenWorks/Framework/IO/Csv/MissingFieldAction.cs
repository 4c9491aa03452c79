namespace LumenWorks.Framework.IO.Csv
{
  /// <summary>
  /// Missing field action for CsvReader
  /// </summary>
  public enum MissingFieldAction
  {
    /// <summary>
    /// Moves to the next line. The error is logged for review (but not available anymore)
    /// </summary>
    ParseError,

    /// <summary>
    /// Replaces the missing field with an empty string and continue.
    /// </summary>
    ReplaceByEmpty,

    /// <summary>
    /// Replaces the missing field with a null reference and continue.
    /// </summary>
    ReplaceByNull
  }

}
