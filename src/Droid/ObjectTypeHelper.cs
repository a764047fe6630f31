/*
 * Lets .NET objects travel where Android APIs expect a Java.Lang.Object. ToJavaObject wraps a
 * value in a JavaHolder, and ToNetObject unwraps it and disposes the wrapper.
 */
using System;
using System.Collections.Generic;
using Java.Lang;

namespace DraviNor.Droid
{
    public class JavaHolder : Java.Lang.Object
    {
        public readonly object Instance;

        public JavaHolder(object instance)
        {
            this.Instance = instance;
        }
    }

    public static class ObjectTypeHelper
    {
        /// <summary>
        /// Looks up a public property named Instance by reflection. Returns null when there is none
        /// or when its value is not a T.
        /// </summary>
        public static T Cast<T>(this Java.Lang.Object obj) where T : class
        {
            var propertyInfo = obj.GetType().GetProperty("Instance");
            return propertyInfo == null ? null : propertyInfo.GetValue(obj, null) as T;
        }


        public static Java.Lang.Object ToJavaObject<TObject>(this TObject value)
        {
            // Only null references map to null; a value type's default, such as 0, is still
            // wrapped.
            if (EqualityComparer<TObject>.Default.Equals(value, default(TObject)) && !typeof(TObject).IsValueType)
                return null;

            return new JavaHolder(value);
        }


        public static TObject ToNetObject<TObject>(this Java.Lang.Object value)
        {
            if (value == null)
                return default(TObject);

            if (!(value is JavaHolder))
                throw new System.InvalidOperationException("Unable to convert to .NET object. Only Java.Lang.Object created with .ToJavaObject() can be converted.");

            // The finally block disposes the holder even when the cast throws.
            try
            {
                return (TObject)((JavaHolder)value).Instance;
            }
            finally
            {
                value.Dispose();
            }
        }
    }
}
