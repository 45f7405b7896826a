// Stand-in for the maker's base libraries: the exception, entity markers, id and random helpers,
// MD5, the Swagger attribute and the subscriber base that the library calls.
using System;
using System.Linq;
using System.Text;

namespace VelraTro
{
    public class FailException : Exception
    {
        public FailException(string message) : base(message) { }
    }
}

namespace VelraTro.Model
{
    public interface IEntity { }

    public interface IRequest { }

    public interface IResponse { }

    /// <summary>
    /// Marks a type that the library's AddZKT registers.
    /// </summary>
    public interface IDependency { }

    public class KeyValue<TKey, TValue>
    {
        public TKey Key { get; set; }

        public TValue Value { get; set; }
    }

    /// <summary>
    /// Unique, rising, positive ids: milliseconds since 2020 shifted left by 22 bits, bumped by
    /// one when two ids fall in the same millisecond.
    /// </summary>
    public static class SnowflakeHelper
    {
        private static readonly long Epoch = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
        private static readonly object Gate = new object();
        private static long _last;

        public static long GetId()
        {
            lock (Gate)
            {
                var id = (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - Epoch) << 22;
                _last = id > _last ? id : _last + 1;
                return _last;
            }
        }
    }
}

namespace VelraTro.Common
{
    public static class RandomUtil
    {
        public static string GetRandomNum(int length) => string.Concat(Enumerable.Range(0, length).Select(_ => (char)('0' + Random.Shared.Next(10))));
    }
}

namespace VelraTro.Common.DEncrypt
{
    public static class MD5
    {
        public static string Encrypt(string text) => Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text)));
    }
}

namespace VelraTro.Swagger
{
    /// <summary>
    /// Hides a controller from the API documentation; nothing reads it here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class HiddenAttribute : Attribute { }
}

namespace VelraTro.Services
{
    public interface IBaseSubscriberService { }

    public abstract class BaseSubscriberService : IBaseSubscriberService
    {
        protected BaseSubscriberService(IServiceProvider provider) { }
    }
}
