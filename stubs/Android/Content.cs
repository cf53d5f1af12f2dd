// Stand-in for the Android platform: Android.Content (+PM, Res), Android.Util, Android.Net, Android.Text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Util;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string PrintService = "print";
        public const string CameraService = "camera";
        public const string PowerService = "power";

        /// <summary>The phone's storage for this app: cache and preferences.</summary>
        internal static string DataDir = Environment.GetEnvironmentVariable("ANDROID_STANDIN_DATA")
            ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-standin");
        internal static readonly List<Intent> StartedIntents = new();
        /// <summary>The phone's screen: 360 x 640 dp at density 2, and the one system configuration.</summary>
        internal static readonly Resources SystemResources = new(new Configuration(),
            new DisplayMetrics { Density = 2f, WidthPixels = 720, HeightPixels = 1280 });

        public virtual Resources? Resources => SystemResources;

        public Java.IO.File? CacheDir => Folder("cache");

        public AssetManager? Assets => AssetManager.Instance;

        public PackageManager? PackageManager => PackageManager.Instance;

        /// <summary>
        /// A fixed name, whatever the app is.
        /// </summary>
        public string? PackageName => "standin.app";

        public ApplicationInfo? ApplicationInfo => ApplicationInfo.Instance;

        public Context? CreateConfigurationContext(Configuration overrideConfiguration)
            => new ContextWrapper(this) { OwnResources = new Resources(new Configuration(overrideConfiguration), Resources!.DisplayMetrics!) };

        /// <summary>
        /// Knows three services and gives null for any other name, while Android returns a service
        /// for each name it defines.
        /// </summary>
        public Java.Lang.Object? GetSystemService(string name) => name switch
        {
            CameraService => Hardware.Camera2.CameraManager.Instance,
            PrintService => Print.PrintManager.Instance,
            PowerService => PowerManager.Instance,
            _ => null,
        };

        public ISharedPreferences? GetSharedPreferences(string? name, FileCreationMode mode) => SharedPreferences.Get(name ?? "");

        /// <summary>
        /// Empty: the theme id is ignored, while Android applies that theme to the context.
        /// </summary>
        public virtual void SetTheme(int resid)
        {
        }

        /// <summary>Nothing else runs on this phone: a started intent is recorded, and a browser link counts as opened.</summary>
        public virtual void StartActivity(Intent? intent)
        {
            // Never throws ActivityNotFoundException, which Android throws when no activity
            // handles the intent.
            lock (StartedIntents)
            {
                StartedIntents.Add(intent!);
            }
        }

        private static Java.IO.File Folder(string name)
            => new(Directory.CreateDirectory(System.IO.Path.Combine(DataDir, name)).FullName);
    }

    public class ContextWrapper : Context
    {
        internal Resources? OwnResources;

        public ContextWrapper(Context? @base)
        {
            BaseContext = @base;
        }

        public Context? BaseContext { get; private set; }

        /// <summary>
        /// With no base context this falls back to the system resources, while Android's
        /// ContextWrapper with a null base throws on this call.
        /// </summary>
        public override Resources? Resources => OwnResources ?? BaseContext?.Resources ?? base.Resources;

        protected internal virtual void AttachBaseContext(Context? @base) => BaseContext = @base;
    }

    public class Intent : Java.Lang.Object
    {
        private readonly Dictionary<string, string?> _extras = new();

        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public Intent(string? action, Net.Uri? uri = null)
        {
            Action = action;
            Data = uri;
        }

        public string? Action { get; set; }

        public Net.Uri? Data { get; set; }

        public string? DataString => Data?.ToString();

        public Intent PutExtra(string? name, string? value)
        {
            _extras[name ?? ""] = value;
            return this;
        }

        public string? GetStringExtra(string? name) => _extras.GetValueOrDefault(name ?? "");

        public override string ToString() => $"Intent {{ act={Action} dat={DataString} }}";
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    [Flags]
    public enum FileCreationMode
    {
        Private = 0,
    }

    public interface ISharedPreferences
    {
        bool Contains(string? key);
        int GetInt(string? key, int defValue);
        bool GetBoolean(string? key, bool defValue);
        string? GetString(string? key, string? defValue);
        ISharedPreferencesEditor? Edit();
        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener? listener);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor? Remove(string? key);
        ISharedPreferencesEditor? PutBoolean(string? key, bool value);
        ISharedPreferencesEditor? PutInt(string? key, int value);
        ISharedPreferencesEditor? PutString(string? key, string? value);
        bool Commit();
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener
    {
        void OnSharedPreferenceChanged(ISharedPreferences? sharedPreferences, string? key);
    }

    /// <summary>One preferences file per name, kept as JSON under the data folder so it outlives the process.</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> Opened = new();
        private readonly string _path;
        private readonly JsonObject _values;
        private readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> _listeners = new();

        private SharedPreferences(string path)
        {
            _path = path;
            _values = (File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) as JsonObject : null) ?? new JsonObject();
        }

        internal static SharedPreferences Get(string name)
        {
            var path = System.IO.Path.Combine(Context.DataDir, "shared_prefs", name + ".json");
            lock (Opened)
            {
                if (!Opened.TryGetValue(path, out var prefs))
                {
                    Opened[path] = prefs = new SharedPreferences(path);
                }
                return prefs;
            }
        }

        private T Get<T>(string? key, T defValue)
        {
            lock (_values)
            {
                // A value of another type, such as a boolean read with GetInt, gives the default
                // here, while Android throws ClassCastException.
                return _values[key ?? ""] is JsonValue value && value.TryGetValue<T>(out var result) ? result : defValue;
            }
        }

        public bool Contains(string? key)
        {
            lock (_values)
            {
                return _values.ContainsKey(key ?? "");
            }
        }

        public int GetInt(string? key, int defValue) => Get(key, defValue);

        public bool GetBoolean(string? key, bool defValue) => Get(key, defValue);

        public string? GetString(string? key, string? defValue) => Get(key, defValue);

        public ISharedPreferencesEditor? Edit() => new Editor(this);

        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener? listener)
        {
            lock (_listeners)
            {
                // Holds the listener strongly, while Android keeps only a weak reference, so there
                // a listener that nothing else refers to can stop hearing changes.
                _listeners.Add(listener!);
            }
        }

        /// <summary>Writes the file at once; listeners hear of each key whose value changed, on the main thread.</summary>
        private void Commit(Dictionary<string, JsonNode?> changes)
        {
            var changed = new List<string>();
            lock (_values)
            {
                foreach (var (key, value) in changes)
                {
                    if (JsonNode.DeepEquals(_values[key], value))
                    {
                        continue;
                    }
                    _values.Remove(key);
                    if (value != null)
                    {
                        _values[key] = value.DeepClone();
                    }
                    changed.Add(key);
                }
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_path)!);
                File.WriteAllText(_path, _values.ToJsonString());
            }
            void Notify()
            {
                ISharedPreferencesOnSharedPreferenceChangeListener[] listeners;
                lock (_listeners)
                {
                    listeners = _listeners.ToArray();
                }
                foreach (var key in changed)
                {
                    foreach (var listener in listeners)
                    {
                        listener.OnSharedPreferenceChanged(this, key);
                    }
                }
            }
            if (Looper.MainLooper.IsCurrentThread)
            {
                Notify();
            }
            else
            {
                Looper.MainLooper.Post(Notify);
            }
        }

        private sealed class Editor(SharedPreferences prefs) : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly Dictionary<string, JsonNode?> _changes = new();

            private ISharedPreferencesEditor Put(string? key, JsonNode? value)
            {
                _changes[key ?? ""] = value;
                return this;
            }

            public ISharedPreferencesEditor? Remove(string? key) => Put(key, null);

            public ISharedPreferencesEditor? PutBoolean(string? key, bool value) => Put(key, JsonValue.Create(value));

            public ISharedPreferencesEditor? PutInt(string? key, int value) => Put(key, JsonValue.Create(value));

            public ISharedPreferencesEditor? PutString(string? key, string? value) => Put(key, value == null ? null : JsonValue.Create(value));

            public bool Commit()
            {
                prefs.Commit(_changes);
                // Returns true or throws from the file write, while Android returns false when the
                // write fails.
                return true;
            }
        }
    }
}

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new();

        /// <summary>
        /// Ignores the package name and flags and always reports version 1.0, while Android throws
        /// NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo? GetPackageInfo(string packageName, PackageInfoFlags flags) => new() { VersionName = "1.0" };

        /// <summary>The app's one launcher activity.</summary>
        public Intent? GetLaunchIntentForPackage(string packageName) => new(Intent.ActionMain);
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        internal static readonly ApplicationInfo Instance = new();

        /// <summary>The resource id of the app's launcher icon.</summary>
        public int Icon => 0x7F080000;
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string? VersionName { get; set; }
    }

    public enum LaunchMode
    {
        SingleTop = 1,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal Resources(Configuration configuration, DisplayMetrics displayMetrics)
        {
            Configuration = configuration;
            DisplayMetrics = displayMetrics;
        }

        /// <summary>The same object on every read: callers change it in place.</summary>
        public Configuration? Configuration { get; }

        public DisplayMetrics? DisplayMetrics { get; }
    }

    public class Configuration : Java.Lang.Object
    {
        public Configuration()
        {
            FontScale = 1f;
        }

        public Configuration(Configuration? o)
        {
            FontScale = o?.FontScale ?? 1f;
        }

        public float FontScale { get; set; }
    }

    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new();
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }

    public enum ComplexUnitType
    {
        Px = 0,
    }

    public class Size : Java.Lang.Object
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private Uri(string uriString) : base(uriString)
        {
        }

        /// <summary>
        /// A null string gives null here, while Android's Uri.parse throws NullPointerException for
        /// null.
        /// </summary>
        public static Uri? Parse(string? uriString) => uriString == null ? null : new Uri(uriString);
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
    }

    [Flags]
    public enum InputTypes
    {
        ClassText = 0x1,
        ClassNumber = 0x2,
        ClassPhone = 0x3,
        TextVariationEmailAddress = 0x20,
        TextVariationPassword = 0x80,
        NumberFlagDecimal = 0x2000,
    }
}
