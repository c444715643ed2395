using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ManagementServer;
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Services.Activation;

namespace QuaveTro.Tests.Infrastructure
{
    /// <summary>
    /// The management server stand-in on 127.0.0.1 (a free port), with sys.endpoint.json pointing at it.
    /// GlobalStatics.Shttp is read once per process, so it is set again here and put back on Dispose.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly string _savedShttp = GlobalStatics.Shttp;
        private readonly EndpointFile _endpoint;

        public Server Server { get; } = new Server();
        public Store Store => Server.Store;

        public StandInServer()
        {
            Server.Start(0);
            _endpoint = new EndpointFile(Server.EndpointFileText(Server.BaseDomain));
            GlobalStatics.Shttp = Constant.ApiBaseUrl;
        }

        /// <summary>The requests received so far at <paramref name="route"/>.</summary>
        public List<Received> Received(string route)
        {
            lock (Store) return Store.ReceivedAt(route);
        }

        public void Dispose()
        {
            Server.Stop();
            // An approval poll left running would go on asking (later tests') servers.
            typeof(ActivationManager).GetMethod("StopApprovalPolling", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ActivationManager.Instance, null);
            _endpoint.Dispose();
            GlobalStatics.Shttp = _savedShttp;
        }
    }

    /// <summary>
    /// sys.endpoint.json with the given text. EndpointConfig reads the settings once per process, so it is given
    /// a fresh Lazy for this file; Dispose puts the old settings back and deletes the file.
    /// </summary>
    public sealed class EndpointFile : IDisposable
    {
        private static readonly FieldInfo LazySettings = typeof(EndpointConfig).GetField("LazySettings", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly MethodInfo LoadSettings = typeof(EndpointConfig).GetMethod("LoadSettings", BindingFlags.NonPublic | BindingFlags.Static);
        private readonly object _savedSettings = LazySettings.GetValue(null);

        public EndpointFile(string text)
        {
            File.WriteAllText(EndpointConfig.ConfigFilePath, text);
            LazySettings.SetValue(null, new Lazy<EndpointSettings>(() => (EndpointSettings)LoadSettings.Invoke(null, null)));
        }

        public void Dispose()
        {
            LazySettings.SetValue(null, _savedSettings);
            File.Delete(EndpointConfig.ConfigFilePath);
        }
    }
}
