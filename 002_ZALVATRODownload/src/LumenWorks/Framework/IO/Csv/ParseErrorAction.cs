namespace LumenWorks.Framework.IO.Csv
{
  /// <summary>
  /// Parse error action for CsvReader
  /// </summary>
  public enum ParseErrorAction
  {
    /// <summary>
    /// Raises a <see cref="CsvReader.ParseError"/> event and throw a <see cref="CsvParseException"/> exception
    /// </summary>
    RaiseEvent,

    /// <summary>
    /// Silently advances to the next line
    /// </summary>
    AdvanceToNextLine,

    /// <summary>
    /// Throws a <see cref="CsvParseException"/> exception
    /// </summary>
    ThrowException
  }

}
