using System;
using System.IO;
using System.Reflection;
using ManagementServer;
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Models;

namespace QuaveTro.Tests.Infrastructure
{
    /// <summary>
    /// The management server stand-in on 127.0.0.1 (a free port), with sys.endpoint.json pointing at it.
    /// EndpointConfig and GlobalStatics.Shttp read the settings once per process, so both are set again here
    /// and put back on Dispose.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private static readonly FieldInfo LazySettings = typeof(EndpointConfig).GetField("LazySettings", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly MethodInfo LoadSettings = typeof(EndpointConfig).GetMethod("LoadSettings", BindingFlags.NonPublic | BindingFlags.Static);
        private readonly object _savedSettings = LazySettings.GetValue(null);
        private readonly string _savedShttp = GlobalStatics.Shttp;

        public Server Server { get; } = new Server();
        public Store Store => Server.Store;

        public StandInServer()
        {
            Server.Start(0);
            File.WriteAllText(EndpointConfig.ConfigFilePath, Server.EndpointFileText(Server.BaseDomain));
            LazySettings.SetValue(null, new Lazy<EndpointSettings>(() => (EndpointSettings)LoadSettings.Invoke(null, null)));
            GlobalStatics.Shttp = Constant.ApiBaseUrl;
        }

        public void Dispose()
        {
            Server.Stop();
            LazySettings.SetValue(null, _savedSettings);
            GlobalStatics.Shttp = _savedShttp;
            File.Delete(EndpointConfig.ConfigFilePath);
        }
    }
}
