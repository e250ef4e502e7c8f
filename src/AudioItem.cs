/*
 * Builds an audio feed entry from a parsed dictionary: the shared base fields first, then
 * lyricist, lyrics and composer text, and an image margin chosen by whether an image URL exists.
 */
using System;
using System.Collections.Generic;

using System.Windows;

namespace CyreZo
{
	public class AudioItem : FeedItem
	{
		public AudioItem(IDictionary<string, object> feed)
			: base(feed)
		{
			if (feed.ContainsKey("url"))
			{
				ItemURL = (string)feed["url"];
			}
			if (feed.ContainsKey("lyricist") && feed["lyricist"] is string)
			{
				// Newlines are stripped from the lyricist only, and a lyricist value that is not a
				// string is skipped.
				ItemLyricist = (feed["lyricist"] as string).Replace("\n", "");
			}
			ItemLyrics = Utils.GetStringFromData(feed, "lyrics");
			ItemComposer = Utils.GetStringFromData(feed, "composer");

			if (ItemImage != null && ItemImage != "")
			{
				ItemImageMargin = new Thickness(20.0, -20.0, 0.0, 0.0);
			}
			else
			{
				ItemImageMargin = new Thickness(0.0, -44.0, 10.0, 0.0);
			}
		}
		public string ItemLyricist { get; set; }
		public string ItemLyrics { get; set; }
		public string ItemComposer { get; set; }
	}
}
