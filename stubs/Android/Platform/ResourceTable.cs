// Stand-in for the Android platform: the resource table, read from the app's Resource class and its Resources/ XML files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content.Res;

namespace Android.Platform
{
    /// <summary>
    /// Load must run first: it maps ids to kind and name from the app's Resource class and keeps an
    /// entry table for each Resources/values* folder; later lookups read those XML elements and
    /// resolve references between them. Unlike Android, the only qualifiers ever consulted are
    /// language and country.
    /// </summary>
    internal static class ResourceTable
    {
        private static readonly Dictionary<int, (string Kind, string Name)> ById = new Dictionary<int, (string, string)>();
        private static readonly Dictionary<(string Kind, string Name), int> ByName = new Dictionary<(string, string), int>();
        private static readonly Dictionary<string, Dictionary<string, XElement>> Values = new Dictionary<string, Dictionary<string, XElement>>();
        private static Type _styleable;

        internal static string Root { get; private set; }

        private static string KindOf(string className)
        {
            switch (className)
            {
                case "Attribute": return "attr";
                case "Dimension": return "dimen";
                case "Boolean": return "bool";
                default: return className.ToLowerInvariant();
            }
        }

        private static string Key(string name) => name.Replace('.', '_');

        internal static void Load(Assembly app)
        {
            Root = Path.GetDirectoryName(app.Location);
            ById.Clear();
            ByName.Clear();
            Values.Clear();
            var resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested && t.GetNestedType("Id") != null)
                ?? throw new InvalidOperationException("The app has no Resource class");
            foreach (var nested in resource.GetNestedTypes())
            {
                if (nested.Name == "Styleable")
                {
                    _styleable = nested;
                    continue;
                }
                string kind = KindOf(nested.Name);
                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    int id = (int)field.GetValue(null);
                    ById[id] = (kind, field.Name);
                    ByName[(kind, field.Name)] = id;
                }
            }
            string res = Path.Combine(Root, "Resources");
            if (!Directory.Exists(res))
                return;
            foreach (var dir in Directory.GetDirectories(res, "values*"))
            {
                var table = new Dictionary<string, XElement>();
                foreach (var file in Directory.GetFiles(dir, "*.xml"))
                {
                    foreach (var e in XDocument.Load(file).Root.Elements())
                    {
                        string type = e.Name.LocalName;
                        if (type == "item")
                            type = (string)e.Attribute("type");
                        else if (type == "string-array" || type == "integer-array")
                            type = "array";
                        else if (type == "declare-styleable")
                            type = "styleable";
                        string name = (string)e.Attribute("name");
                        if (type != null && name != null)
                            table[type + "/" + Key(name)] = e;
                    }
                }
                Values[Path.GetFileName(dir)] = table;
            }
        }

        internal static (string Kind, string Name) Name(int id)
        {
            if (!ById.TryGetValue(id, out var entry))
                throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            return entry;
        }

        internal static int Id(string kind, string name) => name != null && ByName.TryGetValue((kind, Key(name)), out int id) ? id : 0;

        internal static string NameOf(int id) => ById.TryGetValue(id, out var entry) ? entry.Name : null;

        // values-<lang>-r<COUNTRY>, values-<lang>, values: the first that has the entry.
        private static XElement Value(string kind, string name, Java.Util.Locale locale)
        {
            // values-night, values-v21, values-sw600dp and the like are loaded but never read
            // here, unlike Android, which chooses among every matching qualifier.
            foreach (var folder in new[] { "values-" + locale.Language + "-r" + locale.Country, "values-" + locale.Language, "values" })
            {
                if (Values.TryGetValue(folder, out var table) && table.TryGetValue(kind + "/" + Key(name), out var e))
                    return e;
            }
            throw new Resources.NotFoundException(kind + "/" + name);
        }

        private static XElement Value(int id, string kind, Java.Util.Locale locale)
        {
            var entry = Name(id);
            if (entry.Kind != kind)
                throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x") + " is a " + entry.Kind + ", not a " + kind);
            return Value(kind, entry.Name, locale);
        }

        private static string Text(XElement e, Java.Util.Locale locale)
        {
            string s = e.Value.Trim();
            if (s.StartsWith("@"))
                return Resolve(s, locale);
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
                s = s.Substring(1, s.Length - 2);
            return s.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n").Replace("\\@", "@");
        }

        internal static string GetString(int id, Java.Util.Locale locale) => Text(Value(id, "string", locale), locale);

        internal static string[] GetArray(int id, Java.Util.Locale locale) => Value(id, "array", locale).Elements("item").Select(i => Text(i, locale)).ToArray();

        internal static string[] GetArray(string name, Java.Util.Locale locale) => Value("array", name, locale).Elements("item").Select(i => Text(i, locale)).ToArray();

        internal static float GetDimension(int id, Java.Util.Locale locale) => Dimension(Text(Value(id, "dimen", locale), locale));

        internal static int GetColor(int id, Java.Util.Locale locale) => ParseColor(Text(Value(id, "color", locale), locale));

        // A reference (@string/x, @color/x, @dimen/x, @bool/x, @integer/x) becomes its value; anything else stays as written.
        internal static string Resolve(string raw, Java.Util.Locale locale)
        {
            if (raw == null || !raw.StartsWith("@") || raw.StartsWith("@+"))
                return raw;
            string body = raw.Substring(1);
            // A framework reference is not looked up: @android:string/ok gives the text string/ok,
            // where Android returns the framework's value.
            if (body.StartsWith("android:"))
                return body.Substring(8);
            int slash = body.IndexOf('/');
            if (slash < 0)
                return raw;
            string kind = body.Substring(0, slash), name = body.Substring(slash + 1);
            if (kind == "drawable" || kind == "mipmap" || kind == "layout" || kind == "id" || kind == "xml" || kind == "style")
                return raw;
            return Text(Value(kind, name, locale), locale);
        }

        internal static float Dimension(string value)
        {
            value = value.Trim();
            string unit = new string(value.Reverse().TakeWhile(char.IsLetter).Reverse().ToArray());
            float number = float.Parse(value.Substring(0, value.Length - unit.Length), CultureInfo.InvariantCulture);
            switch (unit)
            {
                case "dp":
                case "dip":
                // sp is scaled by the plain density here, whereas Android uses the scaled density,
                // which includes the user's font size.
                case "sp":
                    return number * Phone.Density;
                case "pt":
                    return number * Phone.Density * 160f / 72f;
                // in and mm come back unconverted here, while Android multiplies them by the
                // screen's dpi, divided by 25.4 for mm.
                default:
                    return number;
            }
        }

        internal static int ParseColor(string value)
        {
            switch (value)
            {
                case "color/white": return unchecked((int)0xFFFFFFFF);
                case "color/black": return unchecked((int)0xFF000000);
                case "color/transparent": return 0;
            }
            string hex = value.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            uint argb = uint.Parse(hex, NumberStyles.HexNumber);
            if (hex.Length == 6)
                argb |= 0xFF000000;
            return unchecked((int)argb);
        }

        internal static long ParseInt(string value)
        {
            value = value.Trim();
            if (value.StartsWith("0x"))
                return long.Parse(value.Substring(2), NumberStyles.HexNumber);
            return long.Parse(value, CultureInfo.InvariantCulture);
        }

        // The attribute name at index of a styleable array, from the designer's <Styleable>_<attr> index fields,
        // else from the attribute ids the array holds.
        internal static string StyleableAttribute(int[] attrs, int index)
        {
            if (_styleable == null)
                return null;
            var fields = _styleable.GetFields(BindingFlags.Public | BindingFlags.Static);
            var array = fields.FirstOrDefault(f => f.FieldType == typeof(int[]) && ReferenceEquals(f.GetValue(null), attrs))
                ?? fields.FirstOrDefault(f => f.FieldType == typeof(int[]) && ((int[])f.GetValue(null)).SequenceEqual(attrs));
            if (array != null)
            {
                var field = fields.FirstOrDefault(f => f.FieldType == typeof(int) && f.Name.StartsWith(array.Name + "_") && (int)f.GetValue(null) == index);
                if (field != null)
                {
                    string name = field.Name.Substring(array.Name.Length + 1);
                    return name.StartsWith("android_") ? name.Substring(8) : name;
                }
            }
            return NameOf(attrs[index]);
        }

        // Resources/<folder>/<name>.xml, the file name matched without regard to case.
        internal static XDocument Xml(string folder, string name)
        {
            string dir = Path.Combine(Root, "Resources", folder);
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)) : null;
            if (file == null)
                throw new Resources.NotFoundException(folder + "/" + name);
            return XDocument.Load(file);
        }

        internal static XDocument Xml(int id, string kind)
        {
            var entry = Name(id);
            if (entry.Kind != kind)
                throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x") + " is a " + entry.Kind + ", not a " + kind);
            return Xml(kind, entry.Name);
        }
    }
}
