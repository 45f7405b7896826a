using System;
using System.Collections;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace VelraTro.Security.Hardware.ZKT
{
    /// <summary>
    /// Builds models from device text: name=value pairs bind by name, tab-separated fields by
    /// position.
    /// </summary>
    internal static class TypeExtensions
    {
        internal static bool IsEnumerable(this Type type) => type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type);

        /// <summary>
        /// Sets, for the match and each of its NextMatch()es, the property whose [Column] name or
        /// own name is the pair's name (ignoring case). Null when the match failed.
        /// </summary>
        internal static object GetOrCreateInstance(this Type type, Match match)
        {
            if (!match.Success)
                return null;

            var instance = Activator.CreateInstance(type);
            for (; match.Success; match = match.NextMatch())
            {
                var name = match.Groups["name"].Value;
                var property = type.GetProperties().FirstOrDefault(p => p.CanWrite
                    && (name.Equals(p.GetCustomAttribute<ColumnAttribute>(true)?.Name, StringComparison.OrdinalIgnoreCase) || name.Equals(p.Name, StringComparison.OrdinalIgnoreCase)));
                property?.SetValue(instance, ObjectExtensions.ChangeType(match.Groups["value"].Value, property.PropertyType));
            }

            return instance;
        }

        /// <summary>
        /// Splits the line at the separator and sets field i on the property whose
        /// [Column(Order = i)] is i.
        /// </summary>
        internal static object GetOrCreateInstance(this Type type, string value, char separator)
        {
            var fields = value.Split(separator);
            var instance = Activator.CreateInstance(type);
            foreach (var property in type.GetProperties().Where(p => p.CanWrite))
            {
                var order = property.GetCustomAttribute<ColumnAttribute>(true)?.Order ?? -1;
                if (order >= 0 && order < fields.Length)
                    property.SetValue(instance, ObjectExtensions.ChangeType(fields[order], property.PropertyType));
            }

            return instance;
        }
    }
}
