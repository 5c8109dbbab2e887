// Stand-in for the device services 002_ElneToAndroid gives on a phone (Prefs_Android, Misc_Android,
// Log_Android, NavUtil_Android, WebViewUtil_Android, ImageUtil_Android, AmazonDeviceId_Android and the
// push registration of GoogleCloudMessagingUtil), registered with DependencyService. Files stand in for
// the phone's storage: everything lives in the data folder (ELNETO_DATA).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ElneTo;
using Xamarin.Forms;
using Thread = System.Threading.Thread;

namespace DeviceStandIn
{
    static class Services
    {
        public static void Register()
        {
            DependencyService.RegisterSingleton<IPrefs>(new Prefs());
            DependencyService.RegisterSingleton<IMisc>(new Misc());
            DependencyService.RegisterSingleton<ILog>(new Log());
            DependencyService.RegisterSingleton<INavUtil>(new NavUtil());
            DependencyService.RegisterSingleton<IWebViewUtil>(new WebViewUtil());
            DependencyService.RegisterSingleton<IImageUtil>(new ImageUtil());
            DependencyService.RegisterSingleton<IAmazonDeviceId>(new DeviceIds());
        }

        /// <summary>
        /// Push registration (GCM and Amazon SNS, not rebuilt): the first start saves a made-up
        /// cloud id and creates a device id from it; later starts keep both.
        /// </summary>
        public static void RegisterForNotifications()
        {
            var ids = DependencyService.Get<IAmazonDeviceId>();
            if (ids.DeviceId != null)
                return;
            var cloudId = "cloud-" + Guid.NewGuid().ToString("N");
            new Prefs().SavePref("gcmIdUsedToCreateAmazonDeviceIdKey", cloudId, "NotificationsPrefsName");
            ids.CreateAmazonDeviceId(cloudId).Wait();
        }

