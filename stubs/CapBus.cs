// Stand-in for the platform's CAP message bus: no transport is served, so publishing runs the
// subscribers in this process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DotNetCore.CAP;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace VelraTro.CAP
{
    public interface ICapPublisher : DotNetCore.CAP.ICapPublisher { }

    /// <summary>
    /// Logs each message and hands it, in a new scope, to every [CapSubscribe] method of the
    /// registered ICapSubscribe services that carries its name. A subscriber's exception is logged,
    /// not thrown back to the publisher.
    /// </summary>
    public class InProcessCapPublisher : ICapPublisher
    {
        private readonly ILogger _logger;

        public InProcessCapPublisher(IServiceProvider serviceProvider, ILogger<InProcessCapPublisher> logger)
        {
            ServiceProvider = serviceProvider;
            _logger = logger;
        }

        public IServiceProvider ServiceProvider { get; }

        public ICapTransaction Transaction { get; set; }

        /// <summary>
        /// Unlike CAP, which stores the message and delivers it through a broker later, this stub
        /// runs each matching subscriber before the returned task completes and only logs a
        /// subscriber's failure, with no retry.
        /// </summary>
        public async Task PublishAsync<T>(string name, T value, string callbackName = null, CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("Published {Name}: {Message}", name, JsonConvert.SerializeObject(value));

            using var scope = ServiceProvider.CreateScope();
            foreach (var subscriber in scope.ServiceProvider.GetServices<ICapSubscribe>())
            {
                foreach (var method in subscriber.GetType().GetMethods().Where(m => m.GetCustomAttributes<CapSubscribeAttribute>().Any(a => a.Name == name)))
                {
                    try
                    {
                        var args = method.GetParameters().Select(p => p.ParameterType == typeof(CancellationToken) ? cancellationToken : (object)value).ToArray();
                        if (method.Invoke(subscriber, args) is Task task)
                            await task;
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "Subscriber {Subscriber}.{Method} failed on {Name}", subscriber.GetType().Name, method.Name, name);
                    }
                }
            }
        }

        /// <summary>
        /// The headers are dropped in this stub; CAP sends them with the message.
        /// </summary>
        public Task PublishAsync<T>(string name, T value, IDictionary<string, string> headers, CancellationToken cancellationToken = default) => PublishAsync(name, value, (string)null, cancellationToken);

        public void Publish<T>(string name, T value, string callbackName = null) => PublishAsync(name, value, callbackName).GetAwaiter().GetResult();

        public void Publish<T>(string name, T value, IDictionary<string, string> headers) => Publish(name, value);

        public async Task PublishDelayAsync<T>(TimeSpan delayTime, string name, T value, IDictionary<string, string> headers, CancellationToken cancellationToken = default)
        {
            // The delay is waited out here, so the call returns only after delivery, whereas CAP
            // returns once the delayed message is stored.
            await Task.Delay(delayTime, cancellationToken);
            await PublishAsync(name, value, headers, cancellationToken);
        }

        public Task PublishDelayAsync<T>(TimeSpan delayTime, string name, T value, string callbackName = null, CancellationToken cancellationToken = default) => PublishDelayAsync(delayTime, name, value, (IDictionary<string, string>)null, cancellationToken);

        public void PublishDelay<T>(TimeSpan delayTime, string name, T value, IDictionary<string, string> headers) => PublishDelayAsync(delayTime, name, value, headers).GetAwaiter().GetResult();

        public void PublishDelay<T>(TimeSpan delayTime, string name, T value, string callbackName = null) => PublishDelay(delayTime, name, value, (IDictionary<string, string>)null);
    }
}
