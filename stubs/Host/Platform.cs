// Stand-in for the phone platform's services, which Xamarin.Forms asks for before it runs an app:
// the main thread, the device browser and the store of Application.Properties.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SolriLia.Host
{
    /// <summary>
    /// The app's main thread: work that the app's awaits hand back runs here, one item at a time.
    /// </summary>
    class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();

        public override void Post(SendOrPostCallback d, object state) => _work.Add(() => d(state));

        public bool RunNext(int waitMilliseconds)
        {
            if (!_work.TryTake(out var action, waitMilliseconds))
            {
                return false;
            }
            action();
            return true;
        }
    }

    class PlatformServices : IPlatformServices
    {
        readonly Action<Uri> _openInBrowser;

        public PlatformServices(Action<Uri> openInBrowser) => _openInBrowser = openInBrowser;

        public bool IsInvokeRequired => false;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Runs the action at once on the calling thread, and IsInvokeRequired is always false,
        /// where a phone queues the action on its main thread.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => action();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        /// <summary>
        /// Every named size gives 14 and every native size 100 by 40, unlike a phone, which
        /// measures them.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public Color GetNamedColor(string name) => Color.Default;
        public void OpenUriAction(Uri uri) => _openInBrowser(uri);
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        /// <summary>
        /// Timers throw here; on a phone, StartTimer keeps calling back at each interval while the
        /// callback returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Keeps Application.Properties in a JSON file, as a platform keeps them between starts.
    /// </summary>
    class PropertiesFile : IDeserializer
    {
        readonly string _path;

        public PropertiesFile(string path) => _path = Path.GetFullPath(path);

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            return Task.FromResult<IDictionary<string, object>>(File.Exists(_path)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(_path))
                : new Dictionary<string, object>());
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }
}
