/*
 * Forms the base for app pages: it holds the page's data item, the owning main page and a focus
 * flag, and takes its colors from the app creator. Its virtual hooks do nothing or return false by
 * default, so derived pages override only the behavior they need. The two animation helpers turn
 * the current page away and then, in that turn's completion handler, turn the target page in, so
 * the turns run one after the other; going back uses the opposite angles.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace CyreZo.Pages
{
	public class PageBase
	{
		protected PageItem _pageItem;
		protected MainPage _mainPage;
		protected bool _hasFocus;
		public AppColors AppColors { get; set; }
		
		protected string _pagesFolder = "pages\\";
		
		public PageBase(PageItem PageItem,MainPage Owner)
		{
			_pageItem = PageItem;
			_mainPage = Owner;
			IsLoadedInBrowser = false;			
			this.AppColors = MainPage.AppCreator.AppColors;
		}

		public bool IsLoadedInBrowser { get; set; }

		public virtual void GetPanoramaContent()
		{
		}

		public virtual void PageGotFocus()
		{
			_hasFocus = true;
		}

		public virtual void PageLostFocus()
		{
			_hasFocus = false;
		}

		/// <summary>
		/// The default answer means the page has no back navigation of its own to handle.
		/// </summary>
		public virtual bool CanGoBack()
		{
			return false;
		}

		/// <summary>
		/// Returning false reports that the command was not handled.
		/// </summary>
		public virtual bool ProcessCommand(String command)
		{
			return false;
		}
		
		#region page turn animations		

		protected virtual void animatePagesGoTo(FrameworkElement fromPage, FrameworkElement toPage, EventHandler cbCompleted)
		{
			int animDuration = 400;

			QuadraticEase easing = new QuadraticEase() { EasingMode = EasingMode.EaseIn };
            EventHandler animationCompleted = new EventHandler((s, e) =>
			{
				easing = new QuadraticEase() { EasingMode = EasingMode.EaseOut };

				TurnsTileEffect.AnimateItem(toPage, -180, 0, cbCompleted, 0, animDuration, easing);
				// Hides the progress indicator once the outgoing page has finished turning.
				_mainPage.ShowProgress(false, null, true);
			});

			TurnsTileEffect.AnimateItem(fromPage, 0, 180, animationCompleted, animDuration, animDuration, easing);
		}

		protected virtual void animatePagesGoBack(FrameworkElement fromPage, FrameworkElement toPage, EventHandler cbCompleted)
		{
			int animDuration = 400;

			QuadraticEase easing = new QuadraticEase() { EasingMode = EasingMode.EaseIn };
            EventHandler animationCompleted = new EventHandler((s, e) =>
			{
				easing = new QuadraticEase() { EasingMode = EasingMode.EaseOut };

				TurnsTileEffect.AnimateItem(toPage, 180, 0, cbCompleted, 0, animDuration, easing);
			});

			TurnsTileEffect.AnimateItem(fromPage, 0, -180, animationCompleted, animDuration, animDuration, easing);
		}

		#endregion

	}
}
