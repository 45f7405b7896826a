using Microsoft.Extensions.Logging;
using System;
using System.Linq;

namespace VelraTro.Security.Hardware.ZKT.ModelBinding
{
    public class ComplexTypeModelBinder : VelraTro.Security.ModelBinding.ComplexTypeModelBinder
    {
        private readonly ILogger _logger;

        public ComplexTypeModelBinder(System.Reflection.ParameterInfo parameterInfo, IContentSerializer contentSerializer, ILoggerFactory loggerFactory) : base(parameterInfo, contentSerializer)
        {
            _logger = loggerFactory.CreateLogger<ComplexTypeModelBinder>();
        }

        /// <summary>
        /// Splits the buffer at the first zero byte into an action name and a payload, then tries
        /// to Base64-decode the payload; on decode failure the raw bytes after the separator are
        /// returned unchanged. If no zero byte exists, the whole buffer is the text, as in the base.
        /// </summary>
        public override (string, byte[]) ConvertStream(byte[] buffer, System.Text.Encoding encoding)
        {
            int index = Array.IndexOf(buffer, (byte)0);
            if (index < 0) return base.ConvertStream(buffer, encoding);
            var action = encoding.GetString(buffer, 0, index);
            var bytes = buffer.Skip(index + 1).ToArray();

            try
            {
                bytes = Convert.FromBase64String(encoding.GetString(bytes));
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
            }

            return (action, bytes);
        }
    }
}
