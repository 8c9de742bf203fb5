// Part of the phone stand-in: what the phone platform (Android or iOS with Xamarin.Forms'
// renderers) gives the app, which can't run here. One main thread runs the app's callbacks through
// a SynchronizationContext that the phone's loop pumps; Application.Properties are kept in a JSON
// file between launches, and the app's own files (Xamarin.Forms' image cache) in a folder under the
// temp folder; the dialer only prints the number it was asked to open.
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PririDor.Phone;

public class MainLoop : SynchronizationContext
{
    readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new();
    readonly Thread thread = Thread.CurrentThread;
    int operations;

    public bool IsMainThread => Thread.CurrentThread == thread;

    public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

    public override void Send(SendOrPostCallback d, object state)
    {
        if (IsMainThread)
        {
            d(state);
            return;
        }
        using var done = new ManualResetEventSlim();
        Post(_ => { d(state); done.Set(); }, null);
        done.Wait();
    }

    public override void OperationStarted() => Interlocked.Increment(ref operations);

    public override void OperationCompleted() => Interlocked.Decrement(ref operations);

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>
    /// Runs the queued callbacks until none is queued and no operation (a download, an async
    /// handler) is still under way, or until the app waits on the person (an open alert).
    /// </summary>
    public bool RunUntilIdle(Func<bool> waitsOnPerson, int milliseconds = 20000)
    {
        var deadline = DateTime.UtcNow.AddMilliseconds(milliseconds);
        while (DateTime.UtcNow < deadline)
        {
            if (queue.TryTake(out var item, 20))
                item.Callback(item.State);
            else if (Volatile.Read(ref operations) <= 0 || waitsOnPerson())
                return true;
        }
        return false;
    }
}

public class PlatformServices : IPlatformServices
{
    readonly MainLoop loop;

    public PlatformServices(MainLoop loop) => this.loop = loop;

    public List<Uri> OpenedUris { get; } = new();

    public bool IsInvokeRequired => !loop.IsMainThread;

    public string RuntimePlatform => "Phone";

    public OSAppTheme RequestedTheme => OSAppTheme.Light;

    public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);

    public void OpenUriAction(Uri uri)
    {
        OpenedUris.Add(uri);
        Console.WriteLine($"open {uri}");
    }

    public void StartTimer(TimeSpan interval, Func<bool> callback)
    {
        Timer timer = null;
        timer = new Timer(_ => loop.Post(__ => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
    }

    public Ticker CreateTicker() => new PhoneTicker(loop);

    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

    public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

    public string GetMD5Hash(string input) => GetHash(input);

    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 18, _ => 14
    };

    public Color GetNamedColor(string name) => Color.Default;

    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new(new Size(0, 0));

    public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => await new HttpClient().GetStreamAsync(uri, cancellationToken);

    public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore(Path.Combine(Path.GetTempPath(), "priridor-phone"));

    public void QuitApplication() => Environment.Exit(0);

    class PhoneTicker(MainLoop loop) : Ticker
    {
        Timer timer;

        protected override void EnableTimer() => timer = new Timer(_ => loop.Post(__ => SendSignals(), null), null, 16, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }
}

/// <summary>The app's own file store, kept in one folder as a phone keeps it for each app.</summary>
public class AppStore : IIsolatedStorageFile
{
    readonly string root;

    public AppStore(string root) => Directory.CreateDirectory(this.root = root);

    string Full(string path) => Path.Combine(root, path);

    public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

    public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

    public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

    public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
}

public class SystemResources : ISystemResourcesProvider
{
    public IResourceDictionary GetSystemResources() => new ResourceDictionary();
}

/// <summary>Keeps Application.Properties in a JSON file, as a phone keeps them between launches.</summary>
public class PropertyStore : IDeserializer
{
    public static string Path { get; set; } = "priridor.properties.json";

    public Task<IDictionary<string, object>> DeserializePropertiesAsync()
    {
        var properties = File.Exists(Path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(Path)) : null;
        return Task.FromResult<IDictionary<string, object>>(properties ?? new Dictionary<string, object>());
    }

    public Task SerializePropertiesAsync(IDictionary<string, object> properties)
    {
        File.WriteAllText(Path, JsonConvert.SerializeObject(properties, Formatting.Indented));
        return Task.CompletedTask;
    }
}

public static class PhoneHost
{
    /// <summary>Starts the platform on the calling thread, which becomes the phone's main thread.</summary>
    public static PlatformServices Start(string server, string store, string photo)
    {
        var loop = Loop = new MainLoop();
        SynchronizationContext.SetSynchronizationContext(loop);
        var services = new PlatformServices(loop);
        Device.PlatformServices = services;
        DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        DependencyService.Register<IDeserializer, PropertyStore>();
        PropertyStore.Path = store;
        Plugin.Media.CrossMedia.PhotoPath = photo;
        if (server != null)
        {
            server = server.TrimEnd('/') + "/";
            Constants.RestUrl = server + "functionAPI/";
            Constants.AdminUrl = server + "siteadmin/production/";
        }
        return services;
    }

    public static MainLoop Loop { get; private set; }
}
