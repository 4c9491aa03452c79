using System;
using System.Text;

namespace Signage.Scripts
{
    /// <summary>
    /// This class parses a statement invocation in script. It breaks a statement such as
    /// intangible.LoadImage("Assets/Image View 1/default/1.jpg") into its target,
    /// the optional number within brackets following the target, the method name,
    /// and the argument list.
    /// </summary>
    internal class InvocationParser
    {
        /// <summary>
        /// Stored trimmed.
        /// </summary>
        private readonly string _invokeText;
        private bool _computed;

        private bool _success;
        private string _target;
        private string _index;
        private string _method;

        // valid only while Compute() is running:
        private int _invokeTextIndex;
        private bool _insideBrackets;
        private readonly StringBuilder _currentToken = new StringBuilder();

        private const char LeftBracket = '[';
        private const char RightBracket = ']';
        private const char Dot = '.';

        /// <summary>
        /// Create an invocation parser using the specified invocation text.
        /// </summary>
        /// <param name="invokeText">The invocation text to parse.</param>
        public InvocationParser(string invokeText)
        {
            _invokeText = (invokeText ?? string.Empty).Trim();
        }

        /// <summary>
        /// Gets a flag indicating if parsing was successful.
        /// </summary>
        public bool Success
        {
            get
            {
                EnsureComputed();
                return _success;
            }
        }

        /// <summary>
        /// Gets the target of the invocation, if any.
        /// </summary>
        public string Target
        {
            get
            {
                EnsureComputed();
                return _target;
            }
        }

        /// <summary>
        /// Gets the target index of the invocation, if any.
        /// </summary>
        public string Index
        {
            get
            {
                EnsureComputed();
                return _index;
            }
        }

        /// <summary>
        /// Gets the method name of the invocation.
        /// </summary>
        public string Method
        {
            get
            {
                EnsureComputed();
                return _method;
            }
        }

        /// <summary>
        /// Parses at most once. The flag is set before Compute so a failed parse is not retried,
        /// and any exception leaves Success false.
        /// </summary>
        private void EnsureComputed()
        {
            if(_computed)
                return;

            _computed = true;

            try
            {
                Compute();
            }
            catch(Exception ex)
            {
                // _invokeTextIndex is still the position where parsing stopped.
                Logging.Logger.WarnFormat(@"Could not parse invocation expression: Error at character {0} of script ""{1}"": {2}", _invokeTextIndex, _invokeText, ex.Message);
                _success = false;
            }
        }

        private void Compute()
        {
            _currentToken.Clear();
            _insideBrackets = false;

            // The loop uses a field so HandleRightBracket and ScanToDot can advance it.
            for(_invokeTextIndex = 0; _invokeTextIndex < _invokeText.Length; _invokeTextIndex++)
            {
                char curChar = _invokeText[_invokeTextIndex];
                switch(curChar)
                {
                    case LeftBracket:
                        HandleLeftBracket();
                        continue;
                    case RightBracket:
                        HandleRightBracket();
                        continue;
                    case Dot:
                        HandleDot();
                        continue;
                    default:
                        _currentToken.Append(curChar);
                        break;
                }
            }

            // Text after the first separator becomes the method, e.g. "a[2].b.c" gives target "a",
            // index "2", method "b.c"; "LoadImage" gives target "", index "", method "LoadImage".
            _method = DumpCurrentToken().Trim();

            // Nothing after the target, as in "a[2]" or "a.", fails.
            _success = _method.Length > 0;

            if(_success)
            {
                // Target and Index are turned into "" only on success; after a failure they may be
                // null.
                if(_index == null)
                    _index = string.Empty;

                if(_target == null)
                    _target = string.Empty;
            }
        }

        private string DumpCurrentToken()
        {
            string token = _currentToken.ToString();
            _currentToken.Clear();
            return token;
        }

        private void HandleLeftBracket()
        {
            // Only the first '[' or '.' before a target splits; later ones stay in the method
            // text, so "a.b[1]" has method "b[1]" and an empty index.
            if(_target == null)
            {
                _insideBrackets = true;
                _target = DumpCurrentToken().Trim();
            }
            else
                _currentToken.Append(LeftBracket);
        }

        private void HandleRightBracket()
        {
            // Throws for a ']' before any target; EnsureComputed logs it and reports failure.
            if(_target == null)
                throw new InvalidOperationException("Unmatched right bracket.");

            if(_insideBrackets)
            {
                _insideBrackets = false;
                _index = DumpCurrentToken().Trim();
                // Steps past ']' so ScanToDot starts on the next character. It stops on the '.',
                // which the main loop's increment then skips.
                ++_invokeTextIndex;
                ScanToDot();
            }
            else
                _currentToken.Append(RightBracket);
        }

        private void ScanToDot()
        {
            while(_invokeTextIndex < _invokeText.Length)
            {
                char ch = _invokeText[_invokeTextIndex];

                // Only whitespace may separate ']' from the following '.'.
                if(Char.IsWhiteSpace(ch))
                    ++_invokeTextIndex;
                else if(ch != Dot)
                    throw new InvalidOperationException("Expected next token to be '.'");
                else
                    break;
            }
        }

        private void HandleDot()
        {
            if(_target == null)
                _target = DumpCurrentToken().Trim();
            else
                _currentToken.Append(Dot);
        }
    }
}
