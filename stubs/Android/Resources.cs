// Stand-in for Android (Mono.Android): Android.Content.Res.Resources and the resource table. The
// app's Resource class is found by [assembly: ResourceDesignerAttribute(..., IsApplication = true)];
// its nested classes (Id, Layout, Menu, String, Drawable, Mipmap, Array, ...) give names and ids both
// ways. Strings, arrays, layouts and menus are read from the XML files under
// AndroidHost.ResourcesDirectory (default: AppContext.BaseDirectory/Resources).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.App;
using Android.Host;
using Android.Runtime;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>
    /// Builds the resource table on first use by reflecting over the app's Resource designer class
    /// and its base classes, keeping names by kind and ids both ways. Strings and arrays are read
    /// from the values XML files, and layout or menu roots are cached by folder and name, all under
    /// one lock. Reset drops every cache so that the next lookup loads again.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Shared = new Resources();

        internal Resources()
        {
        }

        public virtual string GetString(int id) => AppResources.GetString(id);

        public virtual string[] GetStringArray(int id) => AppResources.GetStringArray(id);

        public virtual DisplayMetrics DisplayMetrics => DisplayMetrics.Current;

        /// <summary>0 for what the resources lack (the framework's dimensions are not there).</summary>
        public virtual int GetIdentifier(string name, string defType, string defPackage) =>
            defPackage == "android" ? 0 : AppResources.Find(defType, name);

        /// <summary>
        /// Always 0 here, whereas Android returns the dimension in pixels and throws
        /// NotFoundException for an unknown id.
        /// </summary>
        public virtual int GetDimensionPixelSize(int id) => 0;

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    internal static class AppResources
    {
        static readonly object gate = new object();
        static Dictionary<string, Dictionary<string, int>> names;
        static Dictionary<int, Tuple<string, string>> ids;
        static Dictionary<string, string> strings;
        static Dictionary<string, string[]> arrays;
        static readonly Dictionary<string, XElement> files = new Dictionary<string, XElement>();

        internal static string Folder => AndroidHost.ResourcesDirectory ?? Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static void Reset()
        {
            lock (gate)
            {
                names = null;
                ids = null;
                strings = null;
                arrays = null;
                files.Clear();
            }
        }

        static Type Designer()
        {
            var assemblies = ActivityStack.AppAssembly != null ? new[] { ActivityStack.AppAssembly } : AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
                foreach (var attribute in assembly.GetCustomAttributes<ResourceDesignerAttribute>().Where(a => a.IsApplication))
                {
                    var type = assembly.GetType(attribute.FullName);
                    if (type != null)
                        return type;
                }
            return null;
        }

        static void Load()
        {
            lock (gate)
            {
                if (ids != null)
                    return;
                var designer = Designer() ?? throw new Resources.NotFoundException("no Resource class: the app assembly needs [assembly: Android.Runtime.ResourceDesigner(..., IsApplication = true)]");
                var byName = new Dictionary<string, Dictionary<string, int>>(StringComparer.OrdinalIgnoreCase);
                var byId = new Dictionary<int, Tuple<string, string>>();
                for (var type = designer; type != null; type = type.BaseType)
                    foreach (var kind in type.GetNestedTypes())
                    {
                        if (!byName.TryGetValue(kind.Name, out var map))
                            byName[kind.Name] = map = new Dictionary<string, int>();
                        foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                        {
                            var id = (int)field.GetValue(null);
                            map[field.Name] = id;
                            byId[id] = Tuple.Create(kind.Name, field.Name);
                        }
                    }
                names = byName;
                ids = byId;
            }
        }

        internal static int Find(string kind, string name)
        {
            Load();
            return names.TryGetValue(kind, out var map) && map.TryGetValue(name, out var id) ? id : 0;
        }

        internal static Tuple<string, string> Entry(int id)
        {
            Load();
            return ids.TryGetValue(id, out var entry) ? entry : throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        /// <summary>The name of an id for showing ("login_button"), or the number when unknown.</summary>
        internal static string IdName(int id)
        {
            if (id == -1 || id == 0)
                return "";
            var framework = typeof(Android.Resource.Id).GetFields().FirstOrDefault(f => (int)f.GetValue(null) == id);
            if (framework != null)
                return "android:" + framework.Name;
            try
            {
                return Entry(id).Item2;
            }
            catch (Resources.NotFoundException)
            {
                return id.ToString();
            }
        }

        /// <summary>The id of a reference: @+id/x, @id/x, @android:id/x, @drawable/x, @layout/x ...</summary>
        internal static int Ref(string value)
        {
            var text = value.TrimStart('@', '+');
            int slash = text.IndexOf('/');
            var kind = text.Substring(0, slash);
            var name = text.Substring(slash + 1);
            if (kind.StartsWith("android:"))
            {
                var type = typeof(Android.Resource).GetNestedType(char.ToUpper(kind[8]) + kind.Substring(9));
                var field = type?.GetFields().FirstOrDefault(f => string.Equals(f.Name.Replace("_", ""), name.Replace("_", ""), StringComparison.OrdinalIgnoreCase));
                return field != null ? (int)field.GetValue(null) : throw new Resources.NotFoundException(value);
            }
            int id = Find(kind, name);
            return id != 0 ? id : throw new Resources.NotFoundException(value + " is not in the Resource class");
        }

        static IEnumerable<XElement> Values()
        {
            var folder = Path.Combine(Folder, "values");
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements()) : Enumerable.Empty<XElement>();
        }

        static void LoadValues()
        {
            lock (gate)
            {
                if (strings != null)
                    return;
                var s = new Dictionary<string, string>();
                var a = new Dictionary<string, string[]>();
                foreach (var e in Values())
                {
                    var name = (string)e.Attribute("name");
                    if (e.Name.LocalName == "string")
                        s[name] = Unescape(e.Value);
                    else if (e.Name.LocalName == "string-array" || e.Name.LocalName == "array")
                        a[name] = e.Elements("item").Select(i => i.Value).ToArray();
                }
                strings = s;
                arrays = a;
            }
        }

        static string Named(string name)
        {
            LoadValues();
            return strings.TryGetValue(name, out var text) ? text : throw new Resources.NotFoundException("String resource " + name);
        }

        /// <summary>
        /// Only the id's field name is used, not its kind, so any id whose name matches a string
        /// resource yields that string here; Android throws NotFoundException for an id that is not
        /// a string.
        /// </summary>
        internal static string GetString(int id) => Named(Entry(id).Item2);

        internal static string[] GetStringArray(int id)
        {
            var name = Entry(id).Item2;
            LoadValues();
            return arrays.TryGetValue(name, out var items) ? items.Select(Text).ToArray() : throw new Resources.NotFoundException("Array resource " + name);
        }

        /// <summary>An attribute's text: @string/name is looked up, anything else is literal.</summary>
        internal static string Text(string value)
        {
            if (value.StartsWith("@string/"))
                return Named(value.Substring(8));
            return value.StartsWith("@") ? value : Unescape(value);
        }

        /// <summary>A manifest label: its string, or its name when the strings lack it.</summary>
        internal static string Label(string value)
        {
            try
            {
                return Text(value);
            }
            catch (Resources.NotFoundException)
            {
                return value.Substring(value.IndexOf('/') + 1);
            }
        }

        /// <summary>Android's string syntax: quotes keep spaces, backslash escapes, runs of spaces collapse.</summary>
        static string Unescape(string raw)
        {
            var sb = new StringBuilder();
            bool quoted = false, space = false;
            for (int i = 0; i < raw.Length; i++)
            {
                char c = raw[i];
                if (c == '"')
                {
                    quoted = !quoted;
                    continue;
                }
                if (c == '\\' && i + 1 < raw.Length)
                {
                    char n = raw[++i];
                    if (n == 'u' && i + 4 < raw.Length)
                    {
                        sb.Append((char)Convert.ToInt32(raw.Substring(i + 1, 4), 16));
                        i += 4;
                    }
                    else
                        sb.Append(n == 'n' ? '\n' : n == 't' ? '\t' : n);
                    space = false;
                    continue;
                }
                if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (!space)
                        sb.Append(' ');
                    space = true;
                    continue;
                }
                sb.Append(c);
                space = false;
            }
            return sb.ToString().Trim(' ');
        }

        /// <summary>The root element of res/&lt;folder&gt;/&lt;name&gt;.xml for a layout or menu id.</summary>
        internal static XElement Xml(string folder, int id)
        {
            var name = Entry(id).Item2;
            var dir = Path.Combine(Folder, folder);
            lock (gate)
            {
                var key = folder + "/" + name;
                if (files.TryGetValue(key, out var root))
                    return root;
                var path = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f =>
                    string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase) && (f.EndsWith(".xml") || f.EndsWith(".axml"))) : null;
                if (path == null)
                    throw new Resources.NotFoundException("no file for " + key + " in " + dir);
                return files[key] = XDocument.Load(path, LoadOptions.SetLineInfo).Root;
            }
        }
    }
}
