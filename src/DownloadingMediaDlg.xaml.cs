using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml;

namespace MelleTor
{
    /// <summary>
    /// Interaction logic for DownloadingMediaDlg.xaml
    /// </summary>
    public partial class DownloadingMediaDlg : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadingMediaDlg"/> class.
        /// </summary>
        public DownloadingMediaDlg()
        {
            this.InitializeComponent();
            this.TitleText.Text = "Downloading PSpice for Fabrikam";
            this.Title = "PSpice for Fabrikam";
            // The handlers are attached to the DownloadManager singleton, so download events reach
            // this window for as long as it exists.
            DownloadManager.Instance.OnDownloadCompleted += OnDownloadCompleted;
            DownloadManager.Instance.OnProgressUpdate += this.UpdateDownloadProgress;
            // onTIMediaDownload is private and raised only from OnDownloadCompleted, so a finished
            // media download is the only way into the installer dialog.
            this.onTIMediaDownload += LaunchInstallerToInstall;

            // Product Graphics To Be Displayed Periodically..
            Utilities.InitializeProductGraphicsImage();

            productGraphicsTimer = new DispatcherTimer();
            productGraphicsTimer.Tick += this.ChangeProductGraphics;
            // The interval is in seconds: TimeSpan(hours, minutes, seconds).
            productGraphicsTimer.Interval = new TimeSpan(0, 0, GlobalVariables.ProductGraphicsTimer);
            productGraphicsTimer.Start();            

            // Shows the image at the current index, then advances it. ChangeProductGraphics wraps
            // the index back to 0 when it reaches ProductGraphicsIndexMax.
            this.Product_Graphics.Source = GlobalVariables.productGraphics[GlobalVariables.ProductGraphicsIndex++];
            SetProductTextAndURL();
            this.MouseDown += new MouseButtonEventHandler(Window_MouseDown);

            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            // RunUpdateModeCheck can end the process, so it runs before the window is shown.
            this.RunUpdateModeCheck();
            if (GlobalVariables.bUpdateMode)
            {
                this.WindowState = WindowState.Minimized;
            }
            //When setup is run in silent mode, the installer needs to run in silent mode also
            if (GlobalVariables.bSilentInstallation)
            {
                // Same re-minimize handler as in BasicSettings: in silent mode the window cannot
                // be restored.
                this.StateChanged += Window_StateChanged;
                this.WindowState = WindowState.Minimized;
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Sets the product text and url.
        /// </summary>
        private void SetProductTextAndURL()
        {
           // The header, text, URL and link-text arrays are parallel and are all read at
           // ProductTextIndex. The index advances only after the last of the four reads.
           this.DownloadingDescTextHeader.Text = GlobalVariables.productDescHeader[GlobalVariables.ProductTextIndex];
           this.DownloadingDescText.Inlines.Clear();
           this.DownloadingDescText.Inlines.Add(GlobalVariables.productDescText[GlobalVariables.ProductTextIndex]);
           // new Uri throws for a relative or malformed string, so each entry in productDescURL
           // must be an absolute URI.
           Hyperlink hyperLink = new Hyperlink() { NavigateUri = new Uri(GlobalVariables.productDescURL[GlobalVariables.ProductTextIndex]) };
           hyperLink.Inlines.Add(GlobalVariables.productDescTextURL[GlobalVariables.ProductTextIndex++]);
           
            // FindResource throws when the key is missing. The null check only covers a resource
            // that exists but is not a Style.
            Style hyperLinkStyle = Application.Current.FindResource("TIHyperLink") as Style;
            hyperLink.FontSize = 14;
            if (hyperLinkStyle != null)
            {
                hyperLink.Style = hyperLinkStyle;
            }

           hyperLink.RequestNavigate += Hyperlink_RequestNavigate;
           DownloadingDescText.Inlines.Add(hyperLink);
       }

        void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Opens the URL with the system's default handler. A failure is logged, and the
                // dialog stays open.
                System.Diagnostics.Process.Start(e.Uri.ToString());
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception while launching: " + e.Uri.ToString() + "\nException :" + ex.Message);
            }
        }

