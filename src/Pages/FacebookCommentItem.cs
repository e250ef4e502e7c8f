/*
 * Maps one comment's parsed dictionary to display fields: author name, picture URL, message and
 * creation time, plus the app colors from the shared app creator.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CyreZo.Pages
{
	public class FacebookCommentItem
	{
		public AppColors AppColors { get; set; }
		public string AuthorName { get; set; }
		public string AuthorImage { get; set; }
		public Visibility AuthorImageVisibility { get; set; }
		public string Message { get; set; }
		public string Time { get; set; }

		public FacebookCommentItem(IDictionary<string, object> CommentData)
		{
			this.AppColors = MainPage.AppCreator.AppColors;
			AuthorName = Utils.GetStringFromData(CommentData, "fromName");
			AuthorImage = Utils.GetURLFromData(CommentData, "fromPicture");
			// The picture element collapses when no picture URL is given, so a missing image
			// leaves no gap.
			AuthorImageVisibility = string.IsNullOrEmpty(AuthorImage) ? Visibility.Collapsed : Visibility.Visible;
			Message = Utils.GetStringFromData(CommentData, "message");
			Time = Utils.GetStringFromData(CommentData, "createdTime");
		}
	}
}
