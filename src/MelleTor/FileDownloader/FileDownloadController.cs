using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.IO.Compression;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;


namespace MelleTor
{
    /// <summary>
    /// Creates multiple threads to control parallel downloads of files
    /// </summary> 
    class FileDownloadController
    {
        /// <summary>
        /// Caps how many downloader threads run at once. It also seeds
        /// notStartedOrInterruptedDownloads.
        /// </summary>
        private const Int32 NumberOfParallelDownloaders = 2;
        /// <summary>
        ///  Number of active downloads.
        /// </summary>
        private Int32 _activeDownloadCount = 0;

        /// <summary>
        /// Number of not started or interrupted downloads.
        /// </summary>
        /// <remarks>Initialized with max number of allowed parallel downloads.</remarks>
        private Int32 notStartedOrInterruptedDownloads = NumberOfParallelDownloaders;

        /// <summary>
        /// List of threads.
        /// </summary>
        private List<Thread> threads = new List<Thread>();
        /// <summary>
        /// List  of file downloaders.
        /// </summary>
        private List<FileDownloader> fileDownloaders = new List<FileDownloader>();

        /// <summary>
        /// Object used to provide thread synchronization (thread safety) 
        /// </summary>
        private object _lockObject = new object();

        /// <summary>
        /// Lets one download error at a time show its message and exit the application
        /// </summary>
        private object _downloadErrorLock = new object();
        /// <summary>
        /// Media completion notification delegate reference
        /// </summary>
        private DelMediaDownloadComplete MediaDownloadCompleteDelegate;
        /// <summary>
        /// Exception occurred notification delegate reference
        /// </summary>
        private ExceptionOccured ExceptionOccuredDelegate;
        /// <summary>
        /// Media completion notification with exceptions delegate reference
        /// </summary>
        private DelMediaDownloadCompletedWithExceptions MediaDownloadCompletedWithExceptionsDelegate;

