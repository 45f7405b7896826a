/*
 * Converts terminal content to objects: types implementing IJsonEntity go through Json.NET, and
 * all others through the key=value and tab-separated parser in StringExtensions.
 */
using VelraTro.Security.Hardware.ZKT.Abstractions;
using VelraTro.Security.Model;
using Newtonsoft.Json;
using System;

namespace VelraTro.Security.Hardware.ZKT
{
    public class ContentSerializer : Abstractions.IContentSerializer
    {
        /// <summary>
        /// Only null returns default here; whitespace still reaches the chosen parser.
        /// </summary>
        public T Deserialize<T>(string messageObjStr)
        {
            if (messageObjStr == null)
                return default;

            if (typeof(T).Implemented<IJsonEntity>())
                return JsonConvert.DeserializeObject<T>(messageObjStr);
            else
                return messageObjStr.Deserialize<T>();
        }

        public object Deserialize(string content, Type type)
        {
            // Unlike the generic overload, a null type throws, and blank content (not only null)
            // yields null.
            if (type == null) throw new ArgumentNullException(nameof(type));

            if (string.IsNullOrWhiteSpace(content))
                return null;

            if (type.Implemented<IJsonEntity>())
                return JsonConvert.DeserializeObject(content, type);
            else
                return content.DeserializeObject(type);
        }

        public string Serialize<T>(T messageObj)
        {
            if (typeof(T).Implemented<IJsonEntity>())
                return JsonConvert.SerializeObject(messageObj);
            throw new NotImplementedException();
        }
    }
}