        /// <summary>
        /// Only manual update mode recalculates media size and free space. Both update modes
        /// request a license and regenerate the INI file. Failures here end the process instead of
        /// returning.
        /// </summary>
        private void RunUpdateModeCheck()
        {
            //Calculate the media size for manual update mode only
            if (GlobalVariables.bManualUpdateMode)
            {
                if (!Utilities.CalculateMediaSize())
                {
                    if (GlobalVariables.bSilentInstallation)
                    {
                        Logger.WriteToLog("Silent Installation Error: Unable to start the installation because the required files cannot be read from the server. Try again later. In case the problem persists, contact your local IT Support.");
                    }
                    else
                    {
                        TIMessageBox.Show("Unable to start the installation because the required files cannot be read from the server. Try again later. In case the problem persists, contact your local IT Support.", "PSpice for Fabrikam", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                    }

                    Environment.Exit(1);
                    Application.Current.Shutdown();
                }

                if (!Utilities.CheckIfDriveHasEnoughSpace())
                {
                    double gigaBytes = GlobalVariables.MediaSize / (1024.0 * 1024.0 * 1024.0) * 4.0 * 1048576.0;
                    gigaBytes = Math.Round(gigaBytes, 2);

                    if (GlobalVariables.bSilentInstallation)
                    {
                        Logger.WriteToLog("Silent Installation Error: " + string.Format("The drive selected for installing {0} has less than the maximum of {1}GB space required to install the product. Do you want to continue?", "PSpice for Fabrikam", gigaBytes.ToString()));
                        Environment.Exit(0);
                        Application.Current.Shutdown();
                    }
                    else
                    {
                        if (TIMessageBox.Show(string.Format("The drive selected for installing {0} has less than the maximum of {1}GB space required to install the product. Do you want to continue?", "PSpice for Fabrikam", gigaBytes.ToString()), "PSpice for Fabrikam", TIMessageBoxButton.YesNo, TIMessageBoxImage.Question) != MessageBoxResult.Yes)
                        {
                            Environment.Exit(0);
                            Application.Current.Shutdown();
                        }

                        GlobalVariables.bIKnowBest = true;
                    }
                }
            }

            // Do 'request license' and Set UpdateModePath in case of UpdateMode or Manual Update mode
            if (GlobalVariables.bUpdateMode || GlobalVariables.bManualUpdateMode)
            {
                // A failed license request is only logged; setup continues regardless.
                cdsVblErrCode errorCode = Utilities.RequestLicense();
                if (errorCode != cdsVblErrCode.CDS_VBL_SUCCESS)
                {
                    Logger.WriteToLog("error_code while requesting license in update mode: " + errorCode);
                }

                Utilities.CreateSilentINIFile();
            }
        }

        /// <summary>
        /// Windows the mouse down.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Changes the product graphics.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ChangeProductGraphics(object sender, EventArgs e)
        {
            // Product Graphics ...
            if (GlobalVariables.ProductGraphicsIndex >= GlobalVariables.ProductGraphicsIndexMax)
            {
                GlobalVariables.ProductGraphicsIndex = 0;
            }

            // Product Text ....
            if (GlobalVariables.ProductTextIndex >= GlobalVariables.ProductTextIndexMax)
            {
                GlobalVariables.ProductTextIndex = 0;
            }           

            this.Product_Graphics.Source = GlobalVariables.productGraphics[GlobalVariables.ProductGraphicsIndex++];
            this.SetProductTextAndURL();
        }

        /// <summary>
        /// Downloadings the cancel button click cb.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void DownloadingCancelBtnClickCB(object sender, RoutedEventArgs e)
        {
            this.CancelDownloadingAndExit();
        }

        /// <summary>
        /// Minimize_s the mouse left button click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void Minimize_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Closes the mouse left button click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void Close_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            this.CancelDownloadingAndExit();
        }

