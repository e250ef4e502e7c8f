/*
 * Copies the packaged web front end into isolated storage and provides helpers for reading and
 * writing text files, removing files and folders, and caching images in that storage.
 * LoadWebResources takes the existence of www/index.html to mean the copy has already run;
 * otherwise it runs GetAppBaseFiles and SaveFilesInWwwFolderToIsoStore on a BackgroundWorker.
 * During the copy, every index.html is rewritten to load nativecom.js, and constants.js gets
 * platform assignments appended. The text helpers hand their results back through the dispatcher,
 * and cached images are stored under Images with the hash of their URL as the name. Most methods
 * swallow exceptions, so callers only see null, false or nothing on failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Xml.Linq;

namespace CyreZo
{
    public static class ResourcesManager
    {
        #region Private Methods

        /// <summary>
        /// Reads the AppBaseResources.xml manifest from the package and takes the name attribute of
        /// each top-level file element. A file element without a name throws here. www/nativecom.js
        /// is always appended; if the manifest also lists it, the copy writes it once and skips the
        /// duplicate because the file then exists.
        /// </summary>
        private static List<string> GetAppBaseFiles()
        {
            List<string> output = new List<string>();

            StreamResourceInfo streamResourceInfo = Application.GetResourceStream(new Uri("AppBaseResources.xml", UriKind.Relative));
            XElement appResourcesXml = XElement.Load(streamResourceInfo.Stream);
            var items = from XElement x in appResourcesXml.Elements("file")
                        select x.Attribute("name").Value;

            output = items.ToList();
            output.Add("www/nativecom.js");
            return output;
        }

        /// <summary>
        /// Any failure, such as a missing manifest or an unreadable resource, removes the root page,
        /// so the next launch copies the missing files again, and reaches RunWorkerCompleted as its
        /// Error.
        /// </summary>
        private static void LoadWebResources_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                List<string> files = GetAppBaseFiles();
                SaveFilesInWwwFolderToIsoStore(files);
            }
            catch (Exception)
            {
                RemoveFile("www/index.html");
                throw;
            }
        }

        /// <summary>
        /// Creates each parent folder and then writes data. A file that already exists is never
        /// overwritten.
        /// </summary>
        private static void SaveFileToIsoStore(string fileName, byte[] data)
        {
            string path = string.Empty;
            char[] sep = ("/").ToCharArray();
            string[] pathArray = fileName.Split(sep);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Stops before the last segment, which is the file name. For "www/js/app.js" it
                // creates "www" and then Path.Combine("www", "js").
                for (int i = 0; i < pathArray.Length - 1; i++)
                {
                    path = System.IO.Path.Combine(path, pathArray[i]);
                    store.CreateDirectory(path);
                }

                if (!store.FileExists(fileName))
                {
                    using (BinaryWriter writer = new BinaryWriter(store.CreateFile(fileName)))
                    {
                        writer.Write(data);
                    }
                }
            }
        }

        private static void SaveFilesInWwwFolderToIsoStore(List<string> files)
        {
            StreamResourceInfo streamResourceInfo = null;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (string file in files)
                {
                    // Files already in storage are skipped, so a repeated run only adds the files
                    // that are missing.
                    if (!store.FileExists(file))
                    {
                        // The lower-cased name is used for the resource lookup and the
                        // special-case checks, while the original file string is still used as the
                        // storage path.
                        string lowerCaseFile = file.ToLower();
                        // The bridge script is read from NativeCom.js at the package root rather
                        // than from the www resources.
                        if (lowerCaseFile.CompareTo("www/nativecom.js") == 0)
                        {
                            streamResourceInfo = Application.GetResourceStream(new Uri("NativeCom.js", UriKind.Relative));
                        }
                        else
                        {
                            streamResourceInfo = Application.GetResourceStream(new Uri(lowerCaseFile, UriKind.RelativeOrAbsolute));
                        }
                        // GetResourceStream returns null for a resource that isn't in the package,
                        // and such entries are skipped without writing anything.
                        if (streamResourceInfo != null)
                        {
                            if (lowerCaseFile.EndsWith("index.html"))
                            {
                                var sr = new StreamReader(streamResourceInfo.Stream);
                                string data = sr.ReadToEnd();
                                sr.Close();
                                string nativeComScriptTag = "nativecom.js";
                                // Any index.html other than the root one gets a "../../" prefix,
                                // so the path resolves two folders up. For example,
                                // www/a/b/index.html resolves to www/nativecom.js.
                                if (lowerCaseFile != "www/index.html")
                                {
                                    nativeComScriptTag = "../../" + nativeComScriptTag;
                                    // The script tag goes right after "<head>", which is 6
                                    // characters long. A page without that exact tag is saved
                                    // unchanged.
                                    int index = data.IndexOf("<head>");
                                    if (index > 0)
                                    {
                                        data = data.Insert(index + 6, "\r\n<script type=\"text/javascript\" src=\"" + nativeComScriptTag + "\"></script>");
                                    }
                                }
                                else
                                {
                                    // In the root page the tag is inserted before the marker
                                    // comment, so the marker stays in place after it. A page
                                    // without the marker is saved unchanged.
                                    int index = data.IndexOf("<!-- {WP7_INJECT_POINT} -->");
                                    if (index > 0)
                                    {
                                        data = data.Insert(index, "\r\n<script type=\"text/javascript\" src=\"" + nativeComScriptTag + "\"></script>");
                                    }
                                }

                                // The rewritten text is stored as UTF-8 bytes, whatever encoding
                                // the original resource used.
                                SaveFileToIsoStore(file, System.Text.Encoding.UTF8.GetBytes(data));
                            }
                            else if (lowerCaseFile.EndsWith("constants.js"))
                            {
                                var sr = new StreamReader(streamResourceInfo.Stream);
                                string data = sr.ReadToEnd();
                                sr.Close();
                                // The assignment is appended at the end, so it takes effect after
                                // any assignment to PLATFORM or DEVICE earlier in the file.
                                data = data + "\r\nPLATFORM = platformEnum.nativeApp; DEVICE=deviceTypeEnum.winPhone;";
                                SaveFileToIsoStore(file, System.Text.Encoding.UTF8.GetBytes(data));
                            }
                            else
                            {
                                using (BinaryReader br = new BinaryReader(streamResourceInfo.Stream))
                                {
                                    // All other files are copied byte for byte, reading the whole
                                    // stream in one call.
                                    byte[] data = br.ReadBytes((Int32)streamResourceInfo.Stream.Length);
                                    SaveFileToIsoStore(file, data);
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// If www/index.html exists, cbWorkCompleted is called synchronously with a null sender and
        /// null args, so the handler must accept a null e. Otherwise both callbacks are attached to
        /// a new BackgroundWorker and the copy starts asynchronously.
        /// </summary>
        public static void LoadWebResources(ProgressChangedEventHandler cbProgessChanged, RunWorkerCompletedEventHandler cbWorkCompleted)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists("www/index.html"))
                {
                    cbWorkCompleted(null, null);
                    return;
                }
            }
            BackgroundWorker loadWebResourcesWorker = new BackgroundWorker();
            loadWebResourcesWorker.WorkerReportsProgress = true;
            loadWebResourcesWorker.WorkerSupportsCancellation = false;
            loadWebResourcesWorker.DoWork += new DoWorkEventHandler(LoadWebResources_DoWork);
            loadWebResourcesWorker.ProgressChanged += new ProgressChangedEventHandler(cbProgessChanged);
            loadWebResourcesWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(cbWorkCompleted);
            loadWebResourcesWorker.RunWorkerAsync();
        }

        public static bool FileExist(string fileName)
        {
            bool fileExist = false;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                fileExist = store.FileExists(fileName);
            }

            return fileExist;
        }

        /// <summary>
        /// Passes the read to Utils.RunWorker. The callback receives the file text as e.Result, or
        /// null if the file is missing or the read fails. Error is always null and Cancelled is
        /// always false.
        /// </summary>
        public static void LoadStringFile(string fileName, RunWorkerCompletedEventHandler cbWorkCompleted)
        {
            DoWorkEventHandler worker = delegate(object dws, DoWorkEventArgs dwe)
            {
                string data = null;
                try
                {
                    using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (store.FileExists(fileName))
                        {
                            using (var sr = new StreamReader(store.OpenFile(fileName, FileMode.Open)))
                            {
                                data = sr.ReadToEnd();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                }
                if (cbWorkCompleted != null)
                {
                    RunWorkerCompletedEventArgs dataRead = new RunWorkerCompletedEventArgs(data, null, false);
                    // The callback is posted through the dispatcher, so it runs on the UI thread
                    // and not inside the worker.
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        cbWorkCompleted(null, dataRead);
                    });
                }
            };

            Utils.RunWorker(worker);
        }

        /// <summary>
        /// Replaces the file's whole content with data and creates parent folders as needed. The
        /// optional callback receives true as e.Result on success and false if any step throws.
        /// </summary>
        public static void SaveStringToFile(string fileName, string data, RunWorkerCompletedEventHandler cbWorkCompleted = null)
        {
            DoWorkEventHandler worker = delegate(object dws, DoWorkEventArgs dwe)
            {
                bool status = false;
                try
                {
                    using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        string[] sep = { "\\" };
                        // Splits on a backslash, unlike the '/' used when copying the web files.
                        // For "a\b\c.txt" the loop creates "a" and then "a\b".
                        string[] pathArray = fileName.Split(sep[0].ToCharArray());
                        string path = "";
                        for (int i = 0; i < pathArray.Length - 1; i++)
                        {
                            path = path + pathArray[i];
                            store.CreateDirectory(path);
                            path = path + "\\";
                        }
                        // The existing file is deleted first, so a shorter string never leaves old
                        // trailing content behind.
                        if (store.FileExists(fileName))
                        {
                            store.DeleteFile(fileName);
                        }
                        using (var sw = new StreamWriter(store.CreateFile(fileName)))
                        {
                            sw.Write(data);
                        }
                    }
                    status = true;
                }
                catch (Exception e)
                {
                }
                if (cbWorkCompleted != null)
                {
                    RunWorkerCompletedEventArgs dataRead = new RunWorkerCompletedEventArgs(status, null, false);
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        cbWorkCompleted(null, dataRead);
                    });
                }
            };

            Utils.RunWorker(worker);
        }

        /// <summary>
        /// A missing file is a no-op, and exceptions are swallowed.
        /// </summary>
        public static void RemoveFile(string fileName)
        {
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.FileExists(fileName))
                    {
                        store.DeleteFile(fileName);
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Deletes only the files directly inside dirName and then the folder itself; subfolders
        /// are not visited. A missing folder is a no-op, and exceptions are swallowed.
        /// </summary>
        public static void RemoveDirectory(string dirName)
        {
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.DirectoryExists(dirName))
                    {
                        // GetFileNames returns bare names, so the full path is rebuilt before each
                        // delete.
                        string[] fileNames = store.GetFileNames(dirName + "\\*.*");
                        foreach (var fileName in fileNames)
                        {
                            store.DeleteFile(dirName + "\\" + fileName);
                        }
                        store.DeleteDirectory(dirName);
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Unlike the other helpers, this one lets exceptions from isolated storage reach the
        /// caller.
        /// </summary>
        public static void CreateDirectory(string dirName)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.DirectoryExists(dirName))
                {
                    store.CreateDirectory(dirName);
                }
            }
        }

        /// <summary>
        /// Looks up an image in the local cache only and never downloads it. The path is Images
        /// plus the hash of the URL, the same name SaveImageFromStream writes, so the same URL
        /// always maps to the same file. Returns null on a cache miss or when reading or decoding
        /// the file throws.
        /// </summary>
        public static BitmapImage LoadImageFromURL(string ImageURL)
        {
             BitmapImage bitmapImg = null;
             string IMAGES_DIR = "Images";
             string ImageFileName = IMAGES_DIR +"\\"+Utils.GetMacHSAHash(ImageURL);

            try
            {
                Stream stream = null;

                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!store.FileExists(ImageFileName))
                    {
                        // Image not present in cache
                        return null;
                    }
                    stream = store.OpenFile(ImageFileName, FileMode.Open);
                }
                
                
                if (stream == null)
                {
                    return null;
                }
                byte[] pixelArray = new byte[stream.Length];
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(pixelArray, 0, pixelArray.Length);
                stream.Close();

                // The bytes are copied into a separate MemoryStream, so the BitmapImage does not
                // depend on the closed file stream.
                MemoryStream imgStream = new MemoryStream();
                imgStream.Write(pixelArray, 0, pixelArray.Length);
                imgStream.Seek(0, SeekOrigin.Begin);
                bitmapImg= new BitmapImage();
                bitmapImg.SetSource(imgStream);
            }
            catch (Exception e)
            {
                bitmapImg = null;
            }
            return bitmapImg;
        }

        /// <summary>
        /// Caches the image once per URL, and an existing entry is never refreshed. ImageStream
        /// must support Length and Seek, because it is rewound and read into one buffer. Failures
        /// are swallowed.
        /// </summary>
        public static void SaveImageFromStream(string ImageURL, System.IO.Stream ImageStream)
        {
            string IMAGES_DIR = "Images";
            string ImageFileName = IMAGES_DIR + "\\" + Utils.GetMacHSAHash(ImageURL);
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The Images folder is created on every call so the first save has somewhere
                    // to go.
                    store.CreateDirectory(IMAGES_DIR);
                    if (store.FileExists(ImageFileName))
                    {
                        // Image already cached
                        return;
                    }
                    IsolatedStorageFileStream outStream = store.CreateFile(ImageFileName);
                    byte[] binaryImg = new byte[ImageStream.Length];
                    ImageStream.Seek(0, SeekOrigin.Begin);
                    ImageStream.Read(binaryImg, 0, binaryImg.Length);
                    outStream.Write(binaryImg, 0, binaryImg.Length);
                    outStream.Close();
                }
            }
            catch (Exception e)
            {

            }
        }

        #endregion
    }
}
