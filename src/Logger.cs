/*
 * Appends timestamped lines to a log file under the APPDATA folder, switching to the temp folder
 * when that location is not writable. Writes are serialized by a shared lock, the path used is
 * stored in GlobalVariables.LOG_FILE_LOC, and exceptions are caught so a logging failure does not
 * reach the caller.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace MelleTor
{
    class Logger
    {
        /// <summary>
        /// Static, so it orders writes across threads of this process only, not other processes.
        /// </summary>
        public static readonly Object LogWriteLock = new Object();
        public static void WriteToLog(string textToWrite)
        {
            try
            {
                string logFileLocation = string.Empty;
                logFileLocation = Path.Combine(Path.Combine(Environment.GetEnvironmentVariable("APPDATA"), @"Cadence\PspiceTIInstall\"), @"cdsPspiceTIlog.txt");


                // if directory does not exist then create it
                if (!System.IO.Directory.Exists(Path.GetDirectoryName(logFileLocation)))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(Path.GetDirectoryName(logFileLocation));
                    }
                    catch (Exception)
                    {
                        //dont do anything
                    }
                }

                // Checked on every call, so entries can land in either file during one run.
                if (!Utilities.CheckIfUserHasWritePermissions(Utilities.GetDirectoryFromFilePath(logFileLocation)))
                {
                    logFileLocation = Path.Combine(Environment.GetEnvironmentVariable("temp"), @"cdsPspiceTIlog.txt");
                }

                lock (LogWriteLock)
                {
                    // if file doesnot exist create files

                    using (StreamWriter outputFile =  File.AppendText(logFileLocation))
                    {
                        // Each entry begins with CRLF, then local time and date in the current
                        // culture's long formats, then the text.
                        outputFile.Write("\r\n{0} {1} : {2}", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString(), textToWrite);
                        outputFile.Flush();
                    }
                }


                GlobalVariables.LOG_FILE_LOC = logFileLocation;
            }
            catch (Exception ex)
            {
                //Ignore Log
            }
            
        }


    }
}
