/*
 * Abstract base for ZKT park services: it marks them with the ZKT producer attribute and supplies
 * the model binder factory by resolving it from the current HTTP context's services.
 */
using VelraTro.Security.Hardware.ZKT.Abstractions;
using VelraTro.Security.Model;
using Microsoft.AspNetCore.Http;

namespace VelraTro.Security.Hardware.ZKT
{
    [HardwareProducer("ZKT")]
    public abstract class ParkServiceBase : Hardware.ParkServiceBase
    {
        public ParkServiceBase(IParkHandle handle, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
            : base(handle, loggerFactory)
        { }

        protected override IModelBinderFactory GetModelBinderFactory()
        {
            return HttpContext.GetService<Abstractions.IModelBinderFactory>();
        }
    }
}
