/*
 * Declares the callback signatures the media download code uses to report progress, completion,
 * pause, resume, cancellation and errors, together with enums for media state, confirmation
 * answers, token elevation queries and cdsVbl result codes.
 */
using System;
using System.Data.Sql;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using System.IO;

using System.Windows.Threading;
using System.Windows;

namespace MelleTor
{
    #region Delegates

    /// <summary>
    /// Passes the failing thread along with the exception, so a handler can tell which worker
    /// raised it.
    /// </summary>
    public delegate void ExceptionInFileDownloaderDelegate(Thread argThread, Exception ex);
    public delegate void DelegateDownloadComplete(Thread thread,string mediaPath);
    public delegate void ProgressDelegate(string mediaName, long bytesDownloaded);
    public delegate void DelMediaDownloadComplete(Media downloadCompletedMedia,string mediaPath);
    /// <summary>
    /// Carries an HTTP status code beside the message so handlers can react to the server's answer.
    /// </summary>
    public delegate void StopAllDownloads(Thread thread, string errorMessage, System.Net.HttpStatusCode errorStatusCode);

    public enum DownloadCompletedType
    {
        File,
        Media,
        AllMedia
    }
    public delegate void DownloadCompleted(Object sender,DownloadCompletedEventArgs downloadCompletedEventArgs);
    public delegate void ResumeMediaDownload( bool isResumed, Media media);
    public delegate void PauseMediaDownload(bool isPaused, Media media);
    public delegate void DelegateUpdateProgessCallback(string mediaName, long bytesRead);

    public delegate void TIMediaDownload();
    public delegate void AllMediaDownloadCompleted();

    public delegate void CancelParallelThreadDownload(string mediaName);
    public delegate void CancelMediaDownload(Media canceledMedia);

    public delegate void DelStartMediaDownload();
    public delegate void DelMediaDownloadCompletedWithExceptions(Media completedMedia);

    public delegate void ExceptionOccured(int number, string errorMessage, System.Net.HttpStatusCode errorStatusCode);
    public delegate void ExceptionOccuredEvent();
    public delegate void ExceptionResolved();

    #endregion

    #region  enums

    public enum MediaStatus
    {
        /// <summary>
        /// Waiting is the zero value, so an uninitialised MediaStatus field reads as Waiting.
        /// </summary>
        Waiting,
        Downloading,
        Paused,
        Resumed,
        Cancelled
    }

    public enum ConfirmationResponse
    {
        Yes, 
        No, 
        YesToAll, 
        NoToAll, 
        Cancel
    };
    
    #endregion

    #region Constants
    internal enum TokenElevationType
    {
         /// <summary>
         /// Values run 1, 2, 3; the later members take implicit successors of the explicit 1.
         /// </summary>
         TokenElevationTypeDefault = 1
        ,TokenElevationTypeFull
        ,TokenElevationTypeLimited
    };

    internal enum TokenInformationClass
    {
        TokenElevationType = 18
    };

    /// <summary>
    /// Result codes of cdsVbl.dll; every code other than success is a refusal, described by cdsVblGetErrMessage.
    /// </summary>
    public enum cdsVblErrCode
    {
        /// <summary>
        /// Both names share zero, so comparing a result with either one gives the same answer.
        /// </summary>
        CDS_VBL_SUCCESS = 0,
        AUTH_SUCCESS = 0
    };
    #endregion
}
