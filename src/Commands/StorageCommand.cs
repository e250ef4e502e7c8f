/*
 * Serves storage commands from web pages: Execute reads the operation and callback names, then
 * getItem, setItem or removeItem reads, writes or deletes one file per key in the Storage folder,
 * named by passing the key through Utils.GetMacHSAHash. The value for the localStorageData key is
 * also held in _localStorageData, filled from its file at construction, so reads of it can skip
 * the file. Each operation ends by queuing SendAsyncResponse on the UI dispatcher, which sets
 * CallbackName and raises OnCommandCompleted so the listener can call the chosen page callback
 * with CallbackArgs.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.ComponentModel;
using System.Windows;

namespace CyreZo.Commands
{
    public class StorageCommand : PhoneGapCommand, IAsyncCommand
    {
        private const string storageDir = "Storage";
        /// <summary>
        /// Key whose value is mirrored in _localStorageData; every operation compares the page's
        /// key against it.
        /// </summary>
        private const string _localStorageKey = "localStorageData";

        public event EventHandler<PhoneGapCommand> OnCommandCompleted;

        /// <summary>
        /// Cached value for that key; null until the constructor's load returns a non-empty string
        /// or setItem stores one, and reset to null by removeItem.
        /// </summary>
        private string _localStorageData = null;

        /// <summary>
        // Constructor
        /// </summary>
        public StorageCommand()
        {
            // The load completes through a callback, so until it fires, getItem for the cached key
            // falls back to reading the file; a value setItem cached before then is kept.
            string filename = storageDir + "\\" + Utils.GetMacHSAHash(_localStorageKey);
            ResourcesManager.LoadStringFile(filename, (s, e) =>
            {
                string result = (string)e.Result;
                if (!string.IsNullOrEmpty(result) && _localStorageData == null)
                {
                    _localStorageData = result;
                }
            });
        }

        /// <summary>
        /// Executes the specified command
        /// </summary>
        /// <param name="args"></param>
        public override void Execute(params string[] args)
        {
            // Needs the operation, success callback, error callback and at least one operation
            // argument; shorter calls are dropped without any callback.
            if (args.Length < 4)
            {
                return;
            }
            
            try
            {
                HasCallback = true;
                successCallback = args[1];
                errorCallback = args[2];
                CallbackArgs = new[] { "" }; // init empty args
                // Valid callback function?
                CallbackName = errorCallback;

                // Keeps everything from index 3 on: for setItem, ok, err, k, v this gives k, v.
                string[] cArgs = args.Skip(3).Take(args.Length - 1).ToArray();

                switch (args[0])
                {
                    case "getItem":
                        getItem(cArgs);
                        break;

                    case "setItem":
                        setItem(cArgs);
                        break;

                    case "removeItem":
                        removeItem(cArgs);
                        break;

                    default:
                        break;
                }
            }
            catch (Exception)
            {              
                
            }

            // CallbackName was set to errorCallback above and is changed only by
            // SendAsyncResponse, so HasCallback is false when no error callback was given and no
            // response has been sent yet.
            if (string.IsNullOrEmpty(CallbackName))
            {
                HasCallback = false;
            }
            else
            {
                HasCallback = true;
            }
        }

        // --------------------------------------------------------------------------
        // Storage methods
        // --------------------------------------------------------------------------
        #region methods

        /// <summary>
        /// Load item with specified key from storage
        /// </summary>
        /// <param name="args"></param>
        private void getItem(params string[] args)
        {
            if (args.Length != 1)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.SendAsyncResponse(errorCallback);
                });
                return;
            }

            // Serves the cached value without touching storage; an empty cache falls through to
            // the file read below.
            if (args[0] == _localStorageKey && !string.IsNullOrEmpty(_localStorageData))
            {
                CallbackArgs = new string[] { _localStorageData };
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.SendAsyncResponse(successCallback);
                });
                return;
            }
               
            string filename = storageDir + "\\" + Utils.GetMacHSAHash(args[0]);
            ResourcesManager.LoadStringFile(filename, (s, e) =>
            {
                // Get result
                var result = (string)e.Result;
                // A null or empty result, including an empty stored value, is reported through the
                // error callback.
                if (!string.IsNullOrEmpty(result))
                {
                    CallbackArgs = new string[] { result };
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        this.SendAsyncResponse(successCallback);
                    });
                }
                else
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        // Notify callback - operation failed
                        this.SendAsyncResponse(errorCallback);
                    });
                }
            });
        }

        /// <summary>
        /// Saves item with specified key to storage
        /// </summary>
        /// <param name="args"></param>
        private void setItem(params string[] args)
        {
            if (args.Length != 2)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.SendAsyncResponse(errorCallback);
                });
                return;
            }

            var key = args[0];
            
            string filename = storageDir + "\\" + Utils.GetMacHSAHash(key);
            // Turns each "&#semi" in the value back into a semicolon before it is cached and
            // saved.
            var value = args[1].Replace("&#semi",";");
            // The cache is updated before the write and keeps the new value even when the save
            // reports failure.
            if (key == _localStorageKey)
            {
                _localStorageData = value;
            }

            ResourcesManager.SaveStringToFile(filename, value, (s, e) =>
            {
                if ((bool)e.Result)
                {
                    // The success callback receives both the key and the stored value.
                    CallbackArgs = new string[] { key, value };
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        this.SendAsyncResponse(successCallback);
                    });
                }
                else
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        // Notify callback - operation failed
                        this.SendAsyncResponse(errorCallback);
                    });
                }
            });
        }

        /// <summary>
        /// Removes the specified item from storage
        /// </summary>
        /// <param name="args"></param>
        private void removeItem(params string[] args)
        {
            // Runs on a worker through Utils.RunWorker, so every response, including the argument
            // check, goes back through the dispatcher.
            DoWorkEventHandler worker = (s, e) =>
            {
                if (args.Length != 1)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        this.SendAsyncResponse(errorCallback);
                    });
                    return;
                }
                // Clearing the cache first stops getItem from returning the removed value.
                if (args[0] == _localStorageKey)
                {
                    _localStorageData = null;
                }
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    string filename = storageDir + "\\" + Utils.GetMacHSAHash(args[0]);
                    // Delete file; a key never stored has none, and its removal succeeds too
                    if (store.FileExists(filename))
                    {
                        store.DeleteFile(filename);
                    }
                }

                // Success is reported once the file is gone; if DeleteFile throws, the worker
                // ends before this point and no callback is queued.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // Notify callback - removed successfully
                    this.SendAsyncResponse(successCallback);
                });
            };

            Utils.RunWorker(worker);
        }

        /// <summary>
        /// Send async response to browser
        /// </summary>
        /// <param name="cbFuncName">callback function name</param>
        public void SendAsyncResponse(string cbFuncName)
        {
            // A null name keeps the previously chosen CallbackName.
            if (cbFuncName != null)
            {
                CallbackName = cbFuncName;
            }
            if (OnCommandCompleted != null)
            {
                // The listener gets this command as the event argument and reads CallbackName and
                // CallbackArgs from it.
                OnCommandCompleted(null, this);
            }
        }

        #endregion // methods
    }
}
