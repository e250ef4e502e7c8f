/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): Color, the named Colors
 * the app uses, and reading a solid brush from XAML text ("#AARRGGBB", "#RRGGBB" or a name).
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            Color c = new Color();
            c.A = a;
            c.R = r;
            c.G = g;
            c.B = b;
            return c;
        }

        public static bool operator ==(Color left, Color right)
        {
            return left.A == right.A && left.R == right.R && left.G == right.G && left.B == right.B;
        }

        public static bool operator !=(Color left, Color right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is Color && this == (Color)obj;
        }

        public override int GetHashCode()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        public override string ToString()
        {
            return "#" + GetHashCode().ToString("X8");
        }

        // "#AARRGGBB", "#RRGGBB" or a name from Colors.
        internal static Color Parse(string text)
        {
            text = text.Trim();
            if (text.StartsWith("#"))
            {
                uint v = uint.Parse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                if (text.Length == 7)
                {
                    v |= 0xFF000000;
                }
                return FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            PropertyInfo p = typeof(Colors).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p == null)
            {
                throw new FormatException("Unknown color: " + text);
            }
            return (Color)p.GetValue(null, null);
        }
    }

    /// <summary>
    /// Only these five names exist here, so Parse throws FormatException for other names the
    /// platform knows, such as Blue or Green, and code that reads Colors.Blue will not compile.
    /// </summary>
    public sealed class Colors
    {
        public static Color Black { get { return Color.FromArgb(0xFF, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF); } }
        public static Color Gray { get { return Color.FromArgb(0xFF, 0x80, 0x80, 0x80); } }
        public static Color Red { get { return Color.FromArgb(0xFF, 0xFF, 0, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 0xFF, 0xFF, 0xFF); } }
    }

    // XAML text ("Transparent", "#FF1BA1E2") to a SolidColorBrush.
    internal sealed class BrushTextConverter : TypeConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return new SolidColorBrush(Color.Parse((string)value));
        }
    }
}
