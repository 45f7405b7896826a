// Stand-in for the platform's cache: ICache kept in this process's memory.
using System.Collections.Concurrent;

namespace Microsoft.Extensions.Caching
{
    public interface ICache
    {
        bool Exist(string key);

        void Store(string key, object value);

        /// <summary>
        /// The stored value, or the type's default when the key is absent.
        /// </summary>
        T Retrieve<T>(string key);

        void Remove(string key);
    }

    public class InMemoryCache : ICache
    {
        private readonly ConcurrentDictionary<string, object> _items = new ConcurrentDictionary<string, object>();

        public bool Exist(string key) => _items.ContainsKey(key);

        public void Store(string key, object value) => _items[key] = value;

        public T Retrieve<T>(string key) => _items.TryGetValue(key, out var value) ? (T)value : default;

        public void Remove(string key) => _items.TryRemove(key, out _);
    }
}
