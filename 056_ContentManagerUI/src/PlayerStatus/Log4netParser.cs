using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ContentManager.UI.PlayerStatus
{
    /// <summary>
    /// Reads a player's, service's or monitor's event log, as written by log4net with the layout
    /// "%date [%thread] %level %logger %ndc - %message%newline", one entry at a time. Lines that start no entry
    /// (stack traces, multi-line messages) belong to the entry before them; such a line before any entry is reported
    /// through EntryError and skipped.
    /// </summary>
    public class Log4netParser
    {
        static readonly Regex EntryStart = new Regex(
            @"^(?<DateTime>\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}(?:[,.]\d+)?) \[(?<Thread>[^\]]*)\] (?<Level>[A-Z]+)\s+(?<Logger>\S+) (?<NDC>\S+) - (?<Message>.*)$",
            RegexOptions.Compiled);

        /// <summary>An entry read; setting Cancel stops the parse.</summary>
        public class EntryEventArgs : EventArgs
        {
            public EntryEventArgs(IDictionary<string, string> entry, StreamReader sourceReader, object userState)
            {
                Entry = entry;
                SourceReader = sourceReader;
                UserState = userState;
            }

            /// <summary>The entry's fields: DateTime, Thread, Level, Logger, Nested Diagnostic Context, Message.</summary>
            public IDictionary<string, string> Entry { get; }

            public StreamReader SourceReader { get; }

            public object UserState { get; }

            public bool Cancel { get; set; }
        }

        /// <summary>A line that could not be read as part of an entry.</summary>
        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(string sourceText, Exception exception, object userState)
            {
                SourceText = sourceText;
                Exception = exception;
                UserState = userState;
            }

            public string SourceText { get; }

            public Exception Exception { get; }

            public object UserState { get; }
        }

        public event EventHandler<EntryEventArgs> EntryParsed;

        public event EventHandler<ErrorEventArgs> EntryError;

        /// <summary>Reads the stream to its end (or until a handler cancels), raising an event for each entry.</summary>
        public void Parse(Stream source, object userState)
        {
            var reader = new StreamReader(source, Encoding.UTF8, true);
            Dictionary<string, string> entry = null;
            var message = new StringBuilder();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var match = EntryStart.Match(line);
                if (match.Success)
                {
                    if (entry != null && Raise(entry, message, reader, userState))
                        return;
                    entry = new Dictionary<string, string>
                    {
                        ["DateTime"] = match.Groups["DateTime"].Value,
                        ["Thread"] = match.Groups["Thread"].Value,
                        ["Level"] = match.Groups["Level"].Value,
                        ["Logger"] = match.Groups["Logger"].Value,
                        ["Nested Diagnostic Context"] = match.Groups["NDC"].Value,
                    };
                    message.Clear().Append(match.Groups["Message"].Value);
                }
                else if (entry != null)
                {
                    message.AppendLine().Append(line);
                }
                else if (line.Length > 0)
                {
                    EntryError?.Invoke(this, new ErrorEventArgs(line,
                        new FormatException("The line starts no log entry and follows none."), userState));
                }
            }
            if (entry != null)
                Raise(entry, message, reader, userState);
        }

        bool Raise(Dictionary<string, string> entry, StringBuilder message, StreamReader reader, object userState)
        {
            entry["Message"] = message.ToString();
            var e = new EntryEventArgs(entry, reader, userState);
            EntryParsed?.Invoke(this, e);
            return e.Cancel;
        }
    }
}
