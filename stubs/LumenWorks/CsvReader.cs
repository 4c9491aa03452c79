// Stand-in for the LumenWorks CSV reader (not served by any registry): the members 002 and 056 call. Records are
// split by CsvHelper's parser; this class adds the header row, field access by index or header name, and the
// missing-field rule.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;

namespace LumenWorks.Framework.IO.Csv
{
    /// <summary>
    /// Reads delimited text one record at a time. With hasHeaders the first record gives the field
    /// names and the field count; otherwise the first data record sets the field count. A NUL
    /// quote turns quoting off; a NUL comment character means no comment lines.
    /// </summary>
    public class CsvReader : IDisposable
    {
        private readonly CsvParser _parser;
        private readonly bool _hasHeaders;
        private string[] _headers;
        private Dictionary<string, int> _headerIndexes;
        private string[] _currentRecord;
        private int _fieldCount = -1;
        private bool _isDisposed;

        public CsvReader(TextReader reader, bool hasHeaders, char delimiter, char quote, char escape, char comment)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            _hasHeaders = hasHeaders;
            var configuration = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                Delimiter = delimiter.ToString(),
                HasHeaderRecord = false,
                IgnoreBlankLines = true,
                BadDataFound = null,
                AllowComments = comment != '\0',
                Comment = comment == '\0' ? '#' : comment,
                Mode = quote == '\0' ? CsvMode.NoEscape : (escape == quote || escape == '\0' ? CsvMode.RFC4180 : CsvMode.Escape),
                Quote = quote == '\0' ? '"' : quote,
                Escape = escape == '\0' ? (quote == '\0' ? '"' : quote) : escape,
            };
            _parser = new CsvParser(reader, configuration);
            CurrentRecordIndex = -1;
        }

        public MissingFieldAction MissingFieldAction { get; set; } = MissingFieldAction.ParseError;

        public bool HasHeaders => _hasHeaders;

        /// <summary>
        /// The number of fields of every record; reading the headers if they are not read yet.
        /// </summary>
        public int FieldCount
        {
            get
            {
                EnsureInitialized();
                return Math.Max(_fieldCount, 0);
            }
        }

        /// <summary>
        /// The 0-based index of the current data record; -1 before the first.
        /// </summary>
        public long CurrentRecordIndex { get; private set; }

        public string this[int field]
        {
            get
            {
                if (_currentRecord == null)
                {
                    throw new InvalidOperationException("No current record.");
                }
                if (field < 0 || field >= _currentRecord.Length)
                {
                    throw new ArgumentOutOfRangeException(nameof(field), field, "No such field in the record.");
                }
                return _currentRecord[field];
            }
        }

        /// <exception cref="ArgumentException">No header has that name.</exception>
        public string this[string field]
        {
            get
            {
                EnsureInitialized();
                if (_headerIndexes == null || field == null || !_headerIndexes.TryGetValue(field, out int index))
                {
                    throw new ArgumentException("'" + field + "' field header not found.", nameof(field));
                }
                return this[index];
            }
        }

        public string[] GetFieldHeaders()
        {
            EnsureInitialized();
            return _headers == null ? new string[0] : (string[])_headers.Clone();
        }

        public bool ReadNextRecord()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            EnsureInitialized();
            if (!_parser.Read())
            {
                _currentRecord = null;
                return false;
            }

            string[] record = _parser.Record;
            if (_fieldCount < 0)
            {
                _fieldCount = record.Length;
            }
            _currentRecord = Normalize(record);
            CurrentRecordIndex++;
            return true;
        }

        public void CopyCurrentRecordTo(string[] array)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }
            if (_currentRecord == null)
            {
                throw new InvalidOperationException("No current record.");
            }
            Array.Copy(_currentRecord, array, Math.Min(array.Length, _currentRecord.Length));
        }

        /// <summary>
        /// Reads the header record once, before the first data record.
        /// </summary>
        private void EnsureInitialized()
        {
            if (_headers != null || !_hasHeaders || _fieldCount >= 0)
            {
                return;
            }

            if (_parser.Read())
            {
                _headers = _parser.Record;
                _fieldCount = _headers.Length;
                _headerIndexes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < _headers.Length; i++)
                {
                    // Add throws ArgumentException on a repeated header name.
                    _headerIndexes.Add(_headers[i], i);
                }
            }
            else
            {
                _headers = new string[0];
                _fieldCount = 0;
            }
        }

        /// <summary>
        /// A short record is filled up according to MissingFieldAction; a long one is an error.
        /// </summary>
        private string[] Normalize(string[] record)
        {
            if (record.Length == _fieldCount)
            {
                return record;
            }
            if (record.Length > _fieldCount)
            {
                throw new InvalidDataException("Record " + (CurrentRecordIndex + 1) + " has " + record.Length + " fields; " + _fieldCount + " expected.");
            }

            switch (MissingFieldAction)
            {
                case MissingFieldAction.ReplaceByEmpty:
                case MissingFieldAction.ReplaceByNull:
                    var result = new string[_fieldCount];
                    Array.Copy(record, result, record.Length);
                    for (int i = record.Length; i < _fieldCount; i++)
                    {
                        result[i] = MissingFieldAction == MissingFieldAction.ReplaceByEmpty ? string.Empty : null;
                    }
                    return result;
                default:
                    throw new InvalidDataException("Record " + (CurrentRecordIndex + 1) + " has " + record.Length + " fields; " + _fieldCount + " expected.");
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
                if (disposing)
                {
                    _parser.Dispose();
                }
            }
        }
    }
}
