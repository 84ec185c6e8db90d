// Stand-in for Android's resource system: names and ids come from the app's Resource.designer.cs
// (found by reflection), values, layouts and menus from the Resources folder beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
    public static class ResourceTable
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private static Type resourceClass;
        private static Dictionary<string, string> values;

        public static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>
        /// The app's generated Resource class: the one with nested Id and Layout classes.
        /// </summary>
        private static Type ResourceClass => resourceClass ??= AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException) { return new Type[0]; } })
            .First(t => t.Name == "Resource" && t.GetNestedType("Id") != null && t.GetNestedType("Layout") != null);

        public static string Name(string kind, int id)
        {
            return ResourceClass.GetNestedType(kind)?.GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id)?.Name;
        }

        public static int Id(string kind, string name)
        {
            var field = ResourceClass.GetNestedType(kind)?.GetField(name.Replace('.', '_'));
            return field == null ? 0 : (int)field.GetRawConstantValue();
        }

        /// <summary>
        /// A value from values/*.xml by kind ("String", "Boolean", "Color") and id.
        /// </summary>
        public static string Value(string kind, int id)
        {
            if (values == null)
            {
                var all = new Dictionary<string, string>();
                foreach (var file in Directory.GetFiles(Path.Combine(Folder, "values"), "*.xml"))
                {
                    foreach (var element in XDocument.Load(file).Root.Elements().Where(e => e.Attribute("name") != null))
                    {
                        // Only \' is unescaped; Android's resource compiler also handles other
                        // escapes, such as \n and \", and quoted text.
                        all[element.Name.LocalName + "/" + element.Attribute("name").Value] = element.Value.Replace("\\'", "'");
                    }
                }
                values = all;
            }
            var tag = kind == "Boolean" ? "bool" : kind.ToLowerInvariant();
            return values.TryGetValue(tag + "/" + Name(kind, id), out var value) ? value : null;
        }

        public static string String(int id) => Value("String", id);

        /// <summary>
        /// Text as a layout or attribute writes it: "@string/name" is looked up, anything else
        /// stays as it is.
        /// </summary>
        public static string Text(string text)
        {
            return text != null && text.StartsWith("@string/") ? String(Id("String", text.Substring(8))) : text;
        }

        public static XElement Load(string kind, int id)
        {
            return XDocument.Load(Path.Combine(Folder, kind.ToLowerInvariant(), Name(kind, id) + ".xml")).Root;
        }
    }

    /// <summary>
    /// Builds views from a layout file: element names are widget types, or full type names for
    /// custom views.
    /// </summary>
    public static class Inflater
    {
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns the inflated view even when it was added to the parent. Android's
        /// LayoutInflater.Inflate with a parent attaches the view and returns the parent.
        /// </summary>
        public static View Inflate(Context context, int layoutId, ViewGroup parent)
        {
            var view = Build(context, ResourceTable.Load("Layout", layoutId));
            parent?.AddView(view);
            return view;
        }

        private static View Build(Context context, XElement element)
        {
            var type = ViewType(element.Name.LocalName);
            var attributes = new AttributeSet(element);
            var view = type.GetConstructor(new[] { typeof(Context), typeof(Android.Util.IAttributeSet) }) != null
                ? (View)Activator.CreateInstance(type, context, attributes)
                : (View)Activator.CreateInstance(type, context);

            var id = attributes.Get("id");
            if (id != null)
            {
                view.Id = ResourceTable.Id("Id", id.Substring(id.IndexOf('/') + 1));
            }
            switch (attributes.Get("visibility"))
            {
                case "gone": view.Visibility = ViewStates.Gone; break;
                case "invisible": view.Visibility = ViewStates.Invisible; break;
            }
            if (view is TextView textView && attributes.Get("text") != null)
            {
                textView.Text = ResourceTable.Text(attributes.Get("text"));
            }
            if (view is ImageView imageView && attributes.Get("src") != null)
            {
                imageView.SetImageResource(ResourceTable.Id("Drawable", attributes.Get("src").Substring(10)));
            }
            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements())
                {
                    group.AddView(Build(context, child));
                }
            }
            return view;
        }

        private static Type ViewType(string name)
        {
            lock (types)
            {
                if (!types.TryGetValue(name, out var type))
                {
                    var all = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetTypes()).Where(t => typeof(View).IsAssignableFrom(t)).ToList();
                    type = name.Contains('.')
                        ? all.First(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))
                        : all.First(t => t.Name == name && (t.Namespace == "Android.Widget" || t.Namespace == "Android.Webkit" || t.Namespace == "Android.Views"));
                    types[name] = type;
                }
                return type;
            }
        }
    }

    public class AttributeSet : Android.Util.IAttributeSet
    {
        private readonly XElement element;

        public AttributeSet(XElement element)
        {
            this.element = element;
        }

        public string Get(string name) => element.Attribute(ResourceTable.AndroidNs + name)?.Value;
    }
}
