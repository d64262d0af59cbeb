/*
 * Builds the end-of-setup window that reports the result of an install, update or uninstall, and
 * then acts on the choices the user makes there. The constructor reads shared flags from
 * GlobalVariables and asks Utilities whether the product code is registered. From that it picks a
 * status message and hides the launch and delete options when there is nothing to launch. When a
 * reboot is needed it adds reboot radio buttons with restart preselected. In silent mode it logs
 * the outcome and ends the process from inside the constructor. Otherwise FinishButton_Click later
 * either restarts Windows or launches the installed program, and on either path it can first
 * remove the temporary download folder.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace MelleTor
{
    /// <summary>
    /// InstallationFinishDlg.xaml.cs class responsible for all operation performed at Finish of Installation
    /// </summary>
    public partial class InstallationFinishDlg
    {
        /// <summary>
        /// InstallationFinishDlg constructor that would initialize UI control
        /// </summary>
        public InstallationFinishDlg()
        {
            InitializeComponent();

            TitleText.Text = "Setup Complete";
            Title = "PSpice for TI";

            // The install or update branch checks three things in order: product registered, then
            // license downloaded, then admin rights. Each failure shows its own text and hides
            // LaunchMelleTor so Finish has nothing to launch.
            if (!GlobalVariables.bUninstallationMode)
            {
                //indicates installation failure, if product has not been installed successfully.
                if (!Utilities.CheckIfProductIsInstalled("{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}"))
                {

                    // Silent runs never show this window, so the log is the only place this
                    // message appears.
                    if (GlobalVariables.bSilentInstallation)
                        Logger.WriteToLog(string.Format("Silent Installation Error: {0} installation failed. Run installer again.", "PSpice for TI"));

                    InstallationStatustext.Text = string.Format("{0} installation failed. Run installer again.",
                                                                 "PSpice for TI");

                    InstallationStatustext.Visibility = Visibility.Visible;
                    LaunchMelleTor.Visibility = Visibility.Hidden;
                    // Unchecking matters as well as hiding, because FinishButton_Click and
                    // LaunchCheckedProducts read DelInstallFiles.IsChecked and not its visibility.
                    DelInstallFiles.IsChecked = false;
                    DelInstallFiles.Visibility = Visibility.Hidden;
                    
                }
                else
                {
                    // if License file has not been downloaded, installer will ask user to trigger download manually
                    if (!GlobalVariables.bLicenseFileDownloaded)
                    {
                        if (GlobalVariables.bSilentInstallation)
                            Logger.WriteToLog("Silent Installation Error: License file could not be downloaded. Run the installer again.");

                        LicenseDownloadFailText.Text = "License file could not be downloaded. Run the installer again.";
                        LicenseDownloadFailText.Visibility = Visibility.Visible;
                        LaunchMelleTor.Visibility = Visibility.Hidden;
                        DelInstallFiles.IsChecked = false;
                        DelInstallFiles.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        // A user without an admin token still counts as admin when CDS_INST_ADMIN
                        // holds any non-empty value and IsUserAdministratorOnMachine returns true.
                        // An empty or unset variable leaves IsUserAdmin false.
                        bool IsUserAdmin = Utilities.IsUserAdmin();

                        // If CDS_INST_ADMIN is set and if the current user is AdministratorOnMachine(UMC)
                        // then consider the user as being admin
                        if (!IsUserAdmin && !String.IsNullOrEmpty(Environment.GetEnvironmentVariable("CDS_INST_ADMIN"))
                            && Utilities.IsUserAdministratorOnMachine())
                        {
                            IsUserAdmin = true;
                        }

                        //Indicates installation success, if current user is not admin on machine
                        if (!IsUserAdmin)
                        {
                            // The path is built by plain concatenation. For example,
                            // TARGET_DIR_PATH "C:\X" gives
                            // "C:\X\tools\installutils\InstallConfig.exe".
                            string sConfigInstallPath = GlobalVariables.TARGET_DIR_PATH + "\\" + @"tools\installutils\InstallConfig.exe";

                            NonAdminUserPrivText.Text = string.Format("PSpice for TI has been installed using an account that does not have administrator privileges. " +
                                                                      "Run the Configure Install utility from the {0} location to access the products installed.", sConfigInstallPath);

                            // This case is logged with the error prefix even though the product
                            // itself is registered.
                            if (GlobalVariables.bSilentInstallation)
                                Logger.WriteToLog("Silent Installation Error: " + NonAdminUserPrivText.Text);

                            NonAdminUserPrivText.Visibility = Visibility.Visible;
                            LaunchMelleTor.Visibility = Visibility.Hidden;
                        }
                        else    //Final step at end of installation
                        {
                            // Both update flags share one message, and the version shown comes
                            // from the installed product through Utilities.GetInstalledVersion.
                            if (GlobalVariables.bUpdateMode || GlobalVariables.bManualUpdateMode)
                            {
                                OrLibDownloadStatusText.Text = string.Format("PSpice for TI has been successfully updated to version {0}. PSpice for TI Model libraries might be configured on first invocation of application.", Utilities.GetInstalledVersion());
                                OrLibDownloadStatusText.Visibility = Visibility.Visible;
                            }


                            // Zero-star heights collapse the spacing row and the admin message row
                            // so that the remaining content moves up; this happens only on the
                            // full success path.
                            SpacingRow.Height = new GridLength(0, GridUnitType.Star);
                            AdminMsgRow.Height = new GridLength(0, GridUnitType.Star);
                            NonAdminUserPrivText.Visibility = Visibility.Collapsed;
                        }

                    }
                }
            }
            else
            {
                //indicates procedure failure, if uninstallation is failed.
                if (!Utilities.CheckIfProductIsInstalled("{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}"))
                {
                    InstallationStatustext.Text = string.Format("{0} was successfully uninstalled.",
                                                                  "PSpice for TI");

                    if (GlobalVariables.bSilentInstallation)
                        Logger.WriteToLog("Silent Installation: " + InstallationStatustext.Text);
                }
                else
                {
                    InstallationStatustext.Text = string.Format("{0} Uninstallation failed. Try again.",
                                                                   "PSpice for TI");

                    if (GlobalVariables.bSilentInstallation)
                        Logger.WriteToLog("Silent Installation Error: " + InstallationStatustext.Text);
                }

                // After an uninstall there is nothing to launch or delete, so both options are
                // hidden and DelInstallFiles is unchecked whatever the outcome.
                InstallationStatustext.Visibility = Visibility.Visible;
                LaunchMelleTor.Visibility = Visibility.Hidden;
                DelInstallFiles.IsChecked = false;
                DelInstallFiles.Visibility = Visibility.Hidden;
                AdminMsgRow.Height = new GridLength(0, GridUnitType.Star);
                NonAdminUserPrivText.Visibility = Visibility.Collapsed;
            }



            //Indicates reboot message display, when reboot is required by installer.
            if (GlobalVariables.bRebootMsgRequired)
            {
                if (GlobalVariables.bUninstallationMode)
                {
                    RebootSystemText.Text = string.Format("The uninstallation of {0} requires a reboot.  Verify the restart options and then click Finish.", "PSpice for TI");
                }
                else
                {
                    RebootSystemText.Text = string.Format("The installation of {0} requires a reboot.  Verify the restart options and then click Finish.", "PSpice for TI");

                    // In update or manual update mode the version message is set here too, so it
                    // appears even when the admin success branch above did not run.
                    if (GlobalVariables.bUpdateMode || GlobalVariables.bManualUpdateMode)
                    {
                        OrLibDownloadStatusText.Text = string.Format("PSpice for TI has been successfully updated to version {0}. PSpice for TI Model libraries might be configured on first invocation of application.", Utilities.GetInstalledVersion());
                        OrLibDownloadStatusText.Visibility = Visibility.Visible;
                    }
                }

                if (GlobalVariables.bSilentInstallation)
                    Logger.WriteToLog("Silent Installation Error: " + RebootSystemText.Text);

                SpacingRow.Height = new GridLength(0, GridUnitType.Star);
                RebootRadioBtn.Visibility = Visibility.Visible;
                LaunchMelleTor.Visibility = Visibility.Hidden;
                RebootLaterRadioBtn.Visibility = Visibility.Visible;
                // Restart is preselected, so Finish restarts unless the user picks
                // RebootLaterRadioBtn. FinishButton_Click also checks RebootRadioBtn.IsVisible, so
                // the radio state has no effect when this block is skipped.
                RebootRadioBtn.IsChecked = true;
                Logger.WriteToLog("This installation requires a reboot.");
            }

            //if silent installation, close the dialog
            if (GlobalVariables.bSilentInstallation)
            {
                // Shutdown only asks the WPF application to stop. Environment.Exit(0) ends the
                // process at once with exit code 0 whatever outcome was logged, so in silent mode
                // the constructor never returns.
                System.Windows.Application.Current.Shutdown();
                System.Environment.Exit(0);
            }

            // The handler is attached last; in silent mode the process has already exited by this
            // point.
            this.MouseDown += new MouseButtonEventHandler(this.Window_MouseDown);
        }
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the window be moved by dragging any part of it. WPF requires the left
            // button to be down for DragMove, hence the button test.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
        //To launch installation help on clicking Help bookmark 
        private void Hyperlink_RequestNavigateInstHelp(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Utilities.LaunchInstallationHelp();
        }

        //To launch system requirement info page on clicking PSpice for TI Requirements page bookmark
        private void Hyperlink_RequestNavigateSysReq(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Utilities.LaunchSystemRequirement();
        }
        //To minimize the installer on user clicking minimize installer button.
        private void Minimize_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        //To close the installer on user clicking close installer button.
        private void Close_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            // Closing here skips all the Finish actions: no reboot, no launch and no deletion.
            System.Windows.Application.Current.Shutdown();
            System.Environment.Exit(0); 
        }
        
        // At click of Finish button, depending upon the selected items on finish screen, different operation are being performed.
        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            // Before a restart, deletion runs with waiting enabled, because the immediate shutdown
            // that follows could otherwise stop cmd partway through.
            if (RebootRadioBtn.IsVisible && RebootRadioBtn.IsChecked == true && RebootRadioBtn.IsChecked != null && DelInstallFiles.IsChecked == true && DelInstallFiles.IsChecked != null)
                    DeleteInstallationMediaBeforeExit(true);

            if (RebootRadioBtn.IsVisible && RebootRadioBtn.IsChecked == true && RebootRadioBtn.IsChecked != null)
            {
                // The arguments "-r -t 0" restart with no delay. The launch step is skipped on
                // this path.
                Process.Start("shutdown.exe", "-r -t 0");
            }
            else
            {
                // Without a restart, the launch step also handles deletion, and it does not wait.
                LaunchCheckedProducts();
            }
            System.Windows.Application.Current.Shutdown();
            System.Environment.Exit(0);
        }

        // To Launch the PSpice for TI.
        private void LaunchCheckedProducts()
        {
            //Setting CDS_HOME variable while PSpice for TI launch
            Environment.SetEnvironmentVariable("CDS_HOME", GlobalVariables.HOME_DIR_PATH, EnvironmentVariableTarget.Process);
            string exePath;

            // CDS_HOME was set at process level just above. Processes started with Process.Start
            // inherit this environment, so the launched program sees it.
            if (LaunchMelleTor.IsChecked == true && LaunchMelleTor.IsChecked != null)
            {
                Logger.WriteToLog("Capture Viewer");

                try
                {
                    exePath = GlobalVariables.TARGET_DIR_PATH + "\\" + @"tools\bin\Capture.exe";
                    Process.Start(exePath);
                }
                catch (Exception ex)
                {
                    // A failed launch is logged and shown in a message box, then execution
                    // continues, so deletion and exit still happen.
                    Logger.WriteToLog("PSpice for TI cannot be launched. Some of the required files might be unreadable or missing. Try installing once again.: " + ex.Message);
                    TIMessageBox.Show("PSpice for TI cannot be launched. Some of the required files might be unreadable or missing. Try installing once again.", "PSpice for TI", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                }
            }

            // This call does not wait: cmd keeps running on its own after this process exits.
            if (DelInstallFiles.IsChecked == true && DelInstallFiles.IsChecked != null)
                DeleteInstallationMediaBeforeExit(false);
        }

        // This method will clear the downloaded temporary installation files
        private void DeleteInstallationMediaBeforeExit(bool bWaitforexit)
        {
            Logger.WriteToLog("Deleting installation files");
            try
            {
                // rmdir with /S /Q removes the folder and everything in it without prompting. The
                // quotes keep a path with spaces as one argument, and the cmd window stays hidden.
                Process pDelTempFolder = Process.Start(new ProcessStartInfo
                         {
                             FileName = "cmd.exe",
                             Arguments = "/C rmdir \"" + GlobalVariables.strTempDownloadFolder + "\" /S /Q",
                             WindowStyle = ProcessWindowStyle.Hidden
                         });

                //Optional wait, since OS Reboot wasn't allowing cmd to delete files completely  
                if(bWaitforexit)
                {
                    // The wait is at most ten one-second polls. For example, if cmd exits after
                    // 2.5 s, the loop sleeps three times and stops. If cmd is still running after
                    // about 10 s, the method returns anyway and the restart goes ahead.
                    int iCounter = 0;
                    while(!pDelTempFolder.HasExited && iCounter<10)
                    {
                        iCounter++;
                        System.Threading.Thread.Sleep(1000);        
                    }                   
                }
            }
            catch (Exception ex)
            {
                // A failure to start cmd is logged and swallowed, so the Finish handler still goes
                // on to restart or launch.
                Logger.WriteToLog("Unable to remove temporary installation files.");
                Logger.WriteToLog(ex.Message);
            }
        }
    }
}
