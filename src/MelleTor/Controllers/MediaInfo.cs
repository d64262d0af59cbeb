/*
 * Holds the description of one media download before a Media control is built from it. Media's
 * constructor reads the url list, byte total, name, type, version, start time and install flag.
 * The constructor here copies the caller's url list into a list of its own and stamps the start
 * time.
 */
using System;
using System.Collections.Generic;

namespace MelleTor
{
    public class MediaInfo
    {
        private List<FileUrlAndChecksum> fileurlsAndChecksums;        
        private long totalBytesToBeDownloaded;
        /// <summary>
        /// Media's constructor does not read this or mediaPath; callers pass the download path and
        /// media path to it as separate arguments.
        /// </summary>
        private string mediaDownloadLocation;
        private string mediaName;
        private string mediaVersion;
        private string mediaType;
        private string mediaPath;
        /// <summary>
        /// Set to construction time. Media copies it, and OnDownloadStart replaces it when
        /// downloading begins.
        /// </summary>
        private DateTime mediaStartTime; 
        private ConfirmationResponse userAction;
        private bool  bInstallAfterDownload;

        // BUG#36870: Confirmation dialog is not prompting thrice on downloading 3 major update
        public ConfirmationResponse USERACTION
        {
            get { return userAction; }
            set { userAction = value; }
        }

        public List<FileUrlAndChecksum> URLS
        {
            get { return fileurlsAndChecksums; }
            set { fileurlsAndChecksums = value; }
        }

        public long TOTALBYTESTOBEDOWNLOADED
        {
            get { return totalBytesToBeDownloaded; }
            set { totalBytesToBeDownloaded = value; }
        }

        public string MEDIADOWNLOADLOCATION
        {
            get { return mediaDownloadLocation; }
            set { mediaDownloadLocation = value; }
        }
        public string MEDIANAME
        {
            get { return mediaName; }
            set { mediaName = value; }
        }

        public string MEDIAVERSION
        {
            get { return mediaVersion; }
            set { mediaVersion = value; }
        }

        public string MEDIATYPE
        {
            get { return mediaType; }
            set { mediaType = value; }
        }

        public string MEDIAPATH
        {
            get { return mediaPath; }
            set { mediaPath = value; }
        }

        public DateTime MediaStartTime
        {
            get { return mediaStartTime; }
            set { mediaStartTime = value; }
        }

        public bool InstallAfterDownload
        {
            get { return bInstallAfterDownload; }
            set { bInstallAfterDownload = value; }
        }

        /// <summary>
        /// A null url list makes the foreach throw. The copy is shallow: the list is new, but it
        /// holds the same FileUrlAndChecksum objects.
        /// </summary>
        public MediaInfo(string MediaName, string mediaVersion, string mediaType, string downloadLocation, List<FileUrlAndChecksum> UrlsAndChecksums, long totalBytesToBeDownloadedPerMedia,ConfirmationResponse confResp, string argMediaPath,bool bArgInstallAfterDownload)
        {
            this.mediaName = MediaName;
            this.totalBytesToBeDownloaded = totalBytesToBeDownloadedPerMedia;
            this.mediaDownloadLocation = downloadLocation;
            this.mediaVersion = mediaVersion;
            this.mediaType = mediaType;
            this.userAction = confResp;
            this.mediaPath = argMediaPath;
            this.mediaStartTime = DateTime.Now;
            this.bInstallAfterDownload = bArgInstallAfterDownload;
            // A new list, so later adds or removes on the caller's list do not change this media's
            // urls.
            this.fileurlsAndChecksums = new List<FileUrlAndChecksum>();
            foreach (FileUrlAndChecksum eachFileUrlAndChecksum in  UrlsAndChecksums)
            {
            	 this.fileurlsAndChecksums.Add(eachFileUrlAndChecksum);
            }
           
        }

    }
}
