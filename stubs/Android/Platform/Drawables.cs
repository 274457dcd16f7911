// Stand-in for the Android platform: drawable resources read from the app's Resources/drawable* folders.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SkiaSharp;

namespace Android.Platform
{
    internal static class Drawables
    {
        private const int Placeholder = unchecked((int)0xFF808080);
        private static readonly Dictionary<string, (SKBitmap Bitmap, int Color)> Cache = new Dictionary<string, (SKBitmap, int)>();

        internal static (SKBitmap Bitmap, int Color) Load(string name)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue(name, out var found))
                    return found;
                // A missing drawable gives a gray placeholder here, where Android's Resources
                // throw NotFoundException; an XML drawable becomes only its first color or
                // fillColor value, not its shapes.
                var result = (Bitmap: (SKBitmap)null, Color: Placeholder);
                string res = Path.Combine(ResourceTable.Root, "Resources");
                var files = Directory.Exists(res) ? Directory.GetDirectories(res, "drawable*").Concat(Directory.GetDirectories(res, "mipmap*"))
                    .SelectMany(d => Directory.GetFiles(d)).Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, System.StringComparison.OrdinalIgnoreCase)).ToList() : new List<string>();
                string png = files.FirstOrDefault(f => f.EndsWith(".png") || f.EndsWith(".jpg"));
                string xml = files.FirstOrDefault(f => f.EndsWith(".xml"));
                if (png != null)
                {
                    result.Bitmap = SKBitmap.Decode(png);
                }
                else if (xml != null)
                {
                    var color = XDocument.Load(xml).Descendants().Attributes().FirstOrDefault(a => a.Name.LocalName == "color" || a.Name.LocalName == "fillColor");
                    if (color != null && ResourceTable.Resolve(color.Value, Java.Util.Locale.Default) is string value && value.StartsWith("#"))
                        result.Color = ResourceTable.ParseColor(value);
                }
                Cache[name] = result;
                return result;
            }
        }
    }
}
