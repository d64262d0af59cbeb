/*
 * Runs the uninstall window. When the window loads, an external setup program is started on a
 * worker thread with this window's handle on its command line. Window messages that reach a hook
 * on this window are turned into label text and progress bar values. While that runs, two
 * dispatcher timers rotate product images, descriptions and status text taken from shared
 * GlobalVariables arrays. When the setup program exits, or is missing, a completion event hands
 * control back to the UI thread, which cleans up, shows the finish dialog and closes. A small
 * read-only URL and checksum pair class follows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using MelleTor.Properties;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Media;
using System.Threading;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Navigation;
namespace MelleTor
{
    /// <summary>
    /// Signature of the completion event, which takes no arguments; it is raised at the end of
    /// StartUnInstallation on the worker thread, not on the UI thread.
    /// </summary>
    public delegate void onUnInstallationCompleted();

    /// <summary>
    /// Interaction logic for UninstallProduct.xaml
    /// </summary>
    public partial class UninstallProduct : Window
    {
        /// <summary>
        /// Has a single subscriber, CompleteUnInstallation, which the constructor adds. Its handler
        /// therefore runs on the worker thread and must marshal to the dispatcher before it touches
        /// the window.
        /// </summary>
        event onUnInstallationCompleted UnInstallationCompleteEvnt;
        /// <summary>
        /// Holds the started setup process so the worker thread can block on WaitForExit.
        /// </summary>
        private Process UnInstallationProcess = null;
        /// <summary>
        /// Folder that should contain installsetup.exe. It is set on the worker thread in
        /// StartUnInstallation and read later in CompleteUnInstallation to delete that copy.
        /// </summary>
        string strUninstallExePath = string.Empty;
        /// <summary>
        /// Prefix put in front of each component name that arrives in a progress message. It stays
        /// empty until StartUnInstallation assigns it.
        /// </summary>
        string strUnInstallingDescHeader = string.Empty;
        private DispatcherTimer productGraphicsTimer;
        private DispatcherTimer PreparingTextContentTimer;

        
        /// <summary>
        /// When true, closing the window does not shut the application down. CompleteUnInstallation
        /// sets it just before it closes the window, after the finish dialog has been launched.
        /// </summary>
        bool bDialogChange = false;

        public UninstallProduct()
        {
            // Setting bUninstallationMode here tells the shared Utilities helpers that they are
            // running in uninstall mode before any of them is called below.
            InitializeComponent();
            TitleText.Text = "Uninstalling PSpice for Contoso";
            this.Title = "PSpice for Contoso";
            GlobalVariables.bUninstallationMode = true;
            this.MouseDown += new System.Windows.Input.MouseButtonEventHandler(Window_MouseDown);
            // Subscribe our CompleteUnInstallation() method to UnInstallationCompleteEvnt 
            this.UnInstallationCompleteEvnt += new onUnInstallationCompleted(CompleteUnInstallation);

            // The graphics array must be filled before the timer starts and before the first image
            // is read further down.
            Utilities.InitializeProductGraphicsImage();
            productGraphicsTimer = new DispatcherTimer();
            productGraphicsTimer.Tick += new EventHandler(ChangeProductGraphics);
            productGraphicsTimer.Interval = new TimeSpan(0, 0, GlobalVariables.ProductGraphicsTimer);
            productGraphicsTimer.Start();


            PreparingTextContentTimer = new DispatcherTimer();
            PreparingTextContentTimer.Tick += new EventHandler(ChangePreparingContent);
            PreparingTextContentTimer.Interval = new TimeSpan(0, 0, GlobalVariables.PreparingContentTimer);
            PreparingTextContentTimer.Start();

            // Shows the first image at once rather than after the first tick. The post-increment
            // means the first tick shows the next image.
            Product_Graphics.Source = GlobalVariables.productGraphics[GlobalVariables.ProductGraphicsIndex++];


            // This call advances ProductTextIndex, so the first tick shows the second description.
            SetProductTextAndURL();
            DisableCloseAndCancelBtn();

            // Looks up the install folder under the product code that CompleteUnInstallation
            // checks again after uninstalling.
            GlobalVariables.TARGET_DIR_PATH = Utilities.GetInstallDirForProduct("{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}");

            // Creates the INI file whose path is passed to the setup program as its Quiet
            // argument. CompleteUnInstallation deletes it again.
            Utilities.CreateSilentINIFile();

            if (GlobalVariables.bSilentInstallation)
            {
                // In silent mode this handler forces the window back to minimized whenever its
                // state changes, so a restore request does not show it.
                StateChanged += new EventHandler(Window_StateChanged);
                this.WindowState = System.Windows.WindowState.Minimized;
            }
        }   

        private void DataWindow_Closing(object sender, CancelEventArgs e)
        {
            // Any close that does not come from CompleteUnInstallation ends the whole process
            // immediately, even while the setup program is still running.
            if (!bDialogChange)
            {
                Logger.WriteToLog("Exiting UnInstallation");
                System.Windows.Application.Current.Shutdown();
                Environment.Exit(0);
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Any state change puts the window back into the minimized state.
            WindowState = System.Windows.WindowState.Minimized;
        }


        private void DisableCloseAndCancelBtn()
        {
            CloseButton.IsEnabled = false;
        }

        #region Product Graphics and Content

        private void ChangePreparingContent(object sender, EventArgs e)
        {
            // The index is wrapped before it is used, so it cycles 0 up to PreparingIndexMax minus
            // one, then back to 0. This timer keeps going only until the first component message
            // stops it in WndProc.
            if (GlobalVariables.PreparingIndex >= GlobalVariables.PreparingIndexMax)
            {
                GlobalVariables.PreparingIndex = 0;
            }

            UninstallProgressLabel.Content = GlobalVariables.preparingText[GlobalVariables.PreparingIndex++];
        }

        void ChangeProductGraphics(object sender, EventArgs e)
        {
            // Both indices are wrapped here, before SetProductTextAndURL reads and advances the
            // text index. That keeps the image and the description in step on each tick.
            if (GlobalVariables.ProductGraphicsIndex >= GlobalVariables.ProductGraphicsIndexMax)
            {
                GlobalVariables.ProductGraphicsIndex = 0;
            }

            if (GlobalVariables.ProductTextIndex >= GlobalVariables.ProductTextIndexMax)
            {
                GlobalVariables.ProductTextIndex = 0;
            }
            
            Product_Graphics.Source = GlobalVariables.productGraphics[GlobalVariables.ProductGraphicsIndex++];
            SetProductTextAndURL();
        }


        private void SetProductTextAndURL()
        {
            // Reads the header, text, URL and link text at the same ProductTextIndex. The four
            // arrays must therefore be the same length or longer than ProductTextIndexMax.
            UnInstallingDescTextHeader.Text = GlobalVariables.productDescHeader[GlobalVariables.ProductTextIndex];
            UnInstallingDescText.Inlines.Clear();
            UnInstallingDescText.Inlines.Add(GlobalVariables.productDescText[GlobalVariables.ProductTextIndex]);

            // new Uri throws if the stored URL string is not a valid absolute URI. That would
            // break the constructor or the timer tick.
            Hyperlink UnInstallProductHyperLink = new Hyperlink { NavigateUri = new Uri(GlobalVariables.productDescURL[GlobalVariables.ProductTextIndex]) };
            
            // The post-increment here is the only place where the description index moves forward.
            UnInstallProductHyperLink.Inlines.Add(GlobalVariables.productDescTextURL[GlobalVariables.ProductTextIndex++]);
           
            // FindResource throws if no resource of that key exists. The null check only covers a
            // resource that is found but is not a Style.
            Style hyperLinkStyle = Application.Current.FindResource("TIHyperLink") as Style;
            UnInstallProductHyperLink.FontSize = 14;
            if (hyperLinkStyle != null)
            {
                UnInstallProductHyperLink.Style = hyperLinkStyle;
            }

            UnInstallProductHyperLink.RequestNavigate += new RequestNavigateEventHandler(Hyperlink_RequestNavigate);
            UnInstallingDescText.Inlines.Add(UnInstallProductHyperLink);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Opens the URL through the shell. A failure is only logged, so a broken link
                // never closes the uninstaller.
                System.Diagnostics.Process.Start(e.Uri.ToString());
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception while launching: " + e.Uri.ToString() + "\nException :" + ex.Message);
            }
        }

        #endregion Product Graphics and Content
      

        #region Unistallation Methods
        /// <summary>
        /// Called after completion of UnInstallation.
        /// Deletes unused exe & ini files copied in createSilentINIFile() fn
        /// </summary>
        private void CompleteUnInstallation()
        {
            // Invoke blocks the worker thread that raised the event until the cleanup and window
            // close on the UI thread have finished.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    // Removes the setup program and INI file after use. A failure is logged but
                    // does not stop the rest of the completion steps.
                    if (File.Exists(Path.Combine(strUninstallExePath, "installsetup.exe")) == true)
                    {
                        File.Delete(Path.Combine(strUninstallExePath, "installsetup.exe"));
                    }
                    if (File.Exists(GlobalVariables.INI_FILE_PATH) == true)
                    {
                        File.Delete(GlobalVariables.INI_FILE_PATH);
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteToLog(e.Message);
                }

                // If the product is still registered after the setup program has run, or when no
                // setup program was found, the folder, shortcuts, temp folder and registry are
                // removed by hand.
                if (Utilities.CheckIfProductIsInstalled("{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}"))
                {
                    Logger.WriteToLog("Uninstalling manually");
                    Logger.WriteToLog("Clearing Start Menu");
                    Utilities.DeleteInstallationDir();
                    Utilities.RemoveStartMenuShortcuts();
                    Utilities.DeleteTempFolder();
                    Logger.WriteToLog("Registry Exists");
                    Utilities.CopyRegFile();
                }
                else
                {
                    Logger.WriteToLog("uninstallation sucessfull");
                }

                // This registry entry is removed on both branches.
                Utilities.RemoveRegistryEntry("MelleTor.Resources.Email.reg", "Email.reg");  

                Utilities.LaunchInstallationFinishDlg();

                // The flag must be set before Close, or DataWindow_Closing would exit the process
                // before the finish dialog could stay open.
                bDialogChange = true;
                this.Close();
            }));
        }

        #endregion


        #region WindowMouseEvents

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the borderless window be dragged with the left button anywhere on it.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {            
            // The window handle exists only once the window is loaded. The hook and the handle
            // passed to the setup program both depend on it.
            StartUninstallationProcess();
        }

        private void Hyperlink_RequestNavigateInstHelp(object sender, RequestNavigateEventArgs e)
        {
            Utilities.LaunchInstallationHelp();
        }

        #region Threading

        public void StartUninstallationProcess()
        {
            HwndSource hwndSource;
            // The hook must be in place before the worker thread starts the setup program, or
            // early progress messages would go unhandled.
            hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            hwndSource.AddHook(new HwndSourceHook(WndProc));
            // A separate thread keeps WaitForExit from blocking the dispatcher, so the timers and
            // the message hook keep running.
            Thread t = new Thread(new ThreadStart(StartUnInstallation));
            t.Start();
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Message 1024 with MSG_COMPONENT_COUNT in wParam carries the total number of
            // components in lParam.
            if (msg == 1024)
            {
                int param = (int)wParam;
                if (param == INSTALLER_MSG.MSG_COMPONENT_COUNT)
                {
                    GlobalVariables.NumberOfFeaturesToBeUninstalled = (long)lParam;
                    Logger.WriteToLog("NumberOfComponentsToBeInstalled = " + (long)lParam);
                    //+4% to avoid 100% completion before end of installation and taking into account the un-cound actions triggered by custom actions dlls
                    GlobalVariables.NumberOfFeaturesUninstalled = GlobalVariables.NumberOfFeaturesToBeUninstalled;
                    // Example: a count of 10 becomes 10.4, and Ceiling makes it 11. Uninstalled
                    // then becomes 11 minus 10, which is 1. The bar starts at 1/11, about 9%, and
                    // reaches 100% after ten component messages.
                    GlobalVariables.NumberOfFeaturesToBeUninstalled = GlobalVariables.NumberOfFeaturesToBeUninstalled * 1.04;
                    GlobalVariables.NumberOfFeaturesToBeUninstalled = Math.Ceiling(GlobalVariables.NumberOfFeaturesToBeUninstalled);
                    GlobalVariables.NumberOfFeaturesUninstalled = GlobalVariables.NumberOfFeaturesToBeUninstalled - GlobalVariables.NumberOfFeaturesUninstalled;
                    GlobalVariables.NumberOfFeaturesUninstalled = Math.Ceiling(GlobalVariables.NumberOfFeaturesUninstalled);
                    Logger.WriteToLog("Updated NumberOfFeaturesToBeUninstalled = " + GlobalVariables.NumberOfFeaturesToBeUninstalled);
                    Logger.WriteToLog("Updated NumberOfFeaturesUninstalled = " + GlobalVariables.NumberOfFeaturesUninstalled);
                }
            }
            // Message 12 carries a message code in wParam and a pointer to a string in lParam. The
            // string is read with PtrToStringAuto.
            if (msg == 12)
            {
                switch (wParam.ToInt32())
                {
                    case INSTALLER_MSG.MSG_COMPONENT_INSTALLED:
                        // The first progress message of any kind stops the rotating "preparing"
                        // text so it cannot overwrite the component name.
                        PreparingTextContentTimer.Stop();
                        GlobalVariables.NumberOfFeaturesUninstalled++;                        
                        UninstallProgressLabel.Content = strUnInstallingDescHeader + Marshal.PtrToStringAuto(lParam);
                        UpdateUninstallationProgress();
                        break;

                    case 1002:
                        PreparingTextContentTimer.Stop();
                        GlobalVariables.NumberOfFeaturesUninstalled++;                        
                        UninstallProgressLabel.Content = strUnInstallingDescHeader + Marshal.PtrToStringAuto(lParam);                        
                        Logger.WriteToLog("Message 1002: " + UninstallProgressLabel.Content.ToString());
                        // Code 1002 sets the bar straight to 100 instead of working out a ratio.
                        pbUninstallStatus.Value = 100;
                        break;

                    case 1003:
                        PreparingTextContentTimer.Stop();
                        GlobalVariables.NumberOfFeaturesUninstalled++;                        
                        UninstallProgressLabel.Content = strUnInstallingDescHeader + Marshal.PtrToStringAuto(lParam);                        
                        Logger.WriteToLog("Message 1003: " + UninstallProgressLabel.Content.ToString());
                        UpdateUninstallationProgress();
                        break;

                    case 1004:
                        PreparingTextContentTimer.Stop();
                        // Code 1004 counts as two steps toward the total.
                        GlobalVariables.NumberOfFeaturesUninstalled = GlobalVariables.NumberOfFeaturesUninstalled + 2;                        
                        UninstallProgressLabel.Content = strUnInstallingDescHeader + Marshal.PtrToStringAuto(lParam);                        
                        Logger.WriteToLog("Message 1004: " + UninstallProgressLabel.Content.ToString());
                        UpdateUninstallationProgress();
                        break;

                    case 1113:
                        Logger.WriteToLog("Message 1113: " + UninstallProgressLabel.Content.ToString());
                        break;

                    case INSTALLER_MSG.MSG_REBOOT_REQUIRED:
                        // Only records the flag here. The code that reads it is not in this
                        // window.
                        GlobalVariables.bRebootMsgRequired = true;
                        break;
                }
            }
            // Every message is passed on to default handling, because handled is never set.
            return IntPtr.Zero;
        }

        private void UpdateUninstallationProgress()
        {
            try
            {
                // Both counts are doubles, so the division keeps its fraction. Any failure while
                // setting the bar's value is caught and only logged.
                double dProgressValue = GlobalVariables.NumberOfFeaturesUninstalled * 100 / GlobalVariables.NumberOfFeaturesToBeUninstalled;
                pbUninstallStatus.Value = dProgressValue;
            }
            catch (Exception)
            {
                Logger.WriteToLog("Unable to set uninstall progress");
            }
        }

        private void StartUnInstallation()
        {
            // Assigned on the worker thread. WndProc reads it on the UI thread when it builds each
            // status line.
            strUnInstallingDescHeader = "Uninstalling: ";
            //Getting the path where Uninstallation is started
            if (GlobalVariables.bSilentInstallation)
            {
                // In silent mode the folder comes from Utilities. Otherwise it is the folder of
                // the running executable.
                strUninstallExePath = Path.GetDirectoryName(Utilities.GetUninstallationExePath());
            }
            else
            {
                strUninstallExePath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            }
            Logger.WriteToLog("Uninstallation exe path ctor: " + strUninstallExePath);

            string strUninstallExeFile = string.Empty;
            strUninstallExeFile = Path.Combine(strUninstallExePath, "installsetup.exe");
            Logger.WriteToLog("Uninstallation exe path: " + strUninstallExeFile);

            if (File.Exists(strUninstallExeFile))
            {
                ProcessStartInfo UnInstallationInfo = new ProcessStartInfo();
                UnInstallationInfo.FileName = strUninstallExeFile;
                int WndHandle = 0;
                // The window handle is read on the UI thread, because this method runs on the
                // worker thread and must not touch the window directly.
                Application.Current.Dispatcher.Invoke
                    (new Action(() =>
                        {
                            IntPtr param = new WindowInteropHelper(this).Handle;
                            WndHandle = param.ToInt32();
                            Logger.WriteToLog(param.ToString() + " " + WndHandle);
                        }
                    ));
                // Passes the window handle as DMHandle and the INI file path as Quiet.
                UnInstallationInfo.Arguments = "/hide_progress /hide_splash DMHandle=\"" + WndHandle + "\"  -Wrapper Uninstall !Quiet=\"" + GlobalVariables.INI_FILE_PATH + "\"";
                Logger.WriteToLog("Setup EXE Argument: " + UnInstallationInfo.Arguments);
                UnInstallationInfo.CreateNoWindow = true;
                UnInstallationInfo.UseShellExecute = true;
                UnInstallationInfo.WindowStyle = ProcessWindowStyle.Hidden;
                UnInstallationInfo.WorkingDirectory = strUninstallExePath;
                try
                {
                    UnInstallationProcess = Process.Start(UnInstallationInfo);
                    // Blocks only the worker thread until the setup program exits. The completion
                    // event is raised afterwards.
                    UnInstallationProcess.WaitForExit();
                }
                catch (Exception e)
                {
                    Logger.WriteToLog("UnInstaller process return exception" + e.Message);
                    // In silent mode the error is only logged; otherwise a message box shows it.
                    // Either way, the process then exits with code 0.
                    if (GlobalVariables.bSilentInstallation)
                        Logger.WriteToLog("Silent Installation Error: " + e.Message);
                    else
                        TIMessageBox.Show(e.Message, "PSpice for Contoso", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                    Environment.Exit(0);
                    System.Windows.Application.Current.Shutdown();
                }
            }
            else
            {
                // With no setup program present, the manual cleanup runs here. The completion
                // event still fires below and checks the product registration again.
                Logger.WriteToLog("uninstall exe not found..uninstalling media manually");
                Utilities.DeleteInstallationDir();
                Utilities.RemoveStartMenuShortcuts();
                Utilities.DeleteTempFolder();                
                Utilities.CopyRegFile();
                Utilities.RemoveRegistryEntry("MelleTor.Resources.Email.reg", "Email.reg"); 
            }
            // The null check guards against the event having no subscribers, although the
            // constructor always adds one.
            if (UnInstallationCompleteEvnt != null)
                UnInstallationCompleteEvnt();
        }

        #endregion

        private void Hyperlink_RequestNavigateSysReq(object sender, RequestNavigateEventArgs e)
        {
            Utilities.LaunchSystemRequirement();
        }

        private void Minimize_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        private void Close_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
        }
    }    

    /// <summary>
    /// Read-only pair of a file URL and its checksum. Both values are set once in the constructor,
    /// and only getters expose them.
    /// </summary>
    public class FileUrlAndChecksum
    {
        private string fileUrl;
        private string fileChecksum;

        public string FILEURL
        {
            get
            {
                return fileUrl;
            }
        }
        public string FILECHECKSUM
        {
            get
            {
                return fileChecksum;
            }
        }

        public FileUrlAndChecksum(string argFileUrl, string argFileChecksum)
        {
            fileUrl = argFileUrl;
            fileChecksum = argFileChecksum;
        }
    }
}
