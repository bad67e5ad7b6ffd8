// Stand-in for Android: Android.Content.Res, the app's resources read at run time from the
// Resources folder next to the app's assembly, by the names its Conductor.Resource class gives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Android.Content.Res
{
    /// <summary>The app's resources: values from values/*.xml, files by their resource names.</summary>
    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public virtual string GetString(int id)
        {
            return AppResources.Value("string", id);
        }

        public virtual string GetString(int id, params Java.Lang.Object[] formatArgs)
        {
            return JavaFormat.Format(GetString(id), formatArgs);
        }

        public virtual Java.Lang.ICharSequence GetTextFormatted(int id)
        {
            // Gives the plain string with any styling tags in the resource dropped, unlike
            // Android, whose getText keeps them as styled spans.
            return new Java.Lang.String(GetString(id));
        }

        /// <summary>
        /// The theme is ignored here, and so is android:alpha on an item, so a theme attribute
        /// colour comes out as 0, unlike Android, which resolves both.
        /// </summary>
        public virtual ColorStateList GetColorStateList(int id, Theme theme)
        {
            var file = AppResources.File(id);
            if (file == null)
            {
                return new ColorStateList(new[] { new int[0] }, new[] { AppResources.Color(id) });
            }
            var items = XDocument.Load(file).Root.Elements("item").ToList();
            var states = items.Select(item => item.Attributes()
                    .Where(a => a.Name.LocalName.StartsWith("state_"))
                    .Select(a => AppResources.StateAttribute(a.Name.LocalName) * (a.Value == "true" ? 1 : -1))
                    .ToArray())
                .ToArray();
            var colors = items.Select(item => AppResources.ParseColor(item.Attribute(AppResources.AndroidNs + "color")?.Value)).ToArray();
            return new ColorStateList(states, colors);
        }

        public virtual string[] GetStringArray(int id)
        {
            return AppResources.Array(id);
        }

        public virtual string GetQuantityString(int id, int quantity, params Java.Lang.Object[] formatArgs)
        {
            return JavaFormat.Format(AppResources.Quantity(id, quantity), formatArgs);
        }

        public sealed class Theme : Java.Lang.Object
        {
        }
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors)
        {
            States = states;
            Colors = colors;
        }

        public int[][] States { get; }
        public int[] Colors { get; }
    }

    /// <summary>
    /// The app's resource table: ids to (type, name) from the Conductor.Resource class of the
    /// loaded app assembly, values from values/*.xml, files from the type's folder.
    /// </summary>
    internal static class AppResources
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        private static readonly Dictionary<string, string> _folders = new Dictionary<string, string>
        {
            { "Animation", "anim" }, { "Animator", "animator" }, { "Array", "array" }, { "Attribute", "attr" },
            { "Boolean", "bool" }, { "Color", "color" }, { "Dimension", "dimen" }, { "Drawable", "drawable" },
            { "Id", "id" }, { "Integer", "integer" }, { "Layout", "layout" }, { "Menu", "menu" },
            { "Mipmap", "mipmap" }, { "Plurals", "plurals" }, { "Raw", "raw" }, { "String", "string" },
            { "Style", "style" }, { "Xml", "xml" },
        };

        private static readonly object _lock = new object();
        private static Dictionary<int, (string Type, string Name)> _names;
        private static bool _complete;
        private static Dictionary<(string Type, string Name), int> _ids;
        private static Dictionary<(string Type, string Name), XElement> _values;
        private static string _folder;

        /// <summary>The Resources folder of the app.</summary>
        public static string Folder
        {
            get
            {
                Load();
                return _folder;
            }
        }

        /// <summary>The resource's type (aapt's: "layout", "string", ...) and name, or null for an unknown id.</summary>
        public static (string Type, string Name)? Name(int id)
        {
            Load();
            return _names.TryGetValue(id, out var name) ? name : null;
        }

        public static int Id(string type, string name)
        {
            Load();
            return _ids.TryGetValue((type, name), out var id) ? id : 0;
        }

        /// <summary>"@+id/name", "@string/name", "@android:id/text1" to the id.</summary>
        public static int Reference(string reference)
        {
            var match = Regex.Match(reference ?? "", @"^@\+?(android:)?(\w+)/(\w+)$");
            if (!match.Success)
            {
                return 0;
            }
            if (match.Groups[1].Success)
            {
                return AndroidId(match.Groups[3].Value);
            }
            return Id(match.Groups[2].Value, match.Groups[3].Value);
        }

        private static int AndroidId(string name)
        {
            switch (name)
            {
                case "text1":
                    return Android.Resource.Id.Text1;
                case "text2":
                    return Android.Resource.Id.Text2;
                case "title":
                    return Android.Resource.Id.Title;
                case "home":
                    return Android.Resource.Id.Home;
                default:
                    return 0;
            }
        }

        /// <summary>The file of a file resource (layout, menu, xml, drawable, color list), or null.</summary>
        public static string File(int id)
        {
            var name = Name(id);
            if (name == null)
            {
                return null;
            }
            // Only the unqualified folder is searched, unlike Android, which also picks from
            // qualified folders such as drawable-hdpi or layout-land by the device configuration.
            var folder = Path.Combine(Folder, name.Value.Type);
            if (!Directory.Exists(folder))
            {
                return null;
            }
            return Directory.GetFiles(folder).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name.Value.Name);
        }

        public static string Value(string type, int id)
        {
            var element = Element(type, id);
            if (element == null)
            {
                throw new NotFoundException(id);
            }
            return Text(element);
        }

        /// <summary>A value as written: a reference to another value, or its own text.</summary>
        public static string Text(string value)
        {
            if (value != null && value.StartsWith("@") && value.Contains('/'))
            {
                var id = Reference(value);
                var name = Name(id);
                if (name != null && _values.TryGetValue(name.Value, out var element))
                {
                    return Text(element);
                }
            }
            return value;
        }

        public static string[] Array(int id)
        {
            var element = Element(null, id) ?? throw new NotFoundException(id);
            return element.Elements("item").Select(item => Text(item)).ToArray();
        }

        /// <summary>English rules: "one" for 1, "other" for any other count.</summary>
        public static string Quantity(int id, int quantity)
        {
            var element = Element("plurals", id) ?? throw new NotFoundException(id);
            var items = element.Elements("item").ToList();
            // Only English plural rules apply here, whatever the locale, unlike Android, which
            // also chooses zero, two, few or many by the locale's rules.
            var item = items.FirstOrDefault(i => (string)i.Attribute("quantity") == (quantity == 1 ? "one" : "other"))
                ?? items.First(i => (string)i.Attribute("quantity") == "other");
            return Text(item);
        }

        public static int Color(int id)
        {
            return ParseColor(Value("color", id));
        }

        /// <summary>"#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB" (or a reference to one) as ARGB.</summary>
        public static int ParseColor(string value)
        {
            value = Text(value);
            if (value == null || !value.StartsWith("#"))
            {
                return 0;
            }
            var hex = value.Substring(1);
            if (hex.Length <= 4)
            {
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            }
            if (hex.Length == 6)
            {
                hex = "FF" + hex;
            }
            return unchecked((int)uint.Parse(hex, NumberStyles.HexNumber));
        }

        public static int StateAttribute(string name)
        {
            switch (name)
            {
                case "state_activated":
                    return Android.Resource.Attribute.StateActivated;
                case "state_focused":
                    return Android.Resource.Attribute.StateFocused;
                case "state_pressed":
                    return Android.Resource.Attribute.StatePressed;
                case "state_selected":
                    return 16842913;
                case "state_checked":
                    return 16842912;
                default:
                    return 0;
            }
        }

        private static XElement Element(string type, int id)
        {
            var name = Name(id);
            if (name == null || (type != null && name.Value.Type != type))
            {
                return null;
            }
            return _values.TryGetValue(name.Value, out var element) ? element : null;
        }

        /// <summary>A string as Android reads it: quotes kept whole, escapes undone, spaces folded.</summary>
        private static string Text(XElement element)
        {
            var raw = Text(element.Value);
            if (raw != element.Value)
            {
                return raw;
            }
            var text = new StringBuilder();
            var quoted = false;
            for (var i = 0; i < raw.Length; i++)
            {
                var c = raw[i];
                if (c == '\\' && i + 1 < raw.Length)
                {
                    var next = raw[++i];
                    text.Append(next == 'n' ? '\n' : next == 't' ? '\t' : next);
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (text.Length == 0 || text[text.Length - 1] != ' ')
                    {
                        text.Append(' ');
                    }
                }
                else
                {
                    text.Append(c);
                }
            }
            return text.ToString().Trim(' ');
        }

        private static void Load()
        {
            lock (_lock)
            {
                if (_complete)
                {
                    return;
                }
                var names = new Dictionary<int, (string, string)>();
                var ids = new Dictionary<(string, string), int>();
                var resource = AppDomain.CurrentDomain.GetAssemblies()
                    .Select(a => a.GetType("Conductor.Resource", false))
                    .FirstOrDefault(t => t != null);
                if (resource != null)
                {
                    foreach (var nested in resource.GetNestedTypes())
                    {
                        if (!_folders.TryGetValue(nested.Name, out var type))
                        {
                            continue;
                        }
                        foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                        {
                            var id = (int)field.GetValue(null);
                            names[id] = (type, field.Name);
                            ids[(type, field.Name)] = id;
                        }
                    }
                }
                var folder = Path.Combine(Path.GetDirectoryName(resource?.Assembly.Location ?? AppContext.BaseDirectory), "Resources");
                var values = new Dictionary<(string, string), XElement>();
                // Only the unqualified values folder is read, unlike Android, which also applies
                // qualified ones such as values-de for the current locale.
                var valuesFolder = Path.Combine(folder, "values");
                if (Directory.Exists(valuesFolder))
                {
                    foreach (var file in Directory.GetFiles(valuesFolder, "*.xml"))
                    {
                        foreach (var element in XDocument.Load(file).Root.Elements())
                        {
                            var type = element.Name.LocalName;
                            if (type == "string-array" || type == "integer-array")
                            {
                                type = "array";
                            }
                            else if (type == "item")
                            {
                                type = (string)element.Attribute("type");
                            }
                            var name = (string)element.Attribute("name");
                            if (type != null && name != null)
                            {
                                values[(type, name)] = element;
                            }
                        }
                    }
                }
                _folder = folder;
                _values = values;
                _ids = ids;
                _names = names;
                // Without the app loaded yet the table is empty, and is read again next time.
                _complete = resource != null;
            }
        }

        public sealed class NotFoundException : Exception
        {
            public NotFoundException(int id) : base("Resource ID #0x" + id.ToString("x"))
            {
            }
        }
    }

    /// <summary>Java's String.format for the forms resources use: %s, %d, %f with width and precision, %1$s, %%, %n.</summary>
    internal static class JavaFormat
    {
        private static readonly Regex _spec = new Regex(@"%(\d+\$)?([-#+ 0,(]*)(\d+)?(\.\d+)?([a-zA-Z%])");

        public static string Format(string format, Java.Lang.Object[] args)
        {
            // With no arguments the format comes back untouched, so %% stays doubled, whereas
            // Java's String.format, which Android's getString uses, turns it into % and throws for
            // a missing argument.
            if (args == null || args.Length == 0)
            {
                return format;
            }
            var next = 0;
            return _spec.Replace(format, match =>
            {
                var conversion = match.Groups[5].Value;
                if (conversion == "%")
                {
                    return "%";
                }
                if (conversion == "n")
                {
                    return "\n";
                }
                var index = match.Groups[1].Success ? int.Parse(match.Groups[1].Value.TrimEnd('$')) - 1 : next++;
                var value = Java.Lang.Object.Unbox(args[index]);
                // Only the ',', '-' and '0' flags have any effect here; Java also applies '+', '
                // ', '(' and '#'.
                var flags = match.Groups[2].Value;
                var precision = match.Groups[4].Success ? int.Parse(match.Groups[4].Value.Substring(1)) : -1;
                string text;
                switch (conversion)
                {
                    case "d":
                        // Numbers are formatted with the invariant culture here, while Android's
                        // getString formats them with the current locale.
                        text = Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(flags.Contains(',') ? "N0" : "D", CultureInfo.InvariantCulture);
                        break;
                    case "f":
                        text = Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString((flags.Contains(',') ? "N" : "F") + (precision < 0 ? 6 : precision), CultureInfo.InvariantCulture);
                        break;
                    case "x":
                    case "X":
                        // A negative value is widened to 64 bits first, so -1 gives sixteen f
                        // digits, where Java's %x of an int gives eight.
                        text = Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(conversion, CultureInfo.InvariantCulture);
                        break;
                    default:
                        text = value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "null";
                        if (precision >= 0 && text.Length > precision)
                        {
                            text = text.Substring(0, precision);
                        }
                        break;
                }
                if (match.Groups[3].Success)
                {
                    var width = int.Parse(match.Groups[3].Value);
                    text = flags.Contains('-') ? text.PadRight(width) : text.PadLeft(width, flags.Contains('0') ? '0' : ' ');
                }
                return text;
            });
        }
    }
}