        /// <summary>
        /// Cancel the Downloading of tool and exit setup.
        /// </summary>
        private void CancelDownloadingAndExit()
        {
            // Confirmation is asked only while a download is running or paused. Otherwise the
            // installer exits without asking.
            if (DownloadManager.Instance.MediaDownloadController.IsAnyMediaGettingDownloaded || DownloadManager.Instance.MediaDownloadController.IsAnyMediaPaused)
            {
                if (TIMessageBox.Show("Are you sure you want to cancel the PSpice for Fabrikam installer download?", "PSpice for Fabrikam", TIMessageBoxButton.YesNo, TIMessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            Logger.WriteToLog("Cancel Downloading & exiting");

            // Running and paused transfers are stopped before the process exits.
            DownloadManager.Instance.MediaDownloadController.StopPausedAndCurrentMedias();
            Environment.Exit(0);
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Datas the window_ closing.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void DataWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // bDialogChange is set only when handing over to the installation dialog. Any other
            // close of this window ends the application.
            if (!this.bDialogChange)
            {
                Logger.WriteToLog("Exiting Installation downloading Dialog");
                Application.Current.Shutdown();
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Starts the downloading.
        /// </summary>
        public void StartDownloading()
        {
            try
            {
                XmlDocument objXmlDoc = new XmlDocument();
                XmlTextReader objXmlReader = null;

                // With no server path the reader stays null and the document empty. The node
                // lookups below then throw, and the catch ends the process with exit code 1.
                if (!string.IsNullOrEmpty(GlobalVariables.DownloadServerPath))
                {
                 objXmlReader = XMLProcessing.GetXMLData(GlobalVariables.XML_FILE_PATH, string.Empty, string.Empty);
                }

                if (objXmlReader != null)
                {
                    // Clearing the resolver stops the reader from fetching external DTDs or
                    // entities while the document loads.
                    objXmlReader.XmlResolver = null;
                    objXmlDoc.Load(objXmlReader);
                }

                // If the xml file contains the list of directories and files to be created, then 
                // create the directories and create the files with written access.
                this.CreateDirectoryAndFilesEntry(objXmlDoc);


                System.Collections.Generic.List<MediaInfo> lstMediaInfo = new System.Collections.Generic.List<MediaInfo>();

                // PRODUCT, RELEASE_VERSION, MEDIA with a TYPE attribute, MEDIAPATH and FILES are
                // all required. A missing one throws, and the catch ends the process with exit
                // code 1.
                string strProduct = objXmlDoc.SelectSingleNode("descendant::PRODUCT").InnerText;
                string strVersion = objXmlDoc.SelectSingleNode("descendant::RELEASE_VERSION").InnerText;
                string strMediaType = objXmlDoc.SelectSingleNode("descendant::MEDIA").Attributes["TYPE"].Value;
                string strMediaPath = objXmlDoc.SelectSingleNode("descendant::MEDIAPATH").InnerText;

                // Save this so launch can have install exe full path 
                GlobalVariables.SetupExePath =  strMediaPath;

                System.Collections.Generic.List<FileUrlAndChecksum> lstFileUrlsAndChecksums = new System.Collections.Generic.List<FileUrlAndChecksum>();

                System.Xml.XmlNodeList ltFileList = objXmlDoc.SelectSingleNode("descendant::FILES").ChildNodes;

                string strURL = string.Empty;
                if (!string.IsNullOrEmpty(GlobalVariables.DownloadServerPath))
                {
                    // The parts are joined by plain concatenation, so the server path, media path
                    // and file names must carry their own separators.
                    strURL = GlobalVariables.DownloadServerPath + strMediaPath;
                }

                long fileSize = 0;

                foreach (System.Xml.XmlNode xnFileNode in ltFileList)
                {
                    string strFileUrl = strURL + xnFileNode.InnerText;
                    string strFileChecksum = xnFileNode.Attributes["checksum"].Value;
                    lstFileUrlsAndChecksums.Add(new FileUrlAndChecksum(strFileUrl, strFileChecksum));

                    // Each FILES child needs numeric "checksum" and "size" attributes; long.Parse
                    // throws on a missing or non-numeric size. The sum, for example 100 + 250 =
                    // 350, becomes the progress denominator.
                    fileSize = fileSize + long.Parse(xnFileNode.Attributes["size"].Value);
                }

                this.TotalBytesToBeDownloaded = fileSize;

                // Product and version are joined without a separator. UpdateDownloadProgress
                // ignores reports for any other media name.
                this.mediaName = strProduct + strVersion;

                MediaInfo mediaInfo = new MediaInfo(this.mediaName, strVersion, strMediaType, GlobalVariables.strTempDownloadFolder + strMediaPath, lstFileUrlsAndChecksums, fileSize, GlobalVariables.confResponse, strMediaPath, false);
                // strTempDownloadFolder has no trailing separator, so strMediaPath must begin with
                // one for this path to be well formed.
                GlobalVariables.strTISetupExePath = GlobalVariables.strTempDownloadFolder + strMediaPath + @"\installsetup.exe";
                lstMediaInfo.Add(mediaInfo);

                // Downloads start only on the first call. Later calls rebuild the media list but
                // do not restart anything.
                if (DownloadManager.Instance.IsFirstOccurance)
                {
                    string serverLocationUrl = string.Empty;
                    if (!string.IsNullOrEmpty(GlobalVariables.DownloadServerPath))
                    {
                        serverLocationUrl = GlobalVariables.DownloadServerPath;
                    }

                    DownloadManager.Instance.Start(lstMediaInfo, serverLocationUrl);
                    DownloadManager.Instance.Owner = this;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception occured while starting downloading.." + ex.Message);
                Environment.Exit(1);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Stores the lists of directories and files to be created, if the XML specifies any.
        /// </summary>
        /// <param name="objXmlDoc"></param>
        private void CreateDirectoryAndFilesEntry(XmlDocument objXmlDoc)
        {
            // A missing DIRECTORIES or OPENFILES section leaves the matching global unchanged.
            if (objXmlDoc.SelectSingleNode("descendant::DIRECTORIES") != null)
            {
              GlobalVariables.DirNodeList = objXmlDoc.SelectSingleNode("descendant::DIRECTORIES").ChildNodes;
            }
       
            if (objXmlDoc.SelectSingleNode("descendant::OPENFILES") != null)
            {
                GlobalVariables.FileNodeList = objXmlDoc.SelectSingleNode("descendant::OPENFILES").ChildNodes;
            }
        }

        /// <summary>
        /// Minimize_s the mouse left button up.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Minimize_MouseLeftButtonUP(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Hyperlink_s the request navigate.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RequestNavigateEventArgs"/> instance containing the event data.</param>
        private void Hyperlink_RequestNavigateInstHelp(object sender, RequestNavigateEventArgs e)
        {
            // Launch the local file 
            Utilities.LaunchInstallationHelp();
        }

        /// <summary>
        /// Hyperlink_s the request navigate.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RequestNavigateEventArgs"/> instance containing the event data.</param>
        private void Hyperlink_RequestNavigateSysReq(object sender, RequestNavigateEventArgs e)
        {
            // Launch the html from the local file pointing to the online system requirements page            
            Utilities.LaunchSystemRequirement();
        }

        /// <summary>
        /// Launches the installer to install.
        /// </summary>
        private void LaunchInstallerToInstall()
        {
            // The completion event may arrive off the UI thread. Invoke runs the hand-over on the
            // dispatcher and blocks until it finishes.
            Application.Current.Dispatcher.Invoke(new Action(
                () 
                =>
                    {
                        this.productGraphicsTimer.Stop();
                        Utilities.LaunchInstallationDlg();
                        // Must be set before Close. Otherwise DataWindow_Closing would shut the
                        // whole application down.
                        this.bDialogChange = true;
                        this.Close();
                    }));
        }

        private event TIMediaDownload onTIMediaDownload;

        private void OnDownloadCompleted(object sender, DownloadCompletedEventArgs downloadCompletedEventArgs)
        {
            // Only a completed media download launches the installer; other completion types are
            // ignored.
            if ((downloadCompletedEventArgs.DownloadCompleted == DownloadCompletedType.Media) && this.onTIMediaDownload != null)
            {
                this.onTIMediaDownload();
            }
        }

        private long totalBytesDownloaded;
        public long TotalBytesToBeDownloaded { get; set; }

        public long BytesDownloaded
        {
            get
            {
                return totalBytesDownloaded;
            }
            set
            {
                totalBytesDownloaded = value;
            }
        }

        object _lockObject = new object();
        /// <summary>
        /// Updates the download progress.
        /// </summary>
        /// <param name="mediaName">Name of the media.</param>
        /// <param name="bytesDownloaded">The bytes downloaded.</param>
        public void UpdateDownloadProgress(string mediaName, long bytesDownloaded)
        {
            // Make sure we are talking to UIThread here.
            if (!this.CheckAccess())
            {
                // Invoke is synchronous. The call re-enters this method on the UI thread and
                // returns once the update is applied.
                this.Dispatcher.Invoke(new DelegateUpdateProgessCallback(this.UpdateDownloadProgress), mediaName, bytesDownloaded);
                return;
            }

            if (mediaName != this.mediaName)
            {
                return;
            }

            lock (_lockObject)
            {
                // bytesDownloaded is added to the running total, so it must be the increment since
                // the last report.
                this.BytesDownloaded = this.BytesDownloaded +  bytesDownloaded;
                // A non-positive total is raised to 1 byte, so the bar never shows 0 after a
                // report has arrived.
                if (this.BytesDownloaded <= 0)
                {
                    this.BytesDownloaded = 1;
                }

                // Rounded up: 1 byte of 2000 shows as 1%, and 1500 of 2000 shows as 75%. A value
                // above 100, from reports exceeding the announced total, leaves the bar unchanged.
                int percentage = (int)(Math.Ceiling((((double)this.BytesDownloaded * 100) / this.TotalBytesToBeDownloaded)));

                if (percentage <= 100)
                {
                    this.pbStatus.Value = percentage;
                }
            }
        }

        #region DispatcherTimer for Product Graphics

        private DispatcherTimer productGraphicsTimer; // DispatcherTimer setup  

        #endregion
        #region Private members

        /// <summary>
        /// Name of the media being downloaded.
        /// </summary>
        private string mediaName;

        private bool bDialogChange = false;

        #endregion
    }
}
