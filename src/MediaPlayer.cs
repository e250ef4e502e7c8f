/*
 * Drives a Windows Phone audio bar that plays a list of songs through one MediaElement. A song's
 * URL is first resolved by reading a redirect target, and the media source is then set on the UI
 * thread. The play, pause and skip buttons and the media events feed a single play state in
 * _SetPlaying. Three dispatcher timers share that state: one refreshes the seek bar each second,
 * one collapses the expanded bar, and one hides the whole player after it is paused. Drags on the
 * song title either resize the bar or seek, and a tap toggles the minimized view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Phone.Shell;
using System.Windows.Threading;

namespace CyreZo
{
	public class MediaPlayer
	{
		private const int SHOW_FULL_BAR_TRESHOLD = 10;
		/// <summary>
		/// Timer periods in seconds or milliseconds, and the pixel height of the fully expanded bar
		/// that drags and minimizing move between.
		/// </summary>
		private const int MINIMIZE_MEDIA_BAR_SECONDS = 5;
		private const int HIDE_BAR_TIMEOUT_SECONDS = 3;
		private const int SEEK_BAR_INTERVAL_MILISECONDS = 1000;
		private const int MEDIA_BAR_HEIGHT = 64;
		
		/// <summary>
		/// Raised after a previous or next step, with the old and new indexes each wrapped in a
		/// one-item list.
		/// </summary>
		public delegate void MediaChangedEventHandler(object sender, SelectionChangedEventArgs args);

		public MediaPlayer.MediaChangedEventHandler MediaChanged;

		/// <summary>
		/// Locks a title drag to one kind of gesture: Up means resizing the bar and Down means
		/// seeking.
		/// </summary>
		private enum ManipulationDirectionStart
		{
			None,
			Up,
			Down
		}


		private ManipulationDirectionStart _manipulatingStart;
		private MainPage _mainPage;
		private TextBlock _showTime;
		private TextBlock _songName;
		private MediaElement _media;
		private Rectangle _seekbarBorder;
		private Rectangle _seekbar;
		private FrameworkElement _mediaPlayElement;
		private FrameworkElement _mediaPlayBar;
		private FrameworkElement _mediaSmallBar;
		private Button _backwardButton;
		private Button _forwardButton;
		private Button _playButton;
		private Button _pauseButton;

		private List<MediaPlayerListItem> _songsList;
		private int _songIndex;
		private bool _isPlaying;
		private bool _isMinimized = true;
		private bool _showTimeLeft = true;
		private DispatcherTimer _hideBarTimer;
		private DispatcherTimer _seekbarTimer;
		private DispatcherTimer _minimizeTimer;

		private bool _userMinimizedBar;
		/// <summary>
		/// Playback position saved on pause for media that cannot pause, so play can resume from
		/// it.
		/// </summary>
		private TimeSpan _position;

		/// <summary>
		/// Looks up the named child controls inside MediaPlayElement; each cast throws if a name is
		/// missing or has another type. Play and pause start disabled until a non-empty song list
		/// is set.
		/// </summary>
		public MediaPlayer(MainPage Owner,FrameworkElement MediaPlayElement)
		{
			_mainPage = Owner;
			_mediaPlayElement = MediaPlayElement;
			_mediaPlayBar = (FrameworkElement)MediaPlayElement.FindName("MediaBar");
			_mediaSmallBar = (FrameworkElement)MediaPlayElement.FindName("MediaSmallBar");
			_media = (MediaElement)MediaPlayElement.FindName("MediaPlay");
			_showTime = (TextBlock)MediaPlayElement.FindName("MediaSmallBarShowTime");
			_songName = (TextBlock)MediaPlayElement.FindName("MediaSmallBarSongName");
			_seekbarBorder = (Rectangle)MediaPlayElement.FindName("SeekBarBorder");
			_seekbar = (Rectangle)MediaPlayElement.FindName("SeekBar");
			TextBlock mediaBarBackground = (TextBlock)MediaPlayElement.FindName("MediaBarBackground");


			_media.MediaOpened += new RoutedEventHandler(_media_MediaOpened);
			_media.MediaFailed += new EventHandler<ExceptionRoutedEventArgs>(_media_MediaFailed);
			_media.MediaEnded += new RoutedEventHandler(_media_MediaEnded);

			_backwardButton = (Button)MediaPlayElement.FindName("MediaPrevButton");
			_backwardButton.Click += new RoutedEventHandler(backwardBtn_Click);

			_playButton = (Button)MediaPlayElement.FindName("MediaPlayButton");
			_playButton.Click += new RoutedEventHandler(playPauseBtn_Click);
			_playButton.IsEnabled = false;

			_pauseButton = (Button)MediaPlayElement.FindName("MediaPauseButton");
			_pauseButton.Click += new RoutedEventHandler(playPauseBtn_Click);
			_pauseButton.IsEnabled = false;

			_forwardButton = (Button)MediaPlayElement.FindName("MediaNextButton");
			_forwardButton.Click += new RoutedEventHandler(forwardBtn_Click);

			_songName.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(_songName_ManipulationDelta);
			_songName.ManipulationCompleted += new EventHandler<ManipulationCompletedEventArgs>(_songName_ManipulationCompleted);
			_showTime.MouseLeftButtonUp += new MouseButtonEventHandler(showTime_MouseLeftButtonUp);

			this._seekbarTimer = new DispatcherTimer();
            this._seekbarTimer.Interval = TimeSpan.FromMilliseconds(SEEK_BAR_INTERVAL_MILISECONDS);
            this._seekbarTimer.Tick += new EventHandler(this._UpdateSeekbar);

			this._hideBarTimer = new DispatcherTimer();
			this._hideBarTimer.Interval = TimeSpan.FromSeconds(HIDE_BAR_TIMEOUT_SECONDS);
			this._hideBarTimer.Tick += new EventHandler(this._HideMediaBar);

			this._minimizeTimer = new DispatcherTimer();
            this._minimizeTimer.Interval = TimeSpan.FromSeconds(MINIMIZE_MEDIA_BAR_SECONDS);
            this._minimizeTimer.Tick += new EventHandler(this._MinimizeMediaBar);
		}

		/// <summary>
		/// Sends a HEAD request with redirects turned off and plays the Location header's URI if
		/// there is one. If the response has no Location header, new Uri(null) throws inside the
		/// inner catch and the original URL is kept. The callback runs off the UI thread, so the
		/// source is assigned through the dispatcher.
		/// </summary>
		private void _GetAndPlayRealURL(string songUrl)
		{

			Uri uri = new Uri(songUrl);
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
				request.Method = "HEAD";
				request.AllowAutoRedirect = false;

				request.BeginGetResponse(delegate(IAsyncResult result)
				{

					try
					{
						using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(result))
						{
							uri = new Uri(response.Headers["Location"]);
						}
					}
					catch (Exception)
					{ }

					Deployment.Current.Dispatcher.BeginInvoke(delegate()
					{
						// A lookup that ends after the user moved to another song is dropped
						if (songUrl == _songsList[_songIndex].SongURL)
							_media.Source = uri;
					});

				}, request);
			}
			catch
			{
				// Reached when creating or starting the request throws, so the original URL is
				// still played.
				Deployment.Current.Dispatcher.BeginInvoke(() => { _media.Source = uri; });
			}
		}

		public List<MediaPlayerListItem> SongsList
		{
			get { return _songsList; }
			// Setting a list only resets the index to 0 and pauses; it does not load a song, so a
			// later SongIndex set or play starts it.
			set
			{
				_songsList = value;
				if (_songsList == null || _songsList.Count == 0)
				{
					EnableButton(_playButton, false);
					EnableButton(_pauseButton, false);
				}
				else
				{
					EnableButton(_playButton, true);
					EnableButton(_pauseButton, true);
				}
				_songIndex = 0;
				_SetPlaying(false);
			}
		}

		public int SongIndex
		{
			get { return _songIndex; }
			set
			{
				// Out-of-range indexes are ignored instead of throwing.
				if (value >= 0 && value < _songsList.Count)
				{
					_SetIndex(value);
				}
			}
		}

		public bool IsPlaying
		{
			get { return _isPlaying; }
		}

		public bool IsVisible
		{
			get { return _mediaPlayElement.Visibility == System.Windows.Visibility.Visible; }
			set
			{
				if (value) _mediaPlayElement.Visibility = System.Windows.Visibility.Visible;
				else _mediaPlayElement.Visibility = System.Windows.Visibility.Collapsed;
				// The owning page re-lays itself out when the player appears or disappears.
				_mainPage.UpdateSize();
			}
		}

		public bool IsMinimized
		{
			get { return _isMinimized; }
			set { _Minimize(value, true); }
		}

		public bool IsMinimizedByUser
		{
			get { return _userMinimizedBar; }
		}

		public bool CanMinimize { get; set; }


		/// <summary>
		/// Loads a song and resets its display. For example, in a 3-song list index 2 disables the
		/// forward button, because 2 is not below 3 - 1.
		/// </summary>
		private void _SetIndex(int NewIndex)
		{
			if (NewIndex < 0 || NewIndex >= _songsList.Count) return;
			EnableButton(_forwardButton, NewIndex < _songsList.Count - 1);
			_songIndex = NewIndex;
			_GetAndPlayRealURL(_songsList[_songIndex].SongURL);
			_showTime.Text = "00:00";
			_songName.Text = _songsList[_songIndex].SongTitle;
			_seekbar.Width = 0;
			_SetPlaying(true);
		}

		/// <summary>
		/// The single place that changes the play state. Playing stops the hide timer and starts
		/// seek-bar updates; pausing does the reverse and restarts the hide countdown.
		/// </summary>
		private void _SetPlaying(bool Play)
		{
			_isPlaying = Play;
			if (Play)
			{
				_hideBarTimer.Stop();
				_media.Play();
				if (!_media.CanPause)
				{
					// Media that cannot pause was stopped, which rewinds it, so the position saved
					// on pause is restored here.
					_media.Position = _position;
				}
				_seekbarTimer.Start();
				_playButton.Visibility = System.Windows.Visibility.Collapsed;
				_pauseButton.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				_seekbarTimer.Stop();
				if (_media.CanPause)
				{
					_media.Pause();
				}
				else
				{
					_position = _media.Position;
					_media.Stop();
				}
				_hideBarTimer.Start();
				_playButton.Visibility = System.Windows.Visibility.Visible;
				_pauseButton.Visibility = System.Windows.Visibility.Collapsed;

			}
		}

		/// <summary>
		/// Adds an icon button to the main page's application bar; an icon path is treated as a
		/// relative URI.
		/// </summary>
		public void CreateExtraButton(string ButtonText, string ButtonIconUri, EventHandler Handler)
		{
			ApplicationBarIconButton btn = new ApplicationBarIconButton();
			btn.Text = ButtonText;
			if (!String.IsNullOrEmpty(ButtonIconUri))
			{
				btn.IconUri = new Uri(ButtonIconUri, UriKind.Relative);
			}
			if (Handler != null) btn.Click += Handler;
			_mainPage.ApplicationBar.Buttons.Add(btn);
		}

		public void Play()
		{
			_SetPlaying(true);
		}

		public void Pause()
		{
			_SetPlaying(false);
		}

		public void Stop()
		{
			_SetPlaying(false);
			// Pause first, so the seek-bar timer does not redraw the old position after the
			// rewind.
			_media.Position = TimeSpan.FromMilliseconds(0);
		}

		/// <summary>
		/// Each bar button restarts the auto-minimize countdown, so the bar stays expanded while it
		/// is being used.
		/// </summary>
		private void backwardBtn_Click(object sender, EventArgs e)
		{
			_RestartTimer(_minimizeTimer);
			_SelectPrevSong(sender);
		}

		private void playPauseBtn_Click(object sender, EventArgs e)
		{
			_RestartTimer(_minimizeTimer);
			_SetPlaying(!_isPlaying);
		}

		private void forwardBtn_Click(object sender, EventArgs e)
		{
			_RestartTimer(_minimizeTimer);
			_SelectNextSong(sender);
		}

		/// <summary>
		/// A song that fails to load is skipped. The buttons stay disabled until the next song
		/// opens.
		/// </summary>
		void _media_MediaFailed(object sender, ExceptionRoutedEventArgs e)
		{
			EnableButton(_playButton, false);
			EnableButton(_pauseButton, false);

			_SelectNextSong(this);

		}

		/// <summary>
		/// The source is set asynchronously, so playback that was asked for before the media opened
		/// starts here.
		/// </summary>
		void _media_MediaOpened(object sender, RoutedEventArgs e)
		{
			EnableButton(_playButton, true);
			EnableButton(_pauseButton, true);
			if (_isPlaying)
			{
				_media.Play();
			}
		}

		void _media_MediaEnded(object sender, RoutedEventArgs e)
		{
			_SelectNextSong(this);
		}

		/// <summary>
		/// Stop followed by Start restarts the countdown from its full interval.
		/// </summary>
		private void _RestartTimer(DispatcherTimer timer)
		{
			timer.Stop();
			timer.Start();
		}

		/// <summary>
		/// On the first song, "previous" rewinds to the start instead of changing the index.
		/// </summary>
		private void _SelectPrevSong(object sender)
		{
			if (_songIndex > 0)
			{

				_SetIndex(_songIndex - 1);
				if (MediaChanged != null)
				{
					// _SetIndex has already moved the index, so the old value is the new index
					// plus one.
					List<int> oldValue = new List<int>() { _songIndex + 1 };
					List<int> newValue = new List<int>() { _songIndex };
					MediaChanged(sender, new SelectionChangedEventArgs(oldValue, newValue));
				}
			}
			else
			{
				_media.Position = TimeSpan.FromSeconds(0);
			}
		}
		/// <summary>
		/// Pausing first also starts the hide countdown, so a list that has ended can hide the bar.
		/// The event reports index - 1 as the old value.
		/// </summary>
		private void _SelectNextSong(object sender)
		{
			_SetPlaying(false);
			if (_songIndex < _songsList.Count - 1)
			{
				_SetIndex(_songIndex + 1);
				if (MediaChanged != null)
				{
					List<int> oldValue = new List<int>() { _songIndex - 1 };
					List<int> newValue = new List<int>() { _songIndex };

					MediaChanged(sender, new SelectionChangedEventArgs(oldValue, newValue));
				}
			}
			else if (IsMinimized)
			{
				_hideBarTimer.Start();
			}
		}

		private void EnableButton(Button btn, bool Enable)
		{
			btn.IsEnabled = Enable;
			btn.Opacity = Enable ? 1.0 : 0.5;
		}

		/// <summary>
		/// Pausing both storyboards first stops a slide that is still running from fighting the new
		/// one. The slide runs only when the state actually changes; otherwise the height is set
		/// directly.
		/// </summary>
		private void _Minimize(bool Minimize, bool UseAnimation)
		{
			if (UseAnimation)
			{
				_mainPage.MediaBarSlideUp.Pause();
				_mainPage.MediaBarSlideDown.Pause();
			}
			// If CanMinimize is false, a request to minimize falls through and expands the bar
			// instead.
			if (Minimize && CanMinimize)
			{
				if (!_isMinimized && UseAnimation)
				{
					_mainPage.MediaBarSlideUp.Stop();
					_mainPage.MediaBarSlideUp.Begin();
				}
				else
				{
					_mediaPlayBar.Height = 0;
				}
				_seekbar.Visibility = System.Windows.Visibility.Collapsed;
				_seekbarBorder.Visibility = System.Windows.Visibility.Collapsed;
				_minimizeTimer.Stop();
				_isMinimized = true;

				if (!this.IsPlaying)
				{
					_hideBarTimer.Start();
				}
			}
			else
			{

				if (_isMinimized && UseAnimation)
				{
					_mainPage.MediaBarSlideDown.Stop();
					_mainPage.MediaBarSlideDown.Begin();
				}
				else
				{
					_mediaPlayBar.Height = MEDIA_BAR_HEIGHT;
				}
				_seekbar.Visibility = System.Windows.Visibility.Visible;
				_seekbarBorder.Visibility = System.Windows.Visibility.Visible;
				// An expanded bar minimizes itself after MINIMIZE_MEDIA_BAR_SECONDS unless a
				// button click restarts the timer.
				if (CanMinimize) _minimizeTimer.Start();
				_isMinimized = false;
			}
		}

		/// <summary>
		/// Fires after the player has been paused for the hide timeout. When the bar cannot be
		/// minimized, the timer keeps running and only re-pauses the player.
		/// </summary>
		private void _HideMediaBar(object sender, EventArgs args)
		{
			_SetPlaying(false);
			if (this.CanMinimize)
			{
				_mediaPlayElement.Visibility = System.Windows.Visibility.Collapsed;
				_hideBarTimer.Stop();
				_mainPage.UpdateSize();
			}
		}

		private void _MinimizeMediaBar(object sender, EventArgs args)
		{
			this.IsMinimized = true;
			_minimizeTimer.Stop();
		}

		/// <summary>
		/// Remaining time is position minus duration, which gives a negative TimeSpan. For example,
		/// a position of 00:00:30 in a 00:03:55 song gives "-00:03:25", so Substring(4, 5) yields
		/// "03:25" and is shown as "-03:25". Elapsed "00:00:30" gives "00:30" through Substring(3,
		/// 5).
		/// </summary>
		private void _UpdateSeekbar(object sender, EventArgs args)
		{
			try
			{
				TimeSpan t = this._media.Position;
				if (this._showTimeLeft)
				{
					t = this._media.Position - this._media.NaturalDuration.TimeSpan;
				}
				if (this._showTime != null)
				{
					if (t.TotalSeconds == 0.0)
					{
						this._showTime.Text = "00:00";
					}
					else if (this._showTimeLeft)
					{
						this._showTime.Text = "-" + t.ToString().Substring(4, 5);
					}
					else
					{
						this._showTime.Text = t.ToString().Substring(3, 5);
					}
				}
				// The bar fills in proportion to the position: 30 s of 120 s on a 400 px border is
				// 100 px. Before the duration is known these reads can throw, and the empty catch
				// drops that tick.
				this._seekbar.Width = (this._media.Position.TotalMilliseconds / this._media.NaturalDuration.TimeSpan.TotalMilliseconds) * this._seekbarBorder.ActualWidth;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Tapping the time switches between elapsed and remaining. The event is marked handled so
		/// it does not bubble up further.
		/// </summary>
		private void showTime_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			this._showTimeLeft = !this._showTimeLeft;
			e.Handled = true;
		}

		/// <summary>
		/// The first vertical delta locks the drag to resizing when CanMinimize is set; other drags
		/// lock to seeking. The height only changes while it stays strictly between 0 and
		/// MEDIA_BAR_HEIGHT.
		/// </summary>
		private void _songName_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
		{
			if (e.DeltaManipulation.Translation.Y != 0 && _manipulatingStart != ManipulationDirectionStart.Down && CanMinimize)
			{
				_manipulatingStart = ManipulationDirectionStart.Up;
				if (_mediaPlayBar.Height + e.DeltaManipulation.Translation.Y > 0 &&
					_mediaPlayBar.Height + e.DeltaManipulation.Translation.Y < MEDIA_BAR_HEIGHT)
				{
					_mediaPlayBar.Height += e.DeltaManipulation.Translation.Y;
				}
			}
			else if (_manipulatingStart != ManipulationDirectionStart.Up)
			{
				_manipulatingStart = ManipulationDirectionStart.Down;
				_seekbarTimer.Stop();
				_media.Pause();
				// Maps the finger's x position across the seek border to a time: x = 100 on a 400
				// px border in a 200 s song seeks to 50 s.
				double newPos = _media.NaturalDuration.TimeSpan.TotalMilliseconds *
									((e.DeltaManipulation.Translation.X + e.ManipulationOrigin.X) / _seekbarBorder.ActualWidth);
				_media.Position = TimeSpan.FromMilliseconds(newPos);
				_UpdateSeekbar(sender, null);
			}
		}

		/// <summary>
		/// A resize drag snaps the bar by the sign of the total vertical movement, with no
		/// animation. A tap, meaning no movement at all, toggles the bar. A finished seek resumes
		/// playback only if the player was playing.
		/// </summary>
		private void _songName_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
		{
			if (_manipulatingStart == ManipulationDirectionStart.Up)
			{
				if (e.TotalManipulation.Translation.Y < 0)
				{
					_Minimize(true, false);
				}
				else if (e.TotalManipulation.Translation.Y > 0)
				{
					_Minimize(false, false);
				}
			}
			else
			{
				if (e.TotalManipulation.Translation.X == 0 && e.TotalManipulation.Translation.Y == 0)
				{
					this.IsMinimized = !this.IsMinimized;
					_userMinimizedBar = !_userMinimizedBar;
				}
				else if (_isPlaying)
				{
					_seekbarTimer.Start();
					_media.Play();
				}
			}
			// Clearing the lock lets the next gesture choose its own kind.
			_manipulatingStart = ManipulationDirectionStart.None;
		}

		private void _songName_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.IsMinimized = !this.IsMinimized;
			_userMinimizedBar = !_userMinimizedBar;
		}

	}

	public class MediaPlayerListItem
	{
		public string SongTitle { get; set; }
		public string SongURL { get; set; }
	}
}
