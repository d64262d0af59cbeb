/*
 * Starts a WPF installer and picks its mode from the command-line switches: install or update when
 * -wrapper is given, uninstall when -remove or -removeonly is given, and exit otherwise. Before
 * choosing a mode it records silent mode, allows only one running instance, requires an Internet
 * connection and writes embedded help pages to disk. Decisions are stored in static
 * GlobalVariables fields rather than returned. The order of steps in OnStartup therefore decides
 * which values each later step sees: InitializeGlobalVariables runs before the argument loop, so
 * switches parsed in the loop can override what it chose. Most failure paths log in silent mode or
 * show a box otherwise, then end the process with Environment.Exit.
 */
using System;
using System.Windows;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Threading;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.DirectoryServices;
using System.Management;

namespace MelleTor
{
    /// <summary>
    /// Writes an embedded manifest resource of the executing assembly to a file on disk.
    /// </summary>
    public static class ResourceExtractor
    {
        /// <summary>
        /// resourceName must be the full manifest name, which for an embedded file is the default
        /// namespace followed by its dotted folder path and file name, e.g.
        /// "MelleTor.Resources.help.html" for Resources\help.html. The target folder must already
        /// exist, because FileStream does not create directories.
        /// </summary>
        public static void ExtractResourceToFile(string resourceName, string filename)
        {
            // GetManifestResourceStream looks the name up only in the assembly that contains this
            // code, matching it case-sensitively.
            using (var resFilestream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                using (var fileStream = new System.IO.FileStream(filename, System.IO.FileMode.Create))
                {
                    // The whole resource is buffered at its reported length and written in one
                    // call. FileMode.Create above replaces any existing file, so each run
                    // overwrites the copy left by a previous run.
                    var b = new byte[resFilestream.Length];
                    resFilestream.Read(b, 0, b.Length);
                    fileStream.Write(b, 0, b.Length);
                }
            }
        }
    }

    public partial class App : Application
    {
        /// <summary>
        /// Named system mutex seen by every process that opens the same name. The constructor asks
        /// for initial ownership, which it gets only if no other process already holds the name.
        /// The static field keeps the object, and with it this process's ownership, alive for the
        /// whole run.
        /// </summary>
        private static System.Threading.Mutex singleton = new System.Threading.Mutex(true, "CDNSMelleTorApplication");

        /// <summary>
        /// Example traces: "-wrapper -silent -email=a@b" runs the install loop and
        /// LaunchMelleTorDlgs. "-wrapper -remove" and "-removeonly" both reach the uninstall
        /// branch. A launch with no arguments, or with only "-silent", reaches the final exit.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Contains on the argument array compares whole arguments, so only an exact "-silent"
            // in any letter case sets the flag; "-silent=1" would not. It is set first so that the
            // instance check and the connection check below log their errors instead of showing
            // dialogs.
            if (e.Args.Contains("-silent", StringComparer.OrdinalIgnoreCase))
            {
                Logger.WriteToLog("Silent Installation parameter found");
                GlobalVariables.bSilentInstallation = true;
            }

            // Registered before any further work, so exceptions thrown by later steps, including
            // resource extraction and argument parsing, are logged and end the process with exit
            // code 1.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            //Check if any other instance of this product is running
            checkForAnotherRunningInstance();

            Logger.WriteToLog("parameter count = " + e.Args.Length);
            for (int i = 0; i < e.Args.Length; i++)
            {
                Logger.WriteToLog(e.Args[i]);
            }

            //Check if internet connection is available
            if (!Utilities.IsInternetConnectionAvailable())
            {
                if (GlobalVariables.bSilentInstallation)
                {
                    Logger.WriteToLog("Silent Installation Error: Cannot connect to server because there is no Internet connection. Check Internet connection of the system and run installer again.");
                }
                else
                {
                    //DISPLAY MESSAGE
                    TIMessageBoxNS tbox = new TIMessageBoxNS();
                    tbox.Show("Cannot connect to server because there is no Internet connection. Check Internet connection of the system and run installer again.", "PSpice for Zentrix", TIMessageBoxButtonNS.OK, TIMessageBoxImageNS.Error);
                }

                // Shutdown only asks the WPF application to stop once control returns to the
                // dispatcher. Environment.Exit ends the process at once, so none of the remaining
                // startup steps run.
                Application.Current.Shutdown();
                Environment.Exit(0);
            }

