/*
 * Stands in for the Windows Phone platform (Silverlight for Windows Phone): MediaElement, the audio
 * and video player. Nothing is played: Play, Pause and Stop each write one line to the phone log.
 * A new Source opens at once (on the UI loop): it plays if AutoPlay is set, then MediaOpened is
 * raised.
 */
using System;

namespace System.Windows.Controls
{
    public sealed class MediaElement : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(MediaElement), new PropertyMetadata(OnSourceChanged));
        public static readonly DependencyProperty AutoPlayProperty = DependencyProperty.Register("AutoPlay", typeof(bool), typeof(MediaElement), new PropertyMetadata(true));

        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaEnded;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public bool AutoPlay
        {
            get { return (bool)GetValue(AutoPlayProperty); }
            set { SetValue(AutoPlayProperty, value); }
        }

        public bool CanPause
        {
            get { return true; }
        }

        public TimeSpan Position { get; set; }

        // The length is not known without the media.
        public Duration NaturalDuration
        {
            get { return new Duration(TimeSpan.Zero); }
        }

        public void Play()
        {
            Log("Play " + Source);
        }

        public void Pause()
        {
            Log("Pause");
        }

        public void Stop()
        {
            Position = TimeSpan.Zero;
            Log("Stop");
        }

        // Writes "MediaElement <name> <what>" when there is something to play.
        void Log(string what)
        {
            if (Source != null)
            {
                PhoneLog.WriteLine("MediaElement " + Name + " " + what);
            }
        }

        static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MediaElement m = (MediaElement)d;
            Uri source = (Uri)e.NewValue;
            m.Position = TimeSpan.Zero;
            if (source == null)
            {
                return;
            }
            m.Dispatcher.BeginInvoke(delegate()
            {
                if (m.Source != source)
                {
                    return;
                }
                if (m.AutoPlay)
                {
                    m.Play();
                }
                if (m.MediaOpened != null)
                {
                    RoutedEventArgs args = new RoutedEventArgs();
                    args.OriginalSource = m;
                    m.MediaOpened(m, args);
                }
            });
        }
    }
}
