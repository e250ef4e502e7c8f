/*
 * Static helpers shared by the pages and feed items: reading typed values from feed dictionaries,
 * routing URLs through an optional proxy, loading XAML elements from resources, binding
 * foregrounds to the shared AppColors, building rich-text XAML and launching phone tasks.
 * PrepareTextForRichTextLinks turns URLs into Hyperlink markup that PrepareTextForRichTextXaml can
 * wrap into a parsable Section. Once such content is in a RichTextBox, BindLinkInRichTextBox
 * attaches click handlers to its hyperlinks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Resources;
using System.IO;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using System.Windows.Documents;
using System.Windows.Markup;

namespace CyreZo {
  public static class Utils {

    /// <summary>
    /// Runs the handler on a background thread, and a forced garbage collection follows when it
    /// completes.
    /// </summary>
    public static void RunWorker(DoWorkEventHandler dwEH) {
      BackgroundWorker bw = new BackgroundWorker();
      bw.WorkerReportsProgress = false;
      bw.DoWork += dwEH;
      bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
      bw.RunWorkerAsync();
    }

    static void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
      GC.Collect();
    }

    /// <summary>
    /// Searched in order, so a resource at the application root wins over one of the same name
    /// under Pages.
    /// </summary>
    private static string[] _knownPageFolders = { ".", "Pages" };
    public static FrameworkElement LoadElementFromFile(string elementName) {
      FrameworkElement element = null;
      try {
        string name = elementName;
        if (!name.EndsWith(".xaml")) {
          name += ".xaml";
        }

        // resources on level above .
        StreamResourceInfo s = null;
        // The first folder that yields a resource stream ends the search; if none does, s stays
        // null, reading it throws and the catch returns null.
        foreach (string pageFolder in _knownPageFolders) {
          string fileToLoad = pageFolder + @"/" + name;
          s = Application.GetResourceStream(new Uri(fileToLoad, UriKind.Relative));
          if (s != null) {
            break;
          }
        }
        using (StreamReader sr = new StreamReader(s.Stream)) {
          string xaml = sr.ReadToEnd();
          element = (FrameworkElement)System.Windows.Markup.XamlReader.Load(xaml);
          // Name keeps the caller's string without the added extension, e.g.
          // 'Blog/BlogDetailsPage' rather than its .xaml file name.
          element.Name = elementName;
        }
      }
      catch {
        // ignored.
      }
      return element;
    }

    // Converts a hex ARGB (or RGB) string into a Color.
    public static Color ArgbToColor(string argb, bool useOpacity = true) {
      // Example: '#336699' loses the hash and gains 'ff', giving A=255, R=51, G=102, B=153. An
      // empty string throws on argb[0], a length other than 6 or 8 after the hash throws
      // ArgumentException, and non-hex digits make Convert.ToByte throw.
      if (argb[0] == '#') {
        // Get rid of initial hash.
        argb = argb.Substring(1);
      }

      if (argb.Length == 6) {
        // Add full opacity
        argb = "ff" + argb;
      }

      if ((argb.Length != 8)) {
        throw new System.ArgumentException("Bad argb value");
      }


      Color c = new Color();
      c.A = System.Convert.ToByte(argb.Substring(0, 2), 16);
      c.R = System.Convert.ToByte(argb.Substring(2, 2), 16);
      c.G = System.Convert.ToByte(argb.Substring(4, 2), 16);
      c.B = System.Convert.ToByte(argb.Substring(6, 2), 16);
      // With useOpacity false the parsed alpha is discarded and the color is fully opaque.
      if (!useOpacity) {
        c.A = 255;
      }
      return c;
    }

    public static void deleteStorageDirectory(System.IO.IsolatedStorage.IsolatedStorageFile isoFile, string dirName) {

      // delete directories in this directory
      string[] subDirnames = isoFile.GetDirectoryNames(dirName + @"\*");
      // Deletes depth first, meaning subdirectories, then files, then the directory itself, since
      // isolated storage only removes empty directories.
      foreach (string subDirname in subDirnames) {
        deleteStorageDirectory(isoFile, dirName + @"\" + subDirname);
      }

      // delete files in this directory      
      string[] fileNames = isoFile.GetFileNames(dirName + @"\*");
      foreach (string fileName in fileNames) {
        isoFile.DeleteFile(dirName + @"\" + fileName);
      }

      // delete dirName itself
      isoFile.DeleteDirectory(dirName);
    }

    /// <summary>
    /// Encodes the input as UTF-8, computes HMAC-SHA256 under a fixed key and returns the 32-byte
    /// digest as 64 lowercase hex characters.
    /// </summary>
    public static string GetMacHSAHash(string input) {
      // Convert the input string to a byte array and compute the hash. 
      byte[] data = System.Text.Encoding.UTF8.GetBytes(input);

      System.Security.Cryptography.HMACSHA256 hmacSha256 = new System.Security.Cryptography.HMACSHA256(System.Text.Encoding.UTF8.GetBytes("HMAC_KEY_PLACEHOLDER"));
      byte[] hash = hmacSha256.ComputeHash(data);

      // Create a new Stringbuilder to collect the bytes 
      // and create a string.
      StringBuilder sBuilder = new StringBuilder();

      // Loop through each byte of the hashed data  
      // and format each one as a hexadecimal string. 
      for (int i = 0; i < hash.Length; i++) {
        sBuilder.Append(hash[i].ToString("x2"));
      }

      // Return the hexadecimal string. 
      return sBuilder.ToString();
    }

    public static UIElement CreateMessageContent(string Message) {
      TextBlock textBlock = new TextBlock();
      textBlock.Text = Message;
      textBlock.FontSize = 34;
      textBlock.TextWrapping = TextWrapping.Wrap;
      textBlock.Margin = new Thickness(15, 0, 0, 0);
      BindForegroundAppColors("ItemTitleColor", textBlock);
      return textBlock;
    }

    static string _loading = "Loading ...";

    public static UIElement CreateLoadingContent() {
      return CreateMessageContent(_loading);
    }

    public static bool IsLoadingContent(object Content) {
      var loading = Content as TextBlock;
      // Recognises the loading placeholder by its text alone, so any TextBlock showing exactly
      // that string also counts as loading.
      if (loading != null && loading.Text == _loading) {
        return true;
      }
      return false;
    }

    public static string ProxyServiceURL = null;

    /// <summary>
    /// Generate url for cross domain url if necessary.
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    public static string GenerateURL(string url) {
      string usedUrl = url;
      // With a proxy template, every '{url}' marker is replaced by the escaped URL; template
      // 'proxy?u={url}' and 'a/b?c' give 'proxy?u=a%2Fb%3Fc'. With no template the URL is returned
      // unchanged.
      if (!string.IsNullOrEmpty(ProxyServiceURL)) {
        usedUrl = ProxyServiceURL.Replace("{url}", Uri.EscapeDataString(url));
      }
      return usedUrl; 
    }

    public static string GetURLFromData(IDictionary<string, object> Data, string Key, string DefaultString = null) {
      string url = null;
      if (Data.ContainsKey(Key)) {
        // A present value is cast directly, so a non-string entry throws here, where
        // GetStringFromData would fall back to the default.
        url = (string)Data[Key];
      }

      // Only non-empty URLs go through GenerateURL; the default is returned as given, without
      // proxying.
      if (!string.IsNullOrEmpty(url)) {
        return GenerateURL(url);
      }
      return DefaultString;
    }

    public static string GetStringFromData(IDictionary<string, object> Data, string Key, string DefaultString = null) {
      string theString = null;
      if (Data.ContainsKey(Key)) {
        if (Data[Key] is string) {
          theString = (string)Data[Key];
        }
      }

      // Emptiness is checked before trimming, so a whitespace-only value returns an empty string,
      // not the default.
      if (!string.IsNullOrEmpty(theString)) {
        return theString.TrimStart().TrimEnd();
      }
      return DefaultString;
    }

    public static void SendMail(
        string To = null,
        string CC = null,
        string BCC = null,
        string Subject = null,
        string Body = null) {

      var mailTask = new Microsoft.Phone.Tasks.EmailComposeTask() {
        To = To,
        Cc = CC,
        Bcc = BCC,
        Subject = Subject,
        Body = Body
      };
      mailTask.Show();
    }

    public static void MakeCall(string PhoneNumber = null, string Title = null) {
      var callTask = new Microsoft.Phone.Tasks.PhoneCallTask() {
        PhoneNumber = PhoneNumber,
        DisplayName = Title
      };
      callTask.Show();
    }


    public static void BindLinkInRichTextBox(RichTextBox Box, RoutedEventHandler REH, RoutedEventHandler oldREH = null) {
      // Does nothing for a null handler; otherwise it visits only Hyperlinks placed directly in a
      // top-level Paragraph, so links nested inside other inlines are not wired.
      if (REH == null) {
        return;
      }

      foreach (var itemBlock in Box.Blocks) {
        var paragraph = itemBlock as Paragraph;
        if (paragraph != null) {
          foreach (var itemInline in paragraph.Inlines) {
            var hyperlink = itemInline as Hyperlink;
            if (hyperlink != null) {
              //must remove click registration for it to work
              if (oldREH != null) {
                hyperlink.Click -= oldREH;
              }
              hyperlink.Click += REH;
            }
          }//eo indiv inlines in paragraph
        }//fi paragraph
      }//eo iteration of blocks
    }

    public static void CreateBinding(object Source, string SourcePath, DependencyProperty Property, FrameworkElement Target) {
      System.Windows.Data.Binding binding = new System.Windows.Data.Binding(SourcePath);
      binding.Source = Source;
      // One-way, so AppColors changes flow to the target while the target never writes back.
      binding.Mode = System.Windows.Data.BindingMode.OneWay;
      Target.SetBinding(Property, binding);
    }
    public static void BindForegroundAppColors(string SourcePath, Control Target) {
      CreateBinding(MainPage.AppCreator.AppColors, SourcePath, Control.ForegroundProperty, Target);
    }

    /// <summary>
    /// A separate overload because TextBlock is not a Control and has its own ForegroundProperty.
    /// </summary>
    public static void BindForegroundAppColors(string SourcePath, TextBlock Target) {
      CreateBinding(MainPage.AppCreator.AppColors, SourcePath, TextBlock.ForegroundProperty, Target);
    }

    public static string PrepareTextForRichTextXaml(string Text) {
      // Text is inserted raw, so it must already be valid XAML inline content; a bare '<' or '&'
      // makes the later parse fail.
      var text = "<Section xml:space='preserve' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'><Paragraph FontStretch='Normal' TextAlignment='Left'>" + Text + "</Paragraph></Section>";
      return text;
    }

    public static string PrepareTextForRichTextLinks(string text) {

      int textIndex = 0;

      StringBuilder returnText = new StringBuilder();

      string pattern = @"(http(s)?://)+([\w-]+\.)+[\w-]+(/\S\w[\w- ;,./?%&=]\S*)?";

      foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(text, pattern)) {
        if (match.Index >= 0) {
          // Trailing colons are trimmed only from TargetName; the displayed text keeps the full
          // match.
          string mname = match.Value.TrimEnd(':');
          // Copies the text between the previous match and this one before the link, so a single
          // URL mid-sentence yields the leading text, one Hyperlink element, and the remainder
          // appended after the loop.
          returnText.Append(text.Substring(textIndex, match.Index - textIndex));
          returnText.AppendFormat("<Hyperlink Foreground='#FF337CBB' TextDecorations='Underline' TargetName='{0}'>{1}</Hyperlink>", mname, match.Value);
          textIndex = match.Index + match.Length;
        }
      }
      returnText.Append(text.Substring(textIndex, text.Length - textIndex));
      return returnText.ToString();
    }
  }
}