            // Any later HTTPS request made through ServicePointManager-based classes uses TLS 1.2.
            // This is set before InitializeGlobalVariables, which prepares the download settings.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            //// Check if the product needs to be installed or uninstalled
            GlobalVariables.INSTALLATION_HELP_URL = System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetEnvironmentVariable("APPDATA"), @"Cadence\PspiceTIInstall\"), "help.html");
            GlobalVariables.SYSTEM_REQUIREMENT_URL = System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetEnvironmentVariable("APPDATA"), @"Cadence\PspiceTIInstall\"), @"pcbsystemreqs.html");
            // Both pages go into a folder under the user's roaming application data, replacing
            // older copies. The two globals then point to files that exist before any dialog
            // opens.
            ResourceExtractor.ExtractResourceToFile("MelleTor.Resources.help.html", GlobalVariables.INSTALLATION_HELP_URL);
            ResourceExtractor.ExtractResourceToFile("MelleTor.Resources.pcbsystemreqs.html", GlobalVariables.SYSTEM_REQUIREMENT_URL);
            // Download and working-directory settings are resolved only for install and update
            // runs. An argument list containing -remove or -removeonly skips this method, so the
            // uninstall path runs without the values it would assign.
            if (!e.Args.Contains("-removeonly", StringComparer.OrdinalIgnoreCase) && !e.Args.Contains("-remove", StringComparer.OrdinalIgnoreCase))
                InitializeGlobalVariables();
            
            // ********************  Installation Directory Args of Launcher ***********
            if ((e.Args.Contains("-wrapper", StringComparer.OrdinalIgnoreCase) || e.Args.Contains("-wrapper", StringComparer.InvariantCultureIgnoreCase) || e.Args.Contains("-wrapper", StringComparer.CurrentCultureIgnoreCase) || e.Args.Contains("-wrapper")))
            {
                // -wrapper counts if any of four comparisons finds an argument equal to it, each
                // comparing whole arguments. With -wrapper and without -remove, the run is an
                // install or update. With both, control falls through to the uninstall branch
                // below.
                if (!e.Args.Contains("-remove", StringComparer.OrdinalIgnoreCase))
                {
                    //Ignore "-wrapper" parameter and START INSTALLATION in case of "-remove" is not found in args  --Start
                    Logger.WriteToLog("parameter count = " + e.Args.Length);
                    // Arguments are matched by substring, not equality, and the branches are tried
                    // in order. An argument containing "-update" anywhere therefore counts as the
                    // update flag, even if it also contains another switch name. The -email,
                    // -accesskey, -installdir and -workingdir switches are read only in silent
                    // mode and are ignored in GUI mode.
                    for (int i = 0; i < e.Args.Length; i++)
                    {
                        Logger.WriteToLog(e.Args[i]);
                        //Any argument related to Update or Manual Update - must be passed to the product to uninstall previous release
                        if (e.Args[i].IndexOf("-update", StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            // Only the flag is set; nothing after "-update" in the argument is
                            // parsed.
                            GlobalVariables.bUpdateMode = true;
                        }
                        //parse email parameter in case of silent installation
                        else if ((e.Args[i].IndexOf("-email", StringComparison.InvariantCultureIgnoreCase) >= 0)
                            && (GlobalVariables.bSilentInstallation))
                        {
                            // Split breaks the argument at every '=', and element [1] is the text
                            // between the first and second '='. For example, "-email=user@host"
                            // gives "user@host".
                            string[] inputParameter = e.Args[i].Split('=');
                            Logger.WriteToLog("email parameter found with value: " + inputParameter[1]);
                            GlobalVariables.strUserEmail = inputParameter[1];
                        }
                        //parse access key parameter in case of silent installation
                        else if ((e.Args[i].IndexOf("-accesskey", StringComparison.InvariantCultureIgnoreCase) >= 0)
                            && (GlobalVariables.bSilentInstallation))
                        {
                            // Parsed the same way as -email, but the key value is kept out of the
                            // log.
                            string[] inputParameter = e.Args[i].Split('=');
                            Logger.WriteToLog("accesskey parameter found");
                            GlobalVariables.strAccessKey = inputParameter[1];
                        }
                        //parse installdir parameter in case of silent install
                        else if ((e.Args[i].IndexOf("-installdir", StringComparison.InvariantCultureIgnoreCase) >= 0)
                            && (GlobalVariables.bSilentInstallation))
                        {
                            // For an installed product, InitializeGlobalVariables has already set
                            // TARGET_DIR_PATH from the installed location, so the switch is
                            // skipped.
                            if (Utilities.CheckIfProductIsInstalled("{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}"))
                            {
                                Logger.WriteToLog("Ignoring installdir parameter as product is already installed");
                                continue;
                            }

                            string[] inputParameter = e.Args[i].Split('=');
                            Logger.WriteToLog("installdir parameter found with value: " + inputParameter[1]);

                            // "-installdir=" yields an empty element [1], which falls back to the
                            // default directory from Utilities.
                            if (String.IsNullOrEmpty(inputParameter[1]))
                            {
                                GlobalVariables.TARGET_DIR_PATH = Utilities.GetDefaultInstallationDirectory();
                                Logger.WriteToLog("installdir parameter is either empty or null..setting installdir to default value: " + GlobalVariables.TARGET_DIR_PATH);
                            }
                            else
                            {
                                GlobalVariables.TARGET_DIR_PATH = inputParameter[1];
                            }

                            continue;
                        }
                        //parse workdir parameter in case of silent install
                        else if ((e.Args[i].IndexOf("-workingdir", StringComparison.InvariantCultureIgnoreCase) >= 0)
                            && (GlobalVariables.bSilentInstallation))
                        {
                            // For an installed product the argument is not used. The code only
                            // decides whether CDS_HOME must be written later: no when CDS_HOME
                            // already exists, yes when HOME can supply the value, and no when
                            // neither exists. This can replace the HOME_DIR_PATH and
                            // bSetCDSHomeEnVar values chosen by InitializeGlobalVariables.
                            if (Utilities.CheckIfProductIsInstalled("{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}"))
                            {
                                Logger.WriteToLog("Ignoring workingdir parameter as product is already installed");
                                string strCDSHome = Environment.GetEnvironmentVariable("CDS_HOME");
                                if (!String.IsNullOrEmpty(strCDSHome))
                                {
                                    GlobalVariables.bSetCDSHomeEnVar = false;
                                }
                                else
                                {
                                    GlobalVariables.bSetCDSHomeEnVar = true;
                                    GlobalVariables.HOME_DIR_PATH = Environment.GetEnvironmentVariable("HOME");
                                    if (String.IsNullOrEmpty(GlobalVariables.HOME_DIR_PATH))
                                    {
                                        GlobalVariables.bSetCDSHomeEnVar = false;
                                        Logger.WriteToLog("Product is installed and neither HOME nor CDS_HOME exists on machine. Installation will not work.");
                                    }
                                }
                                continue;
                            }

                            // On a new install an existing HOME wins over -workingdir. The
                            // argument's value is used only when GetEnvironmentVariable returns
                            // null for HOME, and bSetCDSHomeEnVar is not changed on either path.
                            string strHome = Environment.GetEnvironmentVariable("HOME");
                            if (strHome != null)
                            {
                                GlobalVariables.HOME_DIR_PATH = strHome;
                                Logger.WriteToLog("ignoring workingdir parameter as Home environment variable is already set");
                                continue;
                            }

                            string[] inputParameter = e.Args[i].Split('=');
                            Logger.WriteToLog("workingdir parameter found with value: " + inputParameter[1]);
                            GlobalVariables.HOME_DIR_PATH = inputParameter[1];
                        }
                    }

                    // CheckIfManualUpdate is called only when no argument contained "-update".
                    // LaunchMelleTorDlgs treats either bUpdateMode or bManualUpdateMode as an
                    // update.
                    if (!GlobalVariables.bUpdateMode)//only in case true update can be silently installed
                        Utilities.CheckIfManualUpdate();

                    // The return keeps control from reaching the uninstall and exit branches
                    // below.
                    LaunchMelleTorDlgs();
                    return;
                }
            }//Installation Directory args of Launcher --END

            // Reached without -wrapper, or with -wrapper plus -remove; -removeonly does not need
            // -wrapper.
            if (e.Args.Contains("-removeonly", StringComparer.OrdinalIgnoreCase) || e.Args.Contains("-remove", StringComparer.OrdinalIgnoreCase))
            {
                Logger.WriteToLog("Zentrix Launched in uninstallation mode as remove found in command line");
                LaunchPSpiceTIUninstallation();
                return;
            }

            // No recognised mode was found, so the run ends here with exit code 0.
            Logger.WriteToLog("Wrapper Not Found..Exiting Installation");
            Application.Current.Shutdown();
            Environment.Exit(0);
            return;
        }

