/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): Duration, the length of
 * an animation (a time span, Automatic or Forever), and its text form for XAML ("0:0:0.3").
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace System.Windows
{
    [TypeConverter(typeof(DurationConverter))]
    public struct Duration
    {
        readonly TimeSpan _timeSpan;
        readonly int _kind; // 0 Automatic, 1 time span, 2 Forever

        public Duration(TimeSpan timeSpan)
        {
            _timeSpan = timeSpan;
            _kind = 1;
        }

        Duration(int kind)
        {
            _timeSpan = TimeSpan.Zero;
            _kind = kind;
        }

        public static Duration Automatic
        {
            get { return new Duration(0); }
        }

        public static Duration Forever
        {
            get { return new Duration(2); }
        }

        public bool HasTimeSpan
        {
            get { return _kind == 1; }
        }

        public TimeSpan TimeSpan
        {
            get
            {
                if (_kind != 1)
                {
                    throw new InvalidOperationException("Duration has no TimeSpan.");
                }
                return _timeSpan;
            }
        }

        public static implicit operator Duration(TimeSpan timeSpan)
        {
            return new Duration(timeSpan);
        }

        public override string ToString()
        {
            return _kind == 1 ? _timeSpan.ToString() : (_kind == 0 ? "Automatic" : "Forever");
        }
    }

    internal sealed class DurationConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string s = ((string)value).Trim();
            if (s == "Automatic")
            {
                return Duration.Automatic;
            }
            if (s == "Forever")
            {
                return Duration.Forever;
            }
            return new Duration(TimeSpan.Parse(s, CultureInfo.InvariantCulture));
        }
    }
}
