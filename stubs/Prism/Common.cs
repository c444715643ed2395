// Stands in for the Prism library (Prism.Common), written from this project's callers.
using System.Collections;
using System.Collections.Generic;

namespace Prism.Common
{
    /// <summary>Ordered key/value list behind NavigationParameters and DialogParameters (collection initialisers use Add).</summary>
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public T GetValue<T>(string key) => TryGetValue(key, out T value) ? value : default;

        /// <summary>The first value under <paramref name="key"/> that is a T (or null, where T allows null).</summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var entry in _entries)
                if (entry.Key == key && (entry.Value is T || entry.Value == null && default(T) == null))
                {
                    value = (T)entry.Value;
                    return true;
                }
            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
