/*
 * Drives the installation settings window: it works out the installation directory and the working
 * (home) directory, checks that both can be created and written, and passes control to the
 * download step. The constructor calls SetInstallationAndHomeDirectory first, which fills the form
 * and GlobalVariables from presets, the CDS_HOME and HOME environment variables and Utilities
 * defaults. In silent mode the same constructor minimizes the window and runs
 * ValidateDirAndDiskSpace and ProcessSilentInstallation with no user input. Interactively, Next
 * copies the form into GlobalVariables with SaveGlobalData, checks for a pending reboot,
 * validates, writes the silent INI file and opens the download dialog, while Back saves and
 * returns to the license dialog. State passes between the installer steps through GlobalVariables,
 * and several failure paths end the process outright.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

namespace MelleTor
{
    /// <summary>
    /// Interaction logic for BasicSettings.xaml
    /// </summary>
    public partial class BasicSettings : Window
    {
        /// <summary>
        /// Order matters: the controls exist before the paths are filled in, the installed-product
        /// check runs after that, and the silent flow runs last with both paths already in
        /// GlobalVariables.
        /// </summary>
        public BasicSettings()
        {
            InitializeComponent();
            Title = "PSpice for TI";
            TitleText.Text = "Installation Settings";
            // Needs the controls created by InitializeComponent; it can show dialogs or end the
            // process before the window is ever shown.
            SetInstallationAndHomeDirectory();

            //if product is already installed, Installtion Dir is disabled and the folder browse buttons are disabled
            if (Utilities.CheckIfProductIsInstalled("{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}"))
            {
                // Disabled after the path was filled in, so the box keeps the value it was given
                // but cannot be edited or browsed.
                InstallationDirPath.IsEnabled = false;
                BrowseInstallationFolderBtn.IsEnabled = false;
            }

            // Process-wide setting for later ServicePointManager-based HTTPS calls; assignment
            // replaces the whole flag set, so only TLS 1.2 is offered afterwards.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            if (GlobalVariables.bSilentInstallation)
            {
                // Attached before minimizing, so any later change of state, including a restore by
                // the user, is turned back into minimized while the silent run works.
                StateChanged += new EventHandler(Window_StateChanged);
                this.WindowState = WindowState.Minimized;
            }

            if (GlobalVariables.bSilentInstallation)
            {
                InstallationDirPath.Text = GlobalVariables.TARGET_DIR_PATH;
                
                // The checks read GlobalVariables, which already hold both paths; on failure the
                // process ends with exit code 0, as silent mode has no interactive retry.
                if (!ValidateDirAndDiskSpace())
                {
                    System.Environment.Exit(0);
                    System.Windows.Application.Current.Shutdown();
                    return;
                }

                // Reached only when validation passed; it closes this window or ends the process
                // itself.
                ProcessSilentInstallation();
            }

            MouseDown += Window_MouseDown;
        }

        //Workaround for the minimize animation of Windowless transparent windows
        void Window_StateChanged(object sender, EventArgs e)
        {
            // Setting Minimized while already minimized raises no further StateChanged, so this
            // handler does not call itself in a loop.
            WindowState = WindowState.Minimized;
        }

        void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so other buttons are filtered out
            // here.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Settles TARGET_DIR_PATH, HOME_DIR_PATH and bSetCDSHomeEnVar before the form is used. A
        /// preset installation path wins over the Utilities default. The home directory is only
        /// worked out when HOME_DIR_PATH is empty; otherwise none of the CDS_HOME checks or
        /// directory creation below run, and bSetCDSHomeEnVar keeps whatever value it had. When
        /// CDS_HOME is missing the flag is set and a path is chosen; when it exists it is reused
        /// after an existence and write check, with the default directory offered on failure.
        /// </summary>
        private void SetInstallationAndHomeDirectory()
        {
            Logger.WriteToLog("Set Installation and Home Directory()");
            //Set installtion path   
            if (GlobalVariables.TARGET_DIR_PATH == string.Empty)
            {
                // The box gets the default first and the global copies the box, so both hold the
                // same text.
                InstallationDirPath.Text = Utilities.GetDefaultInstallationDirectory();
                GlobalVariables.TARGET_DIR_PATH= InstallationDirPath.Text;
                Logger.WriteToLog("Setting default Installation directory : " + GlobalVariables.TARGET_DIR_PATH);
            }
            else
            {
                //Edge case: Installation dir var is already set (happens when an apadter is downloaded seperatetly )
                InstallationDirPath.Text = GlobalVariables.TARGET_DIR_PATH;
            }

            //2. set Home Dir
            if (GlobalVariables.HOME_DIR_PATH == string.Empty)
            {
             Logger.WriteToLog("Reading CDS_HOME environment variable");
            // An empty CDS_HOME is treated the same as an unset one.
            string homeVarCDS_HOME_existingValue  = Environment.GetEnvironmentVariable("CDS_HOME");
            if (string.IsNullOrEmpty(homeVarCDS_HOME_existingValue))
            {
                Logger.WriteToLog("CDS_HOME is not present or is empty. Need to set CDS_HOME.");
                // Set before a path is chosen; each branch below either picks a path or leaves it
                // empty for the fallback at the end.
                GlobalVariables.bSetCDSHomeEnVar = true;

                //if product is already installed and CDS_HOME is not set, then try to reset it based on the value of HOME environment variable
                if (Utilities.CheckIfProductIsInstalled("{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}"))
                {
                    Logger.WriteToLog("Product is already installed and CDS_HOME is not set. Checking for HOME");
                    // If HOME is empty too, HOME_DIR_PATH stays empty and the bSetCDSHomeEnVar
                    // block at the end substitutes the default home directory.
                    string _homeVal = Environment.GetEnvironmentVariable("HOME");
                    if(!string.IsNullOrEmpty(_homeVal))
                    {
                        Logger.WriteToLog("HOME exists and is set to : " + _homeVal + ". Setting CDS_HOME to HOME");
                        GlobalVariables.HOME_DIR_PATH = _homeVal;
                    }
                    else
                    {
                        Logger.WriteToLog("Could not find HOME variable too. Unable to locate PSpice for TI Libraries. User will have to uninstall and reinstall");
                    }
                
                }
                else
                {
                    Logger.WriteToLog("First time installation. CDS_HOME will be set to default HOME directory.");
                    // The default directory may not exist yet; the block at the end creates it.
                    GlobalVariables.HOME_DIR_PATH = Utilities.GetDefaultHomeDirectory();
                }
            }
            else
            {
                    Logger.WriteToLog("CDS_HOME is present and set to " + homeVarCDS_HOME_existingValue + ". No need to set CDS_HOME");
                    GlobalVariables.bSetCDSHomeEnVar = false;
                    // CDS_HOME is kept as-is unless the checks below reject it, in which case the
                    // flag is turned back on.
                    GlobalVariables.HOME_DIR_PATH = homeVarCDS_HOME_existingValue;

                //Trying not to set CDS_HOME. Check if it's a valid path and user has write permissions
                    string invalidCDS_HOME_message = string.Empty;
                    // Only the first failing check writes the message, and a non-empty message is
                    // what marks CDS_HOME as unusable.
                    if (!System.IO.Directory.Exists(homeVarCDS_HOME_existingValue))
                    {
                        invalidCDS_HOME_message = "CDS_HOME environment variable is set to an invalid location.";
                    }
                    else
                    {
                        if (!Utilities.CheckIfUserHasWritePermissions(homeVarCDS_HOME_existingValue))
                        {
                            invalidCDS_HOME_message = "User does not have write permissions in the location specified in CDS_HOME environment variable.";
                        }
                    }

                    if(!string.IsNullOrEmpty(invalidCDS_HOME_message))
                        {
                            string defaultHomeDir = Utilities.GetDefaultHomeDirectory();
                            //edge case : If folder exists on the machine and user does not have write permission - abort Installation
                            if ((System.IO.Directory.Exists(defaultHomeDir)) && (!Utilities.CheckIfUserHasWritePermissions(defaultHomeDir)))
                            {
                                Logger.WriteToLog("Default home directory exists on the machine but user does not have write permissions. Install will abort.");
                                // Compared after NormalizePath: when CDS_HOME already is the
                                // default directory, only the abort line is added; otherwise the
                                // message also names the default as unwritable.
                                if (Utilities.NormalizePath(homeVarCDS_HOME_existingValue) == Utilities.NormalizePath(defaultHomeDir))
                                {
                                    invalidCDS_HOME_message = invalidCDS_HOME_message + Environment.NewLine + "Installation will now abort.";
                                }
                                else
                                {
                                    invalidCDS_HOME_message = invalidCDS_HOME_message + Environment.NewLine + "User also does not have write permissions into the default working directory : " + defaultHomeDir + Environment.NewLine + "Installation will now abort.";
                                }

                                // The NS message box variant is used here; the process exits with
                                // code 0 after Show returns.
                                TIMessageBoxNS abortMessageBox = new TIMessageBoxNS();
                                abortMessageBox.Show(invalidCDS_HOME_message, "PSpice for TI", TIMessageBoxButtonNS.OK, TIMessageBoxImageNS.Error);
                                Environment.Exit(0);
                            }
                            else 
                            {

                                // Reached when the default directory is writable or does not exist
                                // yet; in the latter case the block at the end creates it.
                                invalidCDS_HOME_message = invalidCDS_HOME_message + Environment.NewLine + "CDS_HOME will be set to default working directory : " + defaultHomeDir + Environment.NewLine + "Click Yes to continue or No to abort the installation.";

                                TIMessageBoxNS confirmMessageBox = new TIMessageBoxNS();
                                var result = confirmMessageBox.Show(invalidCDS_HOME_message, "PSpice for TI", TIMessageBoxButtonNS.YesNo, TIMessageBoxImageNS.Question);
                                // Yes swaps in the default and marks CDS_HOME for writing; any
                                // other answer exits with code 0.
                                if (result == MessageBoxResult.Yes)
                                {
                                    GlobalVariables.HOME_DIR_PATH = defaultHomeDir;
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

            //If environment variable needs to be set, create the directory if required
            if (GlobalVariables.bSetCDSHomeEnVar)
            { 
                //1. Check if the HOME directory is valid
                if (string.IsNullOrEmpty(GlobalVariables.HOME_DIR_PATH))
                {
                    // Covers the case where HOME was also empty for an already installed product.
                    GlobalVariables.HOME_DIR_PATH = Utilities.GetDefaultHomeDirectory();
                    Logger.WriteToLog("Setting CDS_HOME to : " + GlobalVariables.HOME_DIR_PATH);
                }

                Logger.WriteToLog("Checking if CDS_HOME directory exists and whether user has permission to create it.");

                //Check if user has write permissions to working directory
                if ( !System.IO.Directory.Exists(GlobalVariables.HOME_DIR_PATH))
                {
                    //Directory does not exist. Try to create it. System.UnauthorizedAccessException is thrown in case of no write permissions
                    try
                    {
                        Logger.WriteToLog("Creating directory : " + GlobalVariables.HOME_DIR_PATH);
                        // Any exception from creation is caught below, including ones for
                        // malformed paths.
                        System.IO.Directory.CreateDirectory(GlobalVariables.HOME_DIR_PATH);
                    }
                    catch (System.Exception ex)
                    {
                        // Silent mode ends the process; interactive mode only shows the error and
                        // carries on, and ValidateDirAndDiskSpace rejects the same path again when
                        // Next is clicked.
                        if (GlobalVariables.bSilentInstallation == true)
                        {
                            Logger.WriteToLog("Silent Installation Error: Unable to create Working Directory directory.");
                            Application.Current.Shutdown();
                            Environment.Exit(0);                           
                        }
                        else
                        {
                            Logger.WriteToLog("Unable to create working directory. " + ex.Message);
                            TIMessageBox.Show(string.Format("Write permission not available for working directory {0}. Either ensure the location has write permission or specify a different location.", GlobalVariables.HOME_DIR_PATH), "PSpice for TI", TIMessageBoxButton.OK, TIMessageBoxImage.Error);                            
                        }
                    }
                }
                else
                {
                    //Directory exists. Check if user has write permissions
                    Logger.WriteToLog("HOME directory exists. Checking for write permissions in :" + GlobalVariables.HOME_DIR_PATH);
                    // An existing but unwritable directory gets the same split: exit in silent
                    // mode, message only otherwise.
                    if (!Utilities.CheckIfUserHasWritePermissions(GlobalVariables.HOME_DIR_PATH))
                    {
                        if (GlobalVariables.bSilentInstallation == true)
                        {
                            Logger.WriteToLog("Silent Installation Error: Unable to create Working Directory directory.");
                            Application.Current.Shutdown();
                            Environment.Exit(0);
                        }
                        else
                        {
                            Logger.WriteToLog(string.Format("Write permission not available for working directory {0}. Either ensure the location has write permission or specify a different location.", GlobalVariables.HOME_DIR_PATH));
                            TIMessageBox.Show(string.Format("Write permission not available for working directory {0}. Either ensure the location has write permission or specify a different location.", GlobalVariables.HOME_DIR_PATH), "PSpice for TI", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                           
                        }
                    }
                }
            }
            }
        }

        /// <summary>
        /// Rejects empty and non-existent paths; null fails too, because Directory.Exists returns
        /// false for null.
        /// </summary>
        private bool ValidateHomeEnvVar(string strHomeVar)
        {
            if (strHomeVar == String.Empty
                        || !System.IO.Directory.Exists(strHomeVar)
                        )
            {
                Logger.WriteToLog("Invalid Home Var path: " + strHomeVar);
                return false;
            }
            return true;
        }

        private void BrowseHomeFolderClick(object sender, RoutedEventArgs e)
        {
            Logger.WriteToLog("opening BrowseHomeFolder");

            // Get the Home environment variable value
            string homeVarPath = System.Environment.GetEnvironmentVariable("HOME");
            // Any non-null HOME value triggers the warning; only an unset variable skips it.
            if( homeVarPath != null)
            {
            TIMessageBox.Show("A working directory is already specified in your system.Changing this will alter the value of the HOME variable, which might affect other applications that use this variable and existing configurations for SPB tools might become ineffective.\nRetain the working directory value if you do not want to change existing configurations.",
                "PSpice for TI",
                TIMessageBoxButton.OK,
                TIMessageBoxImage.Warning);
            }

            // The picker opens at its own default folder, unlike the installation browser, which
            // starts from the current text.
            System.Windows.Forms.FolderBrowserDialog folderBrowserDlg = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult dialogResult = folderBrowserDlg.ShowDialog();

            switch (dialogResult)
            {
                case System.Windows.Forms.DialogResult.OK:
                    {
                        string selectedDirectory = folderBrowserDlg.SelectedPath;
                    }
                    break;
            }
        }

        /// <summary>
        /// Starts the picker at the typed path; only OK updates the box text and tooltip. Nothing
        /// reaches GlobalVariables until SaveGlobalData runs on Back or Next.
        /// </summary>
        private void BrowseInstallationFolderClick(object sender, RoutedEventArgs e)
        {
            Logger.WriteToLog("opening BrowseInstallationFolder");

            System.Windows.Forms.FolderBrowserDialog folderBrowserDlg = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDlg.SelectedPath = InstallationDirPath.Text;
            System.Windows.Forms.DialogResult dialogResult = folderBrowserDlg.ShowDialog();

            switch (dialogResult)
            {
                case System.Windows.Forms.DialogResult.OK:
                    {
                        string selectedDirectory = folderBrowserDlg.SelectedPath;
                        InstallationDirPath.Text = selectedDirectory;
                        // The tooltip is set only here, so a typed path keeps whatever tooltip the
                        // box had before.
                        InstallationDirPath.ToolTip = selectedDirectory;
                        Logger.WriteToLog("Installation folder changed to " + InstallationDirPath.Text);
                    }
                    break;
            }
        }

        private void HomeDirEntryBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Re-evaluated on every key release in either box.
            EnableDisableNextBtn();
        }

        private void InstallationDirEntryBox_KeyUp(object sender, KeyEventArgs e)
        {
            EnableDisableNextBtn();
        }

        /// <summary>
        /// Only the installation box decides: empty text disables both Next and Back, any text,
        /// even spaces, enables both; the home box is not consulted.
        /// </summary>
        private void EnableDisableNextBtn()
        {
            if ( InstallationDirPath.Text.Length == 0)
            {
                BasicSettingNextBtn.IsEnabled = false;
                BasicSettingBackBtn.IsEnabled = false;
            }
            else
            {
                BasicSettingNextBtn.IsEnabled = true;
                BasicSettingBackBtn.IsEnabled = true;
            }
        }

        private void BasicSettingBackBtnClickCB(object sender, RoutedEventArgs e)
        {
            // Saving first keeps the typed path in TARGET_DIR_PATH, so a new settings window shows
            // it again, because a preset global wins over the default.
            SaveGlobalData();
            Utilities.LaunchLicenseAgreementDlg();
            Close();
        }

        /// <summary>
        /// Checks, in order and stopping at the first failure: the installation directory, the
        /// working directory, the media size lookup and free space. It reads GlobalVariables rather
        /// than the text boxes, so the form must be saved first. Each directory is rejected when
        /// empty or when its root is missing, created when absent, then tested for write access.
        /// Silent mode only logs, interactive mode shows a message box. True means every check
        /// passed or the user accepted low space.
        /// </summary>
        private bool ValidateDirAndDiskSpace()
        {
            // 1. Validate installation directory
            if ( ( GlobalVariables.TARGET_DIR_PATH == String.Empty)
               || !System.IO.Directory.Exists(System.IO.Path.GetPathRoot(GlobalVariables.TARGET_DIR_PATH))
               )
            {
                // Example: for D:\Apps\Tool the root D:\ must exist while Apps\Tool may be created
                // below; a relative path such as Apps has an empty root and always lands here.
                if (GlobalVariables.bSilentInstallation == true)
                {
                    Logger.WriteToLog("Silent Installation Error: Invalid Installation directory: " + GlobalVariables.TARGET_DIR_PATH);
                }
                else
                {
                    TIMessageBox.Show("Invalid Installation directory path: " + GlobalVariables.TARGET_DIR_PATH, "PSpice for TI", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                    Logger.WriteToLog("Invalid Installation directory: " + GlobalVariables.TARGET_DIR_PATH);
                    InstallationDirPath.Focus();
                }

                return false;
            }
            else
            {
                // Check if user has write permission on the installation location
                // If it does not exist create folder. UnauthorizedAccessException will be thrown when user does not have permissions
                if (!System.IO.Directory.Exists(GlobalVariables.TARGET_DIR_PATH))
                {
                    // UnauthorizedAccessException is caught first and reported as a permission
                    // problem; any other exception is reported as an invalid path.
                    try
                    {
                        System.IO.Directory.CreateDirectory(GlobalVariables.TARGET_DIR_PATH);
                    }
                    catch (UnauthorizedAccessException err)
                    {
                        if (GlobalVariables.bSilentInstallation == true)
                        {
                            Logger.WriteToLog("Silent Installation Error: User does not have write permission on selected installation directory: " + GlobalVariables.TARGET_DIR_PATH + " " + err.Message);
                        }
                        else
                        {
                            TIMessageBox.Show(string.Format("Cannot install products because write permission not available for installation location {0}. Either ensure the location has write permission or specify a different location.", GlobalVariables.TARGET_DIR_PATH), "PSpice for TI", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                            Logger.WriteToLog("User does not have write permission on selected installation directory: " + GlobalVariables.TARGET_DIR_PATH + " " + err.Message);
                            InstallationDirPath.Focus();
                        }
                        return false;
                    }
                    catch (Exception err)
                    {
                        if (GlobalVariables.bSilentInstallation == true)
                        {
                            Logger.WriteToLog("Silent Installation Error: Invalid Installation directory: " + GlobalVariables.TARGET_DIR_PATH + " " + err.Message);
                        }
                        else
                        {
                            TIMessageBox.Show("Invalid Installation directory path: " + GlobalVariables.TARGET_DIR_PATH, "PSpice for TI", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                            Logger.WriteToLog("Invalid Installation directory: " + GlobalVariables.TARGET_DIR_PATH + " " + err.Message);
                            InstallationDirPath.Focus();
                        }

                        return false;
                    }
                    
                }

                // check if user has write permission on the installation location                
                if (!Utilities.CheckIfUserHasWritePermissions(GlobalVariables.TARGET_DIR_PATH))
                {
                    // Also covers a directory that already existed, since creation above only runs
                    // for missing ones.
                    if (GlobalVariables.bSilentInstallation == true)
                    {
                        Logger.WriteToLog("Silent Installation Error: User does not have write permission on selected installation directory: " + GlobalVariables.TARGET_DIR_PATH);
                    }
                    else
                    {
                        TIMessageBox.Show(string.Format("Cannot install products because write permission not available for installation location {0}. Either ensure the location has write permission or specify a different location.", GlobalVariables.TARGET_DIR_PATH), "PSpice for TI", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                        Logger.WriteToLog("User does not have write permission on selected installation directory: " + GlobalVariables.TARGET_DIR_PATH);
                        InstallationDirPath.Focus();
                    }
                    
                    return false;
                }
            }

            // 2.  validate Home directory
            if ( ( GlobalVariables.HOME_DIR_PATH == String.Empty)
                || !System.IO.Directory.Exists(System.IO.Path.GetPathRoot(GlobalVariables.HOME_DIR_PATH))
                )
            {
                // Same sequence as for the installation directory, except that no control is
                // focused on failure.
                if (GlobalVariables.bSilentInstallation == true)
                {
                    Logger.WriteToLog("Silent Installation Error: Invalid Home directory: " + GlobalVariables.HOME_DIR_PATH);
                }
                else
                {
                    TIMessageBox.Show("Invalid working directory:  " + GlobalVariables.HOME_DIR_PATH, "PSpice for TI", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                    Logger.WriteToLog("Invalid Home directory: " + GlobalVariables.HOME_DIR_PATH);
                }
                return false;
            }
            else
            {
                // Check if user has write permission on the working directory
                // If does not exist, create the folder. Exception System.UnauthorizedAccessException will be thrown if user does not have write permissions.
                if (!System.IO.Directory.Exists(GlobalVariables.HOME_DIR_PATH))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(GlobalVariables.HOME_DIR_PATH);
                    }
                    catch (UnauthorizedAccessException err)
                    {
                        if (GlobalVariables.bSilentInstallation == true)
                        {
                            Logger.WriteToLog("Silent Installation Error: User does not have write permission on working directory: " + GlobalVariables.HOME_DIR_PATH + " " + err.Message);
                        }
                        else
                        {
                            TIMessageBox.Show(string.Format("Write permission not available for working directory {0}. Either ensure the location has write permission or specify a different location.", GlobalVariables.HOME_DIR_PATH), "PSpice for TI", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                            Logger.WriteToLog("User does not have write permission on working directory: " + GlobalVariables.HOME_DIR_PATH + " " + err.Message);
                        }
                        return false;
                    }
                    catch (Exception err)
                    {
                        if (GlobalVariables.bSilentInstallation == true)
                        {
                            Logger.WriteToLog("Silent Installation Error: Invalid home directory: " + GlobalVariables.HOME_DIR_PATH + " " + err.Message);
                        }
                        else
                        {
                            TIMessageBox.Show("Invalid working directory:  " + GlobalVariables.HOME_DIR_PATH, "PSpice for TI", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                            Logger.WriteToLog("Invalid home directory: " + GlobalVariables.HOME_DIR_PATH + " " + err.Message);
                        }
                        return false;
                    }
                }

                if (!Utilities.CheckIfUserHasWritePermissions(GlobalVariables.HOME_DIR_PATH))
                {
                    if (GlobalVariables.bSilentInstallation == true)
                    {
                        Logger.WriteToLog("Silent Installation Error: User does not have write permission on working directory: " + GlobalVariables.HOME_DIR_PATH);
                    }
                    else
                    {
                        TIMessageBox.Show(string.Format("Write permission not available for working directory {0}. Either ensure the location has write permission or specify a different location.", GlobalVariables.HOME_DIR_PATH), "PSpice for TI", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                        Logger.WriteToLog("User does not have write permission on working directory: " + GlobalVariables.HOME_DIR_PATH);
                    }
                    return false;
                }
            }

            // A failed lookup ends the process with exit code 1 in both modes instead of returning
            // false.
            if (!Utilities.CalculateMediaSize())
            {
                if (GlobalVariables.bSilentInstallation == true)
                {
                    Logger.WriteToLog("Silent Installation Error: Unable to start the installation because the required files cannot be read from the server. Try again later. In case the problem persists, contact your local IT Support.");
                }
                else
                {
                    TIMessageBox.Show("Unable to start the installation because the required files cannot be read from the server. Try again later. In case the problem persists, contact your local IT Support.", "PSpice for TI", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                }

                Environment.Exit(1);
                Application.Current.Shutdown();
            }

            if (!Utilities.CheckIfDriveHasEnoughSpace()) {
                // The figure is only used in the message text, rounded to two decimals; the
                // decision itself comes from CheckIfDriveHasEnoughSpace.
                double fMaxDiskSpace = GlobalVariables.MediaSize / (1024 * 1024 * 1024) * 4 * 1024 * 1024;
                fMaxDiskSpace = Math.Round( fMaxDiskSpace, 2 );
                
                // Silent mode fails outright; interactively, Yes continues and records the
                // override in bIKnowBest, and any other answer fails.
                if ( GlobalVariables.bSilentInstallation == true )
                {
                    Logger.WriteToLog( "Silent Installation Error: " + String.Format( "The drive selected for installing {0} has less than the maximum of {1}GB space required to install the product.", "PSpice for TI", fMaxDiskSpace.ToString() ) );
                    return false;
                }
                else if ( TIMessageBox.Show( String.Format( "The drive selected for installing {0} has less than the maximum of {1}GB space required to install the product. Do you want to continue?", "PSpice for TI", fMaxDiskSpace.ToString() ), "PSpice for TI", TIMessageBoxButton.YesNo, TIMessageBoxImage.Question ) != MessageBoxResult.Yes )
                {
                    return false;
                }
                else
                {
                    // Only set on this path; this method never clears it.
                    GlobalVariables.bIKnowBest = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the installation box into TARGET_DIR_PATH and derives the temporary download
        /// folder as a fixed subfolder of it; the working directory is not taken from the form.
        /// </summary>
        private void SaveGlobalData()
        {
            //1. Set install directories

                GlobalVariables.TARGET_DIR_PATH = InstallationDirPath.Text;
                // Path.Combine adds a separator only when needed, so C:\Tools and C:\Tools\ give
                // the same folder.
                GlobalVariables.strTempDownloadFolder = System.IO.Path.Combine(GlobalVariables.TARGET_DIR_PATH, "PSpiceTI");
        }

        private void BasicSettingNextBtnClickCB(object sender, RoutedEventArgs e)
        {
            // Saving comes first because ValidateDirAndDiskSpace reads TARGET_DIR_PATH, not the
            // text box.
            SaveGlobalData();

            //Check for reboot pending status
            if (Utilities.CheckForRebootPendingStatus())
            {
                //prompt the user to reboot and then continue installation
                if (TIMessageBox.Show("Installation has detected a pending reboot. It is highly recommended to reboot the system before continuing with the installation. Click Yes to reboot now or click No to continue with the installation.", "PSpice for TI", TIMessageBoxButton.YesNo, TIMessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // Yes restarts Windows at once (-r restart, -t 0 no delay) and ends this
                    // process; No falls through to validation.
                    System.Diagnostics.Process.Start("shutdown.exe", "-r -t 0");
                    Application.Current.Shutdown();
                    Environment.Exit(0);
                }
            }

            // On failure the window stays open with the error already shown, so the user can edit
            // and click Next again.
            if (!ValidateDirAndDiskSpace())
            {
                return;
            }

            // The INI file is written only after validation passed and before the download dialog
            // opens.
            Utilities.CreateSilentINIFile();
            Utilities.LaunchDownloadingMediaDlg();
            Close();
        }

        /// <summary>
        /// Silent counterpart of the Next handler, called from the constructor after validation:
        /// the download folder comes straight from TARGET_DIR_PATH, and a pending reboot ends the
        /// process with code 0 instead of prompting.
        /// </summary>
        private void ProcessSilentInstallation()
        {
            GlobalVariables.strTempDownloadFolder = System.IO.Path.Combine(GlobalVariables.TARGET_DIR_PATH, "PSpiceTI");
            //Check for reboot pending status
            if (Utilities.CheckForRebootPendingStatus())
            {
                Logger.WriteToLog("Silent Installation Error: Installation has detected a pending reboot. It is highly recommended to reboot the system before continuing with the installation. Click Yes to reboot now or click No to continue with the installation.");
                Application.Current.Shutdown();
                Environment.Exit(0);
            }

            Utilities.CreateSilentINIFile();
            Utilities.LaunchDownloadingMediaDlg();
            Close();

        }

        private void Hyperlink_RequestNavigateInstHelp(object sender, RequestNavigateEventArgs e)
        {
            // The Uri in the event arguments is not used; Utilities decides what to open.
            Utilities.LaunchInstallationHelp();
        }

        private void Hyperlink_RequestNavigateSysReq(object sender, RequestNavigateEventArgs e)
        {
            Utilities.LaunchSystemRequirement();
        }

        private void Minimize_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        private void Close_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            // Closing this window quits the installer: Shutdown is requested, then
            // Environment.Exit(0) ends the process.
            Application.Current.Shutdown();
            Environment.Exit(0);
        }
    }
}
