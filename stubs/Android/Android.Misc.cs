// Stand-in for the Android platform (Mono.Android): Android.Runtime, Android.Util, Android.Annotation, Android.Manifest,
// Android.Resource, Android.Net, Android.Text, AndroidX.Annotations and the namespaces the app imports but uses nothing from.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Annotation
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class TargetApiAttribute : Attribute
    {
        public int Value { get; set; }
    }
}

namespace AndroidX.Annotations
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class RequiresApiAttribute : Attribute
    {
        public int Api { get; set; }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    // The attributes of one XML element, as the inflater hands them to a view or preference constructor.
    internal sealed class XmlAttributeSet : IAttributeSet
    {
        internal XmlAttributeSet(XElement element)
        {
            Element = element;
        }

        internal XElement Element { get; }

        // Looks an attribute up by local name; android: first, then any other namespace (app:, res-auto).
        internal string Get(string name)
        {
            var attrs = Element.Attributes().Where(a => a.Name.LocalName == name).ToList();
            return (attrs.FirstOrDefault(a => a.Name.NamespaceName.EndsWith("/android")) ?? attrs.FirstOrDefault())?.Value;
        }

        internal string GetAndroid(string name) => Element.Attributes().FirstOrDefault(a => a.Name.LocalName == name && a.Name.NamespaceName.EndsWith("/android"))?.Value;

        internal string GetCustom(string name) => Element.Attributes().FirstOrDefault(a => a.Name.LocalName == name && !a.Name.NamespaceName.EndsWith("/android"))?.Value;
    }

    public static class Log
    {
        internal static readonly List<string> Lines = new List<string>();

        /// <summary>
        /// Returns 0, where Android returns the number of bytes written; lines are also kept in
        /// memory, with the oldest 1000 dropped once there are more than 2000, and are echoed to
        /// stderr when A1207_LOG is 1.
        /// </summary>
        private static int Write(string level, string tag, string msg)
        {
            lock (Lines)
            {
                Lines.Add(level + "/" + tag + ": " + msg);
                if (Lines.Count > 2000)
                    Lines.RemoveRange(0, 1000);
            }
            if (System.Environment.GetEnvironmentVariable("A1207_LOG") == "1")
                Console.Error.WriteLine(level + "/" + tag + ": " + msg);
            return 0;
        }

        public static int Error(string tag, string msg) => Write("E", tag, msg);

        public static int Warn(string tag, string msg) => Write("W", tag, msg);

        public static int Info(string tag, string msg) => Write("I", tag, msg);
    }

    public sealed class DisplayMetrics : Java.Lang.Object
    {
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int StateChecked = 16842912;
        }
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text, string path)
        {
            _text = text;
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// Nothing is encoded, unlike Android, which encodes the scheme-specific part and the
        /// fragment.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment != null ? "#" + fragment : ""), null);

        internal static Uri Parse(string text)
        {
            // System.Uri throws on relative or malformed text, unlike Android's parse, which does
            // not throw.
            var u = new System.Uri(text);
            return new Uri(text, System.Uri.UnescapeDataString(u.AbsolutePath));
        }

        public override string ToString() => _text;
    }
}

namespace Android.Text
{
    public interface IEditable : Java.Lang.ICharSequence
    {
    }

    internal sealed class Editable : Java.Lang.Object, IEditable
    {
        private readonly string _text;

        internal Editable(string text)
        {
            _text = text;
        }

        public override string ToString() => _text;
    }

    public sealed class AfterTextChangedEventArgs : EventArgs
    {
        internal AfterTextChangedEventArgs(IEditable editable)
        {
            Editable = editable;
        }

        public IEditable Editable { get; }
    }

    public sealed class TextChangedEventArgs : EventArgs
    {
        internal TextChangedEventArgs(string text)
        {
            Text = text;
        }

        public IEnumerable<char> Text { get; }
    }
}

// Imported by the app, nothing used from them.
namespace Android.Media
{
    public static class MediaScannerConnection
    {
    }
}

namespace Android.Provider
{
    public static class DocumentsContract
    {
    }
}

namespace AndroidX.Core.Content.Resources
{
    public static class ResourcesCompat
    {
    }
}
