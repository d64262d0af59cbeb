/*
 * Wraps one media item as a WPF control that owns one FileDownloader per url and checksum, plus
 * the FileDownloadController that drives them. The constructor copies the MediaInfo values and
 * then calls AddDownloader. AddDownloader wires each downloader to this media's pause and cancel
 * events, to the shared MediaDownloadController's resume event, and back to
 * UpdateDownloadProgress. Progress callbacks are moved onto the UI thread, added to
 * BytesDownloaded, and re-raised through OnMediaProgressUpdate. MediaDownloadController subscribes
 * to these events after construction, then calls OnDownloadStart when this media reaches the front
 * of its queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;

namespace MelleTor
{
    /// <summary>
    /// This class represents a single media item as a whole.
    /// It internally creates & instantiates the file downloaders for its urls and the controller that drives them.
    /// </summary>
    public class Media : UserControl
    {
        #region Events
        /// <summary>
        /// Each downloader built in AddDownloader subscribes to pause and cancel.
        /// MediaDownloadController.ControlMediaDownload later subscribes to all four.
        /// </summary>
        public event PauseMediaDownload OnPauseMediaDownload;
        public event ResumeMediaDownload OnResumeMediaDownload;
        public event CancelMediaDownload OnCancelMediaDownload;
        public event ProgressDelegate OnMediaProgressUpdate;
        #endregion

        #region Variables
        /// <summary>
        /// Holds one entry per url, in url order, filled by AddDownloader and handed as a whole to
        /// the controller.
        /// </summary>
        private IList<FileDownloader> downloaders = new List<FileDownloader>();
        private List<FileUrlAndChecksum> urlsAndChecksums;
        private string downloadPath;
        private string mediaPath;
        private string mediaName;
        // BUG#36870: Confirmation dialog is not prompting thrice on downloading 3 major update
        private ConfirmationResponse userAction;
        private string mediaVersion;
        private FileDownloadController controller = new FileDownloadController();

        private object _lockObjectLocker = new object();
        /// <summary>
        /// Serialises the read-modify-write of BytesDownloaded in UpdateDownloadProgress.
        /// </summary>
        private object _lockObject = new object();
        /// <summary>
        /// Set by OnDownloadStart. MediaDownloadController.IsAnyMediaGettingDownloaded reads it, so
        /// StartDownload will not start another media while this one is active.
        /// </summary>
        public bool isActive;

        public DateTime mediaStartTime;
        private bool installAfterDownload;
        #endregion

        #region Properties
        public ConfirmationResponse USERACTION
        {
            get { return userAction; }
            set { userAction = value; }
        }

        public string MediaName
        {
            get { return this.mediaName; }
            set { this.mediaName = value; }
        }

        public long TotalBytesToBeDownloaded { get; set; }

        public long BytesDownloaded { get; set; }

        internal FileDownloadController Controller
        {
            get { return this.controller; }
        }

        public String DownloadPath
        {
            get { return downloadPath; }
        }

        public bool IsStarted { get; set; }

        public bool IsResumed { get; set; }

        public bool IsDownloaded { get; set; }

        public bool IsPaused { get; set; }
        public bool IsCanceled { get; set; }

      
     
        public string MEDIAVERSION
        {
            get { return mediaVersion; }
            set { mediaVersion = value; }
        }

       
        

        public string MEDIAPATH
        {
            get { return mediaPath; }
            set { mediaPath = value; }
        }

        /// <summary>
        /// Reads and writes the lowercase mediaType auto-property declared lower down, which
        /// IsMediaEligible compares directly.
        /// </summary>
        public string MediaType
        {
            get { return mediaType; }
            set { mediaType = value; }
        }

        public DateTime MediaStartTime
        {
            get { return mediaStartTime; }
            set { mediaStartTime = value; }
        }

        public bool InstallAfterDownload
        {
            get { return installAfterDownload; }
            set {installAfterDownload = value;}
        }

        
        #endregion
        #region Constructor
        public Media(MediaInfo eachMedia, String downloadPath,ConfirmationResponse confResponse, string argMediaPath)
        {
            this.userAction = confResponse;
            this.urlsAndChecksums = eachMedia.URLS;
            this.downloadPath = downloadPath;
            this.mediaPath = argMediaPath;
            this.TotalBytesToBeDownloaded = eachMedia.TOTALBYTESTOBEDOWNLOADED;
            this.mediaName = eachMedia.MEDIANAME;
            this.MediaType = eachMedia.MEDIATYPE;
            this.mediaVersion = eachMedia.MEDIAVERSION;
            // MediaInfo stamps this at its own construction; OnDownloadStart overwrites it with
            // the real start time.
            this.mediaStartTime = eachMedia.MediaStartTime ;
            this.installAfterDownload = eachMedia.InstallAfterDownload;
           
            // Must stay after the field copies, because each FileDownloader is built with
            // this.mediaName.
            AddDownloader(urlsAndChecksums, downloadPath, confResponse, mediaPath);
        }

        /// <summary>
        /// Each url gets a downloader whose completion goes to the DownloadManager singleton and
        /// whose progress comes back to UpdateDownloadProgress. The controller is handed the list
        /// only after every downloader exists, so it sees all of them.
        /// </summary>
        private void AddDownloader(IList<FileUrlAndChecksum> urlsAndChecksums, String downloadPath,ConfirmationResponse confResponse, string argMediaPath)
        {
            //Create downloader for each url
            foreach (FileUrlAndChecksum eachUrlAndChecksum in urlsAndChecksums)
            {
                FileDownloader downloader = new FileDownloader(this.mediaName,eachUrlAndChecksum, downloadPath,confResponse,argMediaPath);

                downloader.DownloadCompleted += new DelegateDownloadComplete(DownloadManager.Instance.OnFileDownloadCompleted);
                downloaders.Add(downloader);


                this.OnPauseMediaDownload += new PauseMediaDownload(downloader.Media_OnPauseDownloadMedia);
                // Resume does not come from this media's OnResumeMediaDownload. It comes from the
                // shared controller's ResumeDownload, so every downloader of every media receives
                // each resume, along with the media it names.
                DownloadManager.Instance.MediaDownloadController.ResumeDownload += new ResumeMediaDownload(downloader.Media_OnResumeDownloadMedia);      
                this.OnCancelMediaDownload += new CancelMediaDownload(downloader.Media_OnCancelMediaDownload);
                downloader.UpdateProgessCallback += new DelegateUpdateProgessCallback(this.UpdateDownloadProgress);         
            }

            //Get the controller for media to support parallel download
            controller.ControlDownloaders(downloaders, this);

            // Invocation follows subscription order: DownloadManager runs first, then this media's
            // handler, then MediaDownloadController's handler added later in ControlMediaDownload.
            controller.MediaDownloadCompleted += new DelMediaDownloadComplete(DownloadManager.Instance.OnMediaDownloadCompleted);

            this.controller.MediaDownloadCompleted += new DelMediaDownloadComplete(this.OnMediaDownloadCompleted);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Function will start the downloading
        /// </summary>
        public void OnDownloadStart()
        {

            // Clearing IsResumed and IsPaused means that, once started, this media matches neither
            // branch of MediaDownloadController.StartDownload's loop and is not started or resumed
            // twice.
            this.IsStarted = true;
            this.IsResumed = false;
            this.IsPaused = false;
            this.isActive = true;
            this.MediaStartTime = DateTime.Now; //Record the downloading time

            //Intialize the controller
            this.controller.StartDownload();
        }

        /// <summary>
        /// Downloader callbacks can come from worker threads, so a call off the UI thread re-runs
        /// itself synchronously through the Dispatcher and returns. Calls for another media name
        /// are ignored. The argument is an increment: it is added to the running total, and the
        /// increment, not the total, is forwarded.
        /// </summary>
        public void UpdateDownloadProgress(string mediaName, long bytesDownloaded)
        {

            if (!CheckAccess())
            {
                Dispatcher.Invoke(new DelegateUpdateProgessCallback(UpdateDownloadProgress), new object[] { mediaName, bytesDownloaded });               
                return;
            }

            if (mediaName != this.mediaName)
                return;

                    lock (_lockObject)
                    {

                        BytesDownloaded += bytesDownloaded;
                        // Keeps the total positive: for example, a first call with 0 bytes gives 0
                        // + 0 = 0, which is raised to 1.
                        if (BytesDownloaded <= 0)
                        {
                            BytesDownloaded = 1;
                        }

                        if (this.OnMediaProgressUpdate != null)
                                OnMediaProgressUpdate(mediaName, bytesDownloaded);
                
                    }

        }

        private double[] dEstimatedTimeAry = new double [10];
        private int n = 0;
        private double dAvgEstimatedTime = 0;
        private int iEstimateTimeQ = 0;
        private int iEstimateTimeR = 0;

      

        /// <summary>
        /// This function will invoke after the single media download has been completed.
        /// </summary>
        /// <param name="downloadCompletedMedia"></param>
        /// <param name="argMediaPath"></param>
        internal void OnMediaDownloadCompleted(Media downloadCompletedMedia, string argMediaPath)
        {
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// FindName only finds the element once the template is applied. If there is no element
        /// named "Animation", or it is not a FrameworkElement, nothing changes.
        /// </summary>
        private void progressAnimOnOff(ProgressBar progressBar, Visibility visibility)
        {

            // Get the animation grid from the ProgressBar's template.
            FrameworkElement animation = progressBar.Template.FindName("Animation", progressBar) as FrameworkElement;
            if (animation != null)
            {
                animation.Visibility = visibility;
            }

        }

        /// <summary>
        /// Only records that a downloader failed; the number, message and status code are not used
        /// here.
        /// </summary>
        public void OnExceptionOccured(int number, string errorMessage, System.Net.HttpStatusCode errorStatusCode)
        {
            this.ExceptionOccuredInFileDownloader = true;           
        }
        #endregion

        public string mediaType { get; set; }


        private bool ExceptionOccuredInFileDownloader;



        

        /// <summary>
        /// Raising the cancel event reaches each downloader's cancel handler and the controller's
        /// media_OnCancelMediaDownload. That handler removes this media from the controller's
        /// lists, which is what lets StopPausedAndCurrentMedias' loops advance.
        /// </summary>
        public void CancelDownloadOnApplicationClose()
        {
            this.IsCanceled = true;
            OnCancelMediaDownload(this);
        }
    }
}
