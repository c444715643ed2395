using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using ManagementServer;
using QuaveTro.Infrastructure.Services;
using QuaveTro.Tests.Infrastructure;
using WelriVan.Infrastructure.Services.Activation;
using WelriVan.Infrastructure.Services.IPC;
using Xunit;

namespace QuaveTro.Tests.JiHuo2
{
    /// <summary>
    /// What the activation screens talk to, as in the program: the engine's pipe server with ActivationManager's
    /// handlers (in process), its server calls answered by the management server stand-in on 127.0.0.1, a fresh
    /// database, a not-yet-activated device with a MAC (Linux has no WMI/ipconfig to read one from), and the UI
    /// process's IsLive cache emptied.
    /// </summary>
    public sealed class ActivationBench : IDisposable
    {
        public const string Mac = "AA:BB:CC:DD:EE:01";

        private readonly StandInServer _server;
        public Server Server => _server.Server;
        public Store Store => Server.Store;

        public ActivationBench()
        {
            EngineDb.Reset();
            _server = new StandInServer();

            ActivationManager.Instance.ResetActivationState();
            ActivationManager.Instance.Current.Mac1 = Mac;
            ActivationManager.Instance.RegisterIpcHandlers();
            NamedPipeServer.Start();
            ClearIsLive();
        }

        public void Dispose()
        {
            _server.Dispose();
            OrgBroadcastService.Instance.StopListening();
            ActivationManager.Instance.RegisterIpcHandlers();
            ActivationManager.Instance.ResetActivationState();
            ClearIsLive();
        }

        private static void ClearIsLive()
        {
            IsLive.islive = false;
            IsLive.status = IsLive.equipmentId = IsLive.orgCode = IsLive.orgId = IsLive.orgIdArr = IsLive.equipmentName = IsLive.mac1 = null;
        }

        /// <summary>
        /// The UI thread: one thread running a dispatcher for the whole test run. View models made on it get their
        /// DispatcherTimer ticks. It runs its own frame: Mono's Dispatcher.Run shares one static frame between
        /// threads, which another test's dispatcher thread uses and whose shutdown would end this one too.
        /// </summary>
        public static UiThread Ui => LazyUi.Value;

        private static readonly Lazy<UiThread> LazyUi = new Lazy<UiThread>(() => new UiThread());

        public sealed class UiThread
        {
            private readonly Dispatcher _dispatcher;

            public UiThread()
            {
                Dispatcher dispatcher = null;
                var ready = new ManualResetEventSlim();
                new Thread(() => { dispatcher = Dispatcher.CurrentDispatcher; ready.Set(); Dispatcher.PushFrame(new DispatcherFrame()); }) { IsBackground = true }.Start();
                ready.Wait();
                _dispatcher = dispatcher;
            }

            /// <summary>Runs the work on the dispatcher thread and waits for it (Mono's Dispatcher.Invoke does not return).</summary>
            public T Run<T>(Func<T> work)
            {
                var done = new TaskCompletionSource<T>();
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try { done.SetResult(work()); } catch (Exception ex) { done.SetException(ex); }
                }));
                return done.Task.GetAwaiter().GetResult();
            }

            public void Run(Action work) => Run(() => { work(); return 0; });
        }
    }
}
