using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using VelraTro.Security.Hardware;
using VelraTro.Security.Model;

namespace VelraTro.Security.Hardware.ZKT.Tests
{
    /// <summary>
    /// The example's Program in memory: requests as a terminal sends them, and the platform's view
    /// (its stand-in storage, and the services it builds commands with).
    /// </summary>
    public class TerminalHost : WebApplicationFactory<Program>
    {
        public InMemoryPlatform Platform => Services.GetRequiredService<InMemoryPlatform>();

        public T[] Written<T>() => Platform.Written.OfType<T>().ToArray();

        public Task<string> GetAsync(string url) => ReadAsync(CreateClient().GetAsync(url));

        public Task<string> PostAsync(string url, string body) => PostAsync(url, Encoding.UTF8.GetBytes(body));

        public Task<string> PostAsync(string url, byte[] body)
        {
            var content = new ByteArrayContent(body);
            content.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
            return ReadAsync(CreateClient().PostAsync(url, content));
        }

        /// <summary>
        /// The terminal's service as the platform gets it to build commands.
        /// </summary>
        public T Service<T>(string sn) => Service<T>(Platform.GetDeviceModelAsync(sn).Result);

        public T Service<T>(DeviceModel model)
        {
            var context = new DefaultHttpContext { RequestServices = Services.CreateScope().ServiceProvider };
            return (T)(object)context.GetHardwareService(model);
        }

        private static async Task<string> ReadAsync(Task<HttpResponseMessage> response) => Encoding.UTF8.GetString(await (await response).Content.ReadAsByteArrayAsync());
    }
}
