/*
 * Static helpers for a Windows setup program that installs, repairs, updates and uninstalls one
 * product, and also runs its licensing steps. Most methods read or set fields of GlobalVariables,
 * so the order of calls matters. SetDownloadingURLS must run first, because it fills
 * DownloadServerPath and MelleTorChwsURL, which the XML checks and RegisterInstallation then use.
 * CheckIfMediaExists or CalculateMediaSize sets MediaSize before CheckIfDriveHasEnoughSpace reads
 * it, and CreateSilentINIFile needs TARGET_DIR_PATH and HOME_DIR_PATH already chosen. The
 * installed version, install path and uninstall command are read from the product's Uninstall key
 * under HKEY_CURRENT_USER. Nearly every method catches exceptions and writes them to the log
 * instead of throwing, so callers see failure only through return values or flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Text;
using System.Reflection;
using System.Xml;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Net;
using System.Net.NetworkInformation;
using System.DirectoryServices;
using System.Linq;

namespace MelleTor
{
    internal class Utilities
    {
        /// <summary>
        /// Public so that other classes can lock on the same object. CreateSilentINIFile holds it
        /// while it writes the INI file.
        /// </summary>
        public static readonly object LogWriteLock = new Object();
        /// <summary>
        /// Folder names and file names relative to TARGET_DIR_PATH that DeleteInstallationDir
        /// removes; folders are deleted recursively.
        /// </summary>
        static string[] UninstallFolderNames = { "doc", "share", "tools", "server" };
        static string[] UninstallFileNames = { "compnts.dat", "Default.ico", "README_CCR.txt" };

        /// <summary>
        /// Writes one key into one section of an INI file, creating the file when needed;
        /// CreateSilentINIFile uses it.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileStringW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// Copies an INI value into the StringBuilder, truncated to the given size, or the default
        /// when the key is absent; GetHomeDirectoryFromCompntsDat uses it.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileStringW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder value, int size, string filePath);
        /// <summary>
        /// Turns a binary SID in unmanaged memory into its "S-1-..." text form; only GetTextualSID
        /// calls it.
        /// </summary>
        [DllImport("advapi32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool ConvertSidToStringSid(IntPtr pSid, out string strSid);

        /// <summary>
        /// Entry points of the native licensing library. Each returns a cdsVblErrCode, and
        /// GetErrorMessage turns that code into text; the public wrappers below add a fixed bundle
        /// name and log the code.
        /// </summary>
        [DllImport("cdsVbl.dll")]
        public static extern IntPtr cdsVblGetErrMessage(cdsVblErrCode cdsVblErrCode);
        [DllImport("cdsVbl.dll")]
        public static extern cdsVblErrCode cdsVblRegisterInstallation(String productKey, string bundleName, string chwsUrl);
        [DllImport("cdsVbl.dll")]
        public static extern cdsVblErrCode cdsVblRequestLicense(string bundleName);
        [DllImport("cdsVbl.dll")]
        public static extern cdsVblErrCode cdsVblDownloadLicense(string bundleName);

        /// <summary>
        /// Used by IsUserAdmin to read the elevation type of the current process token into a
        /// caller-allocated buffer.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr tokenHandle, TokenInformationClass tokenInformationClass, IntPtr tokenInformation, int tokenInformationLength, out int returnLength);

        /// <summary>
        /// Registers this installation with the product key, a fixed bundle name and the licensing
        /// service URL, logs the native result code and passes it back to the caller unchanged.
        /// </summary>
        public static cdsVblErrCode RegisterInstallation(string ProdKey)
        {
            cdsVblErrCode error_code;
            // MelleTorChwsURL is filled by SetDownloadingURLS, from an environment variable, the
            // URL file or a built-in default, so that method has to run before this one.
            error_code = Utilities.cdsVblRegisterInstallation(ProdKey, "TI_PSpice_174", MelleTor.GlobalVariables.MelleTorChwsURL);
            Logger.WriteToLog("error_code cdsVblRegisterInstallation: " + error_code);
            return error_code;
        }
        /// <summary>
        /// Asks the native library for a license for the same fixed bundle name that
        /// RegisterInstallation uses, and returns the code unchanged.
        /// </summary>
        public static cdsVblErrCode RequestLicense()
        {
            cdsVblErrCode error_code;
            error_code = Utilities.cdsVblRequestLicense("TI_PSpice_174");
            Logger.WriteToLog("error_code cdsVblRequestLicense: " + error_code);
            return error_code;
        }

        /// <summary>
        /// Same pattern as RequestLicense, for the download step of the same bundle.
        /// </summary>
        public static cdsVblErrCode DownloadLicense()
        {
            cdsVblErrCode error_code;
            error_code = Utilities.cdsVblDownloadLicense("TI_PSpice_174");
            Logger.WriteToLog("error_code cdsVblDownloadLicense: " + error_code);
            return error_code;
        }

        /// <summary>
        /// Returns the library's text for an error code, or an empty string when the native call
        /// throws.
        /// </summary>
        public static string GetErrorMessage(cdsVblErrCode error_code)
        {
            string strErrorMsgDesc = String.Empty;

            try
            {
                IntPtr ptErrorMessageDescription = Utilities.cdsVblGetErrMessage(error_code);
                // The native string is read as ANSI text; a zero pointer gives null, so the logged
                // and returned value can be null instead of empty.
                strErrorMsgDesc = Marshal.PtrToStringAnsi(ptErrorMessageDescription);
            }
            catch (System.Runtime.CompilerServices.RuntimeWrappedException ex)
            {
                // Reached when native code throws something that is not a .NET Exception and the
                // runtime wraps it.
                Logger.WriteToLog("Exception while getting error message: " + ex.Message);
            }
            catch
            {
                // Any other exception also leaves strErrorMsgDesc empty.
                Logger.WriteToLog("Exception while getting error message");
            }
            Logger.WriteToLog("strErrorMsgDesc: " + strErrorMsgDesc);
            return strErrorMsgDesc;
        }

        /// <summary>
        /// Stores the given text as the "Email" value under the vendor's Installer\Preferences key
        /// in HKEY_CURRENT_USER. Failures are only logged.
        /// </summary>
        public static void SaveUserPreferences(string strDetails)
        {
            try
            {
                // CreateSubKey opens the key when it exists and creates the whole path when it
                // does not, so the first run needs no setup.
                RegistryKey rk = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Cadence Design Systems, Inc.\\PSpice for TI\\Installer\\Preferences");
                if (rk != null)
                {
                    rk.SetValue("Email", strDetails);
                }
                else
                {
                    Logger.WriteToLog("Unable to open or create preference registry");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception reading registry: " + ex.Message);
            }
        }
        /// <summary>
        /// Moves the vendor's settings from a key with a year suffix to the same key without the
        /// suffix, then removes the suffixed key. Nothing happens when the suffixed key is absent.
        /// </summary>
        public static void RemoveYearFromTIRegistry()
        {
            try
            {
                using (RegistryKey registryKeyToCopyFrom = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Cadence Design Systems, Inc.\PSpice for TI 2020"))
                {

                    if (registryKeyToCopyFrom != null)
                    {
                        Logger.WriteToLog("RemoveYearFromTIRegistry");
                        using (RegistryKey registryKeyToCopyTo = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Cadence Design Systems, Inc.\PSpice for TI"))
                        {
                            // The copy happens only when the unsuffixed key does not yet exist, so
                            // existing settings there are never overwritten or merged with the old
                            // ones.
                            if (registryKeyToCopyTo == null)
                            {
                                using (RegistryKey regKeyOut = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Cadence Design Systems, Inc.\PSpice for TI"))//Opening Dest Key
                                {
                                    if (regKeyOut != null)
                                    {
                                        CopyRegistryData(registryKeyToCopyFrom, regKeyOut);
                                    }
                                }
                            }
                        }
                        // This delete runs whether or not a copy was made, so when both keys
                        // existed the values from the suffixed key are dropped.
                        using (RegistryKey regKeyDel = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Cadence Design Systems, Inc.", true))
                        {
                            if (regKeyDel != null)
                            {
                                regKeyDel.DeleteSubKeyTree(@"PSpice for TI 2020");
                            }
                        }


                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("(RemoveYearFromTIRegistry) Exception reading registry: " + ex.Message);
            }
        }
        /// <summary>
        /// Recursively copies every value, with its registry type, and every subkey from src into
        /// dst. dst keeps any values it already had, and values of the same name are overwritten.
        /// </summary>
        public static void CopyRegistryData(RegistryKey src, RegistryKey dst)
        {
            try
            {
                Logger.WriteToLog("CopyRegistryData");
                foreach (string name in src.GetValueNames())
                {
                    // Passing GetValueKind keeps types such as DWORD, ExpandString or MultiString;
                    // without it SetValue would pick a type from the .NET object.
                    dst.SetValue(name, src.GetValue(name), src.GetValueKind(name));
                }

                foreach (string key in src.GetSubKeyNames())
                {
                    using (RegistryKey skey = src.OpenSubKey(key))
                    {
                        RegistryKey newkey = dst.CreateSubKey(key);
                        // Each level has its own catch, so a failure inside one subtree is logged
                        // there and the parent goes on with its next subkey.
                        CopyRegistryData(skey, newkey);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("(CopyRegistryData)Exception copying data to registry: " + ex.Message);
            }
        }
        /// <summary>
        /// Libraries are installed only on a fresh or repair run; either update mode flag turns
        /// this off.
        /// </summary>
        public static bool CheckIfLibInstallRequire()
        {
            if (GlobalVariables.bUpdateMode || GlobalVariables.bManualUpdateMode)
                return false;
            return true;
        }
        /// <summary>
        /// Runs the library configuration executable hidden and waits for it to finish. It maps the
        /// exit code to a user message in strOrLibraryRunErrorMessage and returns true only for
        /// exit code 0.
        /// </summary>
        public static bool LaunchLibConfigExe(string strLibExePath, string strLibExeArg)
        {
            bool bLibCopied = false;
            try
            {
                System.Diagnostics.ProcessStartInfo libconfigProcInfo = new System.Diagnostics.ProcessStartInfo();
                libconfigProcInfo.FileName = strLibExePath;
                libconfigProcInfo.Arguments = strLibExeArg;
                // Runs the tool from its own folder, so relative paths it uses resolve next to the
                // executable.
                libconfigProcInfo.WorkingDirectory = Path.GetDirectoryName(strLibExePath);
                libconfigProcInfo.CreateNoWindow = true;
                libconfigProcInfo.WindowStyle = ProcessWindowStyle.Hidden;
                Logger.WriteToLog("Starting process: " + strLibExePath + " with argument: " + strLibExeArg);
                Process libconfigProc = Process.Start(libconfigProcInfo);
                //Wait for the exit step to get over
                libconfigProc.WaitForExit();

                int iRetVal = libconfigProc.ExitCode;
                Logger.WriteToLog("orLibraryDownLoad.exe returned : " + iRetVal);

                // Codes -1, 1 and 2 all store the same "could not be configured" text and differ
                // only in the log line. Any other code leaves the message as it was and returns
                // false.
                switch (iRetVal)
                {
                    case -1:
                        {
                            Logger.WriteToLog("Installation has completed but libraries could not be configured");
                            GlobalVariables.strOrLibraryRunErrorMessage = "Installation has completed but libraries could not be configured. Run the installer again aur launch Capture to install the libraries.";
                            break;
                        }
                    case 0:
                        {
                            bLibCopied = true;
                            Logger.WriteToLog("Library Installation completed successfully.");
                            GlobalVariables.strOrLibraryRunErrorMessage = "Library Installation completed successfully.";
                            break;
                        }
                    case 1:
                        {
                            Logger.WriteToLog("Installation has completed but libraries could not be downloaded.");
                            GlobalVariables.strOrLibraryRunErrorMessage = "Installation has completed but libraries could not be configured. Run the installer again aur launch Capture to install the libraries.";
                            break;
                        }
                    case 2:
                        {
                            Logger.WriteToLog("Installation has completed but libraries could not be configured.");
                            GlobalVariables.strOrLibraryRunErrorMessage = "Installation has completed but libraries could not be configured. Run the installer again aur launch Capture to install the libraries.";
                            break;
                        }

                }
            }
            catch (Exception except)
            {
                Logger.WriteToLog("Exception occured in LaunchLibConfigExe()");
                Logger.WriteToLog(except.Message);
                // A launch failure, for example a missing executable, counts as not copied and
                // stores a shorter message.
                bLibCopied = false;
                GlobalVariables.strOrLibraryRunErrorMessage = "Installation has completed but libraries could not be configured.";
            }
            return bLibCopied;
        }


        /// <summary>
        /// Decides whether the library executable must run by comparing a minimum version with the
        /// installed DisplayVersion. Returns true only when the minimum sorts above the installed
        /// version. Any exception gives false.
        /// </summary>
        public static bool CheckIfLibExeRunningRequired()
        {
            bool bRunLibExe = false;
            try
            {
                string strInstalledVersion = String.Empty;
                string strLibFirstInstall_LatestVersion = string.Empty;

                strInstalledVersion = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}", "DisplayVersion", null);

                // will try to read if env var set already it is present in the machine
                strLibFirstInstall_LatestVersion = System.Environment.GetEnvironmentVariable("LibFirstInstall_LatestVersion");
                // The environment variable wins. The URL file is read only when the variable is
                // unset or empty, and ReadURLFile returns false on success, which is why the log
                // line sits on the negated call.
                if (!String.IsNullOrEmpty(strLibFirstInstall_LatestVersion))
                    Logger.WriteToLog("Setting minimum version required to run lib exe from environment variable");
                // If env var is not set already, then will fetch from URLs file
                else if (!ReadURLFile(GlobalVariables.URL_FILE_DRIVE_PATH, "LibFirstInstall_LatestVersion", ref strLibFirstInstall_LatestVersion))
                    Logger.WriteToLog("Setting minimum version required to run lib exe from URLs file");


                // If neither source gives a value, the variable is still null, so Trim throws and
                // the catch returns false.
                strLibFirstInstall_LatestVersion = strLibFirstInstall_LatestVersion.Trim();
                Logger.WriteToLog("LibFirstInstall_LatestVersion = " + strLibFirstInstall_LatestVersion);

                // Culture-aware string comparison, not numeric. A null installed version sorts
                // below any string, so when no install is recorded, any value read gives a
                // positive result and the method returns true.
                int iCompareVersion = string.Compare(strLibFirstInstall_LatestVersion, strInstalledVersion);

                if (iCompareVersion > 0)
                {
                    bRunLibExe = true;
                    Logger.WriteToLog("Library exe running required.");
                }
            }
            catch (Exception exp)
            {
                Logger.WriteToLog("Exception occured in CheckIfLibExeRunningRequired()");
                Logger.WriteToLog(exp.Message);
                bRunLibExe = false;
            }
            return bRunLibExe;
        }

        /// <summary>
        /// Sets bManualUpdateMode when the RELEASE_VERSION in the server XML sorts above the
        /// installed DisplayVersion. It never clears the flag, and it changes nothing when the
        /// product is not installed or the XML cannot be read.
        /// </summary>
        public static void CheckIfManualUpdate()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                XmlTextReader xmlReader = null;
                // With no server path the document stays empty. SelectSingleNode then returns null
                // and .InnerText throws, and the catch below only logs it.
                if (!string.IsNullOrEmpty(GlobalVariables.DownloadServerPath))
                    xmlReader = XMLProcessing.GetXMLData(GlobalVariables.XML_FILE_PATH, string.Empty, string.Empty);
                if (xmlReader != null)
                {
                    xmlDoc.Load(xmlReader);
                }
                string strReleaseVersion = xmlDoc.SelectSingleNode("descendant::RELEASE_VERSION").InnerText;
                string strInstalledVersion = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}", "DisplayVersion", null);
                Logger.WriteToLog("ReleaseVersion in XML: " + strReleaseVersion + " InstalledVersion on system: " + strInstalledVersion);
                // No recorded version means a fresh install, which is neither an update nor a
                // repair.
                if (!string.IsNullOrEmpty(strInstalledVersion))
                {
                    // Example: release "17.4.2" against installed "17.4.1" compares positive, so
                    // manual update mode is switched on.
                    int iCompareVersion = string.Compare(strReleaseVersion, strInstalledVersion);
                    if (iCompareVersion > 0)
                    {
                        GlobalVariables.bManualUpdateMode = true;
                        Logger.WriteToLog("Manual update mode");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception Occured while reading xml for ReleaseVersion: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns null, not an empty string, when the Uninstall key or its DisplayVersion value is
        /// absent; GetValue returns null when the key is missing.
        /// </summary>
        public static string GetInstalledVersion()
        {
            string strInstalledVersion = string.Empty;
            try
            {
                strInstalledVersion = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}", "DisplayVersion", null);
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception Occured while getting display version from registry " + ex.Message);
            }
            return strInstalledVersion;
        }

        /// <summary>
        /// Same XML and registry reads as CheckIfManualUpdate, but true only when the release
        /// version and the installed version are equal strings. Any read failure gives false.
        /// </summary>
        public static bool CheckIfRepairModeInstall()
        {
            bool bIfRepairMode = false;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                XmlTextReader xmlReader = null;
                if (!string.IsNullOrEmpty(GlobalVariables.DownloadServerPath))
                    xmlReader = XMLProcessing.GetXMLData(GlobalVariables.XML_FILE_PATH, string.Empty, string.Empty);
                if (xmlReader != null)
                {
                    xmlDoc.Load(xmlReader);
                }
                string strReleaseVersion = xmlDoc.SelectSingleNode("descendant::RELEASE_VERSION").InnerText;
                string strInstalledVersion = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}", "DisplayVersion", null);
                Logger.WriteToLog("ReleaseVersion in XML: " + strReleaseVersion + " InstalledVersion on system: " + strInstalledVersion);
                if (!string.IsNullOrEmpty(strInstalledVersion))
                {
                    int iCompareVersion = string.Compare(strReleaseVersion, strInstalledVersion);
                    if (iCompareVersion == 0)
                    {
                        bIfRepairMode = true;
                        Logger.WriteToLog("Repair mode");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception Occured while reading xml for ReleaseVersion: " + ex.Message);
            }
            return bIfRepairMode;
        }

        /// <summary>
        /// True when Windows has a file rename or delete queued for the next reboot whose path
        /// contains the target installation directory.
        /// </summary>
        public static bool CheckForRebootPendingStatus()
        {
            // PendingFileRenameOperations is a multi-string value, so it comes back as string[]. A
            // missing value yields the String.Empty default, which "as string[]" turns into null.
            var regValues = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager", "PendingFileRenameOperations", String.Empty) as string[];
            if (regValues != null)
            {
                foreach (var entry in regValues)
                {
                    if (!string.IsNullOrEmpty(entry))
                    {
                        // Matched as a case-sensitive substring, so an entry stored with a path
                        // prefix still matches as long as TARGET_DIR_PATH appears as written.
                        if (entry.Contains(GlobalVariables.TARGET_DIR_PATH))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tests write access by creating a randomly named file in the folder. Any exception,
        /// including a folder that does not exist, gives false.
        /// </summary>
        public static bool CheckIfUserHasWritePermissions(string folderPath)
        {
            try
            {
                // DeleteOnClose removes the probe file when the using block disposes the stream,
                // and the 1-byte buffer keeps the probe as small as possible.
                using (FileStream fs = File.Create(
                    Path.Combine(
                        folderPath,
                        Path.GetRandomFileName()
                    ),
                    1,
                    FileOptions.DeleteOnClose)
                )
                { }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null for a root path such as "C:\" and throws on a path with invalid characters.
        /// </summary>
        public static string GetDirectoryFromFilePath(string filePath)
        {
            return Path.GetDirectoryName(filePath);
        }

        /// <summary>
        /// Opens the help URL through the shell, so the default browser handles it.
        /// </summary>
        public static void LaunchInstallationHelp()
        {
            try
            {
                Process.Start(GlobalVariables.INSTALLATION_HELP_URL);
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Error in launching Instalalltion Help: " + ex.Message);
            }
        }

        public static void LaunchSystemRequirement()
        {
            try
            {
                Process.Start(GlobalVariables.SYSTEM_REQUIREMENT_URL);
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Error in launching System Requirement: " + ex.Message);
            }
        }

        /// <summary>
        /// The window is created outside the try, so an exception from its constructor reaches the
        /// caller; only a failure in Show is logged. The other Launch...Dlg methods follow the same
        /// pattern.
        /// </summary>
        public static void LaunchBasicSettingsDlg()
        {
            BasicSettings basicSettingsDlg = new BasicSettings();
            try
            {
                basicSettingsDlg.Show();
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Error Launching Basic Settings dialog: " + ex.Message);
            }
        }

        /// <summary>
        /// GetFullPath converts file URI LocalPath to windows style and returns full path taking care of '..'
        /// Remove Any ending directory separators
        /// Upper case for insensitive comparisons
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string NormalizePath(string path)
        {
            // Example: "C:\Temp\a\..\b\" becomes "C:\TEMP\B". A relative path cannot be parsed as
            // a Uri and throws UriFormatException.
            return Path.GetFullPath(new Uri(path).LocalPath)
                       .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                       .ToUpperInvariant();
        }
        /// <summary>
        /// Shows the installation progress window without waiting for it to close.
        /// </summary>
        public static void LaunchInstallationDlg()
        {
            InstallingWindow installingWindow = new InstallingWindow();
            try
            {
                installingWindow.Show();
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Error Launching Installation dialog: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the download window, then starts the download on it, so the window is visible
        /// before downloading begins.
        /// </summary>
        public static void LaunchDownloadingMediaDlg()
        {
            DownloadingMediaDlg dlgDownload = new DownloadingMediaDlg();
            try
            {
                dlgDownload.Show();
                dlgDownload.StartDownloading();
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Error Launching Installation dialog: " + ex.Message);
            }
        }
        /// <summary>
        /// Shows the authentication window without waiting for it to close.
        /// </summary>
        public static void LaunchAuthWindowDlg()
        {
            AuthWindow authWindow = new AuthWindow();
            try
            {
                authWindow.Show();
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Error Launching Auth Window dialog: " + ex.Message);
            }
        }
        /// <summary>
        /// Shows the license agreement window without waiting for it to close.
        /// </summary>
        public static void LaunchLicenseAgreementDlg()
        {
            LicenseAgreementDlg dlgLicenseAgreement = new LicenseAgreementDlg();
            try
            {
                dlgLicenseAgreement.Show();
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Error Launching License Agreement dialog: " + ex.Message);
            }
        }
        /// <summary>
        /// Shows the final window of the installation without waiting for it to close.
        /// </summary>
        public static void LaunchInstallationFinishDlg()
        {
            InstallationFinishDlg dlgInstallationFinish = new InstallationFinishDlg();
            try
            {
                dlgInstallationFinish.Show();
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Error Launching Installation Finish dialog: " + ex.Message);
            }
        }

        /// <summary>
        /// Reports whether the current user can act as an administrator. It checks role membership
        /// first, then, on Windows versions with UAC, it checks the token's elevation type.
        /// </summary>
        public static bool IsUserAdmin()
        {
            WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
            if (windowsIdentity == null)
            {
                // This throw is outside the try, so it reaches the caller instead of becoming
                // false.
                throw new InvalidOperationException("Couldn't get the current user identity");
            }
            
            WindowsPrincipal windowsPrincipal = new WindowsPrincipal(windowsIdentity);

            // Check if this user has the Administrator role. If they do, return immediately.
            // If UAC is on, and the process is not elevated, then this will actually return false.
            if (windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                return true;
            }


            // If we're not running in Vista onwards, we don't have to worry about checking for UAC.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version.Major < 6)
            {
                // Operating system does not support UAC; skipping elevation check.
                return false;
            }


            // The elevation type is returned as a 32-bit enum value, so a 4-byte buffer is enough;
            // the same variable then receives the byte count actually written.
            int tokenInfLength = Marshal.SizeOf(typeof(int));
            IntPtr tokenInformation = Marshal.AllocHGlobal(tokenInfLength);

            try
            {
                // Get the current token handle.
                IntPtr tokenHandle = windowsIdentity.Token;
                bool result = GetTokenInformation(tokenHandle, TokenInformationClass.TokenElevationType, tokenInformation, tokenInfLength, out tokenInfLength);

                if (!result)
                {
                    Exception exception = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
                    throw new InvalidOperationException("Couldn't get token information", exception);
                }


                // The buffer holds one int, which is cast straight to the managed enum.
                TokenElevationType elevationType = (TokenElevationType)Marshal.ReadInt32(tokenInformation);

                // A split token gives true whether or not the process is elevated. A token that is
                // not split, or any unknown value, gives false.
                switch (elevationType)
                {
                    case TokenElevationType.TokenElevationTypeDefault:
                        // TokenElevationTypeDefault - User does not have a split token
                        return false;
                    case TokenElevationType.TokenElevationTypeFull:
                        // TokenElevationTypeFull - User has a split token, and the process is running elevated
                        return true;
                    case TokenElevationType.TokenElevationTypeLimited:
                        // TokenElevationTypeLimited - User has a split token, but the process is not running elevated
                        return true;
                    default:
                        return false;
                }
            }
            catch (Exception exp)
            {
                Logger.WriteToLog("Unable to check for admin privileges. Error is : " + exp.Message);
                Logger.WriteToLog("Stack Trace for exception is : " + exp.StackTrace);
                return false;
            }
            finally
            {
                // make sure we always release the memory allocated by Marshal.AllocHGlobal
                if (tokenInformation != IntPtr.Zero)
                    Marshal.FreeHGlobal(tokenInformation);
            }
        }

        /// <summary>
        /// Checks by name whether the current account is a member of the local Administrators
        /// group. Any exception gives false.
        /// </summary>
        public static bool IsUserAdministratorOnMachine()
        {
            bool bIsUserAdministrator = false;
            try
            {
                Logger.WriteToLog("IsUserAdministratorOnMachine()");
                string strUserName = WindowsIdentity.GetCurrent().Name;
                Logger.WriteToLog("User Name = " + strUserName);
                strUserName = strUserName.Split('\\')[1];
                List<string> adminsList = GetLocalAdministratorsNames();
                Logger.WriteToLog("Number of accounts with administrative privileges  = " + adminsList.Count);
                foreach (string account in adminsList)
                {
                    Logger.WriteToLog("Account = " + account);
                    // Exact, case-sensitive comparison with the member names. The loop keeps going
                    // after a match only to log every account.
                    if (account == strUserName)
                        bIsUserAdministrator = true;
                }
            }
            catch (Exception exp)
            {
                Logger.WriteToLog("IsUserAdministratorOnMachine: " + exp.Message);
            }
            return bIsUserAdministrator;
        }

        /// <summary>
        /// Lists the direct members of the local Administrators group through the WinNT directory
        /// provider. An error partway through returns the names gathered so far.
        /// </summary>
        public static List<string> GetLocalAdministratorsNames()
        {
            Logger.WriteToLog("GetLocalAdministratorsNames()");
            List<String> members = new List<String>();
            try
            {
                Logger.WriteToLog("Reading Directory Entry : WinNT://" + Environment.MachineName);
                var root = new DirectoryEntry("WinNT://" + Environment.MachineName);
                Logger.WriteToLog("Reading Administrator System Identifier");
                // The group is found by its well-known SID and not by name, because the group name
                // is localized.
                string strSidAdmin = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null).ToString();
                Logger.WriteToLog("Administrator System Identifier = " + strSidAdmin);
                Logger.WriteToLog("Reading Localized admin account");
                string name = new SecurityIdentifier(strSidAdmin).Translate(typeof(NTAccount)).ToString();
                Logger.WriteToLog("Localized Admin = " + name);
                // Translate returns "BUILTIN\<name>", but the machine's directory children are
                // named without that prefix.
                name = name.Replace(@"BUILTIN\", "");
                Logger.WriteToLog("Replacing BUILTIN Admin= " + name);
                Logger.WriteToLog("Finding admin groups");
                var group = root.Children.Find(name, "group");
                Logger.WriteToLog("Invoking members on admin group");
                // Calls the group's "members" method through the directory provider; the result is
                // enumerated as IEnumerable below.
                var grpMembers = group.Invoke("members", null);

                Logger.WriteToLog("Retrieving users with admin privileges");
                foreach (var member in (IEnumerable)grpMembers)
                {
                    Logger.WriteToLog("Searching directrory entry for group member " + member.ToString());
                    DirectoryEntry entry = new DirectoryEntry(member);
                    Logger.WriteToLog("Finding member SID");
                    // The SID is only written to the log; members are matched by Name.
                    string strSID = GetTextualSID(entry);
                    Logger.WriteToLog("Member name = " + entry.Name + " SID = " + strSID);
                    members.Add(entry.Name);
                }
            }
            catch (Exception exp)
            {
                Logger.WriteToLog("Exception occured in GetLocalAdministratorsNames()" + exp.Message);
                Logger.WriteToLog("Stack Trace for exception is " + exp.StackTrace);
            }
            Logger.WriteToLog("Admins count = " + members.Count);
            return members;
        }

        /// <summary>
        /// Reads a directory entry's binary objectSID and returns it in text form, or an empty
        /// string when anything fails, for example when the property is missing and sid is null.
        /// </summary>
        private static string GetTextualSID(System.DirectoryServices.DirectoryEntry objGroup)
        {
            string SSid = string.Empty;
            try
            {
                byte[] sid = objGroup.Properties["objectSID"].Value as byte[];
                IntPtr psSID = Marshal.AllocHGlobal(sid.Length);
                SSid = "";
                Marshal.Copy(sid, 0, psSID, sid.Length);
                // The unmanaged copy exists because the native conversion takes a pointer and
                // cannot read the managed byte array.
                ConvertSidToStringSid(psSID, out SSid);
                Marshal.FreeHGlobal(psSID);
            }
            catch (Exception exp)
            {
                Logger.WriteToLog("An exception occured while getting textual SID : " + exp.Message);
                Logger.WriteToLog("Stack Trace for exception is " + exp.StackTrace);
            }
            return SSid;
        }

        /// <summary>
        /// Role membership only, with no elevation check. Under UAC this reflects whether the
        /// current process token carries the Administrators role.
        /// </summary>
        public static bool CheckIfUserIsAdministrator()
        {
            using (WindowsIdentity id = WindowsIdentity.GetCurrent())
            {
                WindowsPrincipal p = new WindowsPrincipal(id);
                return p.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Copies the running executable into the install folder as Uninstall.exe, adds its config
        /// file when one is not already there, and rewrites the registered UninstallString to call
        /// that copy.
        /// </summary>
        public static void PrepareUninstallation()
        {
            string strInstallationUninstallExePath = string.Empty;
            try
            {
                Logger.WriteToLog("PrepareUninstallation");
                strInstallationUninstallExePath = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}",
                                                                    "UninstallString", String.Empty);
                if (!string.IsNullOrEmpty(strInstallationUninstallExePath))
                {
                    // Example: "\"C:\X\installsetup.exe\" /args" gives quotes at 0 and 22. The
                    // text between them is the executable path, and its folder becomes
                    // strInstallDir.
                    int iIndexOfFirstQuote = strInstallationUninstallExePath.IndexOf("\"");
                    int iIndexOfNextQuote = strInstallationUninstallExePath.IndexOf("\"", iIndexOfFirstQuote + 1);
                    string strInstallDir = Path.GetDirectoryName(strInstallationUninstallExePath.Substring(iIndexOfFirstQuote + 1, iIndexOfNextQuote - iIndexOfFirstQuote - 1));
                    // CodeBase is a file URI; LocalPath turns it into an ordinary file system
                    // path.
                    string strLocalPath = new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath;
                    // File.Copy without overwrite fails when the target exists, so any older copy
                    // is deleted first. Deleting a file that does not exist does not throw.
                    File.Delete(Path.Combine(strInstallDir, "Uninstall.exe"));
                    File.Copy(strLocalPath, Path.Combine(strInstallDir, "Uninstall.exe"));
                    Logger.WriteToLog("strLocalPath: " + strLocalPath);

                    string strConfigFileToCopy = Path.Combine(strInstallDir, "Uninstall.exe.config");
                    // An existing config is kept, so settings already in the install folder
                    // survive later runs.
                    if (!File.Exists(strConfigFileToCopy))
                    {
                        string strCacheFolder = Path.GetDirectoryName(strLocalPath);
                        string strLocalConfigPath = Path.Combine(strCacheFolder, "MelleTor.exe.config");
                        File.Copy(strLocalConfigPath, Path.Combine(strInstallDir, "Uninstall.exe.config"));
                        Logger.WriteToLog("strLocalConfigPath: " + strLocalConfigPath);
                    }
                    // Only the executable name changes; the quoting and arguments of the command
                    // stay as they were.
                    strInstallationUninstallExePath = strInstallationUninstallExePath.Replace("installsetup.exe", "Uninstall.exe");
                    Logger.WriteToLog("strCachedLocForFV174Installer: " + strInstallationUninstallExePath);

                    //open a registry key to store the value           
                    Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}",
                                                                "UninstallString", strInstallationUninstallExePath);
                }
            }
            catch (Exception exp)
            {
                Logger.WriteToLog(exp.Message);
            }
        }

        /// <summary>
        /// True when a DisplayVersion exists for the GUID in HKEY_CURRENT_USER or
        /// HKEY_LOCAL_MACHINE, checking the normal and Wow6432Node views of each.
        /// </summary>
        public static bool CheckIfProductIsInstalled(string guid)
        {
            string strDisplayVersion = null;
            strDisplayVersion = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\" + guid, "DisplayVersion", null);
            if (string.IsNullOrEmpty(strDisplayVersion))
                strDisplayVersion = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + guid, "DisplayVersion", null);
            // This tests for null, so an empty DisplayVersion still counts as an entry, unless the
            // Wow6432Node lookup that an empty value triggers returns null.
            bool bHKCUEntry = strDisplayVersion != null;

            strDisplayVersion = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Uninstall\" + guid, "DisplayVersion", null);
            if (string.IsNullOrEmpty(strDisplayVersion))
                strDisplayVersion = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + guid, "DisplayVersion", null);
            bool bHKLMEntry = strDisplayVersion != null;

            if (!bHKCUEntry)
            {
                return bHKLMEntry;
            }

            return true;
        }

        /// <summary>
        /// Uses the drive letter of SystemRoot. For example, "C:\Windows" gives "C:" followed by a
        /// fixed folder path.
        /// </summary>
        public static string GetDefaultInstallationDirectory()
        {
            string strSystemRoot = Environment.GetEnvironmentVariable("SystemRoot");
            return strSystemRoot[0] + ":\\Cadence\\PSpiceTI";
        }
        /// <summary>
        /// Same system-drive rule as GetDefaultInstallationDirectory, with a different fixed
        /// folder.
        /// </summary>
        public static string GetDefaultHomeDirectory()
        {
            string strSystemRoot = Environment.GetEnvironmentVariable("SystemRoot");
            return strSystemRoot[0] + ":\\cds_spb_home";
        }

        /// <summary>
        /// True only when the drive of TARGET_DIR_PATH is ready and has more free space than four
        /// times MediaSize, read as megabytes.
        /// </summary>
        public static bool CheckIfDriveHasEnoughSpace()
        {
            Logger.WriteToLog("Checking for memory space");
            // getting the drive name for selected installation directory
            string selectedDirectoryDrive = GlobalVariables.TARGET_DIR_PATH.Substring(0, 3);
            // The first three characters, such as "D:\", match DriveInfo.Name exactly. A target
            // given as a UNC path or in lower case matches no drive and gives false.
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in allDrives)
            {
                if (drive.Name == selectedDirectoryDrive && drive.IsReady)
                {
                    // Example: MediaSize 500 needs more than 500 × 4 × 1,048,576 = 2,097,152,000
                    // bytes free.
                    if (drive.AvailableFreeSpace > GlobalVariables.MediaSize * 4.0 * (1024 * 1024))
                    {
                        Logger.WriteToLog("Memory space available");
                        return true;
                    }
                }
            }
            Logger.WriteToLog("Enough Memory space is not available to install");
            return false;
        }

        /// <summary>
        /// Builds the answer file for an unattended setup run. Values go into a "State" and a
        /// "Data" section, and the file's path is stored in INI_FILE_PATH. bIsSilentIniCreated
        /// reports success.
        /// </summary>
        public static void CreateSilentINIFile()
        {
            Dictionary<string, string> generalDetailsKeyVal = new Dictionary<string, string>();
            generalDetailsKeyVal.Add("TargetDir", GlobalVariables.TARGET_DIR_PATH);
            Logger.WriteToLog("Target Dir: " + GlobalVariables.TARGET_DIR_PATH);

            // Uninstall mode asks for a full removal; every other mode asks for a repair of the
            // existing installation.
            if (GlobalVariables.bUninstallationMode)
                generalDetailsKeyVal.Add("OnMaintenance", "REMOVEALL");
            else
                generalDetailsKeyVal.Add("OnMaintenance", "REPAIR");

            generalDetailsKeyVal.Add("ALLUSERS", "NO");

            if (GlobalVariables.bIKnowBest)
                generalDetailsKeyVal.Add("IKNOWBEST", "YES");
            else
                generalDetailsKeyVal.Add("IKNOWBEST", "NO");

            Dictionary<string, string> dataDetailsKeyVal = new Dictionary<string, string>();
            dataDetailsKeyVal.Add("WorkingDir", GlobalVariables.HOME_DIR_PATH);
            Logger.WriteToLog("Working Dir: " + GlobalVariables.HOME_DIR_PATH);

            // This key goes into the State dictionary, so it is written under [State], not under
            // [Data] with WorkingDir.
            if (GlobalVariables.bSetCDSHomeEnVar)
                generalDetailsKeyVal.Add("SET_CDS_HOME", "Y");
            else
                generalDetailsKeyVal.Add("SET_CDS_HOME", "N");

            try
            {
                string path = Path.Combine(Path.Combine(Environment.GetEnvironmentVariable("APPDATA"),
                                                        "Cadence\\PspiceTIInstall\\"),
                                                        "silentinstall-TI.ini");
                // A folder that does not exist also fails the probe, so the file then goes to the
                // temp folder.
                if (!CheckIfUserHasWritePermissions(GetDirectoryFromFilePath(path)))
                {
                    path = Path.Combine(Environment.GetEnvironmentVariable("temp"), "silentinstall-TI.ini");
                }

                // WritePrivateProfileString merges into an existing file, so the old file is
                // deleted to keep stale keys from an earlier run out of it.
                if (File.Exists(path))
                    File.Delete(path);
                GlobalVariables.INI_FILE_PATH = path;
                // Holding the shared lock serializes these writes with any other code that locks
                // LogWriteLock.
                lock (LogWriteLock)
                {
                    foreach (KeyValuePair<string, string> generalKeyVal in generalDetailsKeyVal)
                    {
                        WritePrivateProfileString("State", generalKeyVal.Key, generalKeyVal.Value, path);
                    }

                    foreach (KeyValuePair<string, string> dataKeyVal in dataDetailsKeyVal)
                    {
                        WritePrivateProfileString("Data", dataKeyVal.Key, dataKeyVal.Value, path);
                    }
                }
                Logger.WriteToLog("Silent ini file created");
                // The profile call's return value is not checked, so this flag means only that no
                // exception was thrown.
                GlobalVariables.bIsSilentIniCreated = true;
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception while writing INI file: " + ex.Message);
                GlobalVariables.bIsSilentIniCreated = false;
            }
        }

        /// <summary>
        /// Loads the slideshow images and the text lists that the setup windows show, and records
        /// their counts. It resets ProductGraphicsIndex to 0 and replaces all the lists, so calling
        /// it again starts from a clean state.
        /// </summary>
        public static void InitializeProductGraphicsImage()
        {
            GlobalVariables.resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            GlobalVariables.ProductGraphicsIndex = 0;
            // The old list is cleared before it is replaced, so any code still holding a reference
            // to it sees an empty list.
            if (GlobalVariables.productGraphics != null)
                GlobalVariables.productGraphics.Clear();
            GlobalVariables.productGraphics = new List<BitmapSource>();
            foreach (string resource in GlobalVariables.resources)
            {
                // Every embedded resource whose name contains this substring is loaded as an
                // image, in manifest order.
                if (resource.Contains("bbrd"))
                    GlobalVariables.productGraphics.Add(GetSourceForOnRender(resource));
            }
            GlobalVariables.productDescHeader = new List<string>();
            GlobalVariables.productDescText = new List<string>();
            GlobalVariables.productDescURL = new List<string>();
            GlobalVariables.productDescTextURL = new List<string>();
            GlobalVariables.preparingText = new List<string>();

            // Five variants that differ only in their trailing dots, so PreparingIndexMax ends up
            // as 5.
            if (!GlobalVariables.bUninstallationMode)
            {
                GlobalVariables.preparingText.Add("Preparing Installation. This might take a few minutes.");
                GlobalVariables.preparingText.Add("Preparing Installation. This might take a few minutes. .");
                GlobalVariables.preparingText.Add("Preparing Installation. This might take a few minutes. . .");
                GlobalVariables.preparingText.Add("Preparing Installation. This might take a few minutes. . . .");
                GlobalVariables.preparingText.Add("Preparing Installation. This might take a few minutes. . . . .");
            }
            else
            {
                GlobalVariables.preparingText.Add("Preparing Uninstallation. This might take a few minutes.");
                GlobalVariables.preparingText.Add("Preparing Uninstallation. This might take a few minutes. .");
                GlobalVariables.preparingText.Add("Preparing Uninstallation. This might take a few minutes. . .");
                GlobalVariables.preparingText.Add("Preparing Uninstallation. This might take a few minutes. . . .");
                GlobalVariables.preparingText.Add("Preparing Uninstallation. This might take a few minutes. . . . .");
            }

            // Header, text, link text and URL are parallel lists that share indexes 0 to 2, so
            // entries must be added or removed in all four together.
            GlobalVariables.productDescHeader.Add("Tutorial Videos");
            GlobalVariables.productDescHeader.Add("Forums");
            GlobalVariables.productDescHeader.Add("PSpice");

            GlobalVariables.productDescText.Add("View the comprehensive library of PSpice for TI tutorial videos to explore the PSpice environment.\n");
            GlobalVariables.productDescText.Add("Learn from and share your knowledge with other PSpice for TI and PSpice users from around the globe.\n");
            GlobalVariables.productDescText.Add("PSpice - the preferred circuit simulation tool for electronic product development since its debut in 1984\n");

            GlobalVariables.productDescTextURL.Add("Watch Video Tutorials");
            GlobalVariables.productDescTextURL.Add("Join the Community");
            GlobalVariables.productDescTextURL.Add("Learn More About PSpice");

            GlobalVariables.productDescURL.Add("https://www.simulator-site.example/tutorial-videos");
            GlobalVariables.productDescURL.Add("https://www.simulator-site.example/forums");
            GlobalVariables.productDescURL.Add("https://www.simulator-site.example/");

            // Maximum values are counts, so valid indexes run from 0 to count minus 1; with three
            // descriptions, ProductTextIndexMax is 3.
            GlobalVariables.ProductGraphicsIndexMax = GlobalVariables.productGraphics.Count;
            GlobalVariables.ProductTextIndexMax = GlobalVariables.productDescText.Count;
            GlobalVariables.PreparingIndexMax = GlobalVariables.preparingText.Count;
        }

        /// <summary>
        /// Decodes an embedded image resource into a BitmapImage. A missing resource gives a null
        /// stream, and initialisation then fails.
        /// </summary>
        public static BitmapSource GetSourceForOnRender(string imageResourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();

            BitmapImage img = new BitmapImage();
            using (System.IO.Stream stream = asm.GetManifestResourceStream(imageResourceName))
            {
                img.BeginInit();
                img.StreamSource = stream;
                // OnLoad decodes the whole image during EndInit, which is what lets the stream be
                // disposed before the image is used.
                img.CacheOption = BitmapCacheOption.OnLoad;
                img.EndInit();
            }
            return img;
        }

        /// <summary>
        /// Returns the MD5 hash of a file's bytes as 32 lowercase hex characters. A missing or
        /// locked file throws to the caller.
        /// </summary>
        public static string GetFileChecksum(string filePath)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(filePath))
                {
                    // BitConverter gives "9E-10-7D-..."; removing the dashes and lower-casing
                    // gives "9e107d...".
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
                }
            }
        }
        /// <summary>
        /// Removes the fixed folders and files listed in the class fields, then the setup log files
        /// that match two patterns, all inside TARGET_DIR_PATH.
        /// </summary>
        public static void DeleteInstallationDir()
        {
            try
            {
                Logger.WriteToLog("deleting contents from installation directory " + GlobalVariables.TARGET_DIR_PATH);
                Logger.WriteToLog("Target Directory: " + GlobalVariables.TARGET_DIR_PATH);
                int iIndex = 0;
                for (iIndex = 0; iIndex < UninstallFolderNames.Length; iIndex++)
                {
                    // DeleteDirectory and DeleteFile catch only IOException, so an access-denied
                    // error reaches the catch here and skips every item that follows.
                    DeleteDirectory(GlobalVariables.TARGET_DIR_PATH + "\\" + UninstallFolderNames[iIndex], true);
                }

                for (iIndex = 0; iIndex < UninstallFileNames.Length; iIndex++)
                {
                    DeleteFile(GlobalVariables.TARGET_DIR_PATH + "\\" + UninstallFileNames[iIndex]);
                }
                // Only the top level of the target folder is searched for these log files.
                string strFileFilter = "InstLogSpb*.txt";
                string[] files = Directory.GetFiles(GlobalVariables.TARGET_DIR_PATH, strFileFilter);
                foreach (string file in files)
                {
                    DeleteFile(file);
                }
                strFileFilter = "UnAttendStat*.txt";
                files = Directory.GetFiles(GlobalVariables.TARGET_DIR_PATH, strFileFilter);
                foreach (string file in files)
                {
                    DeleteFile(file);
                }
            }
            catch (Exception exp)
            {
                Logger.WriteToLog("Exception while deleting the file: " + exp.Message);
            }
        }

        /// <summary>
        /// Clears read-only and other attributes, then deletes the file. An IOException, including
        /// a missing folder, is logged; other exceptions reach the caller.
        /// </summary>
        public static void DeleteFile(string FilePath)
        {
            try
            {
                // File.Delete refuses a read-only file, so the attributes are reset first.
                File.SetAttributes(FilePath, FileAttributes.Normal);
                File.Delete(FilePath);
            }
            catch (IOException ex)
            {
                Logger.WriteToLog("unable to delete file " + FilePath + " Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Clears attributes on the folder and on every file below it, then deletes the folder.
        /// With bRec false, a folder that is not empty fails with IOException, which is logged.
        /// </summary>
        public static void DeleteDirectory(string DirPath, bool bRec)
        {
            try
            {
                DirectoryInfo ParentDir = new DirectoryInfo(DirPath);
                // A folder that does not exist throws DirectoryNotFoundException here; it derives
                // from IOException, so it is logged and not rethrown.
                ParentDir.Attributes = FileAttributes.Normal;

                foreach (FileInfo childFile in ParentDir.GetFiles("*", SearchOption.AllDirectories))
                {
                    childFile.Attributes = FileAttributes.Normal;
                }
                // Only file attributes below the top are reset; read-only subfolders keep their
                // attributes.
                Directory.Delete(DirPath, bRec);
            }
            catch (IOException ex)
            {
                Logger.WriteToLog("unable to delete Dir " + DirPath + " Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Recursively deletes the folder that holds the uninstall executable named in the
        /// registry. A missing or badly formed UninstallString ends in the catch.
        /// </summary>
        public static void DeleteTempFolder()
        {
            try
            {
                String deleteDir = Path.GetDirectoryName(GetUninstallationExePath());
                if (Directory.Exists(deleteDir))
                {
                    Directory.Delete(deleteDir, true);
                }
            }
            catch (Exception exp)
            {
                Logger.WriteToLog("Exception Occured while deleting Temp folder: " + exp.Message);
            }
        }

        /// <summary>
        /// Returns the executable path between the first two double quotes of the registered
        /// UninstallString. It throws when the value has fewer than two quotes, or is empty or
        /// absent.
        /// </summary>
        public static string GetUninstallationExePath()
        {
            string pathToUninstall = string.Empty;

            pathToUninstall = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}",
                                                                    "UninstallString", String.Empty);
            int iIndexOfFirstQuote = pathToUninstall.IndexOf('"');
            int iIndexOfNextQuote = pathToUninstall.IndexOf('"', iIndexOfFirstQuote + 1);
            // Example: "\"C:\App\Uninstall.exe\" -x" gives "C:\App\Uninstall.exe". With no quotes
            // both indexes are -1, and Substring(0, -1) throws.
            pathToUninstall = pathToUninstall.Substring(iIndexOfFirstQuote + 1, iIndexOfNextQuote - iIndexOfFirstQuote - 1);

            return pathToUninstall;
        }
        /// <summary>
        /// Applies the embedded registry script silently so that the product's settings are
        /// removed; any error is logged.
        /// </summary>
        public static void CopyRegFile()
        {
            try
            {
                Logger.WriteToLog("Clearing Registry settings ");
                var content = GetFileContent("MelleTor.Resources.UninstallTI.reg");

                string strWorkingDirInAppData = String.Empty;
                strWorkingDirInAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // The script is written to the roaming AppData folder because regedit has to read
                // it from disk.
                File.WriteAllText(Path.Combine(strWorkingDirInAppData, "UninstallTI.reg"), content);
                // The /s switch imports the file without a confirmation prompt, and WaitForExit
                // makes sure the import is done before the method returns.
                Process p = Process.Start(new ProcessStartInfo()
                {
                    FileName = "regedit.exe",
                    Arguments = "/s " + Path.Combine(strWorkingDirInAppData, "UninstallTI.reg")
                });
                p.WaitForExit();
                Logger.WriteToLog("Cleared Registry settings ");
            }
            catch (Exception exp)
            {
                Logger.WriteToLog("Exception Occured while clearing registry: " + exp.Message);
            }
        }
        /// <summary>
        /// Same import as CopyRegFile for any embedded script. strRegToDelete is the manifest
        /// resource name, and strRegFile is the file name used under AppData.
        /// </summary>
        public static void RemoveRegistryEntry(string strRegToDelete, string strRegFile)
        {
            try
            {
                Logger.WriteToLog("Clearing Registry: " + strRegToDelete);
                var content = GetFileContent(strRegToDelete);
                string strWorkingDirInAppData = String.Empty;
                strWorkingDirInAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                File.WriteAllText(Path.Combine(strWorkingDirInAppData, strRegFile), content);
                Process p = Process.Start(new ProcessStartInfo()
                {
                    FileName = "regedit.exe",
                    Arguments = "/s " + Path.Combine(strWorkingDirInAppData, strRegFile)
                });
                p.WaitForExit();
                Logger.WriteToLog("Cleared Registry settings ");
            }
            catch (Exception exp)
            {
                Logger.WriteToLog("Exception Occured while clearing registry: " + exp.Message);
            }
        }


        /// <summary>
        /// Reads an embedded text resource by its full manifest name. An unknown name gives a null
        /// stream, the StreamReader constructor throws, and the exception reaches the caller.
        /// </summary>
        public static string GetFileContent(string strFileName)
        {
            string strContent = string.Empty;
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(strFileName))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    strContent = reader.ReadToEnd();
                }
            }
            return strContent;
        }

        /// <summary>
        /// Returns the InstallLocation recorded for the GUID in HKEY_CURRENT_USER, trying the
        /// normal view and then Wow6432Node. Returns an empty string, never null, when nothing is
        /// found.
        /// </summary>
        public static string GetInstallDirForProduct(string guid)
        {
            string strInstallDir = string.Empty;
            try
            {
                strInstallDir = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\" + guid, "InstallLocation", null);
                if (string.IsNullOrEmpty(strInstallDir))
                {
                    strInstallDir = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + guid, "InstallLocation", null);
                }
                return strInstallDir == null ? string.Empty : strInstallDir;
            }
            catch (Exception exp)
            {
                Logger.WriteToLog("An exception occured when checking the installation directory from guid" + exp.Message);
                return string.Empty;
            }
        }
        /// <summary>
        /// Media counts as present when installsetup.exe sits in the given folder. It records the
        /// result in bMediaFound and, when present, the media size in MediaSize.
        /// </summary>
        public static bool CheckIfMediaExists(string strSourceDirectory)
        {
            string strProductPackageExePath = strSourceDirectory + "\\installsetup.exe";
            Logger.WriteToLog("strSourceDirectory = " + strSourceDirectory);
            if (!File.Exists(strProductPackageExePath))
            {
                Logger.WriteToLog(strProductPackageExePath + " file does not exist in the hierarchy so launching wrapper in Downloading Mode");
                GlobalVariables.bMediaFound = false;
                return false;
            }

            GlobalVariables.bMediaFound = true;
            DirectoryInfo mediaDir = new DirectoryInfo(strSourceDirectory);
            // Only files directly in the folder are summed, not subfolders. For example, 3 files
            // of 1,048,576 bytes give MediaSize 3.0 (megabytes).
            GlobalVariables.MediaSize = mediaDir.GetFiles().Sum(file => file.Length) / (1024.0 * 1024.0);
            return true;
        }
        /// <summary>
        /// Reads the SIZE node from the server XML into MediaSize. Returns false when the server
        /// path is unset, the node is missing or the number does not parse.
        /// </summary>
        public static bool CalculateMediaSize()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                XmlTextReader xmlReader = null;
                if (!string.IsNullOrEmpty(GlobalVariables.DownloadServerPath))
                    xmlReader = XMLProcessing.GetXMLData(GlobalVariables.XML_FILE_PATH, string.Empty, string.Empty);
                if(xmlReader != null)
                {
                    xmlDoc.Load(xmlReader);
                }
                string strMediaSize = xmlDoc.SelectSingleNode("descendant::SIZE").InnerText;
                int iLength = strMediaSize.Length;
                // Drops the last two characters, a unit suffix, so "1200MB" becomes 1200. Text
                // shorter than two characters throws, and the catch returns false.
                strMediaSize = strMediaSize.Substring(0, iLength - 2);
                GlobalVariables.MediaSize = Convert.ToInt64(strMediaSize);
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception Occured while reading xml for media size: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the product's Start Menu folder for the current user only; shortcuts for all
        /// users are not touched.
        /// </summary>
        public static void RemoveStartMenuShortcuts()
        {
            string strPerUserStartMenuFolder = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            Logger.WriteToLog("strPerUserStartMenuFolder: " + strPerUserStartMenuFolder);
            if (strPerUserStartMenuFolder != null && Directory.Exists(strPerUserStartMenuFolder))
            {
                DeleteStartMenuEntries(strPerUserStartMenuFolder);
            }
        }
        private static void DeleteStartMenuEntries(string strStartMenuPath)
        {
            try
            {
                // Directory.Delete with true also removes nested folders and shortcuts.
                string strShortcutFolder1 = Path.Combine(strStartMenuPath, "Programs\\PSpice for TI");
                Logger.WriteToLog("strShortcutFolder1: " + strShortcutFolder1);
                if (Directory.Exists(strShortcutFolder1))
                {
                    Directory.Delete(strShortcutFolder1, true);
                }
                Logger.WriteToLog("Shortcuts removed");
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Enable to Remove Shortcut: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the uninstall window without waiting for it to close.
        /// </summary>
        public static void LaunchUninstallationDlg()
        {
            UninstallProduct uninstallProductDlg = new UninstallProduct();
            try
            {
                uninstallProductDlg.Show();
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Error Launching Uninstallation Product dialog: " + ex.Message);
            }
        }
        /// <summary>
        /// Applies the proxy user name and password from GlobalVariables to every later WebRequest
        /// in this process. When the user chose not to save them, it deletes the stored entry under
        /// the fixed target name.
        /// </summary>
        public static void HandleProxyIPCredentials()
        {
            // DefaultWebProxy is process-wide, so this affects DownloadFile and any other HTTP use
            // in the program.
            WebRequest.DefaultWebProxy.Credentials = new NetworkCredential(GlobalVariables.strProxyUser, GlobalVariables.strProxyPass);
            if (!GlobalVariables.SaveProxyCredentials)
            {
                CredentialManager.DeleteCredentials("MELLETORPROXY");
            }
        }

        /// <summary>
        /// Reports only whether some network interface is up; it does not test whether a server can
        /// be reached.
        /// </summary>
        public static bool IsInternetConnectionAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Extracts a zip archive with the unzip tool shipped in the installed product, creating
        /// the target folder first. Returns false when the tool or the archive is missing or an
        /// exception occurs.
        /// </summary>
        public static bool ExtractZipFile(string strZipFilePath, string strExtractLocation)
        {
            bool bExtractionSuccess = true;
            try
            {
                Logger.WriteToLog("ExtractZipFile start: ");
                if (!Directory.Exists(strExtractLocation))
                    Directory.CreateDirectory(strExtractLocation);

                // The tool is looked up under TARGET_DIR_PATH, so this works only after the
                // product files are installed.
                string strUnzipExecutablePath = Path.Combine(GlobalVariables.TARGET_DIR_PATH, "tools\\bin\\cdsUnzip.exe");
                if (!File.Exists(strUnzipExecutablePath))
                {
                    Logger.WriteToLog("Unzip executable not found at : " + strUnzipExecutablePath);
                    return false;
                }

                if (!File.Exists(strZipFilePath))
                {
                    Logger.WriteToLog("Zip file not found at : " + strZipFilePath);
                    return false;
                }

                //Try to extract the zipped archive
                ProcessStartInfo p = new ProcessStartInfo(strUnzipExecutablePath);
                //Format of switches : -o zipfile -d absoluteextractlocation
                string arguments = @"-o """ + strZipFilePath + @""" -d """ + strExtractLocation + @"""";
                // Example: zip "C:\a.zip" and folder "C:\out" give -o "C:\a.zip" -d "C:\out"; the
                // quotes keep paths that contain spaces intact.
                p.Arguments = arguments;
                p.CreateNoWindow = true;
                p.WindowStyle = ProcessWindowStyle.Hidden;

                Logger.WriteToLog("Extraction command: " + strUnzipExecutablePath + " " + arguments);
                Process unzipProcess = Process.Start(p);
                // The tool's exit code is not read, so true means only that the process started
                // and exited.
                unzipProcess.WaitForExit();
            }
            catch (Exception ex)
            {
                bExtractionSuccess = false;
                Logger.WriteToLog("An error occured while extracting zip file. Details of error are : " + ex.Message);
            }
            return bExtractionSuccess;
        }

        /// <summary>
        /// Removes the installer's RunOnce value when it points at a reboot file under this
        /// product's GUID that no longer exists, so a finished setup does not restart at the next
        /// logon.
        /// </summary>
        public static void ClearRunOnceIfNotNeeded()
        {
            try
            {
                Logger.WriteToLog("ClearRunOnceIfNotNeeded()");
                RegistryKey runonce = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunOnce", true);
                if (runonce != null)
                {
                    string installSetupValue = runonce.GetValue("InstallShieldSetup", string.Empty).ToString();
                    Logger.WriteToLog("installSetupValue = " + installSetupValue);
                    if (!string.IsNullOrEmpty(installSetupValue))
                    {
                        // The path is the text after "-reboot", for example "... -reboot
                        // \"C:\X\{GUID}\Reboot.ini\"" gives C:\X\{GUID}\Reboot.ini once spaces and
                        // quotes are trimmed.
                        int iIndexOfReboot = installSetupValue.IndexOf("-reboot", StringComparison.InvariantCultureIgnoreCase);
                        if (iIndexOfReboot >= 0)
                        {
                            string strShortForm = installSetupValue.Substring(iIndexOfReboot + "-reboot".Length).Trim().Trim('\"');
                            string strFullPathInNonDosFormat = Path.GetFullPath(strShortForm);
                            Logger.WriteToLog("strFullPathInNonDosFormat = " + strFullPathInNonDosFormat);
                            // Entries belonging to other products are left alone, because only a
                            // path that contains this GUID qualifies.
                            if (strFullPathInNonDosFormat.Contains("{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}"))
                            {
                                if (!File.Exists(Path.GetFullPath(strFullPathInNonDosFormat)))
                                {
                                    runonce.DeleteValue("InstallShieldSetup");
                                    Logger.WriteToLog("Deleted RunOnce Entry");
                                }
                                else
                                {
                                    Logger.WriteToLog("Reboot.ini exists. Skipping deleting runonce");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Logger.WriteToLog(exp.Message);
            }
        }

        /// <summary>
        /// Downloads a URL to a local file, overwriting it, and returns true on failure. With
        /// bCompare set, it checks the byte count against the reported Content-Length and allows up
        /// to two attempts.
        /// </summary>
        public static bool DownloadFile(string remoteFilename, string localFilename, bool bCompare = false)
        {
            // Function will return true if error   
            int TotalBytesRead = 0;         // How much data we have read  
            bool bContentLengthMismatch = false;

            Stream rStream = null;
            Stream lStream = null;
            WebResponse wResp = null;
            try
            {
                // Loop until we get the file or get an exception  
                int iContentLengthMismatchRetryCount = 1;
                // The counter starts at 1 and the loop runs again only while it is at most 2, so a
                // mismatch on the second attempt ends the loop with true.
                do
                {
                    TotalBytesRead = 0;
                    WebRequest wReq = WebRequest.Create(remoteFilename);
                    if (wReq != null)
                    {
                        wResp = wReq.GetResponse();
                        Logger.WriteToLog("Response Content length = " + wResp.ContentLength);
                        if (wResp != null)
                        {
                            rStream = wResp.GetResponseStream();
                            // File.Create truncates any existing file, so each attempt starts with
                            // an empty file.
                            lStream = File.Create(localFilename);

                            // Copies in 1 KB blocks until Read returns 0; the zero-byte final read
                            // writes nothing.
                            byte[] FileAsBytes = new byte[1024];
                            int iBytesRead;
                            // Loop until we were unable to read any more from the web resource  
                            do
                            {
                                // Try to read bytes from the web resource  
                                iBytesRead = rStream.Read(FileAsBytes, 0, FileAsBytes.Length);
                                lStream.Write(FileAsBytes, 0, iBytesRead);
                                TotalBytesRead += iBytesRead;
                            } while (iBytesRead > 0);
                        }
                    }
                    // Without comparison the first completed transfer ends the loop and the method
                    // returns false.
                    if (!bCompare)
                    {
                        break;
                    }
                    Logger.WriteToLog("Comparing content length");
                    // A response that carries no length reports -1, which never equals the byte
                    // count, so compare mode then retries and returns true.
                    if (wResp.ContentLength != TotalBytesRead)
                    {
                        Logger.WriteToLog("ContentLength mismatch. Number of bytes downloaded in attempt " + iContentLengthMismatchRetryCount + "=" + TotalBytesRead);
                        if (wResp != null)
                        {
                            wResp.Close();
                        }
                        if (rStream != null)
                        {
                            rStream.Close();
                        }
                        if (lStream != null)
                        {
                            lStream.Close();
                        }
                        // The partial file is deleted so a failed attempt leaves nothing behind
                        // that could be mistaken for a complete download.
                        if (File.Exists(localFilename))
                        {
                            File.SetAttributes(localFilename, FileAttributes.Normal);
                            Logger.WriteToLog("Deleting partially downloaded file : " + localFilename);
                            File.Delete(localFilename);
                        }
                        // The streams of this attempt are closed here; the finally block also
                        // closes the last ones, which Close accepts.
                        iContentLengthMismatchRetryCount++;
                        bContentLengthMismatch = true;
                    }
                    else
                    {
                        bContentLengthMismatch = false;
                        Logger.WriteToLog("Content Match Success.");
                        break;
                    }
                } while (bContentLengthMismatch && iContentLengthMismatchRetryCount <= 2);
            }
            catch (Exception e)
            {
                // Error  
                bContentLengthMismatch = true;
                Logger.WriteToLog(e.Message);
            }
            finally
            {
                Logger.WriteToLog(localFilename + " bytes downloaded = " + TotalBytesRead);
                if (wResp != null)
                {
                    wResp.Close();
                }
                if (rStream != null)
                {
                    rStream.Close();
                }
                if (lStream != null)
                {
                    lStream.Close();
                }
            }
            // false means success. When an exception occurs, true is returned, and a partially
            // written file may remain on disk.
            return bContentLengthMismatch;
        }

        /// <summary>
        /// Looks up one value in a JSON-style text file line by line and stores it through
        /// strVarValue. Returns true on failure. A missing name still returns false and leaves
        /// strVarValue unchanged.
        /// </summary>
        public static bool ReadURLFile(string strFilePath, string strVarName, ref string strVarValue)
        {
            bool bIsExceptionOccured = false;
            if (!string.IsNullOrEmpty(strFilePath))
            {
                Logger.WriteToLog("Reading Json URL File");
                try
                {
                    string[] urlFileInfo = File.ReadAllLines(strFilePath);
                    foreach (string strLine in urlFileInfo)
                    {
                        // A substring test, so the first line that contains the name anywhere,
                        // including as part of a longer key, is used.
                        if (strLine.Contains(strVarName))
                        {
                            // Example: the line "  \"Key\": \"value\"," gives the text between the
                            // first two quotes after the first colon, which is "value". A line
                            // with no colon makes IndexOf throw, and that counts as failure.
                            int iIndexOfColon = strLine.IndexOf(':');
                            int iIndexOfFirstQuote = strLine.IndexOf('"', iIndexOfColon);
                            int iIndexOfSecondQuote = strLine.IndexOf('"', iIndexOfFirstQuote + 1);
                            strVarValue = strLine.Substring(iIndexOfFirstQuote + 1, iIndexOfSecondQuote - iIndexOfFirstQuote - 1);
                            break;
                        }
                    }
                }
                catch (System.Exception exp)
                {
                    Logger.WriteToLog("Exception while reading URL File: " + exp.Message);
                    bIsExceptionOccured = true;
                }
            }
            else
            {
                // An empty path is reported as failure without touching the file system.
                bIsExceptionOccured = true;
                Logger.WriteToLog("URL reading fail. strFilePath is null or empty: " + strFilePath);
            }
            return bIsExceptionOccured;
        }

        /// <summary>
        /// Returns the home directory recorded under [GENERAL] in the compnts.dat file of an
        /// existing installation, or an empty string when the folder, the file or the key is
        /// missing.
        /// </summary>
        public static string GetHomeDirectoryFromCompntsDat(string strTargetDir)
        {
            Logger.WriteToLog("GetHomeDirectoryFromCompntsDat()");
            string strHomeDir = String.Empty;
            if (string.IsNullOrEmpty(strTargetDir))
                return String.Empty;
            string strCompntsDatPath = Path.Combine(strTargetDir, "compnts.dat");
            if (!File.Exists(strCompntsDatPath))
                return String.Empty;
            Logger.WriteToLog("Reading CDS_HOME from compnts.dat file");
            StringBuilder sb = new StringBuilder(255);
            // The 255-character buffer caps the value; a longer path comes back truncated.
            GetPrivateProfileString("GENERAL", "CDS_HOME", String.Empty, sb, sb.Capacity, strCompntsDatPath);
            Logger.WriteToLog("CDS_HOME = " + sb.ToString());
            strHomeDir = sb.ToString();
            return strHomeDir;
        }

        /// <summary>
        /// Fills DownloadServerPath and MelleTorChwsURL, which later steps need. The URL file is
        /// always deleted and downloaded again so that changes on the server take effect at once.
        /// </summary>
        public static void SetDownloadingURLS()
        {
            //To check if environment variables are set or not for wrapper
            string strMediaDnlServerPath = Environment.GetEnvironmentVariable("Cad_PSpice_TI_Regr_Srvr");
            string strDllDnlServerPath = Environment.GetEnvironmentVariable("TI_PSpice_Chws_URL");
            string strOrLibraryDownloadPath = Environment.GetEnvironmentVariable("TI_PSpice_Lib_URL");

            // ### deleting local json file that will store all the urls path. This file is always downloaded from server ###
            try
            {
                // A stale file is removed first, so a failed download makes the later lookups fail
                // instead of reading old URLs.
                if (File.Exists(GlobalVariables.URL_FILE_DRIVE_PATH))
                {
                    Logger.WriteToLog("Deleting file : " + GlobalVariables.URL_FILE_DRIVE_PATH);
                    File.SetAttributes(GlobalVariables.URL_FILE_DRIVE_PATH, FileAttributes.Normal);
                    File.Delete(GlobalVariables.URL_FILE_DRIVE_PATH);
                }
            }
            catch (Exception exp)
            {
                Logger.WriteToLog("Exception while deleting existing json file: " + exp.Message);
            }
            // Always download URL file from server, so that if dynamic path updation is there then it takes effect.
            Logger.WriteToLog("Downloading URLs file from : https://pages.vendor-portal.example/start/urls.txt");
            // The download result is ignored. A failed download leaves no file, or only a partial
            // one, and then the fallbacks below apply.
            DownloadFile("https://pages.vendor-portal.example/start/urls.txt", GlobalVariables.URL_FILE_DRIVE_PATH, false);

            // Precedence for each value is: environment variable, then the URL file, then a
            // built-in default. The default is used only when the file cannot be read; if the file
            // is read but lacks the key, the field keeps its previous value.
            if (!String.IsNullOrEmpty(strMediaDnlServerPath))
            {
                Logger.WriteToLog("setting media download server URL from env var");
                GlobalVariables.DownloadServerPath = strMediaDnlServerPath;
            }
            // If env var is not set already, then will fetch from URLs file
            else if (!ReadURLFile(GlobalVariables.URL_FILE_DRIVE_PATH, "Installer_BasePath", ref GlobalVariables.DownloadServerPath))
            {
                Logger.WriteToLog("setting media download server URL from Json File");
            }
            else
            {
                Logger.WriteToLog("setting default production media download server URL");
                // Default media server, used when there is no environment variable and the URL
                // file could not be read.
                GlobalVariables.DownloadServerPath = "https://dl.partner-site.example/installer/";
            }

            // Same precedence rule as the media server, for the licensing service URL that
            // RegisterInstallation passes to the native library.
            if (!String.IsNullOrEmpty(strDllDnlServerPath))
            {
                Logger.WriteToLog("setting Dll server URL from env var");
                GlobalVariables.MelleTorChwsURL = strDllDnlServerPath;
            }
            // If env var is not set already, then will fetch from URLs file
            else if (!ReadURLFile(GlobalVariables.URL_FILE_DRIVE_PATH, "Licensing_URL", ref GlobalVariables.MelleTorChwsURL))
            {
                Logger.WriteToLog("setting Dll path from Json File");
            }
            else
            {
                Logger.WriteToLog("setting default production Dll server URL");
                GlobalVariables.MelleTorChwsURL = "https://licensing.vendor-portal.example/chws/b2c/v1";
            }
        }

    }
}
