// Stand-in for Android (Mono.Android): Android.Runtime (the Java bridge types the app names and
// the resource designer attribute by which the stand-in finds the app's Resource class).
using System;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>Names the app's generated Resource class (Resource.designer.cs carries it).</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }

    /// <summary>Wraps a .NET value where a Java object is expected; adapters' GetItem returns it.</summary>
    internal sealed class JavaObject : Java.Lang.Object
    {
        public JavaObject(object instance)
        {
            Instance = instance;
        }

        public object Instance { get; }

        public override string ToString() => Instance?.ToString();

        public override bool Equals(object obj) => obj is JavaObject o && Equals(o.Instance, Instance);

        public override int GetHashCode() => Instance?.GetHashCode() ?? 0;
    }
}