        /// <summary>
        /// Picks the first dialog. An update, signalled by either flag, goes to the media download
        /// dialog when CheckForCmpntsFile returns true. Every other case goes to the authentication
        /// dialog, unless a check along the way ends the process. The pending-reboot check applies
        /// only to updates.
        /// </summary>
        void LaunchMelleTorDlgs()
        {
            if (GlobalVariables.bUpdateMode || GlobalVariables.bManualUpdateMode)
            {
                //Check for reboot pending status
                if (Utilities.CheckForRebootPendingStatus())
                {
                    // A silent update cannot ask, so a pending reboot ends the run and only the
                    // message is logged.
                    if (GlobalVariables.bSilentInstallation)
                    {
                        Logger.WriteToLog("Silent Installation Error: Installation has detected a pending reboot. It is highly recommended to reboot the system before continuing with the update installation. Click Yes to reboot now or click No to continue with the installation.");
                        Application.Current.Shutdown();
                        Environment.Exit(0);
                    }
                    else
                    {
                        TIMessageBoxNS tbox = new TIMessageBoxNS();
                        // No continues the update without a reboot. Yes restarts the machine.
                        System.Windows.MessageBoxResult result = tbox.Show("Installation has detected a pending reboot. It is highly recommended to reboot the system before continuing with the update installation. Click Yes to reboot now or click No to continue with the installation.",
                            "PSpice for Zentrix", TIMessageBoxButtonNS.YesNo, TIMessageBoxImageNS.Warning);
                        if (result == System.Windows.MessageBoxResult.Yes)
                        {
                            // "-r -t 0" asks Windows to restart with no delay. The installer exits
                            // right after, so nothing else runs while the restart proceeds.
                            Process.Start("shutdown.exe", "-r -t 0");
                            Application.Current.Shutdown();
                            Environment.Exit(0);
                        }
                        else
                        {
                            //do not reboot
                        }
                    }
                }

                //if compnts.dat is found..continue with the update
                if (CheckForCmpntsFile())
                {
                    // A true result means the product is not installed, or compnts.dat was found
                    // in TARGET_DIR_PATH.
                    Utilities.LaunchDownloadingMediaDlg();
                    return;
                }

                //product was wrongly found installed (compnts.dat file not found)..clean up was done in CheckForCmpntsFile
                GlobalVariables.bUpdateMode = false;
                GlobalVariables.bManualUpdateMode = false;
                // Reached only after a cleanup that CheckForCmpntsFile carried out. With both
                // update flags cleared and TARGET_DIR_PATH and HOME_DIR_PATH emptied, the run
                // continues like a fresh install.
                Utilities.LaunchAuthWindowDlg();
                return;
            }

            // A non-update run calls it for its checks and possible cleanup. The result is ignored
            // because the same dialog follows either way.
            CheckForCmpntsFile();
            Utilities.LaunchAuthWindowDlg();
        }

