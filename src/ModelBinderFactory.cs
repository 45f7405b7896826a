/*
 * Supplies the ZKT complex-type model binder, built around a content serializer resolved from the
 * service provider on each call, so complex parameters are read as JSON or in the terminal
 * key=value format.
 */
using VelraTro.Security.Hardware.ZKT.Abstractions;
using VelraTro.Security.Hardware.ZKT.ModelBinding;
using VelraTro.Security.ModelBinding;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Reflection;

namespace VelraTro.Security.Hardware.ZKT
{
    /// <summary>
    /// ZKTeco硬件对接模型绑定工厂类
    /// </summary>
    internal class ModelBinderFactory : VelraTro.Security.ModelBinderFactory, Abstractions.IModelBinderFactory
    {
        private readonly IServiceProvider _provider;
        private readonly ILoggerFactory _loggerFactory;
        public ModelBinderFactory(IServiceProvider provider, ILoggerFactory loggerFactory) : base()
        {
            _provider = provider;
            _loggerFactory = loggerFactory;
        }

        /// <summary>
        /// Builds a new binder and resolves the serializer again for each parameter; if no
        /// IContentSerializer is registered, GetService yields null and that null is passed to the
        /// binder.
        /// </summary>
        public override VelraTro.Security.ModelBinding.ComplexTypeModelBinder GetComplexTypeModelBinder(ParameterInfo parameterInfo)
        {
            var serializer = _provider.GetService<Abstractions.IContentSerializer>();
            return new VelraTro.Security.Hardware.ZKT.ModelBinding.ComplexTypeModelBinder(parameterInfo, serializer, _loggerFactory);
        }
    }
}
