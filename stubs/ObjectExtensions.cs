// Stand-in for the maker's utility library: the System-namespace extensions and the lazy
// dictionary that the library calls.
using System.Collections;
using System.Globalization;

namespace System
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Converts device text to the given type: numbers, DateTime, bool, enums by number or
        /// name, and their nullable forms. Blank text gives the type's default.
        /// </summary>
        public static object ChangeType(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || target.IsInstanceOfType(value))
                return value;

            var text = value.ToString().Trim();
            if (target == typeof(string))
                return value.ToString();
            if (text.Length == 0)
                return type.IsValueType && target == type ? Activator.CreateInstance(type) : null;
            if (target.IsEnum)
                return long.TryParse(text, out var number) ? Enum.ToObject(target, number) : Enum.Parse(target, text, true);
            if (target == typeof(bool))
                return int.TryParse(text, out var flag) ? flag != 0 : bool.Parse(text);
            if (target == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture);

            return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Not null, a string not blank, a collection not empty, a value type not its default.
        /// </summary>
        public static bool HasVal<T>(this T value)
        {
            switch ((object)value)
            {
                case null:
                    return false;
                case string text:
                    return !string.IsNullOrWhiteSpace(text);
                case IEnumerable items:
                    return items.GetEnumerator().MoveNext();
                case ValueType:
                    return !value.Equals(Activator.CreateInstance(value.GetType()));
                default:
                    return true;
            }
        }

        public static bool IsEmpty<T>(this T value) => !value.HasVal();

        public static int ToInt(this object value) => int.TryParse(value?.ToString(), out var number) ? number : 0;

        public static long ToLong(this object value) => long.TryParse(value?.ToString(), out var number) ? number : 0L;

        public static bool Implemented<T>(this Type type) => typeof(T).IsAssignableFrom(type);

        public static bool IsBase64String(this string value) => value.HasVal() && Convert.TryFromBase64String(value, new byte[value.Length], out _);

        public static string GetFileMD5Hash(this byte[] bytes) => Convert.ToHexStringLower(Security.Cryptography.MD5.HashData(bytes));
    }
}

namespace System.Collections.Concurrent
{
    /// <summary>
    /// A concurrent dictionary whose GetOrAdd runs the factory inside the call, at most once per
    /// key.
    /// </summary>
    public class LazyConcurrentDictionary<TKey, TValue>
    {
        private readonly ConcurrentDictionary<TKey, Lazy<TValue>> _items = new ConcurrentDictionary<TKey, Lazy<TValue>>();

        public bool TryGetValue(TKey key, out TValue value)
        {
            var found = _items.TryGetValue(key, out var lazy);
            value = found ? lazy.Value : default;
            return found;
        }

        public TValue GetOrAdd(TKey key, Func<TKey, TValue> valueFactory) => _items.GetOrAdd(key, k => new Lazy<TValue>(() => valueFactory(k))).Value;
    }
}
