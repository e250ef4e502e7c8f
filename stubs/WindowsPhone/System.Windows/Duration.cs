/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): Duration, the length of
 * an animation (a time span, or Automatic when unset), and its text form for XAML ("0:0:0.3").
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
        readonly int _kind; // 0 Automatic (the default), 1 time span

        public Duration(TimeSpan timeSpan)
        {
            _timeSpan = timeSpan;
            _kind = 1;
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
    }

    internal sealed class DurationConverter : TypeConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string s = ((string)value).Trim();
            return new Duration(TimeSpan.Parse(s, CultureInfo.InvariantCulture));
        }
    }
}