        /// <summary>
        /// Media completion notification delegate event
        /// </summary>
        public event DelMediaDownloadComplete MediaDownloadCompleted
        {
            // Synchronized accessors lock on this instance. That serializes subscription changes
            // of all three events, but it does not take _lockObject.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                MediaDownloadCompleteDelegate = (DelMediaDownloadComplete)Delegate.Combine(MediaDownloadCompleteDelegate, value);
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                MediaDownloadCompleteDelegate = (DelMediaDownloadComplete)Delegate.Remove(MediaDownloadCompleteDelegate, value);
            }
        }
        /// <summary>
        /// Exception occurred notification delegate event
        /// </summary>
        public event ExceptionOccured ExceptionOccured
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                ExceptionOccuredDelegate = (ExceptionOccured)Delegate.Combine(ExceptionOccuredDelegate, value);
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                ExceptionOccuredDelegate = (ExceptionOccured)Delegate.Remove(ExceptionOccuredDelegate, value);
            }
        }

        /// <summary>
        /// Media completion notification with exceptions delegate event
        /// </summary>
        public event DelMediaDownloadCompletedWithExceptions MediaDownloadCompletedWithExceptions
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                MediaDownloadCompletedWithExceptionsDelegate = (DelMediaDownloadCompletedWithExceptions)Delegate.Combine(MediaDownloadCompletedWithExceptionsDelegate, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                MediaDownloadCompletedWithExceptionsDelegate = (DelMediaDownloadCompletedWithExceptions)Delegate.Remove(MediaDownloadCompletedWithExceptionsDelegate, value);
            }
        }

        Media media;

        /// <summary>
        ///  exception occured flag
        /// </summary>
        private bool isExceptionOccured = false;

        /// <summary>
        /// Gets the active download count.
        /// </summary>
        /// <value>The active download count.</value>
        public int ActiveDownloadCount
        {
            // Read without _lockObject, so the value can lag while downloads finish.
            get { return _activeDownloadCount; }            
        }

        /// <summary>
        /// Starts batch execution of the no-starteds threads
        /// </summary>
        public void StartDownload()
        {            
            int count = 0;
           
            lock (_lockObject)
            {
                // Count is copied under the lock. The completion handlers below then run without
                // the lock held.
                count = threads.Count;
            }
            // With no threads left, completion is reported here: the plain event when no error is
            // flagged, the with-exceptions event otherwise. A null delegate means nothing is
            // reported.
            if (count == 0 && MediaDownloadCompleteDelegate != null && !isExceptionOccured)
            {
                MediaDownloadCompleteDelegate(media, media.MEDIAPATH);
            }
            if (count == 0 && MediaDownloadCompletedWithExceptionsDelegate != null && isExceptionOccured)
            {
                MediaDownloadCompletedWithExceptionsDelegate(media);
                return;
            }
          
            if (count != 0)
            {
                lock (_lockObject)
                {
                    // Starts downloads - no more than allowed parallel downloads.
                    for (Int32 index = 0; index < threads.Count; index++)
                    {
                        Thread thrd = threads[index];
                        // We look only for not started threads.
                        if (thrd.ThreadState == System.Threading.ThreadState.Unstarted)
                        {
                            // The state check and Start both happen under _lockObject, so two
                            // finishing threads cannot both start the same Unstarted thread.
                            thrd.Start();
                            _activeDownloadCount++;
                        }
                        // Max number of allowed parallel downloads reached
                        if (_activeDownloadCount == NumberOfParallelDownloaders)
                        {
                            // Stops once two downloads are running. The remaining Unstarted
                            // threads wait until a completion calls StartDownload again.
                            return;
                        }

                    }
                }
            }

        }

        /// <summary>
        /// On download exception resolved, resets the exception flag.
        /// </summary>
        private void OnDownloadExceptionResolved()
        {
            // Clearing lets the next empty-pool check in StartDownload raise the plain completion
            // event.
            if (isExceptionOccured)
            {
                isExceptionOccured = false;
            }
        }

        /// <summary>
        /// Controls downloads of specified files, in the desired directory
        /// </summary>
        /// <remarks>Please note that it doesn't downloads files but only creates a pool of download threads</remarks>        
        /// <param name="fileDownloader">List of file downloaders.</param>                
        /// <param name="media">The media.</param>
        internal void ControlDownloaders(IList<FileDownloader> fileDownloader, Media media)
        {
            // StartDownload reads media.MEDIAPATH once the pool is empty, so this must run before
            // StartDownload.
            this.media = media;
            for (int i = 0; i < fileDownloader.Count; i++)
            {
                // Threads are only created here; nothing runs until StartDownload. Handlers are
                // added on every call, so passing the same downloader twice subscribes it twice.
                ThreadStart threadStart = new ThreadStart(fileDownloader[i].StartDownload);
                fileDownloader[i].DownloadCompleted += new DelegateDownloadComplete(DownloadController_DownloadCompleted);
                fileDownloader[i].StopAllDownloads += new StopAllDownloads(OnStopAllDownloads);
                fileDownloader[i].DownloadCanceled += new Action(FileDownloadController_DownloadCanceled);
                fileDownloader[i].ExceptionInFileDownloader += new ExceptionInFileDownloaderDelegate(ClearThreadWithExceptionAndReduceActiveDownloadCount);
                Thread thread = new Thread(threadStart);
                // The full url, query included, becomes the thread name. OnStopAllDownloads
                // matches downloaders by this name, and two downloaders with the same url resolve
                // to the first one in the list.
                thread.Name = fileDownloader[i].URLANDCHECKSUM.FILEURL;
                threads.Add(thread);
            }
            // Kept for the url lookup in OnStopAllDownloads and for the IsExceptionOccured setter.
            fileDownloaders.AddRange(fileDownloader);
        }

        /// <summary>
        /// Reports the download exception and exits the application.
        /// </summary>
        /// <param name="thread">The thread.</param>
        /// <param name="ex">The ex.</param>
        private void ClearThreadWithExceptionAndReduceActiveDownloadCount(Thread thread, Exception ex)
        {
            isExceptionOccured = true;
            // Only the first failing thread reaches the message. The process exits while this lock
            // is still held, so any later caller blocks here until the exit.
            lock (_downloadErrorLock)
            {
                // Invoke runs on the UI thread and blocks this worker until the message box is
                // dismissed. In silent mode the text goes to the log instead.
                Application.Current.Dispatcher.Invoke((Action)delegate()
                {
                    if (GlobalVariables.bSilentInstallation)
                    {
                        Logger.WriteToLog("Silent Installation Error: Cannot download files because of following error: \n" + ex.Message);
                    }
                    else
                    {
                        TIMessageBox.Show("Cannot download files because of following error: \n" + ex.Message, "PSpice for TI", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                    }
                });
                // Environment.Exit ends the whole process from this download thread, so no
                // completion, retry or further event follows the message.
                Environment.Exit(1);
            }
            
        }

        /// <summary>
        /// Occurs when  any media download is cancelled.
        /// </summary>
        private void FileDownloadController_DownloadCanceled()
        {
            // Drops every thread, unstarted ones included, so no further file of the batch is
            // started. Threads already running are not stopped here.
            lock (_lockObject)
                threads.Clear();
        }
        /// <summary>
        /// Called when [stop all downloads].
        /// </summary>
        /// <param name="thread">The thread.</param>
        private void OnStopAllDownloads(Thread thread, string errorMessage, HttpStatusCode errorStatusCode)
        {
            lock (_lockObject)
            {
                // Frees one parallel slot for the restarted download.
                _activeDownloadCount--;
                var index = threads.IndexOf(thread);
                if (index >= 0)
                {
                    // Threads are named after their downloader's url; completed threads leave the list, so the index does not find the downloader
                    FileDownloader downloader = fileDownloaders.Find(eachDownloader => eachDownloader.URLANDCHECKSUM.FILEURL == thread.Name);
                    threads.Remove(thread);
                    // A Thread that has been started cannot be started again. The interrupted
                    // download therefore gets a fresh unstarted thread at the same index, and the
                    // next StartDownload pass picks it up.
                    ThreadStart threadStart = new ThreadStart(downloader.StartDownload);
                    thread = new Thread(threadStart);
                    thread.Name = downloader.URLANDCHECKSUM.FILEURL;
                    threads.Insert(index, thread);
                    downloader.IsExceptionOccured = false;
                    isExceptionOccured = true;

                    // BeginInvoke runs each handler asynchronously, so this thread, which still
                    // holds _lockObject, does not wait for them. Every handler receives the
                    // current notStartedOrInterruptedDownloads.
                    var delArray = ExceptionOccuredDelegate.GetInvocationList();
                    foreach (var @delegate in delArray)
                    {
                        ((ExceptionOccured)@delegate).BeginInvoke(notStartedOrInterruptedDownloads, errorMessage, errorStatusCode, null, null);
                    }
                }
            }
            
        }

        private void StopDownload(object obj)
        {
            ExceptionDetails ed = (ExceptionDetails)obj;
            ExceptionOccuredDelegate(ed.NotStartedOrInterruptedDownloads, ed.ErrorMessage, ed.ErrorStatusCode);
        }

        /// <summary>
        /// Called when [download completed].
        /// </summary>
        /// <param name="DownloadCompletedThread">The thread.</param>
        private void DownloadController_DownloadCompleted(Thread DownloadCompletedThread, string argMediaPath)
        {
            lock (_lockObject)
            {
                // Runs on the finishing downloader's own thread, which then starts the next
                // download itself through StartDownload.
                _activeDownloadCount--;
                notStartedOrInterruptedDownloads--;                
            }           
            // Remove from internal Thread pool
            RemoveFromInternalPool(DownloadCompletedThread);
            // Returning keeps StartDownload from raising the same with-exceptions event a second
            // time.
            if (threads.Count == 0 && isExceptionOccured)
            {
                MediaDownloadCompletedWithExceptionsDelegate(media);
                return;
            }
            // Try to start next set of download.
            StartDownload();
        }
        /// <summary>
        /// Removes from internal pool.
        /// </summary>
        /// <param name="DownloadCompletedThread">The thread.</param>
        private void RemoveFromInternalPool(Thread DownloadCompletedThread)
        {
            lock (_lockObject)
            {
                // Remove from internal Thread pool.
                foreach (Thread thrd in threads)
                {
                    if (thrd == DownloadCompletedThread)
                    {
                        // Removing inside foreach only works because break follows at once. Moving
                        // the enumerator again after Remove would throw InvalidOperationException.
                        threads.Remove(thrd);
                        break;
                    }
                }
            }
        }

        public Boolean IsExceptionOccured
        {
            get { return isExceptionOccured; }
            set
            {
                // Acts only while the flag is already set. It then stores value and assigns true
                // to every downloader, whose setter always clears its own flag.
                if (isExceptionOccured)
                {
                    isExceptionOccured = value;
                    foreach (FileDownloader downloader in fileDownloaders)
                    {
                        downloader.IsExceptionOccured = true;
                    }
                }
            }
        }    
    }

}
