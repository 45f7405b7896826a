// Stand-in for the maker's security framework: the serializer and binder contracts, the complex
// body binder, and the VelraTro.Security.Abstractions namespace that the model files import.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VelraTro.Model;
using VelraTro.Security.Model;

namespace VelraTro.Security
{
    public interface IContentSerializer : IDependency
    {
        T Deserialize<T>(string messageObjStr);

        object Deserialize(string content, Type type);

        string Serialize<T>(T messageObj);
    }

    public interface IModelBinderFactory
    {
        ModelBinding.ComplexTypeModelBinder GetComplexTypeModelBinder(ParameterInfo parameterInfo);
    }

    public abstract class ModelBinderFactory : IModelBinderFactory
    {
        protected ModelBinderFactory() { }

        public abstract ModelBinding.ComplexTypeModelBinder GetComplexTypeModelBinder(ParameterInfo parameterInfo);
    }
}

namespace VelraTro.Security.ModelBinding
{
    /// <summary>
    /// Binds one complex parameter of a service method from a body stream.
    /// </summary>
    public class ComplexTypeModelBinder
    {
        private readonly ParameterInfo _parameterInfo;
        private readonly IContentSerializer _contentSerializer;

        public ComplexTypeModelBinder(ParameterInfo parameterInfo, IContentSerializer contentSerializer)
        {
            _parameterInfo = parameterInfo;
            _contentSerializer = contentSerializer;
        }

        /// <summary>
        /// Splits a body into its text and its binary part; here the whole body is text.
        /// </summary>
        public virtual (string, byte[]) ConvertStream(byte[] buffer, Encoding encoding) => (encoding.GetString(buffer), null);

        /// <summary>
        /// For a type with a [Binary] property the body is split by ConvertStream, the text is
        /// deserialized and the bytes go into that property; otherwise the whole text is
        /// deserialized.
        /// </summary>
        public async Task<object> BindModelAsync(Stream body, Encoding encoding, CancellationToken cancellationToken = default)
        {
            using var memory = new MemoryStream();
            await body.CopyToAsync(memory, cancellationToken);
            var type = _parameterInfo.ParameterType;
            var binary = type.GetProperties().FirstOrDefault(p => p.IsDefined(typeof(BinaryAttribute), true));
            if (binary == null)
                return _contentSerializer.Deserialize(encoding.GetString(memory.ToArray()), type);

            var (text, bytes) = ConvertStream(memory.ToArray(), encoding);
            var model = _contentSerializer.Deserialize(text, type);
            if (model != null)
                binary.SetValue(model, bytes);
            return model;
        }
    }
}

namespace VelraTro.Security.Abstractions
{
    /// <summary>
    /// The model files import this namespace but use nothing from it; this type only makes it
    /// exist.
    /// </summary>
    internal static class NamespaceAnchor { }
}
