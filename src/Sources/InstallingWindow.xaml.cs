/*
 * Shows installation progress while an external setup executable runs, and hands off to the finish
 * dialog or exits when it ends. Once loaded, the window hooks its own message procedure and starts
 * a worker thread that launches the setup process with this window's handle on its command line.
 * The setup process then reports component counts, progress text, errors and completion as window
 * messages. After that process exits, the worker marshals library configuration and license
 * download onto the UI thread and raises the completion event. A cancel stops further progress
 * handling, kills the setup process tree and deletes installed files on another thread before the
 * process exits.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Management;
using System.Threading;

namespace MelleTor
{
    /// <summary>
    /// Both events are raised from worker threads, so their handlers must marshal any UI work onto
    /// the dispatcher themselves.
    /// </summary>
    public delegate void onInstallationCompleted();
    public delegate void onInstallationCancelled();

    /// <summary>
    /// Interaction logic for InstallingWindow.xaml
    /// </summary>
    public partial class InstallingWindow : Window
    {
        /// <summary>
        /// Prefix put in front of every progress message once the setup process is launched.
        /// </summary>
        string strInstallingDescHeader = string.Empty;
        /// <summary>
        /// Rotates product images and description text at the interval in
        /// GlobalVariables.ProductGraphicsTimer seconds.
        /// </summary>
        DispatcherTimer productGraphicsTimer;
        /// <summary>
        /// Cycles the "preparing" text until the first component-installed or out-of-space message
        /// stops it.
        /// </summary>
        DispatcherTimer PreparingContentTimer;
        private event onInstallationCompleted InstallationCompleteEvnt;
        private event onInstallationCancelled InstallationCancelCompleteEvnt;
        /// <summary>
        /// Written by the worker thread when the process starts and read on the UI thread when a
        /// cancel kills it; it stays null if the launch fails.
        /// </summary>
        private Process TIInstallationProcess = null;
        /// <summary>
        /// Set only on the UI thread by CancelInstallationAndExit; the worker thread and WndProc
        /// read it to skip completion, license steps and progress updates once a cancel begins.
        /// </summary>
        bool bIsCancellationStarted = false;
        /// <summary>
        /// Set just before closing on success so that DataWindow_Closing does not shut the whole
        /// application down.
        /// </summary>
        bool bDialogChange = false;

        /// <summary>
        /// Constructor for InstallingWindow
        /// </summary>
        public InstallingWindow()
        {
            InitializeComponent();
            TitleText.Text = "Installing PSpice for Northwind";
            this.Title = "PSpice for Northwind";

            // The carousel indices are shared globals, so they are reset here before the first
            // image and text are shown.
            Utilities.InitializeProductGraphicsImage();

            //For creating different images with different text
            GlobalVariables.ProductTextIndex = 0;
            GlobalVariables.ProductGraphicsIndex = 0;

            PreparingInstallationText();

            //Timer to change Product images
            productGraphicsTimer = new DispatcherTimer();
            productGraphicsTimer.Tick += new EventHandler(ChangeProductGraphics);
            // The interval is built from a whole number of seconds.
            productGraphicsTimer.Interval = new TimeSpan(0, 0, GlobalVariables.ProductGraphicsTimer);
            productGraphicsTimer.Start();

            //Initially First Product Image
            Product_Graphics.Source = GlobalVariables.productGraphics[GlobalVariables.ProductGraphicsIndex++];
            SetProductTextAndURL();

            // Both handlers are subscribed here, so the null checks before raising the events
            // always pass.
            InstallationCompleteEvnt += new onInstallationCompleted(InstallationComplete);
            InstallationCancelCompleteEvnt += new onInstallationCancelled(InstallationCancelledComplete);
            // The close button stays disabled until the setup process reports its component count.
            CloseButton.IsEnabled = false;

            this.MouseDown += new MouseButtonEventHandler(Window_MouseDown);
            if (GlobalVariables.bUpdateMode)
            {
                this.WindowState = WindowState.Minimized;
            }

            // In silent mode every state change is forced back to minimized, so the window cannot
            // be restored.
            if (GlobalVariables.bSilentInstallation)
            {
                this.StateChanged += new EventHandler(Window_StateChanged);
                this.WindowState = WindowState.Minimized;
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Closing the window for any reason other than moving on to the finish dialog ends the
        /// whole process.
        /// </summary>
        private void DataWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (bDialogChange == false)
            {
                Logger.WriteToLog("Exiting Installation Installing Dialog");
                Application.Current.Shutdown();
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Hooks the window procedure to receive installer messages and
        /// starts the installation thread
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The hook must be in place before the setup process starts, because the process posts
            // its progress to this window's handle.
            HwndSource src = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            src.AddHook(new HwndSourceHook(WndProc));
            // A background thread runs the installation so the UI thread stays free to pump the
            // installer's messages.
            Thread InstallationThread = new Thread(StartInstallation);
            InstallationThread.Start();
        }

        /// <summary>
        /// Runs on the worker thread and blocks for the whole installation: the product check and
        /// the completion event come only after InstallTIMedia returns.
        /// </summary>
        private void StartInstallation()
        {
            InstallTIMedia();

            // When a product with this product code is already installed, the uninstallation it
            // needs is prepared before completion is reported.
            bool bIsProdAlreadyInstalled = Utilities.CheckIfProductIsInstalled("{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}");
            if (bIsProdAlreadyInstalled)
            {
                Utilities.PrepareUninstallation();
            }

            // Completion is suppressed once a cancel has begun, because cancelling ends the
            // process through InstallationCancelledComplete instead.
            if (InstallationCompleteEvnt != null)
                if (!bIsCancellationStarted)
                    InstallationCompleteEvnt();
        }

        /// <summary>
        /// This is responsible for starting Allegro installation
        /// on creating the process
        /// </summary>
        private void InstallTIMedia()
        {
            // The window handle can only be read on the UI thread, so it is fetched through the
            // dispatcher and passed to setup as a decimal integer.
            strInstallingDescHeader = "Installing: ";
            string cmdString = string.Empty;
            int DWndHandle = 0;
            Application.Current.Dispatcher.Invoke(new Action(() => {
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                DWndHandle = hwnd.ToInt32();
                Logger.WriteToLog(hwnd + " " + DWndHandle);
            }));

            // The command line gives setup this window's handle (DMHandle) as the target for its
            // messages and passes the INI file path.
            cmdString = "/hide_progress /hide_splash DMHandle=\"" + DWndHandle + "\" -Wrapper !Quiet=\"" + GlobalVariables.INI_FILE_PATH + "\"";
            ProcessStartInfo procInfoStart = new ProcessStartInfo();
            procInfoStart.Arguments = cmdString;
            procInfoStart.CreateNoWindow = true;
            // With shell execute on, the process is started through the shell and the hidden
            // window style applies.
            procInfoStart.UseShellExecute = true;
            procInfoStart.FileName = GlobalVariables.strTISetupExePath;
            Logger.WriteToLog("Setup exe path: " + procInfoStart.FileName);
            procInfoStart.WindowStyle = ProcessWindowStyle.Hidden;
            try
            {
                TIInstallationProcess = System.Diagnostics.Process.Start(procInfoStart);
                Logger.WriteToLog("Allegro Installation Start pid: " + TIInstallationProcess.Id);
            }
            catch (System.Exception ex)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    if (GlobalVariables.bSilentInstallation)
                    {
                        Logger.WriteToLog("Silent Installation Error: " + "Installer process return exception: " + ex.Message);
                        return;
                    }
                    Logger.WriteToLog("Wrapper Installing: " + "Installer process return exception: " + ex.Message);
                    TIMessageBox.Show(ex.Message, "PSpice for Northwind", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                }));

                // A failed launch always ends the process with exit code 1, after the error is
                // shown or, in silent mode, only logged.
                Environment.Exit(1);
                Application.Current.Shutdown();
            }

            // Blocks the worker thread until setup exits; the exit also comes early when a cancel
            // kills the process.
            if (InstallationCompleteEvnt != null)
            {
                TIInstallationProcess.WaitForExit();
            }
            // The post-install steps run on the UI thread because they update ProgressLabel and
            // may show message boxes.
            Application.Current.Dispatcher.Invoke(new Action(() => {
                if (!bIsCancellationStarted)
                {
                    // The library tool runs only when the utility check asks for it, with CDS_HOME
                    // set for this process so the tool inherits it.
                    bool bIsLibConfigRequired = Utilities.CheckIfLibInstallRequire();
                    if (bIsLibConfigRequired == true)
                    {
                        Environment.SetEnvironmentVariable("CDS_HOME", GlobalVariables.HOME_DIR_PATH, EnvironmentVariableTarget.Process);
                        Logger.WriteToLog("Running Library Configuration Executable");
                        ProgressLabel.Content = strInstallingDescHeader + "Configuring Library";
                        // Pumps pending window messages before the library tool blocks the UI
                        // thread.
                        System.Windows.Forms.Application.DoEvents();
                        string toolPath = Path.Combine(GlobalVariables.TARGET_DIR_PATH, "tools\\bin\\orLibraryDownLoad.exe");
                        string exeArg = "-mode full_install";
                        GlobalVariables.bLibExeRunSuccess = Utilities.LaunchLibConfigExe(toolPath, exeArg);
                    }

                    // A failed download allows one retry: in silent mode it happens automatically,
                    // otherwise only when the user answers Yes. The retry's result is kept only in
                    // bLicenseFileDownloaded.
                    cdsVblErrCode ret_code = DownloadLicense();

                    if (ret_code != cdsVblErrCode.CDS_VBL_SUCCESS)
                    {
                        if (GlobalVariables.bSilentInstallation)
                        {
                            Logger.WriteToLog("Silence installation Error: Trying Downloading License file again");
                            DownloadLicense();
                            return;
                        }
                        if (TIMessageBox.Show("License file could not be downloaded.\n" + Utilities.GetErrorMessage(ret_code) + "\n" + "Do you want to try downloading again?", "PSpice for Northwind", TIMessageBoxButton.YesNo, TIMessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            Logger.WriteToLog("Trying Downloading License file again");
                            DownloadLicense();
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Must run on the UI thread. It records success in GlobalVariables.bLicenseFileDownloaded
        /// and leaves the error text in the progress label on failure.
        /// </summary>
        private cdsVblErrCode DownloadLicense()
        {
            Logger.WriteToLog("Downloading License file");
            ProgressLabel.Content = strInstallingDescHeader + "Downloading License file";
            cdsVblErrCode ret_code = Utilities.DownloadLicense();
            if (ret_code != cdsVblErrCode.CDS_VBL_SUCCESS)
            {
                ProgressLabel.Content = Utilities.GetErrorMessage(ret_code);
                GlobalVariables.bLicenseFileDownloaded = false;
            }
            else
            {
                GlobalVariables.bLicenseFileDownloaded = true;
            }
            Logger.WriteToLog("Downloading License file finish");
            return ret_code;
        }
        /// <summary>
        /// This allows the application to go pass the window messages.
        /// The window message to identify the current state of installation or
        /// completion of installation is passed from the installation window
        /// </summary>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The installer packs a message code into wParam. For WM_SETTEXT, lParam points to the
            // text to display.
            Int32 nmsgWParam = (Int32)wParam;
            // WM_USER
            if (msg == 1024)
            {
                switch (nmsgWParam)
                {
                    //Received number of components to be installed
                    case INSTALLER_MSG.MSG_COMPONENT_COUNT:
                        // lParam holds the total component count. The scaling below leaves
                        // headroom so the bar starts just above zero and stays below 100% until
                        // completion sets it.
                        GlobalVariables.NumberOfComponentsToBeInstalled = (Int64) lParam;
                        Logger.WriteToLog("NumberOfComponentsToBeInstalled = " + GlobalVariables.NumberOfComponentsToBeInstalled);

                        // A zero count starts a cancel with no prompt, and the scaling below still
                        // runs.
                        if (GlobalVariables.NumberOfComponentsToBeInstalled == 0)
                        {
                            Logger.WriteToLog("Cancelling installation because numberofcomponents to be installed is 0");
                            CancelInstallationAndExit(false);
                        }
                        // Worked example with a count of 100: ToBe becomes ceil(101.0) = 101,
                        // Installed becomes 101 - 100 = 1, then ToBe becomes 102.01. The bar
                        // starts at about 0.98% and reaches about 99% after all 100 components.
                        GlobalVariables.NumberOfComponentsInstalled = GlobalVariables.NumberOfComponentsToBeInstalled;
                        GlobalVariables.NumberOfComponentsToBeInstalled = (GlobalVariables.NumberOfComponentsToBeInstalled * 1.01);
                        GlobalVariables.NumberOfComponentsToBeInstalled = Math.Ceiling(GlobalVariables.NumberOfComponentsToBeInstalled);
                        GlobalVariables.NumberOfComponentsInstalled = GlobalVariables.NumberOfComponentsToBeInstalled - GlobalVariables.NumberOfComponentsInstalled;
                        GlobalVariables.NumberOfComponentsInstalled = Math.Ceiling(GlobalVariables.NumberOfComponentsInstalled);
                        GlobalVariables.NumberOfComponentsToBeInstalled = GlobalVariables.NumberOfComponentsToBeInstalled * 1.01;
                        Logger.WriteToLog("Updated NumberOfComponentsToBeInstalled = " + GlobalVariables.NumberOfComponentsToBeInstalled);
                        Logger.WriteToLog("Updated NumberOfComponentsInstalled = " + GlobalVariables.NumberOfComponentsInstalled);

                        // Cancelling is offered only once the count is known, and never in repair
                        // mode.
                        if (!GlobalVariables.bIsRepairMode)
                            CloseButton.IsEnabled = true;
                        break;
                    //Out of memory abort
                    case INSTALLER_MSG.MSG_OUT_OF_SPACE:
                        // The space shown is 2.5 times the media size converted from MB to GB. For
                        // example, a MediaSize of 2048 gives 5 GB. Either way the process exits
                        // with code 1.
                        PreparingContentTimer.Stop();
                        //Converting MB to GB and showing it in Message Box
                        double ConvertMemoryFromMBToGB = (GlobalVariables.MediaSize / 1024.0) * 2.5;
                        Logger.WriteToLog("Out of Memory abort message received from Installer: " + (double)(Int64)lParam);
                        if (GlobalVariables.bSilentInstallation)
                        {
                            Logger.WriteToLog("Silence installation Error: " + string.Format("Aborting Installation as it requires {0} GB on installation drive.", ConvertMemoryFromMBToGB));
                        }
                        else
                        {
                            TIMessageBox.Show(string.Format("Aborting Installation as it requires {0} GB on installation drive.",
                                ConvertMemoryFromMBToGB), "PSpice for Northwind", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                        }
                        Environment.Exit(1);
                        break;

                }
            }
            // WM_SETTEXT
            if (msg == 12 && (!bIsCancellationStarted))
            {
                switch (nmsgWParam)
                {
                    //Processing files
                    case INSTALLER_MSG.MSG_COMPONENT_INSTALLED:
                        // Each installed component adds one to the counter used by
                        // UpdateInstallationProgress, and the first one also stops the
                        // preparing-text carousel.
                        PreparingContentTimer.Stop();
                        GlobalVariables.NumberOfComponentsInstalled = GlobalVariables.NumberOfComponentsInstalled + 1;
                        ProgressLabel.Content = strInstallingDescHeader + Marshal.PtrToStringAuto(lParam);
                        break;
                    // These two codes only replace the progress text and log it; they do not
                    // advance the counter.
                    case 1002:
                    case 1004:
                        ProgressLabel.Content = strInstallingDescHeader + Marshal.PtrToStringAuto(lParam);
                        Logger.WriteToLog(ProgressLabel.Content.ToString());
                        break;
                    //Feature transfer complete
                    case INSTALLER_MSG.MSG_FEATURE_TRANSFER_COMPLETE:
                        // Once features are transferred, cancelling is no longer offered, and an
                        // open cancel confirmation is dismissed.
                        CloseButton.IsEnabled = false;
                        if (GlobalVariables.bCancelMessageBoxActive)
                        {
                            TIMessageBox.DisposeMsgBox();
                        }
                        Logger.WriteToLog("Feature transfer complete..disabling close button");
                        break;
                    //Installer error
                    case INSTALLER_MSG.MSG_UNEXPECTED_INSTALLATION_ERROR:
                        // Any unexpected installer error ends the process with code 1, after
                        // pointing the user, or in silent mode only the log, to the log folder.
                        Logger.WriteToLog(Marshal.PtrToStringAuto(lParam) + " Error Code: " + INSTALLER_MSG.MSG_UNEXPECTED_INSTALLATION_ERROR);
                        if (GlobalVariables.bSilentInstallation)
                        {
                            Logger.WriteToLog("Silent Installation Error: " + string.Format("An error occurred and {0} needs to close.\nRefer to cdsPspiceTIlog.txt at {1} for error details.", "PSpice for Northwind", Path.GetDirectoryName(GlobalVariables.LOG_FILE_LOC)));
                        }
                        else
                        {
                            TIMessageBox.Show(string.Format("An error occurred and {0} needs to close.\nRefer to cdsPspiceTIlog.txt at {1} for error details.", "PSpice for Northwind", Path.GetDirectoryName(GlobalVariables.LOG_FILE_LOC)), "PSpice for Northwind", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                        }
                        Environment.Exit(1);
                        break;
                    // This only records that a reboot is needed.
                    case INSTALLER_MSG.MSG_REBOOT_REQUIRED:
                        Logger.WriteToLog("Reboot message received.");
                        GlobalVariables.bRebootMsgRequired = true;
                        break;
                    case 1003:
                        break;
                    default:
                        break;
                }
                // Runs after every WM_SETTEXT, including unknown codes, as long as no cancel has
                // begun.
                UpdateInstallationProgress();
            }
            // handled is never set, so every message also goes on to default processing.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Updates the progress bar from the number of components installed
        /// out of the components to be installed
        /// </summary>
        private void UpdateInstallationProgress()
        {
            try
            {
                // Both operands are doubles, so no integer truncation occurs. For example, 50
                // installed of 102.01 gives about 49.0.
                double ProgressComponentsInstalled = (GlobalVariables.NumberOfComponentsInstalled / GlobalVariables.NumberOfComponentsToBeInstalled) * 100;
                pbStatus.Value = ProgressComponentsInstalled;
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception While updating Status: " + ex.Message);
            }
        }

        /// <summary>
        /// This is responsible for making the whole UI draggable
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void PreparingInstallationText()
        {
            PreparingContentTimer = new DispatcherTimer();
            PreparingContentTimer.Tick += new EventHandler(ChangePreparingContent);
            PreparingContentTimer.Interval = new TimeSpan(0, 0, GlobalVariables.PreparingContentTimer);
            PreparingContentTimer.Start();
        }

        /// <summary>
        /// This is directly responsible for changing the Preparing Installation text 
        /// being displayed every X seconds
        /// </summary>
        private void ChangePreparingContent(object sender, EventArgs e)
        {
            // The index is a shared global that wraps to zero at its maximum and is not reset when
            // the window opens.
            if (GlobalVariables.PreparingIndex >= GlobalVariables.PreparingIndexMax)
            {
                GlobalVariables.PreparingIndex = 0;
            }
            ProgressLabel.Content = GlobalVariables.preparingText[GlobalVariables.PreparingIndex++];
        }

        /// <summary>
        /// This is directly responsible for changing the Product graphics and text 
        /// being displayed every X seconds
        /// </summary>
        private void ChangeProductGraphics(object sender, EventArgs e)
        {
            // Both carousel indices wrap on their own, so image and text counts may differ.
            if (GlobalVariables.ProductGraphicsIndex >= GlobalVariables.ProductGraphicsIndexMax)
            {
                GlobalVariables.ProductGraphicsIndex = 0;
            }

            if (GlobalVariables.ProductTextIndex >= GlobalVariables.ProductTextIndexMax)
            {
                GlobalVariables.ProductTextIndex = 0;
            }

            // Post-increments the image index, while SetProductTextAndURL advances the text index.
            Product_Graphics.Source = GlobalVariables.productGraphics[GlobalVariables.ProductGraphicsIndex++];
            SetProductTextAndURL();
        }

        /// <summary>
        /// This sets the text on the window that appears bold in the installing window. This 
        /// is usually a brief summary of the product
        /// </summary>
        private void SetProductTextAndURL()
        {
            // All four product arrays are read at the same ProductTextIndex, so they must have
            // matching lengths.
            InstallingDescTextHeader.Text = GlobalVariables.productDescHeader[GlobalVariables.ProductTextIndex];
            InstallingDescText.Inlines.Clear();
            InstallingDescText.Inlines.Add(GlobalVariables.productDescText[GlobalVariables.ProductTextIndex]);
            // The description is rebuilt on each call: the plain text comes first, followed by a
            // new hyperlink to the matching URL.
            Hyperlink hyperlink = new Hyperlink { NavigateUri = new Uri(GlobalVariables.productDescURL[GlobalVariables.ProductTextIndex]) };

            // Advances the text index, so each call shows the next entry.
            hyperlink.Inlines.Add(GlobalVariables.productDescTextURL[GlobalVariables.ProductTextIndex++]);

            // The shared hyperlink style is applied only when the resource is a Style.
            Style LinkStyle = Application.Current.FindResource("TIHyperLink") as Style;
            hyperlink.FontSize = 14;
            if (LinkStyle != null)
            {
                hyperlink.Style = LinkStyle;
            }
            // Each new hyperlink gets its own handler, since the old inlines are cleared on every
            // call.
            hyperlink.RequestNavigate += new RequestNavigateEventHandler(Hyperlink_RequestNavigate);
            InstallingDescText.Inlines.Add(hyperlink);
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                // Starts the URI as a process; a failure is only logged and the window stays open.
                System.Diagnostics.Process.Start(e.Uri.ToString());
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception while launching: " + e.Uri.ToString() + "\nException :" + ex.Message);
                return;
            }
        }

        private void Hyperlink_RequestNavigateInstHelp(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Utilities.LaunchInstallationHelp();
        }

        private void Hyperlink_RequestNavigateSysReq(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Utilities.LaunchSystemRequirement();
        }
        /// <summary>
        /// On minimize button click from the installation window.
        /// This performs the minimize action on the window
        /// </summary>
        private void Minimize_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// On Close button on the installing window.
        /// This asks for confirmation if user wants to stop the installation,
        /// if yes then the installation is cancelled
        /// </summary>
        private void Close_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            CancelInstallationAndExit();
        }

        private void CancelInstallationAndExit(bool bShowMsgBox = true)
        {
            // A silent call (from a zero component count) skips the confirmation; declining the
            // prompt leaves the installation running.
            if (bShowMsgBox)
            {
                // Lets MSG_FEATURE_TRANSFER_COMPLETE dismiss this prompt if it arrives while the
                // prompt is open.
                GlobalVariables.bCancelMessageBoxActive = true;
                if (TIMessageBox.Show(string.Format("Are you sure you want to stop the {0} installation?", "PSpice for Northwind"), "PSpice for Northwind",
                    TIMessageBoxButton.YesNo, TIMessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            GlobalVariables.bCancelMessageBoxActive = false;
            ProgressLabel.Content = "Please wait while we cancel Installation...this may take a few minutes";
            CloseButton.IsEnabled = false;

            Logger.WriteToLog("Cancelling installation");

            // From here WndProc ignores progress text, and the worker thread skips license steps
            // and completion after its wait returns.
            bIsCancellationStarted = true;

            // The process is null if the launch failed or the component count arrived before the
            // worker stored the reference.
            if (TIInstallationProcess != null)
            {
                try
                {
                    KillProcessAndChildren(TIInstallationProcess.Id);
                }
                catch (Exception ex)
                {
                    Logger.WriteToLog("Exception occured while killing Installation: " + ex.Message);
                }

                // Waits on the UI thread until the killed setup process has fully exited before
                // files are deleted.
                TIInstallationProcess.WaitForExit();
                TIInstallationProcess.Close();
            }
            Logger.WriteToLog("Installation Process Killed");

            // Deletion runs on its own thread and finishes by exiting the process through the
            // cancel-complete event.
            Thread uninstallationThread = new Thread(DeleteInstalledFiles);
            uninstallationThread.Start();
        }

        /// <summary>
        /// Kills depth first: every descendant found through WMI by parent process ID is killed
        /// before its parent. Exceptions are logged rather than thrown.
        /// </summary>
        private static void KillProcessAndChildren(int pid)
        {
            try
            {
                if (pid == 0)
                {
                    Logger.WriteToLog("pid = 0");
                    return;
                }

                // Each recursion level runs one WMI query for the direct children of pid.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher
                        ("Select * From Win32_Process Where ParentProcessID=" + pid);
                ManagementObjectCollection moc = searcher.Get();
                foreach (ManagementObject mo in moc)
                {
                    KillProcessAndChildren(Convert.ToInt32(mo["ProcessID"]));
                }
                try
                {
                    // GetProcessById throws ArgumentException when the process is no longer
                    // running, which is ignored.
                    Process proc = Process.GetProcessById(pid);
                    Logger.WriteToLog("Killing Process ID:" + pid);
                    proc.Kill();
                    proc.WaitForExit();
                }
                catch (ArgumentException)
                {
                    // Process already exited.
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception while killing process: " + ex.Message);
            }
        }

        private void DeleteInstalledFiles()
        {
            // Runs on the cancel thread: it removes the install directory and temp folder and
            // copies the registry file, then raises the cancel-complete event.
            Utilities.DeleteInstallationDir();
            Utilities.DeleteTempFolder();
            Utilities.CopyRegFile();
            if (InstallationCancelCompleteEvnt != null)
                InstallationCancelCompleteEvnt();
        }

        /// <summary>
        /// When the installation is complete, this sets the progress to full,
        /// launches the installation finish dialog and closes this window
        /// </summary>
        private void InstallationComplete()
        {
            // Called from the worker thread, so the UI work is marshalled onto the dispatcher.
            Application.Current.Dispatcher.Invoke(new Action(() => {
                pbStatus.Value = 100;
                Utilities.ClearRunOnceIfNotNeeded();
                Utilities.LaunchInstallationFinishDlg();
                // Must be set before Close so that DataWindow_Closing does not shut down while the
                // finish dialog takes over.
                bDialogChange = true;
                Close();
            }));
        }

        /// <summary>
        /// If the installation is complete and then if cancel was done,
        /// this notifies the UI that the cancellation has been complete
        /// </summary>
        private void InstallationCancelledComplete()
        {
            // Ends the process with exit code 0 whatever cancelled the installation, and may be
            // called from the cancel thread.
            Logger.WriteToLog("Cancellation done..exiting");
            Environment.Exit(0);
        }
    }
}