        /// <summary>
        /// Silent mode needs no confirmation but requires the product to be installed; GUI mode
        /// asks first.
        /// </summary>
        void LaunchPSpiceTIUninstallation()
        {
            if (GlobalVariables.bSilentInstallation)
            {
                // This failure path only calls Shutdown and returns, so the process ends through
                // the normal WPF shutdown instead of Environment.Exit.
                if (!Utilities.CheckIfProductIsInstalled("{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}"))
                {
                    Logger.WriteToLog("Silent installation Error: Product is not installed");
                    Application.Current.Shutdown();
                    return;
                }
                Utilities.LaunchUninstallationDlg();
                return;
            }

            TIMessageBoxNS tbox = new TIMessageBoxNS();
            MessageBoxResult result = tbox.Show("Do you want to completely remove the selected application and all of its features?", "PSpice for Zentrix",
            TIMessageBoxButtonNS.YesNo, TIMessageBoxImageNS.Question);
            // Any answer other than Yes, including a closed box, ends the process with exit code
            // 0.
            if (MessageBoxResult.Yes == result)
            {
                Utilities.LaunchUninstallationDlg();
                return;
            }
            else
            {
                Application.Current.Shutdown();
                Environment.Exit(0);
            }
        }

        //Initiailze global variables while installing
        void InitializeGlobalVariables()
        {
            // Resolves download settings and, for an installed product, its install folder and
            // working directory. The working directory comes from the first source that applies:
            // CDS_HOME if set, else compnts.dat in repair mode, else HOME. A source that fails its
            // checks falls back to the default home directory after a Yes/No prompt, or aborts
            // when that default exists but is not writable.
            Logger.WriteToLog("Initializing");
            //Initialize path related globals
            GlobalVariables.URL_FILE_DRIVE_PATH = System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetEnvironmentVariable("APPDATA"), @"Cadence\PspiceTIInstall\"), "TI_URLs.txt");
            // SetDownloadingURLS runs before the XML path is built. The DownloadServerPath
            // combined below is whatever that call leaves in place, so this order must be kept.
            Utilities.SetDownloadingURLS();
            // Path.Combine adds a backslash only when DownloadServerPath does not already end in a
            // separator; the second part keeps its forward slash.
            GlobalVariables.XML_FILE_PATH = System.IO.Path.Combine(GlobalVariables.DownloadServerPath, "setup/PSpiceForTIXML.xml");
            Logger.WriteToLog("Chws URL is: " + GlobalVariables.MelleTorChwsURL);
            Logger.WriteToLog("DownloadServerPath is: " + GlobalVariables.DownloadServerPath);
            //Correct HOME and CDS_HOME environment variables if set wrongly
            if (Utilities.CheckIfProductIsInstalled("{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}"))
            {
                // Repair mode is recorded before the CDS_HOME checks because it selects the
                // compnts.dat branch when CDS_HOME is missing.
                if (Utilities.CheckIfRepairModeInstall()) //check if repair mode installation
                {
                    GlobalVariables.bIsRepairMode = true;
                }

                // The installed location replaces any earlier TARGET_DIR_PATH and stands, because
                // the argument loop skips -installdir for installed products.
                GlobalVariables.TARGET_DIR_PATH = Utilities.GetInstallDirForProduct("{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}");

                string strCDSEnVal = String.Empty;
                Logger.WriteToLog("Check if CDS_HOME is set");
                strCDSEnVal = Environment.GetEnvironmentVariable("CDS_HOME");
                // First source, CDS_HOME. It must name an existing folder the user can write to.
                // The checks run in order, so a missing folder reports only the invalid-location
                // message.
                if (!String.IsNullOrEmpty(strCDSEnVal))
                {
                    Logger.WriteToLog("Product is already installed. Current value of CDS_HOME = " + strCDSEnVal);
                    string strMsgToShow = String.Empty;
                    if (!System.IO.Directory.Exists(strCDSEnVal))
                    {
                        strMsgToShow = "CDS_HOME environment variable is set to an invalid location.";
                    }
                    else if (!Utilities.CheckIfUserHasWritePermissions(strCDSEnVal))
                    {
                        strMsgToShow = "User does not have write permissions in the location specified in CDS_HOME environment variable.";
                    }

                    // Validate error miessage and Check if any location other than CDS_HOME is set wrongly
                    if (!String.IsNullOrEmpty(strMsgToShow))
                    {
                        // Fallback shared by all sources. If the default home directory exists but
                        // is not writable, no usable directory remains and the run aborts. If the
                        // default is writable or does not exist yet, the user may accept it.
                        string strDefHome = Utilities.GetDefaultHomeDirectory();
                        if (System.IO.Directory.Exists(strDefHome) && !Utilities.CheckIfUserHasWritePermissions(strDefHome))
                        {
                            Logger.WriteToLog("Default home directory exists on the machine but user does not have write permissions. Install will abort.");
                            // Paths are compared after normalization, so the default is not named
                            // twice when it is the failed location. Example: CDS_HOME at a missing
                            // D:\work with an unwritable default gives the invalid-location line,
                            // then "User also does not have write permissions into the default
                            // working directory : <default>", then "Installation will now abort."
                            if (Utilities.NormalizePath(strCDSEnVal) == Utilities.NormalizePath(strDefHome))
                            {
                                strMsgToShow = strMsgToShow + Environment.NewLine + "Installation will now abort.";
                            }
                            else
                            {
                                strMsgToShow = strMsgToShow + Environment.NewLine + "User also does not have write permissions into the default working directory : " + strDefHome 
                                    + Environment.NewLine + "Installation will now abort.";
                            }

                            TIMessageBoxNS tbox = new TIMessageBoxNS();
                            tbox.Show(strMsgToShow,
                                "PSpice for Zentrix", TIMessageBoxButtonNS.OK, TIMessageBoxImageNS.Error);
                            // Ends the process with code 0 without calling Shutdown.
                            Environment.Exit(0);
                        }
                        else
                        {
                            // The default directory either does not exist yet or is writable, so
                            // it is offered as the working directory.
                            strMsgToShow = strMsgToShow + Environment.NewLine + "CDS_HOME will be set to default working directory : " + strDefHome
                                        + Environment.NewLine + "Click Yes to continue or No to abort the installation.";

                            TIMessageBoxNS tbox = new TIMessageBoxNS();
                            System.Windows.MessageBoxResult result = tbox.Show(strMsgToShow,
                                "PSpice for Zentrix", TIMessageBoxButtonNS.YesNo, TIMessageBoxImageNS.Question);
                            // Yes adopts the default folder and marks CDS_HOME to be written
                            // later; any other answer exits.
                            if (result == System.Windows.MessageBoxResult.Yes)
                            {
                                //YES..SET HOME DIRECTORY TO DEFAULT
                                GlobalVariables.HOME_DIR_PATH = strDefHome;
                                GlobalVariables.bSetCDSHomeEnVar = true;
                            }
                            else
                            {
                                Logger.WriteToLog("Aborting installation. User does not want to proceed with installation.");
                                Environment.Exit(0);
                            }
                        }
                    }
                    else
                    {
                        //CDS_HOME is set correctly
                        GlobalVariables.HOME_DIR_PATH = strCDSEnVal;
                        // CDS_HOME passed both checks, so its value is reused and the variable
                        // itself is left as it is.
                        GlobalVariables.bSetCDSHomeEnVar = false;
                    }
                }
                else if (GlobalVariables.bIsRepairMode)
                {
                    //repair mode and CDS_HOME is not present
                    string strHomeFromCompntsDat = Utilities.GetHomeDirectoryFromCompntsDat(GlobalVariables.TARGET_DIR_PATH);
                    // Second source, used only in repair mode when CDS_HOME is absent: the value
                    // GetHomeDirectoryFromCompntsDat returns for the install folder. An empty
                    // value, a missing folder and an unwritable folder each produce their own
                    // message.
                    string strMsgToShow = string.Empty;
                    if (String.IsNullOrEmpty(strHomeFromCompntsDat))
                    {
                        Logger.WriteToLog("Value is empty in compnts.dat");
                        strMsgToShow = "Unable to find working directory.";
                    }
                    else if (!System.IO.Directory.Exists(strHomeFromCompntsDat))
                    {
                        Logger.WriteToLog("Directory specified in compnts.dat file does not exist. Aborting installation");
                        strMsgToShow = "The working directory specified during installation does not exist.";
                    }
                    else if (!Utilities.CheckIfUserHasWritePermissions(strHomeFromCompntsDat))
                    {
                        Logger.WriteToLog("User does not have permissions in directory specified in compnts.dat file.");
                        strMsgToShow = "User does not have write permissions into the working directory specified during installation.";
                    }
                    if (!String.IsNullOrEmpty(strMsgToShow))
                    {
                        // Same fallback as for CDS_HOME, with the compnts.dat value as the failed
                        // location.
                        string strDefHome = Utilities.GetDefaultHomeDirectory();
                        if (System.IO.Directory.Exists(strDefHome) && !Utilities.CheckIfUserHasWritePermissions(strDefHome))
                        {
                            Logger.WriteToLog("Default home directory exists on the machine but user does not have write permissions. Install will abort.");
                            if (Utilities.NormalizePath(strHomeFromCompntsDat) == Utilities.NormalizePath(strDefHome))
                            {
                                strMsgToShow = strMsgToShow + Environment.NewLine + "Installation will now abort.";
                            }
                            else
                            {
                                strMsgToShow = strMsgToShow + Environment.NewLine + "User also does not have write permissions into the default working directory : " + strDefHome
                                    + Environment.NewLine + "Installation will now abort.";
                            }

                            TIMessageBoxNS tbox = new TIMessageBoxNS();
                            tbox.Show(strMsgToShow,
                                "PSpice for Zentrix", TIMessageBoxButtonNS.OK, TIMessageBoxImageNS.Error);
                            Environment.Exit(0);
                        }
                        else
                        {
                            strMsgToShow = strMsgToShow + Environment.NewLine + "CDS_HOME will be set to default working directory : " + strDefHome
                                        + Environment.NewLine + "Click Yes to continue or No to abort the installation.";

                            TIMessageBoxNS tbox = new TIMessageBoxNS();
                            System.Windows.MessageBoxResult result = tbox.Show(strMsgToShow,
                                "PSpice for Zentrix", TIMessageBoxButtonNS.YesNo, TIMessageBoxImageNS.Question);
                            if (result == System.Windows.MessageBoxResult.Yes)
                            {
                                //YES..SET HOME DIRECTORY TO DEFAULT
                                GlobalVariables.HOME_DIR_PATH = strDefHome;
                                GlobalVariables.bSetCDSHomeEnVar = true;
                            }
                            else
                            {
                                Logger.WriteToLog("Aborting installation. User does not want to proceed with installation.");
                                Environment.Exit(0);
                            }
                        }

                    }
                    else
                    {
                        // CDS_HOME does not exist on this path, so a valid compnts.dat value is
                        // used and CDS_HOME is marked to be set to it.
                        Logger.WriteToLog("CDS_HOME will be set to value specified in compnts.dat = " + strHomeFromCompntsDat);
                        GlobalVariables.bSetCDSHomeEnVar = true;
                        GlobalVariables.HOME_DIR_PATH = strHomeFromCompntsDat;
                    }
                }
                else
                {
                    //HOME MUST EXIST ON UPDATE AS PRODUCT IS INSTALLED
                    //AND CDS_HOME DOES NOT EXIST
                    string strHomeEnVal = Environment.GetEnvironmentVariable("HOME");
                    // Third source, for an installed product outside repair mode: HOME, checked
                    // the same way. A valid HOME becomes the working directory, and CDS_HOME is
                    // marked to be set from it.
                    if (!String.IsNullOrEmpty(strHomeEnVal))
                    {
                        Logger.WriteToLog("HOME is present but CDS_HOME is not. Need to set CDS_HOME");
                        string strMsgToShow = string.Empty;
                        if (!System.IO.Directory.Exists(strHomeEnVal))
                        {
                            Logger.WriteToLog("HOME is set to an invalid location during update.");
                            strMsgToShow = "HOME environment variable on machine is set to an invalid location.";
                        }
                        else if (!Utilities.CheckIfUserHasWritePermissions(strHomeEnVal))
                        {
                            Logger.WriteToLog("User does not have write permissions on HOME during update.");
                            strMsgToShow = "User does not have write permissions on location specified in HOME environment variable.";
                        }

                        if (!String.IsNullOrEmpty(strMsgToShow))
                        {
                            string strDefHome = Utilities.GetDefaultHomeDirectory();
                            if (System.IO.Directory.Exists(strDefHome) && !Utilities.CheckIfUserHasWritePermissions(strDefHome))
                            {
                                Logger.WriteToLog("Default home directory exists on the machine but user does not have write permissions. Install will abort.");
                                if (Utilities.NormalizePath(strHomeEnVal) == Utilities.NormalizePath(strDefHome))
                                {
                                    strMsgToShow = strMsgToShow + Environment.NewLine + "Installation will now abort.";
                                }
                                else
                                {
                                    strMsgToShow = strMsgToShow + Environment.NewLine + "User also does not have write permissions into the default working directory : " + strDefHome
                                        + Environment.NewLine + "Installation will now abort.";
                                }

                                TIMessageBoxNS tbox = new TIMessageBoxNS();
                                tbox.Show(strMsgToShow,
                                    "PSpice for Zentrix", TIMessageBoxButtonNS.OK, TIMessageBoxImageNS.Error);
                                Environment.Exit(0);
                            }
                            else
                            {
                                strMsgToShow = strMsgToShow + Environment.NewLine + "CDS_HOME will be set to default working directory : " + strDefHome
                                            + Environment.NewLine + "Click Yes to continue or No to abort the installation.";

                                TIMessageBoxNS tbox = new TIMessageBoxNS();
                                System.Windows.MessageBoxResult result = tbox.Show(strMsgToShow,
                                    "PSpice for Zentrix", TIMessageBoxButtonNS.YesNo, TIMessageBoxImageNS.Question);
                                if (result == System.Windows.MessageBoxResult.Yes)
                                {
                                    //YES..SET HOME DIRECTORY TO DEFAULT
                                    GlobalVariables.HOME_DIR_PATH = strDefHome;
                                    GlobalVariables.bSetCDSHomeEnVar = true;
                                }
                                else
                                {
                                    Logger.WriteToLog("Aborting installation. User does not want to proceed with installation.");
                                    Environment.Exit(0);
                                }
                            }

                        }
                        else
                        {
                            //HOME IS NOT EMPTY AND EXISTS..NEED TO SET CDS_HOME
                            GlobalVariables.bSetCDSHomeEnVar = true;
                            // HOME passed both checks and CDS_HOME is absent, so CDS_HOME is
                            // marked to be written from HOME.
                            GlobalVariables.HOME_DIR_PATH = strHomeEnVal;
                        }
                    }
                    else
                    {
                        Logger.WriteToLog("Neither CDS_HOME nor HOME exists on the machine in update mode.");
                        // With neither CDS_HOME nor HOME there is nothing to check, so the
                        // default-directory fallback is offered directly.
                        string strDefHome = Utilities.GetDefaultHomeDirectory();
                        string strMsgToShow = "Neither CDS_HOME nor HOME exists on the machine during update.";
                        if (System.IO.Directory.Exists(strDefHome) && !Utilities.CheckIfUserHasWritePermissions(strDefHome))
                        {
                            Logger.WriteToLog("Default home directory exists on the machine but user does not have write permissions. Install will abort.");
                            if (Utilities.NormalizePath(strHomeEnVal) == Utilities.NormalizePath(strDefHome))
                            {
                                strMsgToShow = strMsgToShow + Environment.NewLine + "Installation will now abort.";
                            }
                            else
                            {
                                strMsgToShow = strMsgToShow + Environment.NewLine + "User also does not have write permissions into the default working directory : " + strDefHome
                                    + Environment.NewLine + "Installation will now abort.";
                            }

                            TIMessageBoxNS tbox = new TIMessageBoxNS();
                            tbox.Show(strMsgToShow,
                                "PSpice for Zentrix", TIMessageBoxButtonNS.OK, TIMessageBoxImageNS.Error);
                            Environment.Exit(0);
                        }
                        else
                        {
                            strMsgToShow = strMsgToShow + Environment.NewLine + "CDS_HOME will be set to default working directory : " + strDefHome
                                        + Environment.NewLine + "Click Yes to continue or No to abort the installation.";

                            TIMessageBoxNS tbox = new TIMessageBoxNS();
                            System.Windows.MessageBoxResult result = tbox.Show(strMsgToShow,
                                "PSpice for Zentrix", TIMessageBoxButtonNS.YesNo, TIMessageBoxImageNS.Question);
                            if (result == System.Windows.MessageBoxResult.Yes)
                            {
                                //YES..SET HOME DIRECTORY TO DEFAULT
                                GlobalVariables.HOME_DIR_PATH = strDefHome;
                                GlobalVariables.bSetCDSHomeEnVar = true;
                            }
                            else
                            {
                                Logger.WriteToLog("Aborting installation. User does not want to proceed with installation.");
                                Environment.Exit(0);
                            }
                        }
                        
                    }
                }

                // The download staging folder is a subfolder of the install folder. It is set here
                // only when the product is installed.
                GlobalVariables.strTempDownloadFolder = System.IO.Path.Combine(GlobalVariables.TARGET_DIR_PATH, "PSpiceTI");
            }

            //Extract cdsVbl.dll required for msi actions
            string strPathVbl = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "cdsVbl.dll");
            // Runs on every call of this method, installed or not. The DLL is written next to the
            // executing assembly, replacing any existing copy, so that folder must be writable.
            ResourceExtractor.ExtractResourceToFile("MelleTor.Resources.cdsVbl.dll", strPathVbl);
        }

