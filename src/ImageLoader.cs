/*
 * Loads an image address into an Image control: at once when ResourcesManager.LoadImageFromURL
 * returns a bitmap, from an application resource for paths starting with "/", or by an HTTP GET
 * for addresses starting with "http". Downloads are shared through a static table that maps each
 * address to the list of loaders waiting on it. Only the first loader sends the request, and when
 * the response arrives it is re-encoded as JPEG, passed to ResourcesManager.SaveImageFromStream
 * and handed to every waiting loader on the dispatcher thread, followed by each loader's
 * cbImageLoaded. A redirect restarts the load under the final address but keeps the first address
 * as the queue key, and Dispose waits while a download runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace CyreZo
{
    public class ImageLoader : IDisposable
    {
        public ImageLoader() { _SetupVars(); }

        public ImageLoader(Image image, string imageUrl, double imageWidth = 0, double imageHeight = 0, EventHandler cbImageLoaded = null)
        {
            _SetupVars();
            this.DownloadImage(image, imageUrl, imageWidth, imageHeight, cbImageLoaded);
        }

        /// <summary>
        /// The callback fires synchronously for images that need no download. For downloads it
        /// fires later on the dispatcher, either after DequeueLoader sets the source or, when the
        /// download fails or yields no data, with no source set. An address with neither prefix
        /// that LoadImageFromURL does not return ends with a null source.
        /// </summary>
        public void DownloadImage(Image image, string imageUrl, double imageWidth = 0, double imageHeight = 0, EventHandler cbImageLoaded = null)
        {
            this.cbImageLoaded = cbImageLoaded;

            _loading = true;
            Image = image;
            _imageUrl = imageUrl;
            // Only the first call records the original address. A redirect calls back in with it
            // already set, so the queue key stays the address the loaders first asked for.
            if (_imageUrlOriginal == null)
                _imageUrlOriginal = imageUrl;
            _imageWidth = imageWidth;
            _imageHeight = imageHeight;
            var cachedBitmapImage = ResourcesManager.LoadImageFromURL(imageUrl);
            // The request is issued from a new thread, where EnqueLoader decides whether this
            // loader joins an existing download or starts one.
            if (cachedBitmapImage == null && imageUrl.StartsWith("http"))
            {
                // Load image from Internet
                ThreadStart threadDelegate = new ThreadStart(
                    delegate
                    {
                        // Only the first loader for this url starts the download
                        if (EnqueLoader(this, imageUrl))
                        {
                            // Start loading image
                            Uri url = new Uri(imageUrl);

                            _request = (HttpWebRequest)WebRequest.Create(url);
                            _request.Method = "GET";
                            // State is null because EndGetResponseStream reads the request back
                            // from _request.
                            _request.BeginGetResponse(new AsyncCallback(this.EndGetResponseStream), null);
                        }
                    }
                );

                Thread imageLoaderThread = new Thread(threadDelegate);
                imageLoaderThread.Start();
                return;
            }
            else if (cachedBitmapImage == null && imageUrl.StartsWith("/"))
            {
                // Load image from local file system
                cachedBitmapImage = new BitmapImage();
                try
                {
                    // The relative address is tried as a packaged resource first, and when none is
                    // found it becomes the bitmap's UriSource. Any exception leaves the empty
                    // BitmapImage as the source.
                    var resourceStreamCatalogItem = Application.GetResourceStream(new Uri(imageUrl, UriKind.Relative));
                    if (resourceStreamCatalogItem != null)
                        cachedBitmapImage.SetSource(resourceStreamCatalogItem.Stream);
                    else
                        cachedBitmapImage.UriSource = new Uri(imageUrl);
                }
                catch (Exception)
                {
                }
            }
            image.Source = cachedBitmapImage;
            if (cbImageLoaded != null)
                cbImageLoaded(this, null);
            // Clearing the original address lets the next DownloadImage call on this loader record
            // its own.
            _imageUrlOriginal = null;
        }

        /// <summary>
        /// Serializes response handling across all loaders, so the random pause before display is
        /// taken one response at a time.
        /// </summary>
        private static object canLoadImageToControl = new object();

        private static object canStartLoadingImage = true;
        private static Dictionary<string, object> _queue = new Dictionary<string, object>();
        /// <summary>
        /// Called from the download thread, under the lock. Returns true only for the loader that
        /// created the list: two controls asking for the same address make one request and both end
        /// up in one list.
        /// </summary>
        private static bool EnqueLoader(ImageLoader loader, string imageUrl)
        {
            lock (_queue)
            {
                bool firstLoader = !_queue.ContainsKey(imageUrl);
                if (firstLoader)
                {
                    // first time loading this image
                    _queue[imageUrl] = new List<ImageLoader>();
                }
                List<ImageLoader> loaders = _queue[imageUrl] as List<ImageLoader>;
                loaders.Add(loader);
                return firstLoader;
            }
        }

        /// <summary>
        /// Must run on the dispatcher under the _queue lock, as both callers do, because it reads
        /// and removes entries without locking. A non-empty stream becomes one BitmapImage per
        /// loader, while an empty one only fires the callbacks. Both keys are removed; they are the
        /// same address when there was no redirect.
        /// </summary>
        private static void DequeueLoader(Stream stream, string imageUrlOriginal, string imageUrl)
        {
            List<ImageLoader> loaders = _queue[imageUrlOriginal] as List<ImageLoader>;
            if (stream.Length > 0)
            {
                if (loaders.Count == 1)
                {
                    var cachedBitmapImage = new BitmapImage();
                    // _CompressImage leaves the stream positioned at its end, so it is rewound
                    // before decoding.
                    stream.Seek(0, SeekOrigin.Begin);
                    cachedBitmapImage.SetSource(stream);
                    var loader = loaders[0];
                    loader.Image.Source = cachedBitmapImage;
                    if (loader.cbImageLoaded != null)
                        loader.cbImageLoaded(loader, null);
                    // Clearing the callback makes it fire once per load.
                    loader.cbImageLoaded = null;
                }
                else
                {
                    // Each loader decodes from its own MemoryStream copy of the bytes, so no two
                    // BitmapImages share one stream position.
                    var buffer = new byte[stream.Length];
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.Read(buffer, 0, (int)stream.Length);
                    foreach (var loader in loaders)
                    {
                        var memoryStream = new MemoryStream();
                        memoryStream.Write(buffer, 0, buffer.Length);
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        var cachedBitmapImage = new BitmapImage();
                        cachedBitmapImage.SetSource(memoryStream);
                        loader.Image.Source = cachedBitmapImage;
                        if (loader.cbImageLoaded != null)
                            loader.cbImageLoaded(loader, null);
                        loader.cbImageLoaded = null;
                    }
                }
            }
            else
            {
                // Nothing to show: the waiting loaders still hear that the load ended
                foreach (var loader in loaders)
                {
                    if (loader.cbImageLoaded != null)
                        loader.cbImageLoaded(loader, null);
                    loader.cbImageLoaded = null;
                }
            }

            _queue.Remove(imageUrlOriginal);
            _queue.Remove(imageUrl);
        }

        private Random random = new Random();
        private int _waitForDisplay;
        private void _SetupVars()
        {
            // Upper bound in milliseconds for the random pause before a downloaded image goes to
            // the dispatcher; Random.Next(500) yields 0 to 499.
            _waitForDisplay = 500;
        }

        /// <summary>
        /// Decodes the download, works out the target size and re-encodes it as JPEG at quality 70.
        /// With both limits set, the larger limit is kept and the aspect ratio sets the other side:
        /// a 480x800 request for a 600x800 photo (ratio 0.75) keeps height 800 and sets width 800 ×
        /// 0.75 = 600. With either limit zero, the photo's own pixel size is used.
        /// </summary>
        Stream _CompressImage(Stream stream)
        {
            var bitmapImage = new WriteableBitmap((int)_imageWidth, (int)_imageHeight);
            bitmapImage.SetSource(stream);
            if (_imageWidth > 0 && _imageHeight > 0)
            {
                double ratio = ((double)bitmapImage.PixelWidth) / bitmapImage.PixelHeight;
                if (_imageWidth > _imageHeight)
                    _imageHeight = _imageWidth / ratio;
                else
                    _imageWidth = _imageHeight * ratio;
            }
            else
            {
                _imageWidth = bitmapImage.PixelWidth;
                _imageHeight = bitmapImage.PixelHeight;
            }
            var ret = new MemoryStream();
            bitmapImage.SaveJpeg(ret, (int)_imageWidth, (int)_imageHeight, 0, 70);
            ResourcesManager.SaveImageFromStream(_imageUrlOriginal, ret);
            return ret;
        }
        
        public EventHandler cbImageLoaded;
        /// <summary>
        /// Runs on the callback thread of BeginGetResponse. It either restarts the load for a
        /// redirected address, or waits its random turn and posts decoding and hand-off to the
        /// dispatcher, where BitmapImage and Image must be touched.
        /// </summary>
        private void EndGetResponseStream(IAsyncResult result)
        {        
            try
            {
                HttpWebResponse response = (HttpWebResponse)_request.EndGetResponse(result);

                // A redirect shows up as a ResponseUri other than the requested address. The load
                // restarts on the dispatcher with the final address and the same size and
                // callback.
                if (response.ResponseUri.AbsoluteUri != _imageUrl)
                {
                    this._imageUrlOriginal = _imageUrl;
                    Deployment.Current.Dispatcher.BeginInvoke(() => { DownloadImage(Image, response.ResponseUri.AbsoluteUri, _imageWidth, _imageHeight, this.cbImageLoaded); response.Close(); });
                    return;
                }
                Stream stream = response.GetResponseStream();
                lock (canLoadImageToControl)
                {
                    Thread.Sleep(random.Next(_waitForDisplay));
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        lock (_queue)
                        {
                            Stream compressedStream = null;
                            try
                            {
                                // A decode or encode failure becomes an empty stream, which
                                // DequeueLoader treats as no image.
                                compressedStream = _CompressImage(stream);
                            }
                            catch
                            {
                                compressedStream = new MemoryStream();
                            }
                            DequeueLoader(compressedStream, _imageUrlOriginal, _imageUrl);
                        }
                        response.Close();
                        stream = null;
                        response = null;
                        // force Garbage Collector to free up memory
                        GC.Collect();

                        MainPage.Log("Image loaded: " + _imageUrl);
                        // Cleared only after the hand-off, so a Dispose requested meanwhile is
                        // carried out just below.
                        _loading = false;
                        _imageUrlOriginal = null;
                        if (_shouldDispose)
                            this.Dispose();
                    });
                }
            }
            catch (Exception err)
            {
                MainPage.Log("ImageLoad exception: " + err.Message + ". for url: " + _imageUrl);
                // The queue entry goes too, so a later load of the address starts anew
                string imageUrlOriginal = _imageUrlOriginal;
                string imageUrl = _imageUrl;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    lock (_queue)
                    {
                        DequeueLoader(new MemoryStream(), imageUrlOriginal, imageUrl);
                    }
                });
                _imageUrlOriginal = null;
                _loading = false;
                if (_shouldDispose)
                    this.Dispose();
            }
        }

        private HttpWebRequest _request;
        private string _imageUrl;
        private string _imageUrlOriginal;
        /// <summary>
        /// True from DownloadImage until a download path finishes; Dispose reads it to decide
        /// whether to clear now.
        /// </summary>
        private bool _loading;
        private bool _shouldDispose;
        private double _imageWidth;
        private double _imageHeight;
        public Image Image;

        /// <summary>
        /// While a download runs this only records the request. The completion paths clear _loading
        /// and call Dispose again.
        /// </summary>
        public void Dispose()
        {
            _shouldDispose = true;
            if (!_loading)
            {
                this._request = null;
                this.Image = null;
                this._imageUrl = null;
            }
        }
    }
}
