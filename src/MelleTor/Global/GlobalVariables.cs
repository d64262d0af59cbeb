/*
 * Holds installer-wide settings, paths, mode flags and UI rotation state as public static fields
 * of one class with no methods. Any code in the process reads and writes them directly, with no
 * locking, so a value set early, such as a path or a mode flag, is what every later step sees. The
 * download classes read bSilentInstallation from their worker threads to choose between writing an
 * error to the log and showing a message box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Windows;
using System.Security.Principal;
using System.IO.Compression;
using System.Xml.XPath;
using System.Windows.Controls;
using System.Management;

namespace MelleTor
{
    /// <summary>
    /// Every member is static, so each field holds exactly one value for the whole process and no
    /// instance is needed to reach it.
    /// </summary>
    class GlobalVariables
    {
        public static double MediaSize = 0;
        public static string[] resources;
        public static int ProductGraphicsIndex = 0;
        public static int ProductGraphicsTimer = 15;

        public static List<BitmapSource> productGraphics;
        public static List<string> productDescHeader;
        public static List<string> productDescText;
        public static List<string> productDescURL;
        public static List<string> productDescTextURL;
        public static List<String> preparingText;
        public static int ProductGraphicsIndexMax;
        public static int ProductTextIndexMax;
        public static int ProductTextIndex = 0;
        /// <summary>
        /// The string paths start empty rather than null, so code that joins them to other strings
        /// gets no null reference before they are assigned.
        /// </summary>
        public static string LOG_FILE_LOC = string.Empty;
        public static string TARGET_DIR_PATH = string.Empty;
        public static Boolean MelleTorInstaller = true;
        public static string SetupExePath = string.Empty;
        public static string strTempDownloadFolder = string.Empty;

        public static bool bIKnowBest = false;
        public static bool bUninstallationMode = false;

        public static string INI_FILE_PATH = string.Empty;
        /// <summary>
        /// Starts as No. FileDownloader deletes and downloads again an existing file with a
        /// matching checksum only for Yes or YesToAll; for any other response it keeps that file
        /// and reports it as completed.
        /// </summary>
        public static ConfirmationResponse confResponse = ConfirmationResponse.No;
        public static XmlNodeList DirNodeList;
        public static XmlNodeList FileNodeList;
        public static int PreparingIndex;
        public static int PreparingIndexMax;
        public static int PreparingContentTimer = 1;
        public static bool bCancelMessageBoxActive = false;
        public static string HOME_DIR_PATH = string.Empty;
        public static string strTISetupExePath = string.Empty;
        public static double NumberOfComponentsInstalled = 0;
        /// <summary>
        /// This count and the two maximum indexes above have no initializer, so they read 0 until
        /// something assigns them.
        /// </summary>
        public static double NumberOfComponentsToBeInstalled;
        public static bool bIsRepairMode = false;
        public static string INSTALLATION_HELP_URL = string.Empty;
        public static string SYSTEM_REQUIREMENT_URL = string.Empty;
        public static string strActualMediaPath = string.Empty;
        public static bool bMediaFound;
        public static double NumberOfFeaturesToBeUninstalled = 100.0;
        public static double NumberOfFeaturesUninstalled = 0.0;
        public static string MelleTorChwsURL = string.Empty;
        public static String DownloadServerPath = String.Empty;
        /// <summary>
        /// When true, FileDownloader and FileDownloadController write errors to the log with a
        /// "Silent Installation Error" prefix instead of showing a message box, so no dialog waits
        /// for a click.
        /// </summary>
        public static bool bSilentInstallation = false;
        public static bool bIsSilentIniCreated = false;

        public static bool bUpdateMode = false;
        public static bool bManualUpdateMode = false;
        public static bool bRebootMsgRequired = false;

        public static string strLibFilePath = string.Empty;
        public static string strUserEmail = string.Empty;
        public static string strAccessKey = string.Empty;
        public static bool bLicenseFileDownloaded = false;
        public static string URL_FILE_DRIVE_PATH = string.Empty;
        public static string XML_FILE_PATH = string.Empty;
        /// <summary>
        /// Whether the CDS_HOME environment variable is set to the same folder as the library exe location,
        /// so the two folders need not be joined again to set CDS_HOME.
        /// </summary>
        public static bool bSetCDSHomeEnVar = true;
        public static bool bLibraryExeRunningNeeded = false;
        public static string strLibFirstInstallLatestVersion = string.Empty;
        public static bool bLibExeRunSuccess = false;
        public static string strOrLibraryRunErrorMessage = string.Empty;
        public static string strProxyUser = string.Empty;
        public static string strProxyPass = string.Empty;
        public static bool SaveProxyCredentials = false;
        public static string strProxyTestUrl = "https://pages.vendor-portal.example/start/urls.txt";
    }
}
