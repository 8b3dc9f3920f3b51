// Stand-in for the phone's Xamarin.Forms platform services: one main thread, the thread that made
// it, runs posted work, async continuations and timers; Run returns once none is left.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public class Platform : SynchronizationContext, IPlatformServices, ISystemResourcesProvider
    {
        static readonly double[] NamedSizes = { 14, 10, 12, 17, 22, 16, 14, 24, 16, 12 };
        readonly Thread thread = Thread.CurrentThread;
        readonly Queue<Action> queue = new Queue<Action>();
        int busy;

        public Platform(string runtimePlatform)
        {
            RuntimePlatform = runtimePlatform;
            SetSynchronizationContext(this);
        }

        public string RuntimePlatform { get; }
        public bool IsInvokeRequired => Thread.CurrentThread != thread;
        /// <summary>
        /// The theme is always Light, whatever the system is set to, unlike a phone platform, which
        /// reports the device's setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue) { queue.Enqueue(() => d(state)); Monitor.PulseAll(queue); }
        }

        public override void OperationStarted()
        {
            lock (queue) busy++;
        }

        public override void OperationCompleted()
        {
            lock (queue) { busy--; Monitor.PulseAll(queue); }
        }

        /// <summary>Runs the main thread's work until nothing is queued, running or timed.</summary>
        public void Run()
        {
            while (true)
            {
                Action next;
                lock (queue)
                {
                    while (queue.Count == 0 && busy > 0) Monitor.Wait(queue);
                    if (queue.Count == 0) return;
                    next = queue.Dequeue();
                }
                next();
            }
        }

        public void BeginInvokeOnMainThread(Action action) => Post(_ => action(), null);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            OperationStarted();
            Task.Delay(interval).ContinueWith(_ => Post(__ =>
            {
                if (callback()) StartTimer(interval, callback);
                OperationCompleted();
            }, null));
        }

        /// <summary>
        /// Named sizes come from a fixed table indexed by the enum value, and the element type and
        /// the old-size flag are ignored, whereas a phone takes them from its system.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => NamedSizes[(int)size];
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        public Color GetNamedColor(string name) => Color.Default;
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
    }
}
