/*
 * Turns a flat argument array into case-insensitive name/value pairs and answers lookups by name
 * as raw strings, as booleans or as presence. Every token starting with "-" names an entry, and
 * the token after it is its value.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace DbConfigurationTool
{
    public class Arguments
    {
        /// <summary>
        /// The comparer ignores case, so "-Server" and "-server" are the same key, and giving both
        /// makes Add throw.
        /// </summary>
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        private const string ArgumentNamePrefix = "-";

        public Arguments(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(nameof(arguments));
            }

            for (var i = 0; i < arguments.Length; i++)
            {
                if (arguments[i].StartsWith(ArgumentNamePrefix))
                {
                    // The prefix is cut off and the rest kept. For example,
                    // {"-dbtype","MySql","-silent"} yields dbtype="MySql" and silent="", because a
                    // name at the end has no following token.
                    var name = arguments[i].Substring(ArgumentNamePrefix.Length, arguments[i].Length - ArgumentNamePrefix.Length).ToLower();
                    // The next token is taken even when it is itself a name, so "-a -b x" gives
                    // a="-b" and b="x".
                    _values.Add(name, arguments.ElementAtOrDefault(i + 1) ?? "");
                }
            }
        }

        /// <summary>
        /// Returns null both when the name is absent and when its value is not a boolean string
        /// such as "true" or "False".
        /// </summary>
        public bool? GetBoolValue(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (_values.TryGetValue(name, out var rawValue))
            {
                if (bool.TryParse(rawValue, out var value))
                {
                    return value;
                }
                else
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Reports presence only, whatever the value is.
        /// </summary>
        public bool IsFlag(string name)
        {
            return _values.TryGetValue(name, out var rawValue);
        }

        /// <summary>
        /// Returns null for an absent name and "" for a name given last.
        /// </summary>
        public string GetValue(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            _values.TryGetValue(name, out var value);

            return value;
        }
    }
}
