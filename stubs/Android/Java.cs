// Stand-in for Android (Mono.Android): the Java.* types the app uses (Java.Lang.Object and its
// boxing conversions, Class, exceptions, Java.IO.File, Java.Util.Locale).
using System;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>Root of the Java-side types; boxes .NET values as Java does.</summary>
    public class Object : IJavaObject
    {
        public Object()
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public static implicit operator Object(int value) => new JavaObject(value);

        public static explicit operator int(Object value) => Convert.ToInt32(Unbox(value));
        public static explicit operator string(Object value) => value?.ToString();

        static object Unbox(Object value)
        {
            if (value is JavaObject boxed)
                return boxed.Instance;
            throw new ClassCastException(value == null ? "null" : value.GetType().FullName);
        }
    }

    public sealed class Class : Object
    {
        Class(Type type)
        {
            Type = type;
        }

        internal Type Type { get; }

        /// <summary>
        /// Gives the .NET full name of the type, where Xamarin's Class gives the Java class name.
        /// </summary>
        public string Name => Type.FullName;

        public static Class FromType(Type type) => new Class(type);
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message)
        {
        }
    }

    public class ClassCastException : RuntimeException
    {
        public ClassCastException(string message) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    public interface ISerializable : IJavaObject
    {
    }

    /// <summary>A path on the stand-in's storage (a folder of the host's file system).</summary>
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

        /// <summary>
        /// Changes no permission and only reports whether the path exists, where Java sets the read
        /// permission and reports whether that worked.
        /// </summary>
        public virtual bool SetReadable(bool readable, bool ownerOnly) => Exists();

        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object, Java.IO.ISerializable
    {
        public Locale(string language, string country = "")
        {
            Language = language;
            Country = country;
        }

        /// <summary>English (US).</summary>
        public static Locale Default { get; } = new Locale("en", "US");

        public string Language { get; }

        public string Country { get; }

        public override string ToString() => string.IsNullOrEmpty(Country) ? Language : Language + "_" + Country;
    }
}

namespace Java.Util.Concurrent
{
    public enum TimeUnit
    {
    }
}

namespace Java.Net
{
    public class URLEncoder : Java.Lang.Object
    {
    }
}
