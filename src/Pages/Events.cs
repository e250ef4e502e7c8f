/*
 * Shows events grouped by tab in a panorama column, and defers to the base controller once the
 * pivot is loaded. RenderTabs fills _tabsData with a placeholder string for each tab. Each
 * RenderFeeds call replaces one slot with the parsed dictionary and rebuilds the whole list, so
 * tabs still waiting show a loading element. Selecting an event goes to selectFeedItemInListBox.
 * The details update then gives the application bar a share button and, for located events, a map
 * button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace CyreZo.Pages
{
	public class Events : PageController
	{
		/// <summary>
		/// One slot per tab: an index string until that tab's feeds arrive, then the tab's
		/// dictionary.
		/// </summary>
		private List<object> _tabsData = null;
		/// <summary>
		/// Set by the 'renderTabs' command; while it is true, RenderTabs saves the tabs data and
		/// fires a tab event for each tab.
		/// </summary>
		private bool _getTabsData = false;

		public Events(PageItem pageItem, MainPage Owner)
			: base(pageItem, Owner)
		{
		}


		private void _HideApplicationBar()
		{
			_mainPage.ApplicationBar.Buttons.Clear();
			_mainPage.ApplicationBar.IsVisible = false;
		}

		/// <summary>
		/// A share button is added on each call; the map button is added only for events with
		/// usable coordinates.
		/// </summary>
		private void _ShowApplicationBar(FrameworkElement detailsPage)
		{
			_mainPage.ApplicationBar.Buttons.Clear();
			EventsItem evtItem = _selectedFeed as EventsItem;

			_mainPage.AddShareButtonToApplicationBar();
			if (evtItem.ItemGeo == true)
			{
				Microsoft.Phone.Shell.ApplicationBarIconButton mapBtn = new Microsoft.Phone.Shell.ApplicationBarIconButton();
				mapBtn.Text = "show map";
				mapBtn.IconUri = new Uri("Images/Geo.png", UriKind.Relative);
				mapBtn.Click += new EventHandler(mapBtn_Click);
				_mainPage.ApplicationBar.Buttons.Add(mapBtn);
			}
			_mainPage.ApplicationBar.IsVisible = true;
		}


		/// <summary>
		/// Rebuilds the summary list from scratch. Each tab gets a header, then a no-events
		/// template, up to two event rows, or a loading element while its slot is still a string.
		/// </summary>
		private void _UpdateContent()
		{
			Controls.ScrollItemContentViewer uiList = new Controls.ScrollItemContentViewer();
			List<object> elements = new List<object>();

			double posY = 0;
			int feedsCount = 0;

			for (int i = 0; i < _tabsArray.Length; i++)
			{
				ListBoxItem lbItem = new ListBoxItem();

				// Only the first header sits flush; posY becomes 40 after it, so later headers and
				// the 'more' item get a top margin of 40.
				lbItem.Margin = new Thickness(15.0, posY, 0, 0);
				lbItem.Content = _tabsArray.GetValue(i);
				lbItem.FontSize = 34;
				lbItem.FontFamily = new System.Windows.Media.FontFamily("Segoe WP Semibold");
				lbItem.Opacity = 0.7;
				// Headers and the 'more' item carry a tab index in Tag and are given no
				// DataContext, which is how content_SelectionChanged tells them apart from events.
				lbItem.Tag = i;
				Utils.BindForegroundAppColors("TabTextColor", lbItem);
				elements.Add(lbItem);

				posY = 40;

				Dictionary < string, object> tabData = _tabsData[i] as Dictionary<string, object>;
				if (tabData != null)
				{
					Array feeds = tabData["feedsList"] as Array;

					if (feeds.Length == 0)
					{
						DataTemplate template = _mainPage.Resources["NoEventsForTabTemplate"] as DataTemplate;
						FrameworkElement noEvents = template.LoadContent() as FrameworkElement;
						noEvents.DataContext = this;
						elements.Add(noEvents);
					}
					else
					{
						// The total counts every feed in each tab, not just the two rows shown.
						feedsCount += feeds.Length;
						System.Collections.ObjectModel.ObservableCollection<FeedItem> FeedsList = getFeeds(tabData, feeds, _GetItemType(), 2);
						for (int j = 0; j < 2 && j < FeedsList.Count; j++)
						{
							DataTemplate template = _mainPage.Resources["EventItemTemplate"] as DataTemplate;
							FrameworkElement evtItem = template.LoadContent() as FrameworkElement;
							evtItem.DataContext = FeedsList[j];

							ListBoxItem lbiFeed = new ListBoxItem();
							lbiFeed.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
							lbiFeed.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
							lbiFeed.Content = evtItem;
							lbiFeed.DataContext = FeedsList[j];
							lbiFeed.Tag = j;
							elements.Add(lbiFeed);
						}
					}
				}
				else
				{
					elements.Add(Utils.CreateLoadingContent());
				}
			}

			// The 'more' item appears when the tabs hold over four events in all: tabs with 3 and
			// 2 events give 5 and show it, while 2 and 2 do not.
			if (feedsCount > 4)
			{
				ListBoxItem lbMore = new ListBoxItem();
				lbMore.Margin = new Thickness(15.0, posY, 0, 0);
				lbMore.Content = "more";
				lbMore.FontSize = 30;
				lbMore.Tag = 0;
				Utils.BindForegroundAppColors("TabTextColor", lbMore);
				elements.Add(lbMore);
			}

			uiList.Items = elements;
			uiList.SelectionChanged += new SelectionChangedEventHandler(content_SelectionChanged);
			_contentPanorama = _pageItem.PanoramaItem.Content = uiList;
		}


		protected override string _GetItemType()
		{
			return "CyreZo.EventsItem";
		}

		protected override string _GetDetailsPageName()
		{
			return "Events/EventsDetailsPage";
		}

		/// <summary>
		/// Hides the location and address rows when their text is empty, then rebuilds the
		/// application bar for this event.
		/// </summary>
		protected override void _UpdateDetailsPage(FrameworkElement detailsPage, FeedItem feedItem, int feedIndex)
		{
			base._UpdateDetailsPage(detailsPage, feedItem, feedIndex);

			EventsItem evtItem = feedItem as EventsItem;

			StackPanel spLocation = detailsPage.FindName("LocationStack") as StackPanel;
			if (spLocation != null)
			{
				spLocation.Visibility = string.IsNullOrEmpty(evtItem.ItemLocation) ? Visibility.Collapsed : Visibility.Visible;
			}
			StackPanel spAddress = detailsPage.FindName("AddressStack") as StackPanel;
			if (spAddress != null)
			{
				spAddress.Visibility = string.IsNullOrEmpty(evtItem.ItemAddress) ? Visibility.Collapsed : Visibility.Visible;
			}

			_ShowApplicationBar(detailsPage);
		}

		/// <summary>
		/// The template key is layoutType_layoutNumber and defaults to 'EventsTemplate_0'; the
		/// template's root must be a ScrollItemContentViewer.
		/// </summary>
		protected override UIElement _CreateItemsContent(IDictionary<string, object> data, int count = 999)
		{
			// Get the item template
			string layoutType = "EventsTemplate";
			string layoutNum = "0";
			if (data.ContainsKey("layoutType") == true)
			{
				layoutType = data["layoutType"] as string;
			}
			if (data.ContainsKey("layoutNumber") == true)
			{
				layoutNum = data["layoutNumber"] as string;
			}
			string strKey = layoutType + "_" + layoutNum;

			Array feeds = data["feedsList"] as Array;
			DataTemplate template = _mainPage.Resources[strKey] as DataTemplate;
			FrameworkElement uxEl = template.LoadContent() as FrameworkElement;

			Dictionary<string, object> tabData = new Dictionary<string,object>();
			Controls.ScrollItemContentViewer uiList = (Controls.ScrollItemContentViewer)uxEl;
			uiList.ItemsSource = getFeeds(tabData, feeds, _GetItemType(), count);
			// Removing the handler before adding it keeps it attached only once if the same
			// element is wired again.
			uiList.SelectionChanged -= Item_SelectionChanged;
			uiList.SelectionChanged += Item_SelectionChanged;

			return uxEl;
		}

		/// <summary>
		/// Parses 'tabsList' and resets every tab slot to its index string. When the renderTabs
		/// flag is set and bNotifyJS is true, it fires 'pageTabSelected' for each tab index and
		/// then clears the flag; with bNotifyJS false, the flag stays set.
		/// </summary>
		protected override void RenderTabs(string tabsDataStr, bool bNotifyJS = true)
		{
			if (_getTabsData == true)
			{
				_SaveTabsData(tabsDataStr);
			}

			IDictionary<string, object> dataDict = MainPage.jSer.DeserializeObject(tabsDataStr) as IDictionary<string, object>;
			_tabsArray = dataDict["tabsList"] as Array;
			_tabsData = new List<object>(_tabsArray.Length);

			bool notifyJS = false;
			for (int i = 0; i < _tabsArray.Length; i++)
			{
				if (bNotifyJS == true && _getTabsData == true)
				{
					string[] pageCommand = new string[] { "conduit_fireEventForPage", "pageTabSelected", _pageItem.PageId, i.ToString() };
					_mainPage.RunBrowserCommand(pageCommand);
					notifyJS = true;
				}
				_tabsData.Add(i.ToString());
			}
			if (notifyJS == true)
			{
				_getTabsData = false;
			}
		}

		protected override void RenderFeeds(string feedsData, bool saveData = true)
		{
			try
			{
				// Once the pivot is loaded, the base controller handles feeds. Before that, feeds
				// update the summary list one tab at a time, and any failure is swallowed.
				if (_pivotLoaded == true)
				{
					base.RenderFeeds(feedsData, saveData);
				}
				else
				{
					IDictionary<string, object> dataDict = MainPage.jSer.DeserializeObject(feedsData) as IDictionary<string, object>;
					if (!dataDict.ContainsKey("tabIndex"))
					{
						return;
					}
					int tabIndex = Convert.ToInt32(dataDict["tabIndex"]);
					// Data without a tabIndex, or with one outside the slots from the last
					// RenderTabs, is dropped.
					if (tabIndex < 0 || tabIndex >= _tabsData.Count)
					{
						return;
					}
					if (saveData == true)
					{
						_SaveTabFeedsData(tabIndex, feedsData);
					}
					_tabsData[tabIndex] = dataDict;
					_UpdateContent();
				}
			}
			catch (Exception)
			{
			}
		}

		protected override bool ProcessPageCommand(string command, string data)
		{			
			switch (command)
			{
				case "renderTabs":
					// Set before the base call, so it is already true if that call leads to
					// RenderTabs.
					_getTabsData = true;
					break;
			}

			return base.ProcessPageCommand(command, data);
		}

		protected override void animatePagesGoBack(FrameworkElement fromPage, FrameworkElement toPage, EventHandler cbCompleted)
		{
			// When going back to the details page, for example from the map, this restores the
			// application bar that mapBtn_Click hid.
			if (toPage.Name == _GetDetailsPageName())
			{
				_ShowApplicationBar(toPage);
			}
			base.animatePagesGoBack(fromPage, toPage, cbCompleted);
		}

		private void content_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ListBoxItem lbi = e.AddedItems[0] as ListBoxItem;
			if (lbi == null)
			{
				return;
			}
			if (lbi.DataContext == null)
			{
				showTabData((int)lbi.Tag);
			}
			else
			{				
				selectFeedItemInListBox(lbi.DataContext as FeedItem, (int)lbi.Tag);
			}
		}

		private void more_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			showTabData(0);
		}

		void mapBtn_Click(object sender, EventArgs e)
		{
			EventsItem evtItem = _selectedFeed as EventsItem;
			// The bar is hidden before the map is shown, and the map is titled with the location
			// above the address.
			_HideApplicationBar();
			_mainPage.ShowProgress(true, "Loading map ...", true);
			PageState ps = new PageState { Projection = new PlaneProjection() { CenterOfRotationX = 0, RotationY = -180 } };
			string title = evtItem.ItemLocation + "\n" + evtItem.ItemAddress;
			MapPage.ShowMap(title, evtItem.ItemLatitude, evtItem.ItemLongitude, _mainPage.LayoutRoot.ActualWidth, _mainPage.LayoutRoot.ActualHeight,
				new PagesNavigator.PageReadyForAnimationHandler(animatePagesGoTo), ps, 14, 16);
		}


	}
}
