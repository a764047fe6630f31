// Stand-in for Android (Mono.Android): Android.OS (Bundle, Build facts, storage, process, binder).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Host;

namespace Android.OS
{
    /// <summary>
    /// Imitates Android.OS over host state. Bundle is a plain dictionary, Build gives fixed device
    /// facts with SDK level 33, and external storage is a folder under AndroidHost.StorageDirectory
    /// that is created on access. KillProcess with the app's own pid ends only its activities and
    /// services, not the host process.
    /// </summary>
    public interface IParcelable : Android.Runtime.IJavaObject
    {
    }

    public interface IBinder : Android.Runtime.IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    /// <summary>Typed key-value store behind intent extras and saved state.</summary>
    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> map = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public Bundle(Bundle b)
        {
            if (b != null)
                foreach (var pair in b.map)
                    map[pair.Key] = pair.Value;
        }

        internal void Put(string key, object value) => map[key] = value;

        internal object Raw(string key) => map.TryGetValue(key, out var value) ? value : null;

        public override string ToString() => string.Concat(map.Select(p => " " + p.Key + "=" + Show(p.Value)));

        static string Show(object value) => value is IEnumerable list && !(value is string) ? "[" + string.Join(", ", list.Cast<object>()) + "]" : value?.ToString() ?? "null";
    }

    public sealed class PersistableBundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        N = 24,
        Tiramisu = 33
    }

    /// <summary>Plain facts of the stand-in device.</summary>
    public class Build : Java.Lang.Object
    {
        public static string Board => "standin";
        public static string Brand => "generic";
        public static string CpuAbi => "x86_64";
        public static string Device => "standin";
        public static string Display => "standin-1";
        public static string Host => "localhost";
        public static string Id => "SA1";
        public static string Manufacturer => "Generic";
        public static string Model => "Android stand-in";
        public static string Product => "standin";
        public static string Tags => "release-keys";
        public static string Type => "user";
        public static string User => "android";

        public class VERSION : Java.Lang.Object
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;

            public static string Sdk => ((int)SdkInt).ToString();
        }
    }

    /// <summary>External storage is a folder of the host (AndroidHost.StorageDirectory).</summary>
    public class Environment : Java.Lang.Object
    {
        public static string DirectoryDownloads => "Download";

        public static Java.IO.File ExternalStorageDirectory => Folder(null);

        internal static Java.IO.File Folder(string sub)
        {
            var path = sub == null ? AndroidHost.StorageDirectory : System.IO.Path.Combine(AndroidHost.StorageDirectory, sub);
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public class Process : Java.Lang.Object
    {
        public static int MyPid() => System.Environment.ProcessId;

        /// <summary>Ends the app (its activities and services), not the host process.</summary>
        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
                ActivityStack.Kill();
        }
    }
}

namespace Android.OS.Storage
{
    public class StorageManager : Java.Lang.Object
    {
    }
}