        //check if compnts.dat file is found
        //Return false if it is not found..
        bool CheckForCmpntsFile()
        {
            // Product not installed: returns true. Installed and compnts.dat present in
            // TARGET_DIR_PATH: returns true. Present but missing the file: a silent run exits,
            // Cancel exits, and OK cleans up and returns false.
            if (Utilities.CheckIfProductIsInstalled("{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}"))
            {
                // Relies on TARGET_DIR_PATH already holding the installed location set by
                // InitializeGlobalVariables.
                if (!System.IO.File.Exists(System.IO.Path.Combine(GlobalVariables.TARGET_DIR_PATH, "compnts.dat")))
                {
                    //product folder exists but compnts.dat is not found
                    //need to ask user whether they want to clean this system
                    if (GlobalVariables.bSilentInstallation)
                    {
                        Logger.WriteToLog("Silent Installation Error: The installed products could not be determined, and the system needs to be cleaned up. Run the installer in GUI mode to perform the clean up.");
                        Application.Current.Shutdown();
                        Environment.Exit(0);
                    }
                    else
                    {
                        TIMessageBoxNS tbox = new TIMessageBoxNS();
                        MessageBoxResult result = tbox.Show("The installed product could not be determined, and the system needs to be cleaned up. Click OK to clean up the system and proceed with installation or click Cancel to exit installation.", "PSpice for Zentrix",
                        TIMessageBoxButtonNS.OKCancel, TIMessageBoxImageNS.Information);

                        // Cleanup runs in this order: shortcuts, temporary downloads, then
                        // CopyRegFile. The two path globals are emptied last so the caller can
                        // restart as a fresh install.
                        if (result == System.Windows.MessageBoxResult.OK)
                        {
                            //If user confirms to clean..do the following deletions
                            //Remove Start menu shortcuts
                            Utilities.RemoveStartMenuShortcuts();

                            //delete downloaded files in Temp folder
                            Utilities.DeleteTempFolder();

                            //copy registry
                            Utilities.CopyRegFile();

                            //set TARGET_DIR_PATH and HOME_DIR_PATH to empty and restart the installation
                            GlobalVariables.TARGET_DIR_PATH = String.Empty;
                            GlobalVariables.HOME_DIR_PATH = String.Empty;
                            
                            // false tells LaunchMelleTorDlgs to drop update mode and start with
                            // authentication.
                            return false;
                        }
                        else
                        {
                            //Cancel...Exit Application
                            Application.Current.Shutdown();
                            Environment.Exit(0);
                        }//cancel
                    }//silent installation distinction
                }//compnts.dat find check
            }//product wrongly found installed with installer finding product folder
            return true;
        }

