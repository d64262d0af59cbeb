/*
 * Queues Media items and downloads them one at a time. ControlMediaDownload subscribes to each
 * media's events and appends it to mediasTobeDownloaded. StartDownload starts or resumes the first
 * eligible queued media, but only while none is active. Completion, failure, cancel and pause each
 * take the media out of the queue (pause moves it into pausedMedias) and then call StartDownload
 * again, which advances the queue. When the queue is empty and nothing is active or paused,
 * AllMediaDownloadCompleted is raised. Both lists are guarded by one static lock on most paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MelleTor
{
    internal class MediaDownloadController
    {
        #region Constructor

        internal MediaDownloadController()
        {

        }
        #endregion

        #region Events
        /// <summary>
        /// Relays each media's progress increment unchanged, with the media name.
        /// </summary>
        public event ProgressDelegate OnControllerProgressUpdate;
        public event ExceptionOccured ExceptionOccured;
        /// <summary>
        /// Raised by StartDownload when the queue is empty, nothing is active and pausedMedias is
        /// empty.
        /// </summary>
        public event AllMediaDownloadCompleted AllMediaDownloadCompleted;
   
        /// <summary>
        /// Every FileDownloader subscribes to this in Media.AddDownloader. Raising it resumes
        /// downloaders with the named media passed as the argument.
        /// </summary>
        public event ResumeMediaDownload ResumeDownload;
        #endregion

        #region Variables
        /// <summary>
        /// Static, so one lock is shared by every controller instance.
        /// </summary>
        private static Object _lockObject = new object();
        private bool isExceptionOccured;
        /// <summary>
        /// Holds media in start order. StartDownload scans from index 0, and
        /// media_OnResumeMediaDownload inserts resumed media at the front.
        /// </summary>
        private List<Media> mediasTobeDownloaded = new List<Media>();
        /// <summary>
        /// Paused media leave the queue and wait here until they are resumed or canceled. While any
        /// remain, AllMediaDownloadCompleted is withheld.
        /// </summary>
        private List<Media> pausedMedias = new List<Media>();
        #endregion

        #region Properties
        public bool ISEXCEPTIONOCCURED
        {
            set
            {
                this.isExceptionOccured = value;
            }
        }

        internal bool IsAnyMediaPaused
        {
            get
            {
                return pausedMedias.Count > 0;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Must run before StartDownload for each media. Calling it twice with the same media
        /// subscribes every handler twice and queues the media twice.
        /// </summary>
        internal void ControlMediaDownload(List<Media> _medias)
        {
            //Iterate all the media and its downloader
            for (int i = 0; i < _medias.Count; i++)
            {
                Media media = _medias[i];

                media.Controller.MediaDownloadCompleted += new DelMediaDownloadComplete(OnMediaDownloadCompleted);

                media.Controller.ExceptionOccured += new ExceptionOccured(OnExceptionOccured);

                media.OnPauseMediaDownload += new PauseMediaDownload(media_OnPauseMediaDownload);

                media.OnResumeMediaDownload += new ResumeMediaDownload(media_OnResumeMediaDownload);

                media.OnCancelMediaDownload += new CancelMediaDownload(media_OnCancelMediaDownload);

                media.OnMediaProgressUpdate += new ProgressDelegate(media_OnProgressMediaUpdate);

                media.Controller.MediaDownloadCompletedWithExceptions += new DelMediaDownloadCompletedWithExceptions(RemoveExceptionOccuredMediaAndStartNextMedia);

                this.mediasTobeDownloaded.Add(media);


            }//for (int i = 0; i < _medias.Count; i++)
        }

        void media_OnProgressMediaUpdate(string mediaName, long bytesDownloaded)
        {
            if (this.OnControllerProgressUpdate != null)
                this.OnControllerProgressUpdate(mediaName, bytesDownloaded);
        }


        /// <summary>
        /// A media that finished with exceptions is dropped from the queue so that the next one can
        /// start.
        /// </summary>
        private void RemoveExceptionOccuredMediaAndStartNextMedia(Media completedMedia)
        {
            lock (_lockObject)
            {
                this.mediasTobeDownloaded.Remove(completedMedia);
            }

            this.StartDownload();
        }




        /// <summary>
        /// A paused media is only in pausedMedias, so it is removed from there. Any other media is
        /// removed from the queue. StartDownload then moves on to the next media.
        /// </summary>
        void media_OnCancelMediaDownload(Media canceledMedia)
        {
            lock (_lockObject)
            {
                //is pausedMedias contains then remove it
                if (pausedMedias.Contains(canceledMedia))
                {
                    //Remove from paused collection
                    this.pausedMedias.Remove(canceledMedia);
                }
                else
                {
                    this.mediasTobeDownloaded.Remove(canceledMedia);
                }
            }
           
            //Start next media
            this.StartDownload();
        }

        /// <summary>
        /// Clears the controller's flag and each queued media controller's flag before restarting
        /// the queue. Paused media keep their flags.
        /// </summary>
        internal void OnDownloadExceptionResolved()
        {
            this.isExceptionOccured = false;
            foreach (Media currMedia in this.mediasTobeDownloaded)
            {
                currMedia.Controller.IsExceptionOccured = false;                
            }
           
            this.StartDownload();
        }     

        private void OnExceptionOccured(int number, string errorMessage, System.Net.HttpStatusCode errorStatusCode)
        {
            this.isExceptionOccured = true;
            // GetInvocationList lets each subscriber be started separately.
            Delegate[] arrDelegates = this.ExceptionOccured.GetInvocationList();

            foreach (Delegate eachDelegate in arrDelegates)
            {
                ExceptionOccured custExceptionDelegate = (ExceptionOccured)eachDelegate;
                // BeginInvoke runs each subscriber asynchronously, so this handler returns without
                // waiting for any of them.
                custExceptionDelegate.BeginInvoke(number, errorMessage, errorStatusCode, null, null);    
            }
            
        }

        /// <summary>
        /// Counts only queued media, because paused media have already been removed from the queue.
        /// </summary>
        internal bool IsAnyMediaGettingDownloaded
        {
            get
            {
                lock (_lockObject)
                    return mediasTobeDownloaded.Where(media => media.isActive).Any();
                  
            }
        }

        /// <summary>
        /// The media leaves pausedMedias. ResumeDownload is raised only when no other started,
        /// non-canceled, non-paused media is queued. The media then goes to the queue front, where
        /// StartDownload's "started and resumed" branch finds it first.
        /// </summary>
        void media_OnResumeMediaDownload(bool isResumed, Media resumedMedia)
        {
            //Remove from pausedmediacol
            this.pausedMedias.Remove(resumedMedia);
            bool isanyDwnldOtherThanPaused = this.mediasTobeDownloaded.Where(media => media.IsStarted == true &&
                media.IsCanceled == false && media.IsPaused == false && media.MediaName != resumedMedia.MediaName).Any();

            if (!isanyDwnldOtherThanPaused)
            {
                this.ResumeDownload(true, resumedMedia);
            }

            lock (MediaDownloadController._lockObject)
            {
                this.mediasTobeDownloaded.Insert(0, resumedMedia);
            }
        }
        private void media_OnPauseMediaDownload(bool isPaused, Media pausedMedia)
        {
            lock (MediaDownloadController._lockObject)
            {
                this.pausedMedias.Add(pausedMedia);
                this.mediasTobeDownloaded.Remove(pausedMedia);
            }
            // When this pause makes exactly two media paused, no next media is started. With one
            // paused media, or three or more, StartDownload runs.
            if (this.pausedMedias.Count == 2)
            {
                return;
            }
            this.StartDownload();

        }


        /// <summary>
        /// If the media download is completed then we have to remove the media from collection and change the download flag
        /// </summary>
        /// <param name="downloadCompletedMedia">Completed media will be passed as first argument</param>
        /// <param name="argMediaPath"></param>
        private void OnMediaDownloadCompleted(Media downloadCompletedMedia, string argMediaPath)
        {
            // Set before removal, so the flag is already true when StartDownload runs.
            downloadCompletedMedia.IsDownloaded = true;

           //Remove the media which is complted
            lock (MediaDownloadController._lockObject)
            {
                this.mediasTobeDownloaded.Remove(downloadCompletedMedia);
            }

            this.StartDownload();
        }


        public void StartDownload()
        {
            // Only one media is active at a time: while any queued media has isActive set, this
            // call does nothing.
            if (this.IsAnyMediaGettingDownloaded)
                return;

            int iMediaCount = 0;
            List<Media> medias;
            lock (_lockObject)
            {
                iMediaCount = this.mediasTobeDownloaded.Count;
                // The snapshot lets the loop below run outside the lock while handlers change the
                // list.
                medias = this.mediasTobeDownloaded.ToList();
            }

            // For example, after the last queued media completes, the count is 0. The event fires
            // only if nothing is active and pausedMedias is empty, and the empty loop below then
            // does nothing.
            if (iMediaCount == 0)
            {
                if (this.AllMediaDownloadCompleted != null)
                {
                    if (!this.IsAnyMediaGettingDownloaded && !this.IsAnyMediaPaused)
                        this.AllMediaDownloadCompleted();
                }
            }

            // Acts on at most one media per call: the first not yet started is started, or the
            // first started-and-resumed one is resumed, and the loop then breaks.
            for (int i = 0; i < medias.Count; i++)
            {
                Media eachMedia = medias[i];
                if (eachMedia.IsStarted == false)
                {
                    eachMedia.OnDownloadStart();
                    break;
                }
                else if ((eachMedia.IsStarted && eachMedia.IsResumed))
                {
                    this.ResumeDownload(true, eachMedia);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns false when a media with the same name, type and version is already queued,
        /// whether started or not, or sits in pausedMedias as started and paused. For example, a
        /// queued unstarted "A", type "T", version "2" makes another A/T/2 ineligible.
        /// </summary>
        internal bool IsMediaEligible(MediaInfo eachMedia)
        {
            bool isMediaGettingDownloaded = this.mediasTobeDownloaded.Where(media => media.MediaName == eachMedia.MEDIANAME && media.mediaType == eachMedia.MEDIATYPE && media.MEDIAVERSION==eachMedia.MEDIAVERSION && media.IsStarted == false).Any();
            bool isMediaGettingDownloadedStarted = this.mediasTobeDownloaded.Where(media => media.MediaName == eachMedia.MEDIANAME && media.mediaType == eachMedia.MEDIATYPE && media.MEDIAVERSION == eachMedia.MEDIAVERSION && media.IsStarted == true).Any();
            bool isPausedMedia = this.pausedMedias.Where(media => media.MediaName == eachMedia.MEDIANAME && media.mediaType == eachMedia.MEDIATYPE && media.MEDIAVERSION == eachMedia.MEDIAVERSION && media.IsStarted == true && media.IsPaused==true).Any();

            if (isMediaGettingDownloaded || isMediaGettingDownloadedStarted || isPausedMedia)
                return false;
            else
                return true;

        }

        internal void ClearExceptionOccuredMedia()
        {
            // Empties only the queue. pausedMedias and the event subscriptions stay as they are.
            this.mediasTobeDownloaded.Clear();
        }

        /// <summary>
        /// Each cancel raises media_OnCancelMediaDownload on this thread, which removes the head
        /// media from its list. The reentrant lock lets that handler run inside this block, and the
        /// removal is what ends each while loop.
        /// </summary>
        internal void StopPausedAndCurrentMedias()
        {
            lock(_lockObject)
            {
                while (this.pausedMedias.Count>0)
                {
                    Media media = pausedMedias[0];
                    media.CancelDownloadOnApplicationClose();                   
                }

                while (this.mediasTobeDownloaded.Count > 0)
                {
                    Media media = mediasTobeDownloaded[0];
                    media.CancelDownloadOnApplicationClose();          
                }
            }
            
        }
        #endregion


        
    }
}