        public static string DataPath(string folder)
        {
            var path = Path.Combine(Program.DataDir, folder);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>A folder of the repository (as the APK's assets come from 002).</summary>
        public static string RepoPath(string name)
        {
            foreach (var start in new[] { AppContext.BaseDirectory, Environment.CurrentDirectory })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    if (Directory.Exists(Path.Combine(dir.FullName, name)))
                        return Path.Combine(dir.FullName, name);
            return name;
        }
    }

    /// <summary>Named preferences, plain and secure, in prefs.json in the data folder.</summary>
    class Prefs : IPrefs
    {
        static readonly object gate = new object();
        static string File => Path.Combine(Program.DataDir, "prefs.json");
        const string Secure = "secure:";

        static Dictionary<string, Dictionary<string, string>> Load() => System.IO.File.Exists(File)
            ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(System.IO.File.ReadAllText(File))
            : new Dictionary<string, Dictionary<string, string>>();

        static void Change(Action<Dictionary<string, Dictionary<string, string>>> change)
        {
            lock (gate)
            {
                var all = Load();
                change(all);
                System.IO.File.WriteAllText(File, JsonSerializer.Serialize(all, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        static void Save(string name, string key, string value) => Change(all =>
        {
            if (!all.TryGetValue(name, out var prefs))
                all[name] = prefs = new Dictionary<string, string>();
            prefs[key] = value;
        });

        static string Get(string name, string key)
        {
            lock (gate)
                return Load().TryGetValue(name, out var prefs) && prefs.TryGetValue(key, out var value) ? value : null;
        }

        public void SavePref(string key, string value, string name) => Save(name, key, value);
        public void SavePrefSecure(string key, string value, string name) => Save(Secure + name, key, value);
        public string GetPref(string key, string name) => Get(name, key);
        public string GetPrefSecure(string key, string name) => Get(Secure + name, key);

        /// <summary>As on Android, the whole named store goes, secure values included.</summary>
        public void DeleteNamedPrefs(string name, params string[] secureRecordKeys) => Change(all =>
        {
            all.Remove(name);
            all.Remove(Secure + name);
        });
    }

    class Misc : IMisc
    {
        public HttpClient HttpClient() => new HttpClient(Http.ForApp, false);
        public void Sleep(int milliseconds) => Thread.Sleep(milliseconds);
        public bool IsOnline() => true;
    }

    class Log : ILog
    {
        public void Write(string message) => Console.Error.WriteLine("ElneTo: " + message);
    }

    /// <summary>Browse opens no browser: the screen says which URL it would open.</summary>
    class NavUtil : INavUtil
    {
        public string GetNavBarIcon() => "nav_bar_icon";

        public bool Browse(string websiteUrl)
        {
            Program.Note("opens " + (websiteUrl.ToUpperInvariant().StartsWith("HTTP") ? websiteUrl : "http://" + websiteUrl));
            return true;
        }
    }

    class WebViewUtil : IWebViewUtil
    {
        public void ClearWebViewCache() => Web.ClearCookies();
    }

    /// <summary>
    /// Pictures are files: a picture chosen or taken is a path given with the `files` command, copied
    /// into the data folder (pictures/); downloads go to cache/. Nothing is resized.
    /// </summary>
    class ImageUtil : IImageUtil
    {
        /// <summary>What the app asked for, and what to do with the paths given.</summary>
        public static string Wanted;
        static Action<List<string>> answer;

        public static void Answer(List<string> paths)
        {
            var then = answer;
            Want(null, null);
            // MainActivity shows any failure reading the pictures in a toast.
            try { then(paths); }
            catch (Exception e) { Program.Note("Unable to open, error:" + e.Message); }
        }

        static void Want(string what, Action<List<string>> then) => (Wanted, answer) = (what, then);

        public ImageInfo ResizeAndSave(string imagePath, int largestDimension)
        {
            var copy = Path.Combine(Services.DataPath("pictures"), Guid.NewGuid().ToString("N") + Path.GetExtension(imagePath));
            File.Copy(imagePath, copy);
            return new ImageInfo { Path = copy };
        }

        static string CachePath(string url)
        {
            var extension = Path.GetExtension(new Uri(url).AbsolutePath);
            var name = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(url))).ToLowerInvariant();
            return Path.Combine(Services.DataPath("cache"), name + (extension == "" ? ".jpg" : extension));
        }

        public async Task<string> DownloadImageAsync(string url, int resizeTo)
        {
            var bytes = await Http.Downloads.GetByteArrayAsync(url);
            var path = CachePath(url);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        public byte[] GetBytesFromImage(string pathToImage) => File.ReadAllBytes(pathToImage);

        public void ChooseImages(Action<List<ImageInfo>> actionOnPicked) => Want("choose pictures", paths =>
        {
            // As MainActivity: at most 15 pictures, and a cancel gives an empty list.
            if (paths.Count > 15)
                Program.Note("Only the top 15 images will be added");
            actionOnPicked(paths.Take(15).Select(p => ResizeAndSave(p, 1000)).ToList());
        });

        public void TakePhoto(Action<ImageInfo> actionOnTaken) => Want("take a photo", paths =>
        {
            if (paths.Count > 0)
                actionOnTaken(ResizeAndSave(paths[0], 1000));
        });

        public string TryGetLocalPath(string remoteUrl)
        {
            var path = CachePath(remoteUrl);
            return File.Exists(path) ? path : null;
        }

        /// <summary>A cached picture expires a day after it was downloaded.</summary>
        public bool HasImageExpired(string imagePath) => !File.Exists(imagePath) || File.GetLastWriteTimeUtc(imagePath) < DateTime.UtcNow.AddDays(-1);
    }

    /// <summary>The device id, kept in the prefs as AmazonDeviceId_Android keeps it.</summary>
    class DeviceIds : IAmazonDeviceId
    {
        const string Key = "currAmazonDeviceIdKey", Name = "NotificationsPrefsName";
        static Action onSaved;

        public string DeviceId => new Prefs().GetPref(Key, Name);

        public Task CreateAmazonDeviceId(string platformSpecificCloudId)
        {
            new Prefs().SavePref(Key, "device-" + Guid.NewGuid().ToString("N"), Name);
            onSaved?.Invoke();
            return Task.CompletedTask;
        }

        public void RunWhenDeviceIdIsSaved(Action action)
        {
            if (DeviceId != null)
                action();
            else
                onSaved = action;
        }

        /// <summary>The id is always obtained here, so the action never runs.</summary>
        public void RunIfDeviceIdCannotBeObtained(Action action) { }
    }
}
