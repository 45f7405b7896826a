// The host's part: registers the library with AddZKT(), the platform's stand-ins (devices from
// appsettings.json, handles, cache, bus) and Newtonsoft JSON, and listens where --urls says.
using System.Collections.Generic;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Caching;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using VelraTro.CAP;
using VelraTro.Security.Hardware;
using VelraTro.Security.Model;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers().AddNewtonsoftJson();
builder.Services.AddZKT();

// Get<List<DeviceModel>> gives null when appsettings.json has no "Devices" section, and that null
// is what InMemoryPlatform's constructor then receives.
var devices = builder.Configuration.GetSection("Devices").Get<List<DeviceModel>>();
builder.Services.AddSingleton(provider => new InMemoryPlatform(devices, provider.GetRequiredService<ILogger<InMemoryPlatform>>()));
// The three handle registrations resolve the singleton registered just above, so IDeviceHandle,
// IAttendanceHandle and IParkHandle all reach the same InMemoryPlatform object.
builder.Services.AddSingleton<IDeviceHandle>(provider => provider.GetRequiredService<InMemoryPlatform>());
builder.Services.AddSingleton<IAttendanceHandle>(provider => provider.GetRequiredService<InMemoryPlatform>());
builder.Services.AddSingleton<IParkHandle>(provider => provider.GetRequiredService<InMemoryPlatform>());
builder.Services.AddSingleton<ICache, InMemoryCache>();
builder.Services.AddSingleton<ICapPublisher, InProcessCapPublisher>();

var app = builder.Build();
app.MapControllers();
app.Run();

public partial class Program { }