        /// <summary>
        /// Runs for an unhandled exception on any thread. It logs the message and stack trace,
        /// points the user to the log folder, and ends with exit code 1, the only non-zero exit
        /// code in this class.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            Logger.WriteToLog("An exception occured which is causing the program to close.");
            Exception unhandledEx = e.ExceptionObject as Exception;
            Logger.WriteToLog("Details of exception are : " + unhandledEx.Message);
            Logger.WriteToLog("Stack Trace for the exception is " + unhandledEx.StackTrace);

            if (GlobalVariables.bSilentInstallation)
            {
                // The path given is the directory part of LOG_FILE_LOC, and the log file's name is
                // written into the text.
                Logger.WriteToLog("Silent Installation Error: " + string.Format("An error occurred and {0} needs to close.\nRefer to cdsPspiceTIlog.txt at {1} for error details.",
                    "PSpice for Zentrix", System.IO.Path.GetDirectoryName(GlobalVariables.LOG_FILE_LOC)));
            }
            else
            {                
            // GUI mode shows the same text through TIMessageBox, which the instance check below
            // also uses.
            TIMessageBox.Show(string.Format("An error occurred and {0} needs to close.\nRefer to cdsPspiceTIlog.txt at {1} for error details.",
                "PSpice for Zentrix", System.IO.Path.GetDirectoryName(GlobalVariables.LOG_FILE_LOC)),
                "PSpice for Zentrix", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
            }

            Environment.Exit(1);
        }

