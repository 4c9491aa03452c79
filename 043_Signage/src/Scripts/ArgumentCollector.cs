using System;
using System.Collections.Generic;
using System.Text;

namespace Signage.Scripts
{
    /// <summary>
    /// This class is used during script parsing to identify the arguments specified in a method invocation.
    /// Arguments are identified primarily by the presence of commas. 
    /// However, commas that appear in nested type arguments and within quoted strings are ignored.
    /// </summary>
    internal class ArgumentCollector
    {
        private readonly string _argsText;
        /// <summary>
        /// Built lazily by the Arguments getter and null until then, so the scan runs at most once
        /// per instance.
        /// </summary>
        private List<string> _arguments;
        private bool _insideDoubleQuotes;
        private bool _insideSingleQuotes;
        private int _braceLevel;
        private int _parenLevel;
        /// <summary>
        /// Set by a lone backslash and used up by the next character's handler, which decides
        /// whether that backslash is kept.
        /// </summary>
        private bool _escaping;
        /// <summary>
        /// True once the current argument's first non-blank character was a quote. The flush step
        /// uses it to strip the surrounding quotes, and it is reset after each flush.
        /// </summary>
        private bool _argumentIsQuoted;
        private readonly StringBuilder _currentArgBuffer = new StringBuilder();

        private const char Comma = ',';
        private const char Backslash = '\\';
        private const char SingleQuote = '\'';
        private const char DoubleQuote = '"';
        private const char LeftBrace = '{';
        private const char RightBrace = '}';
        private const char LeftParen = '(';
        private const char RightParen = ')';

        /// <summary>
        /// Create an argument collector using the specified arguments text.
        /// </summary>
        /// <param name="argsText">The arguments to parse (e.g. Foo(arg1, arg2, arg3))</param>
        public ArgumentCollector(string argsText)
        {
            // Null input is treated as empty, which yields no arguments at all.
            _argsText = argsText ?? string.Empty;
        }

        /// <summary>
        /// Return the set of arguments within the <see cref="_argsText">given text</see>.
        /// </summary>
        public IEnumerable<string> Arguments
        {
            get
            {
                if(_arguments == null)
                {
                    _arguments = new List<string>();
                    ComputeArguments();
                }

                return _arguments;
            }
        }

        private void ComputeArguments()
        {
            _arguments.Clear();

            // Empty text returns without a flush, so "" gives zero arguments while a lone space
            // gives one argument holding that space.
            if(_argsText.Length == 0)
                return;

            _insideDoubleQuotes = false;
            _insideSingleQuotes = false;
            _braceLevel = 0;
            _parenLevel = 0;
            _escaping = false;
            _argumentIsQuoted = false;
            _currentArgBuffer.Clear();

            for(int i = 0; i < _argsText.Length; i++)
            {
                char curChar = _argsText[i];
                switch(curChar)
                {
                    case Comma:
                        HandleComma();
                        break;
                    case Backslash:
                        HandleBackslash();
                        break;
                    case SingleQuote:
                        HandleSingleQuote();
                        break;
                    case DoubleQuote:
                        HandleDoubleQuote();
                        break;
                    case LeftBrace:
                        HandleLeftBrace();
                        break;
                    case RightBrace:
                        HandleRightBrace();
                        break;
                    case LeftParen:
                        HandleLeftParen();
                        break;
                    case RightParen:
                        HandleRightParen();
                        break;
                    // These letters follow a backslash in C-style escapes such as \n. The escape
                    // is not translated, so \n stays a backslash followed by n.
                    case 'a':
                    case 'b':
                    case 'f':
                    case 'n':
                    case 'r':
                    case 't':
                    case 'v':
                        HandlePossiblyEscapedCharacter(curChar);
                        break;
                    case 'u':
                        i += HandlePossibleUnicode(i);
                        break;
                    default:
                        // A backslash before any other character is kept as text, so \x stays \x.
                        if(_escaping)
                            _currentArgBuffer.Append(Backslash);

                        _escaping = false;
                        _currentArgBuffer.Append(curChar);
                        break;
                }
            }

            // The last argument has no trailing comma, so it is flushed here. As a result "a, b,"
            // yields "a", "b" and an empty string.
            AddCurrentArgBufferToArguments();
        }

        private void AddCurrentArgBufferToArguments()
        {
            string value = _currentArgBuffer.ToString();

            if(_argumentIsQuoted)
            {
                value = value.Trim();
                // A quoted argument is trimmed and then loses its first and last characters. For
                // example, a padded "x, y" becomes x, y, and whitespace inside the quotes is kept.
                value = value.Substring(1, value.Length - 2);
                _argumentIsQuoted = false;
            }
            else
            {
                // Unquoted arguments are trimmed unless that would leave nothing; in that case the
                // original whitespace is kept.
                string temp = value.Trim();
                value = temp.Length == 0 ? value : temp;
            }

            _arguments.Add(value);
            _currentArgBuffer.Clear();
        }

