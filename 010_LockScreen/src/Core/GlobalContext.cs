/*
 * Parses the command line once into a process-wide singleton that the startup handlers read. A
 * token starting with "--" sets the operation code. A token starting with "-" becomes a named
 * option whose value is the next token, unless that token also starts with "-". Option keys are
 * matched case-insensitively.
 */
using System;
using System.Collections.Generic;

namespace LockScreen.Core
{
    public class GlobalContext
    {
        private static GlobalContext? _instance;
        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public static GlobalContext Current => _instance ??= new GlobalContext();

        /// <summary>
        /// Stays LOCK when no "--" token is given; a later "--" token overwrites an earlier one,
        /// and the value is upper-cased, so "--config" gives CONFIG.
        /// </summary>
        public string OpCode { get; private set; } = "LOCK";
        private Dictionary<string, string> _arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private GlobalContext() { }

        public void InitArgs(string[] args)
        {
            // Clearing first means a second call replaces all earlier options; OpCode is not reset
            // and keeps its last value.
            _arguments.Clear();
            if (args == null || args.Length == 0) return;

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg.StartsWith("--"))
                {
                    OpCode = arg.Substring(2).ToUpper();
                }
                else if (arg.StartsWith("-"))
                {
                    string key = arg.Substring(1);
                    string value = "true"; 
                    // Example: ["-delay", "10", "-force"] stores delay=10 and force=true, and i
                    // skips over "10" so it is not read as a token.
                    if (i + 1 < args.Length && !args[i + 1].StartsWith("-"))
                    {
                        value = args[i + 1];
                        i++;
                    }
                    _arguments[key] = value;
                }
            }
        }

        public string? GetArg(string key)
        {
            return _arguments.ContainsKey(key) ? _arguments[key] : null;
        }

        public T GetArg<T>(string key, T defaultValue)
        {
            var val = GetArg(key);
            // A missing or empty value returns the default; a value that does not convert, such as
            // "abc" read as int, also returns the default.
            if (string.IsNullOrEmpty(val)) return defaultValue;
            try
            {
                return (T)Convert.ChangeType(val, typeof(T));
            }
            catch
            {
                return defaultValue;
            }
        }

        public bool HasArg(string key)
        {
            // True even for a bare flag, since such flags are stored with the value "true".
            return _arguments.ContainsKey(key);
        }
    }
}