        /// <summary>
        /// Runs right after silent mode is read and the exception handler is registered, before
        /// anything is written to disk. A second instance therefore stops before extracting files.
        /// </summary>
        void checkForAnotherRunningInstance()
        {
            try
            {
                // WaitOne with a zero timeout does not block. It returns true when this process
                // owns the mutex, counting the constructor's initial ownership, since a mutex is
                // re-entrant for its owning thread. It returns false when another process holds
                // it.
                if (!singleton.WaitOne(TimeSpan.Zero, true))
                {
                    if (GlobalVariables.bSilentInstallation)
                    {
                        Logger.WriteToLog("Silent Installation Error: Another instance of this installation is in progress. Close or complete that instance, and then launch the installer.");
                    }
                    else
                    {
                        TIMessageBox.Show("Another instance of this installation is in progress. Close or complete that instance, and then launch the installer.",
                                "PSpice for Zentrix", TIMessageBoxButton.OK, TIMessageBoxImage.Information);
                    }
                    // A blocked second instance exits with code 0, the same code as a normal exit.
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                // Any failure of the wait, such as AbandonedMutexException when an earlier holder
                // ended without releasing the mutex, is logged and also ends the process.
                Logger.WriteToLog("Exception while checking for another running instance: " + ex.Message);
                Environment.Exit(0);
            }
        }
    }
}