        private void HandleComma()
        {
            if(_escaping)
            {
                _escaping = false;
                _currentArgBuffer.Append(Backslash);
            }

            // A comma splits when the scan is outside quotes or the current argument did not start
            // with a quote. It also needs brace and parenthesis depth zero, so the comma in f(a,
            // b) or {a, b} stays inside one argument.
            if((!_insideDoubleQuotes && !_insideSingleQuotes) || !_argumentIsQuoted)
            {
                if(_braceLevel == 0 && _parenLevel == 0)
                {
                    AddCurrentArgBufferToArguments();
                    return;
                }
            }

            _currentArgBuffer.Append(Comma);
        }

        /// <summary>
        /// A doubled backslash yields one literal backslash and clears the escape. A single
        /// backslash only arms _escaping for the next character.
        /// </summary>
        private void HandleBackslash()
        {
            if(_escaping)
            {
                _escaping = false;
                _currentArgBuffer.Append(Backslash);
            }
            else
                _escaping = true;
        }

        private void HandleSingleQuote()
        {
            // The quote character is always kept in the buffer. An escape only stops it from
            // toggling the quote state, and the backslash itself is dropped.
            _currentArgBuffer.Append(SingleQuote);

            CheckArgumentIsQuoted(SingleQuote);

            // A single quote inside double quotes is plain text, just as a double quote inside
            // single quotes is for the double-quote handler.
            if(_escaping)
                _escaping = false;
            else if(_insideSingleQuotes)
                _insideSingleQuotes = false;
            else if(!_insideDoubleQuotes)
                _insideSingleQuotes = true;
        }

        /// <summary>
        /// Decides whether the argument is quoted, checking only until the flag is set. The first
        /// occurrence of this quote character in the buffer must be preceded only by whitespace.
        /// With a leading space before "a" the preamble is blank, so the flag is set; with x before
        /// "a" it stays false.
        /// </summary>
        private void CheckArgumentIsQuoted(char quoteChar)
        {
            if(_argumentIsQuoted == false)
            {
                string buffer = _currentArgBuffer.ToString();
                int index = buffer.IndexOf(quoteChar);
                string preamble = buffer.Substring(0, index).Trim();
                _argumentIsQuoted = preamble.Length == 0;
            }
        }

        private void HandleDoubleQuote()
        {
            _currentArgBuffer.Append(DoubleQuote);

            CheckArgumentIsQuoted(DoubleQuote);

            if(_escaping)
                _escaping = false;
            else if(_insideDoubleQuotes)
                _insideDoubleQuotes = false;
            else if(!_insideSingleQuotes)
                _insideDoubleQuotes = true;
        }

        private void HandleLeftBrace()
        {
            if(_escaping)
            {
                _escaping = false;
                _currentArgBuffer.Append(Backslash);
            }

            // The depth count keeps commas inside braces from splitting. An escaped brace keeps
            // its backslash but still changes the depth.
            _braceLevel++;
            _currentArgBuffer.Append(LeftBrace);
        }

        private void HandleRightBrace()
        {
            if(_escaping)
            {
                _escaping = false;
                _currentArgBuffer.Append(Backslash);
            }

            _braceLevel--;
            _currentArgBuffer.Append(RightBrace);
        }

        /// <summary>
        /// Works like the brace handlers but for parentheses, with a separate counter, so the two
        /// kinds are not matched against each other.
        /// </summary>
        private void HandleLeftParen()
        {
            if(_escaping)
            {
                _escaping = false;
                _currentArgBuffer.Append(Backslash);
            }

            _parenLevel++;
            _currentArgBuffer.Append(LeftParen);
        }

        private void HandleRightParen()
        {
            if(_escaping)
            {
                _escaping = false;
                _currentArgBuffer.Append(Backslash);
            }

            _parenLevel--;
            _currentArgBuffer.Append(RightParen);
        }

        private void HandlePossiblyEscapedCharacter(char character)
        {
            if(_escaping)
            {
                _escaping = false;
                _currentArgBuffer.Append(Backslash);
            }

            _currentArgBuffer.Append(character);
        }

        /// <summary>
        /// Returns how many hex digits after the u were taken: 4 for a decoded escape, else 0.
        /// </summary>
        private int HandlePossibleUnicode(int index)
        {
            bool appended = false;

            if(_escaping)
            {
                _escaping = false;

                // The test index + 4 < Length means four characters follow the u. Convert.ToInt32
                // with base 16 throws on non-hex text; that is logged at debug level and leaves
                // appended false.
                if(index + 4 < _argsText.Length)
                {
                    try
                    {
                        char newChar = (char) Convert.ToInt32(_argsText.Substring(index + 1, 4), 16);
                        appended = true;
                        _currentArgBuffer.Append(newChar);
                    }
                    catch(Exception ex)
                    {
                        if(Logging.IsDebugEnabled)
                            Logging.Logger.Debug(string.Format("Invalid Unicode sequence specified in {0}.", _argsText), ex);
                    }
                }
            }

            // When nothing was decoded, the u is kept as text. If a backslash came before it, that
            // backslash is not restored.
            if(!appended)
                _currentArgBuffer.Append('u');
            return appended ? 4 : 0;
        }
    }
}
