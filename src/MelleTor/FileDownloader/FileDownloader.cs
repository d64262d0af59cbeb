using System;
using System.IO.Compression;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Net;
using System.Threading;

namespace MelleTor
{
    /// <summary>
    /// Creates a thread to download a single file
    /// </summary>  
    public class FileDownloader
    {       
        /// <summary>
        /// Url and checksum of file to download
        /// </summary>
        private FileUrlAndChecksum urlAndChecksum;
        /// <summary>
        /// Cancel event For all file  downloads 
        /// </summary>
        private StopAllDownloads StopAllDownloadsEvnt;
        /// <summary>
        /// Downlaod completed event with the file path
        /// </summary>
        private DelegateDownloadComplete DownloadCompletedEvt;
        /// <summary>
        /// Download progress update handler
        /// </summary>
        private DelegateUpdateProgessCallback UpdateProgessCallbackEvt;
        /// <summary>
        /// Cancel Media  Download event for a file
        /// </summary>
        private Action DownloadCanceledEvnt;
        /// <summary>
        /// Policy: If only one file download exception occured, pending downlaod are terminated.
        /// Cancel media download event for one file.
        /// </summary>
        private CancelParallelThreadDownload  CancelParallelThreadEvnt;
        /// <summary>
        /// Exception occured in file downloader.  
        /// </summary>
        private ExceptionInFileDownloaderDelegate ExceptionInFileDownloaderEvnt;

       /// <summary>
        /// Destination directory
       /// </summary>
        private string downloadPath;
        /// <summary>
        /// File name in case of direct url source
        /// </summary>
        private string mediaPath;
        /// <summary>
        /// Default response for file overwrite confirmation
        /// </summary>
        private ConfirmationResponse userResponse;
        /// <summary>
        /// Held in fields so the finally block can close them. Until GetResponseStream and
        /// File.Create replace them, they still refer to the previous attempt's streams.
        /// </summary>
        private Stream strResponse;
        private Stream strLocal;
        // If file already existing and same checksum, skip 
        private bool skipfinallyIfFileExists = false;
        /// <summary>
        /// Media Pause download flag
        /// </summary>
        private bool isPaused = false;
        /// <summary>
        /// Media download started flag
        /// </summary>
        private bool isStarted = false;
        /// <summary>
        /// Media download canceled flag
        /// </summary>
        private bool isCanceled = false;
        /// <summary>
        /// Exception occured during download flag
        /// </summary>
        private Boolean isExceptionOccured = false;
        /// <summary>
        /// Url and checksum of file to download
        /// </summary>
        public FileUrlAndChecksum URLANDCHECKSUM
        {
            get { return urlAndChecksum; }
        }

        /// <summary>
        /// Cancel event For all file  downloads 
        /// </summary>
        public event StopAllDownloads StopAllDownloads
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { StopAllDownloadsEvnt = (StopAllDownloads)Delegate.Combine(StopAllDownloadsEvnt, value); }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { StopAllDownloadsEvnt = (StopAllDownloads)Delegate.Remove(StopAllDownloadsEvnt, value); }
        }

