/*
 * Registers this assembly's services with Microsoft dependency injection by scanning its public
 * concrete classes that implement IDependency.
 */
using VelraTro.Hardware.ZKT;
using VelraTro.Model;
using VelraTro.Security;
using VelraTro.Security.Hardware;
using VelraTro.Security.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ServiceCollectionExtensions
    {
        private static readonly Type HardwareServiceType = typeof(IHardwareService);

        private static Assembly _thisAssembly;
        /// <summary>
        /// Cached on first use; the marker type serves only to locate this assembly.
        /// </summary>
        private static Assembly ThisAssembly => _thisAssembly ??= typeof(ThisAssembly).Assembly;

        private static IEnumerable<Type> ThisTypes() => from t in ThisAssembly.ExportedTypes
                                                        where t.IsClass && !t.IsAbstract && t.Implemented<IDependency>()
                                                        select t;

        /// <summary>
        /// Registers the terminal services so that GetHardwareService can create them, every other
        /// dependency as itself and as each interface it implements, and the model binder factory.
        /// </summary>
        public static IServiceCollection AddZKT(this IServiceCollection services)
        {
            foreach (var type in ThisTypes())
            {
                // Hardware services are registered only through AddHardwareService, not also as
                // plain transients.
                if (HardwareServiceType.IsAssignableFrom(type))
                {
                    services.AddHardwareService(type);
                    continue;
                }

                services.AddTransient(type);
                // A class implementing several interfaces is registered under each one; when two
                // classes share an interface, resolving a single instance returns the one
                // registered last.
                foreach (var serviceType in type.GetInterfaces())
                {
                    services.AddTransient(serviceType, type);
                }
            }

            // Added by hand because this factory is internal and so is not among ExportedTypes.
            services.AddTransient<VelraTro.Security.Hardware.ZKT.Abstractions.IModelBinderFactory, VelraTro.Security.Hardware.ZKT.ModelBinderFactory>();
            return services;
        }
    }
}
