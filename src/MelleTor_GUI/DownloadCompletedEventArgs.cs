/*
 * Carries the result of a finished download to event handlers: the downloaded path, how the
 * download ended, the media path, and an optional install-after-download flag. All four values are
 * set once in the constructor and can only be read from outside.
 */
using System;

namespace MelleTor
{
    public class DownloadCompletedEventArgs : EventArgs
    {
        public String Path
        {
            private set;
            get;
        }

        public DownloadCompletedType DownloadCompleted
        {
            private set;
            get;
        }
        
        public String MediaPath
        {
            private set;
            get;
        }

        /// <summary>
        /// Because the flag is nullable, handlers must cope with three states: true, false, and no
        /// value.
        /// </summary>
        public bool? InstallAfterDownload
        {
            private set;
            get;
        }

        public DownloadCompletedEventArgs(string path, DownloadCompletedType downloadCompleted, string argMediaPath, bool? bArgInstallAfterDownload)
        {
            Path = path;
            DownloadCompleted = downloadCompleted;
            MediaPath = argMediaPath;
            InstallAfterDownload = bArgInstallAfterDownload;
        }
    }
}
