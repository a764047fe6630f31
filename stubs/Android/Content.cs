// Stand-in for Android (Mono.Android): Android.Content (Context, Intent, receivers, content
// access) and Android.Content.PM (package facts).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";
        public const string TelephonyService = "phone";
        public const string WifiService = "wifi";
        public const string LayoutInflaterService = "layout_inflater";

        public virtual Resources Resources => Resources.Shared;

        public string GetString(int resId) => Resources.GetString(resId);

        public virtual void StartActivity(Intent intent)
        {
            ActivityStack.StartActivity(intent, -1, this as Activity);
        }

        public virtual ComponentName StartService(Intent service) => ActivityStack.StartService(service);

        public virtual void SendBroadcast(Intent intent)
        {
            ActivityStack.SendBroadcast(intent);
        }

        public virtual Java.Lang.Object GetSystemService(string name) => SystemServices.Get(name, this);

        public virtual Context ApplicationContext => Application.Context;

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public virtual string PackageName => AndroidHost.PackageName;

        public virtual ContentResolver ContentResolver => ContentResolver.Instance;
    }

    public class ContextWrapper : Context
    {
    }

    /// <summary>A message to start an activity or service, or a broadcast; extras are kept typed.</summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public Intent(Intent o)
        {
            Action = o.Action;
            Data = o.Data;
            Type = o.Type;
            Flags = o.Flags;
            ComponentType = o.ComponentType;
            ComponentClassName = o.ComponentClassName;
            if (o.extras != null)
                extras = new Bundle(o.extras);
        }

        Bundle extras;

        internal Type ComponentType { get; set; }

        internal string ComponentClassName { get; set; }

        public virtual string Action { get; set; }

        public virtual Android.Net.Uri Data { get; set; }

        public virtual string Type { get; set; }

        public virtual ActivityFlags Flags { get; set; }

        public virtual string Scheme => Data?.Scheme;

        /// <summary>Null while nothing was put, as on Android.</summary>
        public virtual Bundle Extras => extras == null ? null : new Bundle(extras);

        public virtual ComponentName Component => ComponentType == null && ComponentClassName == null ? null : new ComponentName(AndroidHost.PackageName, ComponentType?.FullName ?? ComponentClassName);

        public virtual Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public virtual Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public virtual Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public virtual Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public virtual Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public virtual Intent SetComponent(ComponentName component)
        {
            ComponentClassName = component?.ClassName;
            ComponentType = ActivityStack.FindAppType(component?.ClassName);
            return this;
        }

        internal Intent Put(string name, object value)
        {
            (extras ??= new Bundle()).Put(name, value);
            return this;
        }

        public virtual Intent PutExtra(string name, int value) => Put(name, value);
        public virtual Intent PutExtra(string name, long value) => Put(name, value);
        public virtual Intent PutExtra(string name, bool value) => Put(name, value);
        public virtual Intent PutExtra(string name, string value) => Put(name, value);
        public virtual Intent PutExtra(string name, string[] value) => Put(name, value);
        public virtual Intent PutExtra(string name, int[] value) => Put(name, value);
        public virtual Intent PutExtra(string name, IParcelable value) => Put(name, value);
        public virtual Intent PutExtra(string name, Java.IO.ISerializable value) => Put(name, value);

        public virtual Intent PutStringArrayListExtra(string name, IList<string> value) => Put(name, value == null ? null : new List<string>(value));

        T Get<T>(string name, T defaultValue) => extras != null && extras.Raw(name) is T value ? value : defaultValue;

        /// <summary>Like Android: a value stored under another type (e.g. short) gives the default.</summary>
        public virtual int GetIntExtra(string name, int defaultValue) => Get(name, defaultValue);
        public virtual string GetStringExtra(string name) => Get<string>(name, null);
        public virtual int[] GetIntArrayExtra(string name) => Get<int[]>(name, null);
        public virtual IList<string> GetStringArrayListExtra(string name) => Get<List<string>>(name, null);

        public virtual Java.Lang.Object GetParcelableExtra(string name) => Get<Java.Lang.Object>(name, null);

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Put(ExtraIntent, target);
            chooser.Put(ExtraTitle, title);
            return chooser;
        }

        public override string ToString()
        {
            var sb = new StringBuilder("Intent {");
            if (Action != null)
                sb.Append(" act=").Append(Action);
            if (Data != null)
                sb.Append(" dat=").Append(Data);
            if (Type != null)
                sb.Append(" typ=").Append(Type);
            if (Component != null)
                sb.Append(" cmp=").Append(Component.ClassName);
            // The Bundle's own text is appended, where Android's Intent.toString only notes that
            // extras are present.
            if (extras != null)
                sb.Append(" extras={").Append(extras).Append(" }");
            return sb.Append(" }").ToString();
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        SingleTop = 536870912,
        NewTask = 268435456,
        ClearTop = 67108864
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        /// <summary>
        /// The package argument is dropped, so a ComponentName here holds only its class name, and
        /// Equals and GetHashCode compare that name alone, where Android's ComponentName compares
        /// package and class.
        /// </summary>
        public ComponentName(string pkg, string cls)
        {
            ClassName = cls;
        }

        public ComponentName(Context pkg, string cls) : this(pkg?.PackageName, cls)
        {
        }

        public string ClassName { get; }

        public override bool Equals(object obj) => obj is ComponentName o && o.ClassName == ClassName;

        public override int GetHashCode() => ClassName?.GetHashCode() ?? 0;
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public string Label { get; set; }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    public abstract class ContentProvider : Java.Lang.Object
    {
    }

    /// <summary>Opens file: URIs and the content: URIs that FileProvider hands out.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        /// <summary>The file's bytes, read at once: on Android an open stream locks no file, so one the app leaves open blocks no later writer.</summary>
        public System.IO.Stream OpenInputStream(Android.Net.Uri uri) => new System.IO.MemoryStream(System.IO.File.ReadAllBytes(Android.Net.Uri.LocalPath(uri)));
    }
}

namespace Android.Content.PM
{
    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public enum Permission
    {
        Granted = 0
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        Behind = 3,
        SensorLandscape = 6,
        SensorPortrait = 7,
        ReverseLandscape = 8,
        ReversePortrait = 9
    }

    /// <summary>The installed app's facts: version from the app assembly, every permission granted.</summary>
    public abstract class PackageManager : Java.Lang.Object
    {
        public const string FeatureMicrophone = "android.hardware.microphone";
        public const string FeatureTelephony = "android.hardware.telephony";
        public const string FeatureTelephonyCdma = "android.hardware.telephony.cdma";

        internal static readonly PackageManager Instance = new Manager();

        /// <summary>The stand-in device is a GSM phone with a microphone.</summary>
        public virtual bool HasSystemFeature(string name) => name == FeatureTelephony || name == FeatureMicrophone;

        public abstract PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags);

        public abstract Permission CheckPermission(string permName, string packageName);

        sealed class Manager : PackageManager
        {
            public override PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
            {
                var version = ActivityStack.AppAssembly?.GetName().Version ?? new Version(1, 0);
                return new PackageInfo { VersionName = version.ToString(3) };
            }

            /// <summary>
            /// Every permission is reported granted, for any name or package, where Android reports
            /// denied for a permission the app was not given.
            /// </summary>
            public override Permission CheckPermission(string permName, string packageName) => Permission.Granted;
        }
    }
}
