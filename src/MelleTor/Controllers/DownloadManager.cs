/*
 * Keeps one shared instance that passes each requested media through the controller's eligibility
 * check, hands the eligible ones to the controller and starts it. The constructor subscribes to
 * the controller's progress and all-completed events. Those events, together with the file and
 * media completions reported through the internal methods, are forwarded to subscribers of this
 * class's two events. Every completion goes through one raise method, and the completion type in
 * its arguments tells file, media and all-media apart.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace MelleTor
{
    /// <summary>
    /// Starts the download of the medias through the media download controller,
    /// and reports their progress and their completion to the window that owns the download.
    /// </summary>
    internal class DownloadManager
    {
        #region Events
        public event DownloadCompleted OnDownloadCompleted;
        public event ProgressDelegate OnProgressUpdate;
        #endregion

        #region Variables
        /// <summary>
        /// Built eagerly by the static initializer, and the constructor is private, so this is the
        /// only instance.
        /// </summary>
        private static readonly DownloadManager instance = new DownloadManager();
        private readonly MediaDownloadController mediaDownloadController = new MediaDownloadController();
        private bool isFirstOccurance = true;
        #endregion

        #region Constructor
        private DownloadManager()
        {
            // The handlers are attached only once, because the readonly static instance is never
            // rebuilt.
            mediaDownloadController.OnControllerProgressUpdate += new ProgressDelegate(OnControllerProgressUpdate);
            mediaDownloadController.AllMediaDownloadCompleted += new AllMediaDownloadCompleted(OnAllMediaDownloadCompleted);
        }
        #endregion

        #region Properties
        public static DownloadManager Instance
        {
            get { return instance; }
        }

        internal MediaDownloadController MediaDownloadController
        {
            get { return mediaDownloadController; }
        }

        public bool IsFirstOccurance
        {
            get { return isFirstOccurance; }
        }

        public Window Owner { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Creates a media for each media that is not already being downloaded and starts the download.
        /// </summary>
        public void Start(List<MediaInfo> medias, string serverLocationUrl)
        {
            // Cleared before filtering, so even a call with an empty list marks the first run as
            // done.
            isFirstOccurance = false;
            Logger.WriteToLog("Starting download of medias from " + serverLocationUrl);

            List<Media> mediasToDownload = new List<Media>();
            foreach (MediaInfo eachMedia in medias)
            {
                // Medias the controller rejects are skipped and never wrapped in a Media.
                if (mediaDownloadController.IsMediaEligible(eachMedia))
                {
                    mediasToDownload.Add(new Media(eachMedia, eachMedia.MEDIADOWNLOADLOCATION, eachMedia.USERACTION, eachMedia.MEDIAPATH));
                }
            }

            // The list must reach the controller before StartDownload is called.
            mediaDownloadController.ControlMediaDownload(mediasToDownload);
            mediaDownloadController.StartDownload();
        }

        internal void OnFileDownloadCompleted(Thread thread, string mediaPath)
        {
            // The thread's name stands in as the identifier, and no install flag is passed for
            // single files.
            RaiseDownloadCompleted(new DownloadCompletedEventArgs(thread.Name, DownloadCompletedType.File, mediaPath, null));
        }

        internal void OnMediaDownloadCompleted(Media media, string mediaPath)
        {
            RaiseDownloadCompleted(new DownloadCompletedEventArgs(media.DownloadPath, DownloadCompletedType.Media, mediaPath, media.InstallAfterDownload));
        }

        private void OnAllMediaDownloadCompleted()
        {
            // An all-media completion carries no identifier or path, only its type.
            RaiseDownloadCompleted(new DownloadCompletedEventArgs(null, DownloadCompletedType.AllMedia, null, null));
        }

        private void OnControllerProgressUpdate(string mediaName, long bytesDownloaded)
        {
            // With no subscribers, progress reports are dropped.
            if (OnProgressUpdate != null)
            {
                OnProgressUpdate(mediaName, bytesDownloaded);
            }
        }

        private void RaiseDownloadCompleted(DownloadCompletedEventArgs downloadCompletedEventArgs)
        {
            // With no subscribers, completion notices are dropped.
            if (OnDownloadCompleted != null)
            {
                OnDownloadCompleted(this, downloadCompletedEventArgs);
            }
        }
        #endregion
    }
}
