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
    /// <summary>
    /// Registration helpers for this assembly. Concrete types are discovered by reflection, so a
    /// new implementation is picked up by being exported, concrete and implementing IDependency.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        private static readonly Type HardwareServiceType = typeof(IHardwareService);

        private static Assembly _thisAssembly;
        /// <summary>
        /// Resolved on first use and cached; any type in this assembly would give the same result.
        /// </summary>
        private static Assembly ThisAssembly => _thisAssembly ??= typeof(ThisAssembly).Assembly;

        /// <summary>
        /// Only public, non-abstract classes qualify; internal implementations are skipped.
        /// </summary>
        private static IEnumerable<Type> ThisTypes() => from t in ThisAssembly.ExportedTypes
                                                        where t.IsClass && !t.IsAbstract && t.Implemented<IDependency>()
                                                        select t;
    }
}
