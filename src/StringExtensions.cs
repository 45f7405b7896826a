/*
 * Parses terminal text into objects. Scalars are converted directly, and single objects come from
 * name=value pairs. Lists are built line by line, each line read either as name=value pairs or as
 * tab-separated fields. Also formats card numbers in the same bracketed form as
 * Helper.EncryptCard.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace VelraTro.Security.Hardware.ZKT
{
    internal static class StringExtensions
    {
        /// <summary>
        /// Matches one name=value pair ended by a tab, newline, ampersand or end of text; in
        /// "PIN=7\tName=Ann" it first matches name PIN with value 7.
        /// </summary>
        private const string MODEL_PATTERN = @"(?<name>\w+?)=(?<value>[^\t\n&]+?)([\t\n&]|$)";

        #region Deserialize
        internal static T Deserialize<T>(this string value) => (T)value.DeserializeObject(typeof(T));

        internal static object DeserializeObject(this string value, Type type)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;

            if (type.IsValueType || type == typeof(string))
                return ObjectExtensions.ChangeType(value, type);

            if (type.IsEnumerable())
            {
                // The element type is the first generic argument, so the list type must be
                // generic, concrete and constructible as an IList, such as List<T>.
                var itemType = type.GetGenericArguments().FirstOrDefault();
                var lines = value.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // Created only when the first item is added, so text with no usable lines returns
                // null rather than an empty list.
                object list = null;

                foreach (var item in lines)
                {
                    if (itemType.IsValueType || itemType == typeof(string))
                    {
                        var obj = ObjectExtensions.ChangeType(item, itemType);
                        list ??= Activator.CreateInstance(type);
                        ((IList)list).Add(obj);
                    }
                    else
                    {
                        // A line containing any name=value pair is bound by name; otherwise it is
                        // read as tab-separated fields.
                        var match = Regex.Match(item, MODEL_PATTERN);
                        if (match.Success)
                        {
                            var obj = itemType.GetOrCreateInstance(match);
                            if (obj != null)
                            {
                                list ??= Activator.CreateInstance(type);
                                ((IList)list).Add(obj);
                            }
                        }
                        else
                        {
                            // Only the end is trimmed, so a blank first field keeps its position.
                            var obj = itemType.GetOrCreateInstance(item.TrimEnd(), '\t');
                            if (obj != null)
                            {
                                list ??= Activator.CreateInstance(type);
                                ((IList)list).Add(obj);
                            }
                        }
                    }
                }

                return list;
            }
            else
            {
                // A non-list type is bound from the first pair match of the whole text, and that
                // match may be unsuccessful.
                var match = Regex.Match(value, MODEL_PATTERN);
                return type.GetOrCreateInstance(match);
            }
        }
        #endregion

        #region Card
        /// <summary>
        /// Gives the same byte-reversed hex form as Helper.EncryptCard; for example, 74565 gives
        /// "[4523010000]".
        /// </summary>
        internal static string GetCard(this long cardNo)
        {
            if (cardNo < 1)
                return string.Empty;

            var strHex = cardNo.ToString("X");
            var sb = new StringBuilder();
            var m = 2;

            for (var i = strHex.Length; i >= 0; i -= 2)
            {
                var j = i - 2;
                if (j < 0)
                {
                    m += j;
                    j = 0;
                }

                var temp = strHex.Substring(j, m);
                sb.Append(temp.PadLeft(2, '0'));
            }

            return $"[{sb.ToString().PadRight(10, '0')}]";
        }
        #endregion
    }
}
