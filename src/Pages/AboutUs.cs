/*
 * Renders an about-us page from a parsed dictionary. The controller builds an AboutUsModel
 * (header, list items, optional app info) and loads a layout template with that model as its
 * DataContext. It then adds a link button for each known key found under 'buttons'. The 'more'
 * commands and the info button each load a separate template bound to a model and navigate to it
 * with a flipped plane projection. The info page binds to the model kept by _CreateItemsContent,
 * so that method must run first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;

namespace CyreZo.Pages
{
	public class AboutUs : PageController
	{
		/// <summary>
		/// Set by _CreateItemsContent and reused by ShowInfo.
		/// </summary>
		private AboutUsModel _model;

		public AboutUs(PageItem pageItem, MainPage Owner)
			: base(pageItem, Owner)
		{
		}

		/// <summary>
		/// Adds a templated button only when data contains buttonKey, using that key's value as the
		/// command parameter, and reports whether it added one. Without an explicit command, the
		/// button opens that value with ShowURL.
		/// </summary>
		private bool _CreateButton(Panel buttonsContainer, IDictionary<string, object> data, string buttonKey, string buttonImage, string borderColor = "#FFB1B1B1", MVCommand buttonCommand = null)
		{
			bool res = false;
			if (data.ContainsKey(buttonKey) == true)
			{
				string buttonURL = data[buttonKey] as string;
				if (buttonCommand == null)
				{
					buttonCommand = new MVCommand(delegate(object param)
					{
						if (param != null)
						{
							_mainPage.ShowURL(param as string);
						}
					});
				}
				AboutUsButtonModel bModel = new AboutUsButtonModel(buttonImage, buttonKey, borderColor, buttonCommand, buttonURL);
				ContentControl cc = new ContentControl();
				cc.ContentTemplate = _mainPage.Resources["AboutUsButtonTemplate"] as DataTemplate;
				cc.DataContext = bModel;
				cc.Content = bModel;
				buttonsContainer.Children.Add(cc);
				res = true;
			}
			return res;
		}

		private void _UpdateLinkButtons(IDictionary<string, object> data, FrameworkElement content)
		{
			Panel buttonsContainer = content.FindName("ButtonsContainer") as Panel;
			Dictionary<string, object> LinkButtons = null;

			if (data.ContainsKey("buttons") == true)
			{
				LinkButtons = data["buttons"] as Dictionary<string, object>;
			}
			if (LinkButtons != null)
			{
				MVCommand EmailCommand = new MVCommand(SendMail);
				MVCommand InfoCommand = new MVCommand(ShowInfo);
				// Each row holds a key, an image, a border color and, for email and info only, a
				// custom command; row order fixes the on-screen order.
				object[][] buttons = 
				{
					new object[] { "email", "/CyreZo;component/Images/Email.png", "#FFB1B1B1", EmailCommand },
					new object[] {"facebook", "/CyreZo;component/Images/Facebook.png", "#FF38598F"},
					new object[] {"twitter", "/CyreZo;component/Images/Twitter.png", "#FF68D8F8"},
					new object[] {"linkedin", "/CyreZo;component/Images/Linkedin.png", "#FF428ABC"},
					new object[] {"mySpace", "/CyreZo;component/Images/AboutMyspace.png", "#FF428ABC"},
					new object[] {"webSite", "/CyreZo;component/Images/AboutWeb.png", "#FFFFFFFF"},
					new object[] { "info", "/CyreZo;component/Images/AboutInfo.png", "#FFFFFFFF", InfoCommand }
				};
				int addedCount = 0;
				for (int i = 0; i < buttons.Length; i++)
				{
					object[] button = buttons[i];
					bool added = _CreateButton(buttonsContainer, LinkButtons, (string)button[0], (string)button[1], (string)button[2], button.Length == 4 ? (MVCommand)button[3] : null);
					if (added == true)
					{
						addedCount++;
					}
					// Once five buttons have been placed, the rest go to ButtonsContainer1: with
					// all seven keys present, email through mySpace fill the first panel, and
					// webSite and info fill the second.
					if (addedCount > 4)
					{
						buttonsContainer = content.FindName("ButtonsContainer1") as Panel;
					}
				}
			}
		}


		/// <summary>
		/// The template key is layoutType_layoutNumber and defaults to 'AboutUsTemplate_0'; a lone
		/// layoutNumber of '2' gives 'AboutUsTemplate_2'. The required 'item' entry feeds both the
		/// model and the buttons.
		/// </summary>
		protected override UIElement _CreateItemsContent(IDictionary<string, object> data, int count = 999)
		{
			// Get the item template
			string layoutType = "AboutUsTemplate";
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

			Dictionary<string, object> AboutUsData = data["item"] as Dictionary<string, object>;
			_model = new AboutUsModel(AboutUsData, new MVCommand(HeaderShowMore), new MVCommand(ItemShowMore), ItemLinkHandler);

			DataTemplate template = _mainPage.Resources[strKey] as DataTemplate;
			FrameworkElement uxEl = template.LoadContent() as FrameworkElement;
			uxEl.DataContext = _model;

			// Buttons are added only after the template is loaded, because their panels are looked
			// up by name inside it.
			_UpdateLinkButtons(AboutUsData, uxEl);

			return uxEl;
		}

		/// <summary>
		/// Loads the named template with the given DataContext and hands it to the navigator,
		/// projected -180 degrees about Y, with animatePagesGoTo as the ready callback.
		/// </summary>
		private void _ShowMore(string TemplateName, object DataContext)
		{
			DataTemplate template = _mainPage.Resources[TemplateName] as DataTemplate;
			FrameworkElement uxEl = template.LoadContent() as FrameworkElement;
			uxEl.DataContext = DataContext;
			PageState ps = new PageState { Projection = new PlaneProjection() { CenterOfRotationX = 0, RotationY = -180 } };
			MainPage.PagesNavigator.GoTo(uxEl, new PagesNavigator.PageReadyForAnimationHandler(animatePagesGoTo), ps);
			uxEl = null;
		}

		/// <summary>
		/// The model sets MoreCommandParameter to itself, so when it is bound as the parameter it
		/// becomes the detail page's DataContext.
		/// </summary>
		private void HeaderShowMore(object Parameter)
		{
			_ShowMore("AboutUsHeaderMorePage", Parameter);
		}

		private void ItemShowMore(object Parameter)
		{
			_ShowMore("AboutUsItemMorePage", Parameter);
		}

		/// <summary>
		/// Passes the clicked hyperlink's TargetName to ShowURL; any exception, including a source
		/// that is not a Hyperlink, is swallowed and the click does nothing.
		/// </summary>
		private void ItemLinkHandler(object sender, RoutedEventArgs e)
		{
			try
			{
				string targetName = ((Hyperlink)(e.OriginalSource)).TargetName;
				_mainPage.ShowURL(targetName);
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Parameter is the 'email' button's value from data; a null parameter sends nothing.
		/// </summary>
		private void SendMail(object Parameter)
		{
			if (Parameter != null)
			{
				Utils.SendMail(Parameter as string);
			}
		}

		/// <summary>
		/// Ignores its parameter and binds the info page to the whole _model, whose Info fields
		/// come from the optional 'info' entry.
		/// </summary>
		private void ShowInfo(object Parameter)
		{
			_ShowMore("AboutUsInfoPage", _model);
		}

	}

	public class AboutUsButtonModel
	{
		public string Image { get; set; }
		public string Title { get; set; }
		public string BorderColor { get; set; }
		public MVCommand Command { get; set; }
		public string CommandParameter { get; set; }
		public Thickness SystemButtonMargin { get; set; }

		public AboutUsButtonModel(string Image, string Title, string BorderColor, MVCommand Command, string CommandParameter)
		{
			this.Image = Image;
			this.Title = Title;
			this.BorderColor = BorderColor;
			this.Command = Command;
			this.CommandParameter = CommandParameter;
		}
	}

	/// <summary>
	/// Binding model for one about-us list entry; its entry's dataType and text length decide
	/// whether the bold column and the 'more' button are visible.
	/// </summary>
	public class AboutUsItemModel
	{
		public string Title { get; set; }
		public string BoldText { get; set; }
		public Visibility BoldTextVisibility { get; set; }
		public string Text { get; set; }
		public string RichText { get; set; }
		public Visibility MoreButtonVisibility { get; set; }
		public MVCommand MoreCommand { get; set; }
		public Object MoreCommandParameter { get; set; }
		public RoutedEventHandler LinkHandler { get; set; }

		public AppColors AppColors { get; set; }

		public AboutUsItemModel(IDictionary<string, object> ItemData, MVCommand ItemMoreCommand = null, RoutedEventHandler LinkHandler = null)
		{
			this.AppColors = MainPage.AppCreator.AppColors;

			Title = Utils.GetStringFromData(ItemData, "title", "");
			Text = Utils.GetStringFromData(ItemData, "text", "");
			BoldTextVisibility = Visibility.Collapsed;
			MoreButtonVisibility = Visibility.Collapsed;

			string Type = Utils.GetStringFromData(ItemData, "dataType", null);

			// Only 'html' and 'text' entries can show 'more', and only past 130 characters: 131
			// characters makes it visible, 130 does not.
			if (Type == "html" || Type == "text")
			{
				if (Text.Length > MAX_CHARS_IN_TEXT)
				{
					MoreButtonVisibility = Visibility.Visible;
				}
			}

			if (Type == "hours")
			{
				// Hours are built from structured data only when no text was given; otherwise the
				// given text is shown as it is.
				if (Text.Length == 0)
				{
					Dictionary<string, object> dataItem = ItemData.ContainsKey("data") ? ItemData["data"] as Dictionary<string, object> : null;
					Object[] HoursArray = dataItem != null && dataItem.ContainsKey("hours") ? dataItem["hours"] as Object[] : null;
					if (HoursArray != null)
					{
						string strDays = "";
						string strHours = "";
						// Days and hours are joined line by line into two parallel columns:
						// entries {Mon-Fri, 9-5} and {Sat, 10-2} give BoldText 'Mon-Fri\nSat' and
						// Text '9-5\n10-2'. Each entry must hold both keys.
						foreach (Dictionary<string, object> H in HoursArray)
						{
							if (strDays != "")
							{
								strDays += "\n";
							}
							if (strHours != "")
							{
								strHours += "\n";
							}
							strDays += H["daysStr"];
							strHours += H["hoursStr"];
						}
						BoldText = strDays;
						BoldTextVisibility = Visibility.Visible;
						Text = strHours;
					}
				}
			}
			else
			{
				// Non-hours text has its links prepared first and is then converted for rich-text
				// XAML; hours entries never get RichText.
				RichText = Utils.PrepareTextForRichTextXaml(Utils.PrepareTextForRichTextLinks(Text));
			}


			MoreCommand = ItemMoreCommand;
			// Passing the entry itself lets ItemShowMore bind its detail page to this entry.
			MoreCommandParameter = this;
			this.LinkHandler = LinkHandler;
		}

		private const int MAX_CHARS_IN_TEXT = 130;
	}


	/// <summary>
	/// Top-level binding model for the page: header texts, an optional list of item models, and
	/// optional app info.
	/// </summary>
	public class AboutUsModel
	{
		public string Image { get; set; }
		public string Title { get; set; }
		public string Text { get; set; }
		public string DescriptionTitle { get; set; }
		public string DescriptionText { get; set; }
		public Visibility MoreButtonVisibility { get; set; }
		public MVCommand MoreCommand { get; set; }
		public Object MoreCommandParameter { get; set; }

		public Collection<AboutUsItemModel> ItemsModels { get; set; }

		public string InfoLabel { get; set; }
		public string InfoImage { get; set; }
		public string InfoVersion { get; set; }

		public AppColors AppColors { get; set; }

		public AboutUsModel(Dictionary<string, object> itemData, MVCommand HeadMoreCommand = null, MVCommand ItemMoreCommand = null, RoutedEventHandler LinkHandler = null)
		{
			if (itemData == null)
			{
				return;
			}

			this.AppColors = MainPage.AppCreator.AppColors;

			Image = Utils.GetURLFromData(itemData, "imgUrl");
			Title = Utils.GetStringFromData(itemData, "aboutUsName", "");
			Text = Utils.GetStringFromData(itemData, "about", "");
			DescriptionTitle = Utils.GetStringFromData(itemData, "descriptionTitle", "");
			DescriptionText = Utils.GetStringFromData(itemData, "description", "");

			// The 'more' button appears if either the about text or the description exceeds 40
			// characters.
			MoreButtonVisibility = Text.Length > MAX_CHARS_IN_DESCRIPTION || DescriptionText.Length > MAX_CHARS_IN_DESCRIPTION ?
					Visibility.Visible : Visibility.Collapsed;

			// Without a 'list' array, ItemsModels stays null rather than empty; each list element
			// must be a dictionary.
			object[] dataItemList = itemData.ContainsKey("list") ? itemData["list"] as object[] : null;
			if (dataItemList != null)
			{
				ItemsModels = new Collection<AboutUsItemModel>();
				foreach (Dictionary<string, object> item in dataItemList)
				{
					AboutUsItemModel itemModel = new AboutUsItemModel(item, ItemMoreCommand, LinkHandler);
					ItemsModels.Add(itemModel);
				}
			}

			MoreCommand = HeadMoreCommand;
			MoreCommandParameter = this;

			if (itemData.ContainsKey("info") == true)
			{
				Dictionary<string, object> InfoData = itemData["info"] as Dictionary<string, object>;
				InfoLabel = Utils.GetStringFromData(InfoData, "appLabel", "");
				InfoImage = Utils.GetURLFromData(InfoData, "appLogoImgUrl");
				InfoVersion = Utils.GetStringFromData(InfoData, "appVersion", "");
			}
		}

		private const int MAX_CHARS_IN_DESCRIPTION = 40;

	}
}
