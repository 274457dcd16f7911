// Stand-in for the Android platform (Mono.Android): Java.Lang, Java.Util, Java.IO and Java.Interop.
using System;
using System.Text.RegularExpressions;

namespace Java.Lang
{
    public interface ICharSequence
    {
    }

    public class Object : IDisposable
    {
        private readonly object _value;

        public Object()
        {
        }

        /// <summary>
        /// Both arguments are ignored here, so no Java object stands behind the handle, unlike
        /// Mono.Android, which binds the instance to that JNI reference.
        /// </summary>
        protected Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        private Object(object value)
        {
            _value = value;
        }

        public Class Class => new Class(GetType());

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public override string ToString() => _value != null ? Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture) : base.ToString();

        public static implicit operator Object(bool value) => new Object(value);
        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(byte[] value) => value == null ? null : new Object(value);
        public static explicit operator byte[](Object value) => (byte[])value?._value;
        public static explicit operator string(Object value) => value?.ToString();
        public static explicit operator bool(Object value) => (bool)value._value;
    }

    public sealed class Class : Object
    {
        private readonly Type _type;

        internal Class(Type type)
        {
            _type = type;
        }

        public string SimpleName => _type.Name;

        public override string ToString() => "class " + _type.FullName;
    }

    public sealed class ClassLoader : Object
    {
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _text;

        public String(string text)
        {
            _text = text ?? "";
        }

        public override string ToString() => _text;

        public override bool Equals(object obj) => obj is String other && other._text == _text;

        public override int GetHashCode() => _text.GetHashCode();

        // Java's Formatter syntax (%s, %d, %1$s, %.2f, %%) rewritten for string.Format.
        public static string Format(string format, params Object[] args)
        {
            // Only %s, %d, %f, %% and %n, with an optional index and precision, are rewritten
            // here, so %d and %s ignore any precision and other conversions stay as written; a
            // missing argument gives an empty string where Java throws.
            int next = 0;
            var values = Array.ConvertAll(args ?? new Object[0], a => (object)a?.ToString());
            return Regex.Replace(format, @"%(?:(\d+)\$)?(\.\d+)?([sdf%n])", m =>
            {
                char conversion = m.Groups[3].Value[0];
                if (conversion == '%')
                    return "%";
                if (conversion == 'n')
                    return "\n";
                int index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++;
                string value = index < values.Length ? (string)values[index] : "";
                if (conversion == 'f' && double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d))
                    return d.ToString("F" + (m.Groups[2].Success ? m.Groups[2].Value.Substring(1) : "6"), System.Globalization.CultureInfo.InvariantCulture);
                return value;
            });
        }
    }

    public sealed class Thread : Object
    {
        [ThreadStatic]
        private static Thread _current;

        public static Thread CurrentThread() => _current ??= new Thread();
    }

    public class Exception : System.Exception
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        public Locale(string language) : this(language, "")
        {
        }

        public Locale(string language, string country)
        {
            Language = (language ?? "").ToLowerInvariant();
            Country = (country ?? "").ToUpperInvariant();
        }

        /// <summary>
        /// Starts as en_US until something sets it, unlike Java, whose default locale comes from
        /// the system.
        /// </summary>
        public static Locale Default { get; set; } = new Locale("en", "US");

        public string Language { get; }

        public string Country { get; }

        public override string ToString() => Country.Length > 0 ? Language + "_" + Country : Language;
    }

    public sealed class UUID : Java.Lang.Object
    {
        private UUID(Guid value)
        {
            Value = value;
        }

        internal Guid Value { get; }

        /// <summary>
        /// A malformed string throws FormatException from Guid.Parse, where Java throws
        /// IllegalArgumentException.
        /// </summary>
        public static UUID FromString(string uuid) => new UUID(Guid.Parse(uuid));

        public override string ToString() => Value.ToString();

        public override bool Equals(object obj) => obj is UUID other && other.Value == Value;

        public override int GetHashCode() => Value.GetHashCode();
    }
}

namespace Java.IO
{
    public sealed class File : Java.Lang.Object
    {
        internal File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportFieldAttribute : Attribute
    {
        public ExportFieldAttribute(string name)
        {
        }
    }
}
