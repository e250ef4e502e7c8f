/*
 * Fetches the YouTube watch page for a video id, extracts an MP4 stream address from its body and
 * sets it as a MediaElement's source on the UI thread. Dispose is deferred while a request is in
 * flight. A Dispose call during the request only sets a flag, and the completion callback repeats
 * it once the source is set.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.IO;

namespace CyreZo {
  public class VideoPlayer : IDisposable {
    private HttpWebRequest _request;
    MediaElement _mediaPlayer;
    private bool _canDispose = true;
    private bool _dispose;

    public void PlayVideo(string VideoId, MediaElement MediaPlayer) {
      _mediaPlayer = MediaPlayer;
      _canDispose = false;

      Uri uri = new Uri("http://www.youtube.com/watch?v=" + VideoId, UriKind.Absolute);
      _request = (HttpWebRequest)WebRequest.Create(uri);
      _request.Method = "GET";
      _request.BeginGetResponse(EndGetResponseStream, null);
    }

    private void EndGetResponseStream(IAsyncResult result) {
      try {
        HttpWebResponse response = (HttpWebResponse)_request.EndGetResponse(result);
        Stream stream = response.GetResponseStream();
        StreamReader reader = new System.IO.StreamReader(stream);
        string ytBody = reader.ReadToEnd();
        reader.Close();
        response.Close();
        // Something like "url=" is used to set the url of the video
        string[] queryStringArray = { ",url=" };
        // The body is cut at each ',url=' marker, and segments that start with http and contain
        // the URL-encoded video/mp4 type are candidates; the last such segment wins.
        string[] myfmts = ytBody.Split(queryStringArray, StringSplitOptions.RemoveEmptyEntries);
        string mp4url = null;
        foreach (string element in myfmts) {
          if ((element.StartsWith("http")) && element.Contains("video%2Fmp4")) {
            mp4url = Uri.UnescapeDataString(element);
            // The unescaped address is truncated before the escaped quality parameter when that
            // marker is found past its first character.
            int startpos = mp4url.IndexOf("\\u0026quality=");
            if (startpos > 0) {
              mp4url = mp4url.Substring(0, startpos);
            }
          }
        }
        stream = null;
        response = null;
        myfmts = null;
        queryStringArray = null;
        System.Windows.Deployment.Current.Dispatcher.BeginInvoke(delegate() {
          if (mp4url != null) {
            this._mediaPlayer.Source = new Uri(mp4url, UriKind.Absolute);
          }
          _canDispose = true;
          if (_dispose) {
            Dispose();
          }
        });
      }
      catch (Exception ex) {
        // Failures are only written to debug output, and _canDispose then stays false, so a later
        // Dispose keeps the request referenced.
        System.Diagnostics.Debug.WriteLine(ex.Message);
      }
    }

    #region IDisposable Members

    public void Dispose() {
      _dispose = true;
      if (_canDispose) {
        _request = null;
      }
    }

    #endregion
  }
}
