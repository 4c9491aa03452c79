/*
 * Holds one parsed script call (target, optional index, method and argument list) and answers
 * questions about it. Arguments containing '=' are treated as name/value pairs and the rest as
 * bare arguments, each view computed lazily once. Equality and hashing ignore case for the target,
 * index and method but not for arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Signage.Scripts
{
    public class ScriptStatement
    {
        public string Target { get; }
        public string Index { get; }
        public string Method { get; }
        public string[] Args { get; }

        readonly Lazy<string[]> _bareArgs;
        readonly Lazy<Dictionary<string, string>> _namedArgs;

        internal ScriptStatement(string target, string index, string method, string[] args)
        {
            Target = target ?? string.Empty;
            Index = index ?? string.Empty;
            Method = method ?? string.Empty;
            // Null parts are normalised to empty values, so callers never need null checks and
            // IsEmpty can test lengths.
            Args = args ?? new string[0];
            _bareArgs = new Lazy<string[]>(ComputeBareArgs);
            _namedArgs = new Lazy<Dictionary<string, string>>(ComputeNamedArgs);
        }

        public string[] BareArgs => _bareArgs.Value;

        private string[] ComputeBareArgs()
            => Args
            .Where(arg => !IsNameValuePair(arg))
            .ToArray();

        private static bool IsNameValuePair(string arg) => arg.Contains('=');

        public Dictionary<string, string> NamedArgs => _namedArgs.Value;

        private Dictionary<string, string> ComputeNamedArgs()
        {
            Dictionary<string, string> r = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            // Each arg splits on its first '=' only, so "a=b=c" gives key "a" and value "b=c".
            // Keys are trimmed and case-insensitive, so a later duplicate overwrites an earlier
            // one. Every arg here contains '=', so the split always has two parts.
            foreach (var nvp in Args.Where(arg => IsNameValuePair(arg)).Select(arg => ArgToNameValuePair(arg)))
            {
                switch (nvp.Length)
                {
                    case 1:
                        r[nvp[0].Trim()] = string.Empty;
                        break;
                    case 2:
                        r[nvp[0].Trim()] = nvp[1].Trim();
                        break;
                }
            }

            return r;
        }

        public bool MethodEquals(string method) => Method.Equals(method, StringComparison.InvariantCultureIgnoreCase);

        public bool ArgCountEquals(int value) => Args.Length == value;

        public override string ToString()
        {
            var sb = new StringBuilder();

            // Index is printed only with a target, e.g. region "Top", method "show", args
            // ["a","b=1"] gives "region[Top].show(a, b=1)".
            if (!string.IsNullOrEmpty(Target))
            {
                sb.Append(Target);

                if (!string.IsNullOrEmpty(Index))
                {
                    sb.Append('[');
                    sb.Append(Index);
                    sb.Append(']');
                }

                sb.Append('.');
            }

            sb.Append(Method);
            sb.Append('(');
            sb.Append(string.Join(", ", Args));
            sb.Append(')');

            return sb.ToString();
        }

        /// <summary>
        /// Unlike NamedArgs this takes every arg from startIndex on; one without '=' becomes a key
        /// with an empty value. For example, args ["go","x = 1","flag"] with startIndex 1 give
        /// {"x":"1","flag":""}.
        /// </summary>
        public Dictionary<string, string> ArgsToNameValuePairs(int startIndex)
        {
            var r = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var pair in Args.Skip(startIndex).Select(arg => ArgToNameValuePair(arg)))
            {
                switch (pair.Length)
                {
                    case 1:
                        r[pair[0].Trim()] = string.Empty;
                        break;
                    case 2:
                        r[pair[0].Trim()] = pair[1].Trim();
                        break;
                }
            }
            return r;
        }

        private static string[] ArgToNameValuePair(string arg)
            => arg.Split(new[] { '=' }, 2);

        /// <summary>
        /// Argument comparison is case-sensitive, so "On" and "on" make different statements.
        /// </summary>
        public override bool Equals(object obj)
            => (obj is ScriptStatement ss) &&
            Target.Equals(ss.Target, StringComparison.InvariantCultureIgnoreCase) &&
            Index.Equals(ss.Index, StringComparison.InvariantCultureIgnoreCase) &&
            Method.Equals(ss.Method, StringComparison.InvariantCultureIgnoreCase) &&
            Args.SequenceEqual(ss.Args, StringComparer.InvariantCulture);

        public override int GetHashCode()
        {
            // Lower-casing the names keeps the hash consistent with the case-insensitive Equals.
            return ZalvaTro.Base.HashHelper.GetHashCode(Target.ToLowerInvariant(), Index.ToLowerInvariant(), Method.ToLowerInvariant(), ZalvaTro.Base.HashHelper.GetHashCode<string>(Args));
        }

        public bool IsEmpty =>
            Target.Length == 0 &&
            Index.Length == 0 &&
            Method.Length == 0 &&
            Args.Length == 0;

        public static readonly ScriptStatement Empty = new ScriptStatement(null, null, null, null);
    }
}