        /// <summary>
        /// Downlaod completed event with the file path
        /// </summary>
        public event DelegateDownloadComplete DownloadCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { DownloadCompletedEvt = (DelegateDownloadComplete)Delegate.Combine(DownloadCompletedEvt, value); }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { DownloadCompletedEvt = (DelegateDownloadComplete)Delegate.Remove(DownloadCompletedEvt, value); }
        }

        /// <summary>
        /// Download progress update handler
        /// </summary>
        public event DelegateUpdateProgessCallback UpdateProgessCallback
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { UpdateProgessCallbackEvt = (DelegateUpdateProgessCallback)Delegate.Combine(UpdateProgessCallbackEvt, value); }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { UpdateProgessCallbackEvt = (DelegateUpdateProgessCallback)Delegate.Remove(UpdateProgessCallbackEvt, value); }
        }

        /// <summary>
        /// Cancel Media  Download event for a file
        /// </summary>
        public event Action DownloadCanceled
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { DownloadCanceledEvnt = (Action)Delegate.Combine(DownloadCanceledEvnt, value); }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { DownloadCanceledEvnt = (Action)Delegate.Remove(DownloadCanceledEvnt, value); }
        }

        /// <summary>
        /// Policy: If only one file download exception occured, pending downlaod are terminated.
        /// Cancel media download event for one file.
        /// </summary>
        public event CancelParallelThreadDownload CancelParallelThread
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { CancelParallelThreadEvnt = (CancelParallelThreadDownload)Delegate.Combine(CancelParallelThreadEvnt, value); }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { CancelParallelThreadEvnt = (CancelParallelThreadDownload)Delegate.Remove(CancelParallelThreadEvnt, value); }
        }

        /// <summary>
        /// Exception occured in file downloader.  
        /// </summary>
        public event ExceptionInFileDownloaderDelegate ExceptionInFileDownloader
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { ExceptionInFileDownloaderEvnt = (ExceptionInFileDownloaderDelegate)Delegate.Combine(ExceptionInFileDownloaderEvnt, value); }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { ExceptionInFileDownloaderEvnt = (ExceptionInFileDownloaderDelegate)Delegate.Remove(ExceptionInFileDownloaderEvnt, value); }
        } 
 
        /// <summary>
        /// Media Pause download flag
        /// </summary>
        public Boolean IsPaused
        {
            get { return isPaused; }
            set { isPaused = value; }
        } 
        

        /// <summary>
        /// Initializes a new instance of the <see cref="FileDownloader"/> class.
        /// </summary>
        /// <remarks>
        /// We need Response param to overwrite existing file later in the download when SkipAll maintained otherwise
        /// if file download exception occurs, pending file download continues after  exception resolution and overwrite confirmation is asked.
        /// </remarks>

        /// <param name="mediaName">Name of the media.</param>
        /// <param name="url">The URL.</param>
        /// <param name="downloadPath">The download path.</param>
        /// <param name="confResponse">The conf response.</param>
        public FileDownloader(string mediaName, FileUrlAndChecksum url, string downloadPath, ConfirmationResponse confResponse, String argMediaPath)
        {      
            urlAndChecksum = url;
            this.downloadPath = downloadPath;
            this.mediaPath = argMediaPath;
            this.mediaName = mediaName;
            userResponse = confResponse;        
            CancelParallelThread += FileDownloader_CancelParallelThread;
                                      
        }

        /// <summary>
        /// Auto reset event for pause and resume
        /// </summary>
        AutoResetEvent waitRun_m = new AutoResetEvent(true);

        /// <summary>
        /// Occurs when cancel  media download .
        /// </summary>
        /// <param name="mediaName">Name of the media.</param>
        private void FileDownloader_CancelParallelThread(string mediaName)
        {
            if (this.mediaName == mediaName)
            {
            }
        }

        /// <summary>
        /// On download exception revolved, restart downlaod
        /// </summary>
        private void OnDownloadExceptionResolved()
        {
            // Restart from the beginning of the interrupted file
            if (isExceptionOccured)
            {
                // Reruns the whole download, with its own five attempts, on the calling thread.
                isExceptionOccured = false;
                StartDownload();
            }
        }

        /// <summary>
        /// Downloads the completed with errors.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        private void DownloadCompletedWithErrors(String errorMessage)
        {
            // Either log the error into log file or display the message window
            if (GlobalVariables.bSilentInstallation)
            {
                // Silent mode has no dialog, so the error goes only to the log.
                Logger.WriteToLog("Silent Installation Error: " + errorMessage);

            }
            else
            {
                TIMessageBox.Show(errorMessage, "PSpice for TI", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Starts the download.
        /// </summary>
        public void StartDownload()
        {
             isStarted = true;    
             Exception ex = null;

             //extract filename from URL.
             int pos = urlAndChecksum.FILEURL.IndexOf("?");
             string FileName;
             // The query is cut before taking the file name, so "files/a.zip?sig=x" is saved as
             // a.zip.
             if (pos >= 0) 
             {
                 FileName = Path.GetFileName(urlAndChecksum.FILEURL.Substring(0, urlAndChecksum.FILEURL.IndexOf("?")));
              }        
             else
             {
                 FileName = Path.GetFileName(urlAndChecksum.FILEURL);
             }
             string CompleteFilePath = downloadPath + "//" + FileName;
             string TotalFilePath = CompleteFilePath;
             try
             {
                 // A failure here is only reported. The loop still runs, File.Create then fails,
                 // and attempts are used up.
                 if (!System.IO.Directory.Exists(downloadPath))
                 {
                     System.IO.Directory.CreateDirectory(downloadPath);
                 }

             }
             catch (Exception ex1)
             {
                 if (GlobalVariables.bSilentInstallation)
                 {
                     Logger.WriteToLog("Silent Installation Error: " + ex1.Message);
                 }
                 else
                 {
                     TIMessageBox.Show(ex1.Message, "PSpice for TI", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                 }
             }
             // iAttempt rises at the top of each pass and the loop runs while it is below 5, so
             // there are at most five attempts.
             int iAttempt = 0;
             // One 1 KB buffer serves every attempt; a progress event fires for each chunk read.
             Byte[] buffer = new byte[1024];
             int iSize = 0;
             do
             {
                 iAttempt = iAttempt + 1;
                 long FileSize = 0;
                 try
                 {
                     HttpWebRequest Request = null;                
                     if (File.Exists(TotalFilePath))
                     {
                         // An existing file with the expected checksum is fetched again only after
                         // a Yes or YesToAll answer; otherwise it counts as done.
                         if (Utilities.GetFileChecksum(TotalFilePath) == urlAndChecksum.FILECHECKSUM)
                         {
                             if (userResponse == ConfirmationResponse.Yes || userResponse == ConfirmationResponse.YesToAll)
                             {
                                 File.Delete(TotalFilePath);
                             }
                             else
                             {
                                 // Set before returning so the finally block neither verifies nor
                                 // reports this file a second time. Progress is credited with the
                                 // full file length.
                                 skipfinallyIfFileExists = true;
                                  DownloadCompletedEvt(Thread.CurrentThread, mediaPath);
                                  var fInfo = new FileInfo(TotalFilePath);
                                  UpdateProgessCallbackEvt(mediaName, fInfo.Length);                                
                                  Logger.WriteToLog("Skipping download of " + FileName + " DataSize is " + fInfo.Length);
                                  return;
                             }
                         }
                         else
                         {
                             // A checksum mismatch is taken as a partial earlier download and
                             // removed before refetching.
                             File.Delete(TotalFilePath);
                             Logger.WriteToLog("Found partially downloaded file, Deleting it: " + FileName);
                         }
                     }
                     Request = (HttpWebRequest)WebRequest.Create(urlAndChecksum.FILEURL);
                     // Timeout bounds the wait in GetResponse. ReadWriteTimeout bounds each Read
                     // of the response stream, so a transfer that keeps delivering data is not cut
                     // off by its total duration.
                     Request.Timeout = 180000;//3 Minutes - Timeout of 180 seconds
                     Request.ReadWriteTimeout = 300000;//5 Minutes - Timeout for the Interange of R/W operation
                     // Groups this media's connections under its name so a cancel can close just
                     // that group.
                     Request.ConnectionGroupName = mediaName;
                     Request.UseDefaultCredentials = true;

                     // Waits a random 400 to 1960 ms (40 × 10..49; Next excludes its upper bound)
                     // before every request, spreading out requests from parallel threads.
                     Random Rndm = new Random();
                     int iMiliSec = Rndm.Next(10, 50);


                     System.Threading.Thread.Sleep(40 * iMiliSec);


                     // Non-success status codes arrive as a WebException with ProtocolError status
                     // and land in the catch below.
                     HttpWebResponse Response = (HttpWebResponse)Request.GetResponse();
                     try
                     {
                         Logger.WriteToLog(GetUrlWithoutQuery(Request.Address.ToString()) + " Status is " + Response.StatusCode);
                         Logger.WriteToLog("Starting download of " + FileName + "   Attempt no " + iAttempt + " DataSize is " + Response.ContentLength);
                         strResponse = Response.GetResponseStream();
                         strLocal = File.Create(TotalFilePath);
                         while ((iSize = strResponse.Read(buffer, 0, buffer.Length)) > 0)
                         {
                             //Paused?
                             if (isPaused)
                             {
                                 Logger.WriteToLog(mediaName);
                                 // waitRun_m is created signaled, so the first WaitOne returns at
                                 // once and resets it. Later waits block until resume or cancel
                                 // calls Set. The chunk already read is written after waking.
                                 waitRun_m.WaitOne();
                             }
                             //Cancelled?
                             if (isCanceled)
                             {
                                 Logger.WriteToLog("Before Cancel :: Concurrent connections = " + Request.ServicePoint.CurrentConnections);
                                 Response.Close();
                                 // Closes only this media's connections, because
                                 // ConnectionGroupName was set to mediaName.
                                 Request.ServicePoint.CloseConnectionGroup(mediaName);
                                 Logger.WriteToLog("After Cancel :: Concurrent connections = " + Request.ServicePoint.CurrentConnections);
                                 return;
                             }                                                             
                             strLocal.Write(buffer, 0, iSize);                            
                              // Progress is counted in bytes per chunk. A failed or mismatched
                              // attempt subtracts the file length again, so the running total
                              // drops back.
                              UpdateProgessCallbackEvt(mediaName, iSize);
                         }
                         Response.Close();
                     }
                     finally
                     {
                         if (Response != null)
                             Response.Dispose();
                     }
                 }
                 catch (WebException ex1)
                 {
                     // ex keeps the most recent failure; the controller receives it if every
                     // attempt fails.
                     isExceptionOccured = true;
                     ex = ex1;
                     if (ex1.Status == WebExceptionStatus.NameResolutionFailure)
                     {
                         isExceptionOccured = true;
                         var errorMessage = "Download server threw a NOT FOUND exception for the url:\n" + GetUrlWithoutQuery(urlAndChecksum.FILEURL) + "\nVerify that the server is up and running.";
                         Logger.WriteToLog(errorMessage);
                         Logger.WriteToLog(ex1.Message);
                     }
                     else if (ex1.Status == WebExceptionStatus.Timeout)
                     {
                         isExceptionOccured = true;
                         var errorMessage = "Download server threw Timeout exception for the url:\n" + GetUrlWithoutQuery(urlAndChecksum.FILEURL) + "\nVerify that the server is up and running.";
                         Logger.WriteToLog(errorMessage);
                         Logger.WriteToLog(ex1.Message);
                     }
                     else if (ex1.Status == WebExceptionStatus.ProtocolError)
                     {
                         isExceptionOccured = true;
                         string errorMessage = "Download server threw ProtocolError exception for the url:\n" + GetUrlWithoutQuery(urlAndChecksum.FILEURL) + "\nVerify that the server is up and running.";
                         Logger.WriteToLog(errorMessage);
                         Logger.WriteToLog(ex1.Message);
                     }
                     else
                     {
                         isExceptionOccured = true;
                         var errorMessage = "Download server threw an generic exception for the url:\n" + GetUrlWithoutQuery(urlAndChecksum.FILEURL);
                         Logger.WriteToLog(errorMessage);
                         Logger.WriteToLog(ex1.Message);
                     }
                 }
                 catch (IOException ioe)
                 {
                     ex = ioe;
                     Logger.WriteToLog(ioe.Message);
                     isExceptionOccured = true;
                 }
                 catch (Exception ex1)
                 {
                     Logger.WriteToLog(ex1.Message);
                     ex = ex1;
                     isExceptionOccured = true;
                 }
                 finally
                 {
                     // This branch also runs after the skip and cancel returns, which is why
                     // skipfinallyIfFileExists and isCanceled are checked.
                     if (!isExceptionOccured)
                     {
                         Logger.WriteToLog("File download completed without any errors. Url = " + GetUrlWithoutQuery(urlAndChecksum.FILEURL));
                         if (strResponse != null)
                         {
                             strResponse.Close();
                         }
                         if (strLocal != null)
                         {
                             // CanRead and CanWrite turn false once a stream is closed. These
                             // checks keep a stream from an earlier attempt from being measured or
                             // closed again; Length on a closed stream throws.
                             if (strLocal.CanRead)
                             {
                                 FileSize = strLocal.Length;
                             }
                             if (strLocal.CanWrite)
                             {
                                 strLocal.Close();
                             }
                         }
                         if (isCanceled)
                         {
                             if (File.Exists(CompleteFilePath))
                             {
                                 File.Delete(CompleteFilePath);
                             }                            
                             DownloadCanceledEvnt();
                             Logger.WriteToLog("Download Cancelled : " + FileName);
                         }
                         if (!isPaused && !isCanceled && !skipfinallyIfFileExists)
                         {
                             String retFileChecksum = Utilities.GetFileChecksum(TotalFilePath);
                             // The mismatched file stays on disk. The next attempt finds it, sees
                             // the wrong checksum and deletes it.
                             if (retFileChecksum != urlAndChecksum.FILECHECKSUM)
                             {
                                 UpdateProgessCallbackEvt(mediaName, FileSize * -1);
                                 Logger.WriteToLog("Download completed without any error. File checksum does not match. iAttempt = " + iAttempt);
                                 System.Threading.Thread.Sleep(5000);
                             }
                             else
                             {
                                 DownloadCompletedEvt(Thread.CurrentThread, mediaPath);
                                 Logger.WriteToLog("Completing download of " + FileName);
                             }
                         }
                         if (isPaused && !isCanceled && Utilities.GetFileChecksum(TotalFilePath) == urlAndChecksum.FILECHECKSUM)
                         {
                             DownloadCompletedEvt(Thread.CurrentThread, mediaPath);
                             Logger.WriteToLog("Completing download of at pause " + FileName);
                         }
                     }
                     else
                     {						
                         Logger.WriteToLog("An exception occured when downloading file : " + GetUrlWithoutQuery(urlAndChecksum.FILEURL));
                         if (strLocal != null && strLocal.CanRead)
                         {
                             FileSize = strLocal.Length;
                             UpdateProgessCallbackEvt(mediaName, FileSize * -1);
                         }
                         if (strLocal != null && strLocal.CanWrite)
                         {
                             strLocal.Close();
                         }
                         if (File.Exists(TotalFilePath))
                         {
                             File.Delete(TotalFilePath);
                             Logger.WriteToLog("Deleting partially downloaded file: " + FileName + " of Size " + FileSize);
                         }
                         // Five seconds pass between failed attempts.
                         System.Threading.Thread.Sleep(5000);
                         // Cleared so the next attempt's finally starts unflagged. After the last
                         // failed attempt the flag is therefore false as well.
                         isExceptionOccured = false;
                     }

                 }
                 // Only a file that matches the checksum ends the loop early.
                 if (File.Exists(TotalFilePath))
                 {
                     String retFileChecksum = Utilities.GetFileChecksum(TotalFilePath);
                     if (retFileChecksum == urlAndChecksum.FILECHECKSUM)
                     {
                         break;
                     }
                 }
             }
             while (iAttempt < 5);
             // A missing or mismatched file is reported through ExceptionInFileDownloader. ex is
             // null when no attempt threw, for example when every attempt ended in a checksum
             // mismatch.
             if (File.Exists(TotalFilePath))
             {
                 String retFileChecksum = Utilities.GetFileChecksum(TotalFilePath);
                 if (retFileChecksum != urlAndChecksum.FILECHECKSUM)
                 {
                     ExceptionInFileDownloaderEvnt(Thread.CurrentThread, ex);
                 }
             }
             else
             {
                 ExceptionInFileDownloaderEvnt(Thread.CurrentThread, ex);
             }
         }

        /// <summary>
        /// Returns the url without its query string, so that access tokens are not written to the log.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>The URL without query string.</returns>
        private static string GetUrlWithoutQuery(string url)
        {
            // A null url is returned unchanged.
            if (url == null)
            {
                return url;
            }
            int queryPos = url.IndexOf("?");
            // Example: "dir/f.zip?sig=abc" becomes "dir/f.zip"; a url without '?' is returned as
            // is.
            return queryPos >= 0 ? url.Substring(0, queryPos) : url;
        }

        /// <summary>
        /// Gets the name of the media.
        /// </summary>
        /// <value>The name of the media.</value>
        public string mediaName { get; set; }

        /// <summary>
        /// Medias the pause download.
        /// </summary>
        /// <param name="isPaused">If set to <c>true</c> [is paused].</param>
        /// <param name="pausedMedia">The paused media.</param>
        public void Media_OnPauseDownloadMedia(Boolean isPaused, Media pausedMedia)
        {
            if (!this.isPaused)
                this.isPaused = true;

        }

        /// <summary>
        /// Medias the resume download.
        /// </summary>
        /// <param name="isResumed">If set to <c>true</c> [is resumed].</param>
        /// <param name="resumedMedia">The resumed media.</param>
        public void Media_OnResumeDownloadMedia(bool isResumed, Media resumedMedia)
        {
            // Resumes only the downloader whose mediaName matches. Set releases the single thread
            // waiting in WaitOne.
            if (isPaused && this.mediaName == resumedMedia.MediaName)
            {
                isPaused = false;
                waitRun_m.Set();

            }
        }

        /// <summary>
        /// Medias the cancel media download.
        /// </summary>
        /// <param name="canceledMedia">The canceled media.</param>
        public void Media_OnCancelMediaDownload(Media canceledMedia)
        {
            if (!isCanceled)
            {
                isCanceled = true;
                // A paused thread is blocked in WaitOne. Signaling it lets it reach the cancel
                // check.
                if (isPaused)
                    waitRun_m.Set();
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is exception occured].
        /// </summary>
        /// <value><c>true</c> if [is exception occured]; otherwise, <c>false</c>.</value>
        public bool IsExceptionOccured
        {
            get { return isExceptionOccured; }
            // The assigned value is ignored; any assignment clears the flag.
            set
            {
                // need reintialization .
                isExceptionOccured = false;               
            }
        }

        private delegate void DelegateStartDownload(string fileName);
    }

}
