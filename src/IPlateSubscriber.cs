/*
 * Declares a CAP subscriber contract with one asynchronous handler that receives uploaded plate
 * results and accepts an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using DotNetCore.CAP;
using VelraTro.Model;
using VelraTro.Security.Hardware.ZKT.Request;
using VelraTro.Services;

namespace VelraTro.Security.Hardware.ZKT
{
    public interface IPlateSubscriber : IBaseSubscriberService, IDependency, ICapSubscribe
    {
        Task ReceiveUploadPlateResultAsync(PlateUploadResultRequest request, CancellationToken cancellationToken = default);
    }
}
