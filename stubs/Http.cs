// Stand-in for the maker's web framework: the HttpContext extensions that find a terminal's
// service, and the registration of hardware services behind them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using VelraTro.Security.Hardware;
using VelraTro.Security.Model;

namespace Microsoft.AspNetCore.Http
{
    public static class HttpContextExtensions
    {
        public static Uri Url(this HttpRequest request) => new Uri(request.GetDisplayUrl());

        public static T GetService<T>(this HttpContext context) => context.RequestServices.GetService<T>();

        /// <summary>
        /// Creates the registered hardware service whose producer code and version are the
        /// model's, or gives null. Request buffering is turned on so the body can be read twice.
        /// </summary>
        public static HardwareServiceBase GetHardwareService(this HttpContext context, DeviceModel model)
        {
            var type = context.RequestServices.GetRequiredService<IOptions<HardwareServiceOptions>>().Value.ServiceTypes.FirstOrDefault(t =>
                string.Equals(t.GetCustomAttribute<HardwareProducerAttribute>(true)?.Code, model.ProducerCode, StringComparison.OrdinalIgnoreCase)
                && string.Equals(t.GetCustomAttribute<HardwareVersionAttribute>(true)?.Version, model.Version, StringComparison.OrdinalIgnoreCase));
            if (type == null)
                return null;

            context.Request.EnableBuffering();
            var service = (HardwareServiceBase)context.RequestServices.GetRequiredService(type);
            service.HttpContext = context;
            service.DeviceModel = model;
            return service;
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public class HardwareServiceOptions
    {
        public List<Type> ServiceTypes { get; } = new List<Type>();
    }

    public static class HardwareServiceCollectionExtensions
    {
        /// <summary>
        /// Registers a hardware service so that GetHardwareService can create it.
        /// </summary>
        public static IServiceCollection AddHardwareService(this IServiceCollection services, Type type) =>
            services.AddTransient(type).Configure<HardwareServiceOptions>(options => options.ServiceTypes.Add(type));
    }
}
