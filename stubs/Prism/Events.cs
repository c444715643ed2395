// Stands in for the Prism library (Prism.Events), written from this project's callers: only the members they use.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Prism.Events
{
    public enum ThreadOption { PublisherThread, UIThread, BackgroundThread }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>Holds one instance of each event type. Created on the UI thread: UIThread subscribers run on its context.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext _uiContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var e))
                    _events.Add(typeof(TEventType), e = new TEventType { UIContext = _uiContext });
                return (TEventType)e;
            }
        }
    }

    public abstract class EventBase
    {
        internal SynchronizationContext UIContext { get; set; }

        /// <summary>UIThread: posted to the aggregator's context (else the WPF dispatcher); BackgroundThread: the thread pool; PublisherThread: at once.</summary>
        internal void Dispatch(ThreadOption option, Action action)
        {
            if (option == ThreadOption.BackgroundThread) Task.Run(action);
            else if (option == ThreadOption.PublisherThread) action();
            else if (UIContext != null) UIContext.Post(_ => action(), null);
            else PostToApplication(action);
        }

        // Apart, so that WPF is loaded only on this path (the view models also run under Mono, which has no WPF).
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PostToApplication(Action action)
        {
            if (Application.Current != null) Application.Current.Dispatcher.BeginInvoke(action);
            else action();
        }
    }

    /// <summary>As in Prism, a subscriber is held weakly: its subscription ends once the delegate's target is collected.</summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public void Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread);

        public void Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            lock (_subscriptions) _subscriptions.Add(new Subscription(action, threadOption));
        }

        public void Publish(TPayload payload)
        {
            var live = new List<(Action<TPayload> Action, ThreadOption Option)>();
            lock (_subscriptions)
                _subscriptions.RemoveAll(s =>
                {
                    var action = s.Action();
                    if (action != null) live.Add((action, s.Option));
                    return action == null;
                });
            foreach (var (action, option) in live) Dispatch(option, () => action(payload));
        }

        private sealed class Subscription
        {
            private readonly Action<TPayload> _static;
            private readonly WeakReference _target;
            private readonly MethodInfo _method;

            public Subscription(Action<TPayload> action, ThreadOption option)
            {
                Option = option;
                if (action.Target == null) _static = action;
                else (_target, _method) = (new WeakReference(action.Target), action.Method);
            }

            public ThreadOption Option { get; }

            /// <summary>The subscriber's delegate, or null once its target has been collected.</summary>
            public Action<TPayload> Action()
            {
                if (_static != null) return _static;
                var target = _target.Target;
                return target == null ? null : (Action<TPayload>)Delegate.CreateDelegate(typeof(Action<TPayload>), target, _method);
            }
        }
    }
}
